/*
 * Paints one scene theme. Paint lays a mist layer, hands off to one of four layout painters
 * according to the layout variant, and finishes with floating lights when the scene's lights are
 * on. Each layout draws its large shapes (path, crag, petal veil, mist banks) straight onto the
 * canvas. Most layouts then give their gates, trees and lanterns to a Stage, which paints them
 * together when its Paint is called. Every random draw comes from the shared scene.Random, so the
 * order of the calls fixes the picture for a seed: adding or moving a draw changes everything
 * drawn after it.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// The Spirit Realm (境界). Layouts: a torii gate on a path that rises through
/// the clouds; a pagoda standing on a cloud-sea peak; a plain of cherry trees
/// under a low moon; and a lantern-lit hillside path. Blossom pink, misty
/// green, vermilion, moon and lantern light.
/// </summary>
public sealed class SpiritRealmFeature : IUniverseFeature
{
    /// <summary>
    /// The factory builds a fresh feature for each use. LayoutTitles and LayoutSubjects list the
    /// layouts in the same order as the variants Paint dispatches on: gate, pagoda, blossom plain,
    /// lanterns.
    /// </summary>
    public static ThemeProfile Profile { get; } = new ThemeProfile(
        UniverseTheme.SpiritRealm,
        () => new SpiritRealmFeature(),
        new ThemeHues(0.70, 0.33, 0.62, 0.42, 0.97, 0.08))
    {
        LayoutTitles =
        [
            "The Gate in the Mist",
            "The Pagoda above the Clouds",
            "The Blossom Plain",
            "The Lantern Path"
        ],
        LayoutSubjects =
        [
            Subject.Gate, Subject.Tower, Subject.Tree, Subject.Shrine
        ],
        Ground = Ground.Grass,
        Terrains =
        [
            (Terrain.Mountains, 3), (Terrain.Valley, 2), (Terrain.Plains, 1)
        ],
        Ridges =
        [
            (RidgeStyle.Classic, 4), (RidgeStyle.Alpine, 3), (RidgeStyle.LonePeak, 2)
        ],
        HazeOnlyWeather = true,
        RedMoonChance = 0.4,
        Scatter = GroundScatter.Grass,
        Foreground = ForegroundKind.None
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // The mist is painted before any layout, so every layout draws over it.
        Ambience.Mist(canvas, scene, scene.HorizonV - 0.01, 0.7);

        // Variants 1 to 3 pick their own layouts; 0 and any other value fall through to the gate.
        switch (scene.Layout.Variant)
        {
            case 1: Pagoda(canvas, scene); break;
            case 2: BlossomPlain(canvas, scene); break;
            case 3: LanternPath(canvas, scene); break;
            default: Gate(canvas, scene); break;
        }

        // Lights come after the layout and its Stage have painted, so they sit on top of
        // everything.
        if (scene.LightsOn)
        {
            SpiritLights(canvas, scene);
        }
    }

    // --- colours -----------------------------------------------------------

    private static Rgb Blossom(UniverseScene scene, double depth)
    {
        // The hue is 0.94 plus a tenth of the recipe's hue shift, so a shift of 0.3 gives hue
        // 0.97. Depth goes straight to Tint.Field: callers pass 1.0 for the main tree and 0.9 or
        // 0.5 for the others.
        return Tint.Field(scene, Rgb.FromHsv(0.94 + scene.Recipe.HueShift * 0.1, 0.38, 0.95), depth);
    }

    private static Rgb Pine(UniverseScene scene, double depth)
    {
        // Pines passes its depth as the floor scale times 1.4, clamped to [0, 1], so nearer trees
        // reach full depth.
        return Tint.Field(scene, scene.Palette.Foliage.Darken(0.35), depth);
    }

    private static Rgb Lacquer(UniverseScene scene)
    {
        // Gate lacquer is always tinted at full depth 1.0, whatever the gate's distance.
        return Tint.Field(scene, Swatches.Vermilion, 1.0);
    }

    /// <summary>A soft bank of mist whose upper edge follows low noise.</summary>
    private static void MistBank(Canvas canvas, UniverseScene scene, double v, double thickness,
        double strength, int seed)
    {
        // Mist is lifted from the palette haze: only slightly at night (0.08), strongly by day
        // (0.35).
        var haze = scene.Palette.Haze;
        var mist = haze.Lighten(scene.IsNight ? 0.08 : 0.35);
        double aspect = canvas.Aspect;
        canvas.Shade((u, pv, current) =>
        {
            // The upper edge wanders along a low noise line; below it the
            // bank thins out over its thickness.
            double edge = v - scene.Noise.Fbm(u * aspect * 4.0 + seed, seed * 0.37, 3) * thickness * 0.8;
            // Pixels more than 0.01 above the wandering edge return null and get no mist.
            if (pv < edge - 0.01)
            {
                return null;
            }

            // Alpha ramps from 0 at the edge to 1 at 0.015 below it; the 0.01 band above the edge
            // clamps to 0. For example, a pixel 0.0075 below the edge gets alpha 0.5.
            double alpha = Math.Clamp((pv - edge) / 0.015, 0, 1);
            // Fade is 1 at v and falls to 0 at v plus thickness. Strength is scaled by 0.6 + 0.4 ×
            // fade, so deep in the bank the mist keeps 60% of its strength: 0.45 when the strength
            // is 0.75.
            double fade = Math.Clamp(1 - (pv - v) / thickness, 0, 1);
            double grain = scene.Noise.Fbm(u * aspect * 9.0 + seed, pv * 30.0, 3);
            // A second, finer noise lightens or darkens the mist around grain 0.5, giving it
            // texture. The seed offsets both noise lookups, so the banks at each call site (11,
            // 23, 31) never share an edge.
            return current.Lerp(mist.Lighten((grain - 0.5) * 0.2), alpha * strength * (0.6 + 0.4 * fade));
        });
    }

    private static void SpiritLights(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        // The light colour is 60% of the way from the palette accent to the spirit glow swatch.
        var wash = scene.Palette.Accent.Lerp(Swatches.SpiritRealm.SpiritGlow, 0.6);
        int count = 8 + random.Next(8);
        for (int i = 0; i < count; i++)
        {
            // Lights drift through the mist above the ground.
            double v = random.Range(scene.HorizonV - 0.05, 0.92);
            var at = new Vec(random.Range(0.03, 0.97), v);
            // Size grows with distance below the horizon: 0.003 at the horizon and 0.0066 at 0.3
            // below it. Lights above the horizon keep the minimum because of Math.Max.
            double size = 0.003 + Math.Max(0, v - scene.HorizonV) * 0.012;
            // The halo has six times the radius of the bright core drawn over it.
            canvas.AddGlow(at, size * 6.0, wash, 0.30);
            canvas.FillCircle(at, size, wash.Lighten(0.5), alpha: 0.9);
        }
    }

    // --- layouts -----------------------------------------------------------

    private static void Gate(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // The focus is clamped to the middle half of the picture, so the gate and its path stay
        // clear of the side edges.
        double u = Math.Clamp(scene.FocusU, 0.25, 0.75);
        // Larger v lies lower on the picture, so the gate stands 0.10 to 0.14 below the ground
        // line at u. With a scale of 0.85 or less, its height stays at 0.289.
        double gateV = scene.GroundV(u) + random.Range(0.10, 0.14);
        double gateHeight = 0.34 * Math.Max(0.85, scene.Scale);

        // A bank of mist across the ground in front of the gate.
        MistBank(canvas, scene, scene.GroundV(0.5) + 0.04, 0.08, 0.75, 11);

        // The path up through the clouds narrows as it leaves the viewer.
        double width(double v) => (0.035 + ((v - gateV) / (1.02 - gateV)) * 0.14) / aspect * 1.4;
        double pathAt(double v)
        {
            // The path's foot is pulled halfway toward the centre and clamped to [0.2, 0.8]; for
            // example, u = 0.7 gives a foot at 0.6. The centre line then runs linearly from u at
            // the gate to that foot.
            double footU = Math.Clamp(u + ((0.5 - u) * 0.5), 0.2, 0.8);
            return u + ((footU - u) * (v - gateV) / (1.02 - gateV));
        }

        var stone = scene.Palette.Stone.Lerp(Swatches.SpiritRealm.Stone, 0.4);
        var path = new List<Vec>();
        const int segments = 12;
        // The left edge is added top to bottom and the right edge bottom to top, so the polygon
        // closes without crossing itself.
        for (int i = 0; i <= segments; i++)
        {
            double v = gateV + ((1.02 - gateV) * i / segments);
            path.Add(new Vec(pathAt(v) - width(v), v));
        }

        for (int i = segments; i >= 0; i--)
        {
            double v = gateV + ((1.02 - gateV) * i / segments);
            path.Add(new Vec(pathAt(v) + width(v), v));
        }

        canvas.FillPolygon(path, (pu, pv) =>
        {
            double depth = (pv - gateV) / (1.02 - gateV);
            // Treads come from the log of the distance below the gate, so they crowd near the gate
            // and widen toward the viewer. The 0.004 floor keeps the log finite at and above
            // gateV. The first 30% of each step is darkened by 0.45.
            double steps = Math.Log(Math.Max(0.004, pv - gateV + 0.02)) * 9.0;
            double tread = (steps - Math.Floor(steps)) < 0.3 ? -0.45 : 0.1;
            double grain = (scene.Noise.Fbm(pu * aspect * 60.0, pv * 60.0, 2) - 0.5) * 0.3;
            // Haze mixes in by up to 0.3 at the gate and fades to none at the bottom.
            return scene.Shade(stone, tread + grain - 0.1).Lerp(scene.Palette.Haze, (1 - depth) * 0.3);
        }, alpha: 1.0);

        var stage = new Stage(canvas, scene);
        // The reserved band is the path widened 1.4 times, from just above the gate downward. The
        // pines below test the same band.
        stage.ReserveArea(PropKind.Path, (pu, pv) =>
            pv >= gateV - 0.01 && Math.Abs(pu - pathAt(pv)) < width(pv) * 1.4);

        stage.PlaceFixed(PropKind.Structure,
            Footprint.Round(u, gateV, 0.4 * gateHeight / aspect, aspect),
            (c, s) => Shrines.Torii(c, s, u, gateV, gateHeight, Lacquer(s)),
            new ShadowCast(0.24));

        // Pines are placed from 5% to 100% of the depth below the ground line, and any draw inside
        // the path band is dropped.
        Pines(stage, 26, 0.05, 1.0, (pu, pv) => pv >= gateV - 0.01
            && Math.Abs(pu - pathAt(pv)) < width(pv) * 1.4, shadow: true);
        stage.Paint();
    }

    private static void Pagoda(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var p = scene.Palette;
        double u = Math.Clamp(scene.FocusU, 0.3, 0.7);

        // The cloud sea fills the lower part; the pagoda stands on a crag
        // whose top rises above it.
        double seaV = Math.Min(scene.HorizonV,
            Enumerable.Range(0, 21).Min(i => scene.GroundV(i / 20.0))) - 0.02;

        // Distant peaks rising above the cloud tops, each with its trees,
        // kept clear of the tower.
        var rock = p.Stone.Darken(0.30);
        for (int i = 0; i < 4; i++)
        {
            double peakU = random.Range(0.05, 0.95);
            // Peaks within 0.18 of the tower are skipped and not redrawn, so fewer than four may
            // appear.
            if (Math.Abs(peakU - u) < 0.18)
            {
                continue;
            }

            double peakHeight = random.Range(0.10, 0.18);
            // Peaks and their trees are painted before the cloud sea, so the sea covers their
            // bases at seaV + 0.04.
            Rocks.Crag(canvas, scene, peakU, seaV + 0.04, random.Range(0.05, 0.09),
                peakHeight, rock.Lerp(p.Haze, 0.45), null, scene.Recipe.Seed + i);
            for (int t = 0; t < 3; t++)
            {
                // Trees stand between 60% and 85% of the way up their peak.
                NorthernTrees.Conifer(canvas, scene, peakU + random.Range(-0.02, 0.02),
                    seaV + 0.04 - (peakHeight * random.Range(0.6, 0.85)),
                    random.Range(0.03, 0.05), Pine(scene, 0.30));
            }
        }

        // The sea of cloud, and the crag rising from it that the pagoda
        // stands on.
        var cloud = Ambience.CloudColour(scene);
        double aspect = canvas.Aspect;
        // The cloud sea goes after the distant peaks and before the crag, so the crag rises in
        // front of it.
        Ambience.CloudSea(canvas, scene, seaV);

        // The crag top sits 0.16 to 0.22 above the sea level.
        double topV = seaV - random.Range(0.16, 0.22);
        double topHalf = random.Range(0.075, 0.09);
        double halfAt(double v)
        {
            double depth = Math.Clamp((v - topV) / (1.05 - topV), 0, 1);
            double bulge = (scene.Noise.Fbm1D(v * 14 + 50, 3) - 0.5) * 0.03;
            // The half-width grows from topHalf at the top to 1.9 × topHalf at v = 1.05, with a
            // noise bulge of up to ±0.015. For example, topHalf 0.08 widens to 0.152.
            return (topHalf * (1 + (depth * 0.9))) + bulge;
        }

        var crag = new List<Vec>();
        const int cragSteps = 30;
        for (int i = 0; i <= cragSteps; i++)
        {
            double v = topV + ((1.05 - topV) * i / cragSteps);
            // The two flanks use different noise offsets (7 and 77), so their outlines do not
            // mirror each other.
            crag.Add(new Vec(u + (halfAt(v) / aspect) + ((scene.Noise.Fbm1D(v * 30 + 7, 2) - 0.5) * 0.008), v));
        }

        for (int i = cragSteps; i >= 0; i--)
        {
            double v = topV + ((1.05 - topV) * i / cragSteps);
            crag.Add(new Vec(u - (halfAt(v) / aspect) - ((scene.Noise.Fbm1D(v * 30 + 77, 2) - 0.5) * 0.008), v));
        }

        canvas.FillPolygon(crag, (pu, pv) =>
        {
            // Face lighting from the scene's light side, so the lit flank
            // faces the light wherever the mountain is.
            double centre = (pu - u) * aspect / halfAt(pv);
            double grain = (scene.Noise.Fbm(pu * aspect * 8.0, pv * 3.0, 2) - 0.5) * 3.0;
            // The rock is split into vertical bands a fifth of the half-width wide, bent by grain.
            // Each band gets its own hashed brightness, and the first 6% of a band is darkened as
            // a strata line.
            double ridge = (Texture.Hash((int)Math.Floor((centre * 5.0) + grain), 3) - 0.5) * 0.5;
            double strata = (centre * 5.0) + grain - Math.Floor((centre * 5.0) + grain) < 0.06 ? -0.40 : 0;
            double chalk = scene.Noise.Fbm(pu * aspect * 6.0, pv * 60.0, 2) > 0.7 ? 0.25 : 0;
            // Flipping the sign of LightSide swaps which flank is lit.
            double light = (-centre * scene.LightSide * 0.55) + ridge + strata + chalk;

            Rgb slope = rock;
            // The top 0.012 of the crag is mixed toward foliage as a grassy crown.
            if (pv < topV + 0.012)
            {
                slope = rock.Lerp(p.Foliage, 0.6);
            }
            else if (scene.Noise.Fbm(pu * aspect * 30.0, pv * 30.0, 2) > 0.74)
            {
                slope = rock.Lerp(p.Foliage.Darken(0.30), 0.35);
            }
            // Cloud colour mixes in from 0.05 below sea level and reaches its cap of 0.75 at 0.275
            // below.
            return scene.Shade(slope, light).Lerp(cloud, Math.Clamp((pv - seaV - 0.05) / 0.3, 0, 0.75));
        }, alpha: 1.0);

        double towerHeight = random.Range(0.26, 0.32) * Math.Max(0.85, scene.Scale);
        var walls = Tint.Field(scene, Swatches.SpiritRealm.Walls, 1.0);
        var roofs = Tint.Field(scene, Swatches.SpiritRealm.Roofs, 1.0);
        // The pagoda's base is set 0.006 below the crag top, so it sits into the crown.
        Shrines.Pagoda(canvas, scene, u, topV + 0.006, towerHeight, 3 + random.Next(3), walls, roofs);

        // The crag's pine flanks, each standing on its own side of the
        // slope.
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // Each pine stands 70% to 85% of the top half-width out from the centre, on the top
            // line.
            double pineU = u + (side * topHalf * random.Range(0.7, 0.85) / aspect);
            double height = random.Range(0.06, 0.09);
            double pineV = topV + 0.008;
            NorthernTrees.Conifer(canvas, scene, pineU, pineV, height, Pine(scene, 1.0));
        }

        // This mist is painted last in the layout, at 0.88, so it lies over the crag and the sea.
        MistBank(canvas, scene, 0.88, 0.10, 0.5, 23);
    }

    private static void BlossomPlain(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        var pink = Blossom(scene, 1.0);

        // A veil of petals over the plain, thickest toward the horizon.
        canvas.Shade((pu, pv, current) =>
        {
            double ground = scene.GroundV(pu);
            // Only ground that is not sea gets petals.
            if (pv < ground || scene.IsSea(pu, pv))
            {
                return null;
            }

            // Depth is 0 at the ground line and 1 at the bottom edge.
            double depth = (pv - ground) / (1.0 - ground);
            // Noise frequency falls from 500 and 900 at the horizon to 120 and 250 at the bottom,
            // so petal specks grow nearer the viewer.
            double petal = scene.Noise.Fbm(pu * aspect * (500 - (depth * 380)),
                pv * (900 - (depth * 650)), 2);
            // Noise above 0.6 gives a strong pink speck. Elsewhere a faint wash is laid, 0.12 at
            // the ground line and fading to none at the bottom.
            return petal > 0.6 ? current.Lerp(pink, 0.75) : current.Lerp(pink, 0.12 * (1 - depth));
        });

        // A low bank of mist along the ground.
        MistBank(canvas, scene, scene.GroundV(0.5) + 0.015, 0.03, 0.55, 31);

        var stage = new Stage(canvas, scene);
        double u = Math.Clamp(scene.FocusU, 0.25, 0.75);
        double mainV = scene.GroundV(u) + random.Range(0.10, 0.14);
        double mainHeight = 0.42 * Math.Max(0.9, scene.Scale);

        // The great tree, with its roots in the ground.
        stage.PlaceFixed(PropKind.Standing,
            Footprint.Round(u, mainV, mainHeight * 0.15 / aspect, aspect), (c, s) =>
                Flora.BlossomTree(c, s, u, mainV, mainHeight, pink), shadow: null);

        // The orchard: trees scattered down the plain, each rooted where it
        // stands so the slope of the ground shows through them.
        int orchard = 3 + random.Next(3);
        for (int i = 0; i < orchard; i++)
        {
            double tu = random.Range(0.02, 0.98);
            double ground = scene.GroundV(tu);
            double v = ground + random.Range(0.01, 0.08);
            // Each tree's height is scaled by the floor's scale at its row relative to the main
            // tree's row, then by a random 0.6 to 1.0.
            double height = random.Range(0.6, 1.0) * mainHeight * stage.Floor.ScaleRelativeTo(v, mainV);

            // Farther trees are paler, as if seen through a depth of mist.
            var far = Blossom(scene, 0.5);
            stage.Place(PropKind.Standing,
                Footprint.Round(tu, v, height * 0.5 / aspect, aspect),
                (c, s) => Flora.BlossomTree(c, s, tu, v, height, far), shadow: null);
        }

        // Grass through the bottom of the plain.
        for (int i = 0; i < 60; i++)
        {
            double tu = random.Range(-0.02, 1.02);
            double v = random.Range(0.85, 1.02);
            // Tufts grow from 0.02 at v = 0.85 to about 0.0625 at v = 1.02.
            double size = 0.02 + ((v - 0.85) * 0.25);
            var grass = Tint.Field(scene, scene.Palette.Foliage, 1.0);
            stage.Place(PropKind.Cover, Footprint.Point(tu, v), (c, s) => GroundPlants.GrassTuft(c, s, tu, v, size, grass), shadow: null);
        }

        stage.Paint();
    }

    private static void LanternPath(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        var p = scene.Palette;
        double u = Math.Clamp(scene.FocusU, 0.3, 0.7);
        // The path's far end lies just below the ground line at u.
        double farV = scene.GroundV(u) + 0.02;
        // A random sign picks which way the path bends.
        double wiggle = random.Range(0.02, 0.05) * (random.Chance(0.5) ? 1 : -1);

        // The path climbs toward the vanishing point, gently turning.
        double along(double v) => Math.Clamp((v - farV) / (1.02 - farV), 0, 1);
        // The path runs from u toward the centre, with a sine bow that is largest halfway along
        // and zero at both ends.
        double pathAt(double v) => u + ((0.5 - u) * along(v))
            + (Math.Sin(along(v) * Math.PI) * wiggle);
        // The half-width grows from 0.008 at the far end to 0.168 at v = 1.02, before dividing by
        // the aspect.
        double widthAt(double v) => (0.008 + (along(v) * 0.16)) / aspect * 1.4;

        var stone = p.Stone.Lerp(Swatches.SpiritRealm.Flag, 0.4);
        var path = new List<Vec>();
        for (int i = 0; i <= 24; i++)
        {
            double v = farV + ((1.02 - farV) * i / 24.0);
            path.Add(new Vec(pathAt(v) - widthAt(v), v));
        }

        for (int i = 24; i >= 0; i--)
        {
            double v = farV + ((1.02 - farV) * i / 24.0);
            path.Add(new Vec(pathAt(v) + widthAt(v), v));
        }

        canvas.FillPolygon(path, (pu, pv) =>
        {
            double depth = along(pv);
            double steps = Math.Log(Math.Max(0.004, pv - farV + 0.01)) * 7.0;
            // Across is scaled to ±1.5 at the edges. Wherever it is near a whole number, a joint
            // line is darkened, together with the thin lines where each step begins.
            double across = (pu - pathAt(pv)) / widthAt(pv) * 1.5;
            double course = ((steps - Math.Floor(steps)) < 0.08 || Math.Abs(across - Math.Round(across)) < 0.04)
                ? -0.35 : 0;
            double moss = scene.Noise.Fbm(pu * aspect * 40.0, pv * 40.0, 2) > 0.62 ? 1.0 : 0;
            return scene.Shade(stone.Lerp(p.Foliage, moss * 0.4),
                course + ((scene.Noise.Fbm(pu * aspect * 120.0, pv * 120.0, 2) - 0.5) * 0.3))
                .Lerp(p.Haze, (1 - depth) * 0.35);
        }, alpha: 1.0);

        var stage = new Stage(canvas, scene);
        stage.ReserveArea(PropKind.Path, (pu, pv) =>
            pv >= farV - 0.01 && Math.Abs(pu - pathAt(pv)) < widthAt(pv) * 1.15);

        // The torii where the path begins its climb.
        double gateHeight = 0.14 * Math.Max(0.85, scene.Scale);
        // The gate stands on the path's centre line just past its far end.
        double gateU = pathAt(farV + 0.01);
        stage.PlaceFixed(PropKind.Structure,
            Footprint.Round(gateU, farV + 0.01, 0.4 * gateHeight / aspect, aspect), (c, s)
                => Shrines.Torii(c, s, gateU, farV + 0.01, gateHeight, Lacquer(s)), shadow: null);

        // Stone lanterns paired down both sides of the path.
        var lanternStone = Tint.Field(scene, stone, 1.0);
        // t takes six values, 0.12 to 0.97, so there are six pairs of lanterns. Squaring t crowds
        // them toward the far end; t = 0.97 lands 0.988 of the way down.
        for (double t = 0.12; t < 1.0; t += 0.17)
        {
            double v = farV + ((1.02 - farV) * t * t * 1.05);
            double scale = stage.Floor.Scale(v);
            foreach (double side in new[] { -1.0, 1.0 })
            {
                // Lanterns stand 1.35 half-widths from the centre line, just outside the 1.15
                // reservation.
                double lu = pathAt(v) + (side * widthAt(v) * 1.35);
                double height = 0.22 * scale;
                stage.PlaceFixed(PropKind.Standing,
                    Footprint.Point(lu, v), (c, s) => Shrines.StoneLantern(c, s, lu, v, height, lanternStone),
                    shadow: null);
            }
        }

        // A single blossom tree beside the path.
        double treeSide = random.Chance(0.5) ? 1.0 : -1.0;
        double bv = farV + ((1.02 - farV) * random.Range(0.25, 0.4));
        // The tree stands 0.2 to 0.28 to one side of the path, clamped inside [0.05, 0.95].
        double bu = Math.Clamp(pathAt(bv) + (treeSide * random.Range(0.2, 0.28)), 0.05, 0.95);
        double bh = 0.45 * stage.Floor.Scale(bv);
        var pink = Blossom(scene, 0.9);
        stage.Place(PropKind.Standing,
            Footprint.Round(bu, bv, bh * 0.12 / aspect, aspect), (c, s) =>
                Flora.BlossomTree(c, s, bu, bv, bh, pink), shadow: null);

        // The pine woods, kept back from the path.
        Pines(stage, 22, 0.02, 0.95, (pu, pv) => (pv >= farV - 0.01
            && Math.Abs(pu - pathAt(pv)) < widthAt(pv) * 1.15)
            || Math.Abs(pu - pathAt(pv)) < widthAt(pv) * 1.9, shadow: false);
        stage.Paint();
    }

    private static void Pines(Stage stage, int count, double near0, double near1,
        Func<double, double, bool> keepClear = null, bool shadow = false)
    {
        var scene = stage.Scene;
        var random = scene.Random;
        for (int i = 0; i < count; i++)
        {
            // u may spill past both edges, so trees can be cut by the frame; ground is read at the
            // clamped u.
            double u = random.Range(-0.03, 1.03);
            double ground = scene.GroundV(Math.Clamp(u, 0, 1));
            // Depth is placed between near0 and near1 of the way from 0.01 below the ground line
            // down to v = 1.05.
            double v = ground + 0.01 + (random.Range(near0, near1) * (1.05 - ground));
            // Rejected draws are not retried, so fewer than count pines may appear, yet their
            // random values are still used up.
            if (keepClear != null && keepClear(u, v))
            {
                continue;
            }

            double scale = stage.Floor.Scale(v);
            double height = random.Range(0.4, 0.6) * scale;
            var needles = Pine(scene, Math.Clamp(scale * 1.4, 0, 1));

            stage.Place(PropKind.Standing,
                Footprint.Round(u, v, height * 0.08 / stage.Aspect, stage.Aspect), (c, s) =>
                    NorthernTrees.Conifer(c, s, u, v, height, needles), shadow ? ShadowCast.Soft : null);
        }
    }
}
