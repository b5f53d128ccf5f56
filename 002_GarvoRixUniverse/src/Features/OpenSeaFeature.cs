/*
 * Paints the open-sea picture by sending the scene's layout variant to one of five painters. The
 * four painters here each lay down the ocean with Shore.Ocean, build their subject on top of it,
 * and end by calling Gulls with the subject's horizontal position so any birds fly on the other
 * side. The fifth is delegated to LighthouseLayout. Every random choice comes from scene.Random in
 * a fixed sequence, so adding, removing or reordering a draw changes every picture for an existing
 * seed. Masks opened with BeginMask are always closed by EndMask and passed straight to
 * Shore.Reflect before the next mask begins.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Features.OpenSea;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
///     The open sea, in one of five layouts: a sandbar with its
///     palm, a rocky shore, an island citadel, a drowned city, or
///     a lighthouse.
/// </summary>
public sealed class OpenSeaFeature : IUniverseFeature
{
    /// <summary>The theme's identity and choices.</summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.OpenSea,
        () => new OpenSeaFeature(), new(0.57, 0.36, 0.08, 0.3, 0.93, 0.16))
    {
        LayoutTitles = ["The Sandbar", "The Rocky Shore", "The Dream Citadel", "The Drowned City", "The Lighthouse"],
        LayoutSubjects =
        [
            Subject.Tree, Subject.Shore, Subject.Castle,
            Subject.Town, Subject.Tower
        ],
        Ground = Ground.Water,
        Terrains = [(Terrain.Mountains, 1)],
        Ridges = [(RidgeStyle.Open, 1)],
        LowDuskSun = true,
        Scatter = GroundScatter.None,
        Foreground = ForegroundKind.None,
        Mossy = false
    };

    /// <inheritdoc />
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // The case numbers follow the order of LayoutTitles and LayoutSubjects: 0 is the sandbar,
        // 1 the rocky shore, 2 the citadel, 3 the drowned city and 4 the lighthouse; variant 0 and
        // any value outside 1–4 fall through to Sandbar.
        switch (scene.Layout.Variant)
        {
            case 1: RockyShore(canvas, scene); break;
            case 2: Citadel(canvas, scene); break;
            case 3: DrownedCity(canvas, scene); break;
            case 4: LighthouseLayout.Paint(canvas, scene); break;
            default: Sandbar(canvas, scene); break;
        }
    }

    /// <summary>
    ///     A few seabirds in the sky, on the side away from whatever
    ///     stands at <paramref name="avoidU" />.
    /// </summary>
    private static void Gulls(Canvas canvas, UniverseScene scene, double avoidU)
    {
        var rng = scene.Random;
        // The night test comes first and short-circuits, so a night scene makes no random draw
        // here; otherwise 40% of scenes get no birds.
        if (scene.IsNight || !rng.Chance(0.6)) return;
        // By day the bird colour is pulled 15% toward the sky top; at any other time the birds are
        // dark silhouettes taken from the sky top.
        var birdColour = scene.Recipe.Time == TimeOfDay.Day
            ? Swatches.Seabird.Lerp(scene.Palette.SkyTop, 0.15)
            : scene.Palette.SkyTop.Darken(0.55);
        // A subject left of centre (avoidU 0.3) sends the flock to u 0.62–0.85, and one at or
        // right of centre sends it to 0.15–0.38; vertically the flock sits between 0.12 and 0.25
        // above the horizon, so horizonV 0.55 gives 0.12–0.30.
        var centre = new Vec(
            avoidU < 0.5 ? rng.Range(0.62, 0.85) : rng.Range(0.15, 0.38),
            rng.Range(0.12, scene.HorizonV - 0.25));
        // rng.Next(4) gives 0–3, so a flock holds two to five birds.
        Creatures.Birds(canvas, scene, centre,
            2 + rng.Next(4), 0.06, rng.Range(0.008, 0.012), birdColour);
    }

    /// <summary>
    ///     A low sandbar with white sand, a palm leaning off it, and
    ///     flats of shallow water around it.
    /// </summary>
    private static void Sandbar(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var horizonV = scene.HorizonV;

        var deep = Tint.Field(scene, Swatches.OpenSea.DeepSea, 0.75);
        var edge = Tint.Field(scene, Swatches.OpenSea.Lagoon);
        var shallows = Tint.Field(scene, Swatches.OpenSea.Shallows);
        var sand = Tint.Desert(scene, Swatches.OpenSea.WhiteSand);
        (deep, edge) = Shore.UnderSky(scene, deep, edge);
        // Under cloud, the shallows blend 60% toward the lagoon edge and the sand goes halfway to
        // haze, which flattens the bright day contrast.
        if (scene.IsOvercast) { shallows = shallows.Lerp(edge, 0.6); sand = sand.Lerp(scene.Palette.Haze, 0.5); }

        // The ocean is painted first, so every bar, shadow and palm afterwards sits on top of it.
        Shore.Ocean(canvas, scene, horizonV, deep, edge, swell: 0.3, foam: 0.12);

        // A small wading bar off to one side, sometimes.
        if (rng.Chance(0.5))
        {
            // The wading bar goes near the left or right edge, each side being equally likely.
            var u = rng.Chance(0.5) ? rng.Range(0.08, 0.25) : rng.Range(0.75, 0.92);
            // Larger v is lower on the canvas, so this bar sits just 0.025–0.045 under the
            // horizon, far out.
            var cv = horizonV + rng.Range(0.025, 0.045);
            var h = rng.Range(0.03, 0.05);
            // The shallows are drawn before the sand so the sand covers their middle; they are 1.8
            // times as wide and about three times as tall (0.25 against 0.08 of h·aspect).
            Shore.Shallows(canvas, scene, u, cv, h * 1.8, h * aspect * 0.25, shallows);
            Shore.Sandbar(canvas, scene, u, cv, h, h * aspect * 0.08, sand);
        }

        // The main bar: wide, low, human-scale.
        var bu = Math.Clamp(scene.FocusU, 0.3, 0.7);
        // The main bar lies 0.14–0.2 below the horizon, much nearer than the wading bar.
        var bv = horizonV + rng.Range(0.14, 0.2);
        var halfU = rng.Range(0.15, 0.21) * scene.Scale;
        // The bar is a very flat shape: halfU 0.18 with aspect 1.5 and factor 0.08 gives halfV
        // 0.0216.
        var halfV = halfU * aspect * rng.Range(0.07, 0.09);
        // This halo of shallows, 1.7 times as wide and 3.4 times as tall as the bar, is the same
        // shape the water shadow is clipped to later.
        Shore.Shallows(canvas, scene, bu, bv, halfU * 1.7, halfV * 3.4, shallows);
        Shore.Sandbar(canvas, scene, bu, bv, halfU, halfV, sand);

        // The palm, a little off centre, standing on the bar.
        var side = rng.Chance(0.5) ? -1 : 1;
        // With bu 0.5, halfU 0.18, side −1 and factor 0.3, the palm stands at u 0.446.
        var palmU = bu + side * halfU * rng.Range(0.2, 0.5);
        var baseV = bv + halfV * 0.15;
        // The cap keeps the palm's top at least 0.12 below the canvas top: baseV 0.72 limits the
        // height to 0.60 whatever the scale.
        var palmHeight = Math.Min(rng.Range(0.42, 0.52) * scene.Scale, baseV - 0.12);
        // The lean always has the opposite sign to side, so the trunk leans back across the bar.
        var lean = -side * rng.Range(0.7, 1.1);

        if (!scene.IsOvercast) // no sun for the palm to fall against
        {
            var shadow = sand.Darken(0.35).Lerp(scene.Palette.SkyTop, 0.2);
            // The shadow is drawn in two passes that split at SandbarShape 0.75: a stronger one
            // (alpha 0.35) on the sand, and a faint one (0.14) on the water that is also held
            // inside the shallows halo (its shape below 0.6). The tone therefore changes where the
            // shadow crosses the sand's edge.
            PalmShadow(canvas, scene, palmU, baseV, palmHeight, lean, shadow, 0.35,
                (u, v) => Shore.SandbarShape(u, v, bu, bv, halfU, halfV) < 0.75);
            PalmShadow(canvas, scene, palmU, baseV, palmHeight, lean, shallows.Darken(0.4), 0.14,
                (u, v) => Shore.SandbarShape(u, v, bu, bv, halfU, halfV) >= 0.75 &&
                      Shore.SandbarShape(u, v, bu, bv, halfU * 1.7, halfV * 3.4) < 0.6);
        }

        // The palm is painted after its shadows so the trunk covers the shadow's base.
        JunglePlants.Palm(canvas, scene, palmU, baseV, palmHeight, lean);
        Gulls(canvas, scene, palmU);
    }

    /// <summary>
    ///     A lean shadow from the palm, falling away from the sun and
    ///     shortening as it rises.
    /// </summary>
    private static void PalmShadow(Canvas canvas, UniverseScene scene,
        double u, double baseV, double height, double lean, Rgb shadow, double alpha,
        Func<double, double, bool> where)
    {
        var aspect = canvas.Aspect;
        var (fallU, fallV) = Shadows.Fall(scene, aspect, u, baseV);
        // sun measures how far the light stands above the horizon as a fraction of the sky: 0 at
        // the horizon and 1 at the canvas top. With HorizonV 0.6 and Light.V 0.3 it is 0.5, giving
        // a reach of 0.55·height; a sun on the horizon gives 0.8·height.
        var sun = Math.Clamp((scene.HorizonV - scene.Light.V) / scene.HorizonV, 0, 1);
        var reach = height * (0.3 + 0.5 * (1 - sun));
        // The tip moves along the fall direction by reach, plus a sideways push from the lean
        // (sin(0.6π) is about 0.95); the vertical fall is cut to 20% so the shadow lies flat.
        // Horizontal terms are divided by aspect, as everywhere here, so that lengths match the
        // vertical ones.
        var tip = new Vec(
            u + fallU * reach / aspect + lean * height * 0.35 * Math.Sin(Math.PI * 0.6) / aspect,
            baseV + fallV * reach * 0.2);

        // The trunk shadow is a quad whose half-width is 3% of the height at the base and half
        // that at the tip.
        var thin = height * 0.03;
        // The colour callback returns null outside the region given by where, so those pixels are
        // left as they are.
        canvas.FillPolygon(new[]
            {
                new Vec(u - thin / aspect, baseV), new Vec(u + thin / aspect, baseV),
                new Vec(tip.U + thin * 0.5 / aspect, tip.V), new Vec(tip.U - thin * 0.5 / aspect, tip.V)
            },
            (pu, pv) => where(pu, pv) ? shadow : null, alpha);

        var spread = height * 0.3;
        var canopy = new Vec[40];
        for (var i = 0; i < canopy.Length; i++)
        {
            var angle = Math.Tau * i / canopy.Length;
            // |cos(6·angle)| peaks twelve times around the circle, so the canopy is a twelve-lobed
            // star whose radius runs from 0.55·spread (at angle π/12) to the full spread (at angle
            // 0).
            var r = spread * (0.55 + 0.45 * Math.Pow(Math.Abs(Math.Cos(angle * 6)), 0.6));
            // The canopy's vertical extent is squashed to 18% so it reads as lying on the ground.
            canopy[i] = new(tip.U + Math.Cos(angle) * r / aspect, tip.V + Math.Sin(angle) * r * 0.18);
        }

        canvas.FillPolygon(canopy, (pu, pv) => where(pu, pv) ? shadow : null, alpha);
    }

    /// <summary>
    ///     A rocky shore: far islands on the horizon, a broad crag at
    ///     the water's edge, cliffs at one side or both, and scattered
    ///     sea-stacks, with seabirds overhead.
    /// </summary>
    private static void RockyShore(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;
        var horizonV = scene.HorizonV;

        // Islands far out on the quiet water.
        var ridge = palette.FarRidge.Darken(0.25).Lerp(palette.Haze, 0.25);
        // Next(4) gives 0–3, so one to four islands.
        var islands = 1 + rng.Next(4);
        for (var i = 0; i < islands; i++)
        {
            var islandU = rng.Range(0.05, 0.95);
            var halfWidth = rng.Range(0.02, 0.09);
            var height = rng.Range(0.006, 0.018);
            // Each island takes its own noise offset, so the silhouettes differ.
            var seed = rng.Next(1000);
            // The outline starts and ends 0.001 below the horizon, so no gap shows between island
            // and sea.
            var bump = new List<Vec> { new(islandU - halfWidth, horizonV + 0.001) };
            for (var k = 0; k <= 16; k++)
            {
                var nx = k / 8.0 - 1;
                // k runs 0–16, so nx steps from −1 to 1 in eighths; the profile (1−nx²)^0.6 is
                // zero at the ends and 1 in the middle, and noise then varies it.
                var rise = Math.Pow(1 - nx * nx, 0.6) * (0.75 + scene.Noise.Fbm1D(k * 0.5 + seed, 2) * 0.5);
                bump.Add(new(islandU + nx * halfWidth, horizonV - height * rise));
            }

            bump.Add(new(islandU + halfWidth, horizonV + 0.001));
            canvas.FillPolygon(bump, ridge);
        }

        var (nearTop, nearBottom) = Shore.SeaColours(scene);
        Shore.Ocean(canvas, scene, horizonV, nearTop, nearBottom,
            swell: 0.2, foam: 0.4);

        var rock = Tint.Field(scene, Swatches.OpenSea.ShoreRock).Lerp(palette.Stone, 0.2);

        var u = Math.Clamp(scene.FocusU, 0.3, 0.7);
        var baseV = horizonV + rng.Range(0.08, 0.12);
        var halfU = rng.Range(0.38, 0.5) * scene.Scale;
        var halfV = rng.Range(0.22, 0.3) * scene.Scale;

        // The surf where the water meets the rock, then the main crag.
        Shore.SilkWater(canvas, scene, baseV + 0.03, rng.Range(0.35, 0.65),
            (_, v) => v > horizonV);
        Rocks.Crag(canvas, scene, u, baseV, halfU, halfV, rock,
            (a, v) => v > horizonV, rng.Next(int.MaxValue));

        // All the lesser rocks go on one stage; the main crag reserves
        // its ground first, so nothing scattered lands on it.
        var floor = new Stage(canvas, scene,
            (x, y) => x >= 0 && x <= 1 && y > horizonV + 0.02);
        floor.Reserve(PropKind.Structure, new Footprint(u, baseV, halfU / 2 / aspect, 0.02, 0.02));
        // overhangs 0 keeps only the left cliff, 1 keeps only the right one, and 2 or 3 keep both,
        // so half of all scenes have cliffs on both sides.
        var overhangs = rng.Next(4);
        var sides = new[] { -1.0, 1.0 };
        foreach (var side in sides)
        {
            if (side < 0 && overhangs == 1) continue; // this side stays open
            if (side > 0 && overhangs == 0) continue;
            var edge = side < 0 ? rng.Range(0.02, 0.1) : rng.Range(0.9, 0.98);
            // bigV is 1.06–1.12, below the canvas bottom, so only the cliff's upper part shows.
            var bigV = rng.Range(1.06, 1.12);
            var bigWidth = rng.Range(0.5, 0.65);
            var bigHeight = rng.Range(0.3, 0.38);
            // The seed is drawn now, not inside the lambda, because the lambda only runs when
            // floor.Paint is called; drawing there would shift the random sequence.
            var bigSeed = rng.Next(int.MaxValue);
            floor.PlaceFixed(PropKind.Standing, Footprint.Round(edge, bigV, bigWidth / 2 / aspect, aspect),
                (c2, s2) => Rocks.Crag(c2, s2, edge, bigV, bigWidth, bigHeight, rock,
                    (a, v) => v > horizonV, bigSeed));
            // The inner rock sits 0.16–0.24 in from its cliff, toward the middle.
            var inner = edge - side * rng.Range(0.16, 0.24);
            var innerV = rng.Range(0.86, 0.93);
            var innerWidth = rng.Range(0.26, 0.36);
            var innerHeight = rng.Range(0.1, 0.15);
            var innerSeed = rng.Next(int.MaxValue);
            floor.Place(PropKind.Standing, Footprint.Round(inner, innerV, innerWidth / 2 / aspect, aspect),
                (c2, s2) => Rocks.Crag(c2, s2, inner, innerV, innerWidth, innerHeight, rock,
                    (a, v) => v > horizonV, innerSeed));
        }

        // Three to six stacks.
        var stacks = 3 + rng.Next(4);
        for (var i = 0; i < stacks; i++)
        {
            var stackU = rng.Range(0.05, 0.95);
            // Raising the draw to 1.4 favours distant spots: with horizonV 0.5 the range is
            // 0.53–0.95, and a draw of 0.5 lands at about 0.69.
            var stackV = horizonV + 0.03 + Math.Pow(rng.NextDouble(), 1.4) * (0.95 - horizonV - 0.03);
            // floor.Floor.Scale shrinks stacks with distance, in the same way as their footprints.
            var size = rng.Range(0.05, 0.09) * floor.Floor.Scale(stackV);
            floor.Place(PropKind.Standing,
                Footprint.Round(stackU, stackV, size * 0.6 / aspect, aspect),
                (c2, s2) =>
                {
                    Rocks.Boulder(c2, s2, stackU, stackV, size, rock, moss: false);
                    // a pale line at its foot
                    c2.FillRect(stackU - size * 0.55 / aspect, stackV - 0.002,
                        stackU + size * 0.55 / aspect, stackV + 0.002,
                        Rgb.White.Lerp(s2.Palette.SkyHorizon, 0.4), 0.5);
                });
        }

        // Nothing placed on the stage appears until this call.
        floor.Paint();
        Gulls(canvas, scene, u);
    }

    /// <summary>
    ///     A little island on quiet, misty water: a low hill crowned
    ///     with towers, domes and bushes, and pearls that glow when
    ///     the lights are on, all reflected in the water below.
    /// </summary>
    private static void Citadel(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var horizonV = scene.HorizonV;
        var palette = scene.Palette;

        var horizon = palette.SkyHorizon.Lerp(palette.Haze, 0.3);
        var hazeTone = Tint.Field(scene, Swatches.OpenSea.CitadelWater);
        (horizon, hazeTone) = Shore.UnderSky(scene, horizon, hazeTone);

        // A low swell and heavy foam give the still, pale water of this scene.
        Shore.Ocean(canvas, scene, horizonV, horizon, hazeTone,
            swell: 0.06, foam: 0.6);
        // One band of mist sits on the horizon; a second is laid at the island's waterline at the
        // end.
        Ambience.Mist(canvas, scene, horizonV + 0.004, 0.3);

        var u = Math.Clamp(scene.FocusU, 0.32, 0.68);
        // The scale never falls below 0.9, so the island keeps its size in small-scale scenes.
        var s = Math.Max(0.9, scene.Scale);
        var waterV = horizonV + rng.Range(0.1, 0.14);
        var half = rng.Range(0.19, 0.24) * s;

        // The palette: a lit tone, a shadow tone and a deep tone from
        // one of a few hue triads, then rock and green.
        double[][] triads = [[0.45, 0.02, 0.47], [0.95, 0.47, 0.47], [0.12, 0.97, 0.5], [0.75, 0.08, 0.45]];
        // Each triad gives the hues for lit, shadow and deep, passed in that order as the first
        // argument of FromHsv.
        var triad = triads[rng.Next(triads.Length)];
        Rgb Colour(double hue, double saturation, double value)
            => Tint.Field(scene, Rgb.FromHsv(hue, saturation, value));
        var lit = Colour(triad[0], 0.18, 0.9);
        var shadow = Colour(triad[1], 0.45, 0.85);
        var deep = Colour(triad[2], 0.35, 0.75);
        var rock = Tint.Field(scene, Swatches.OpenSea.CitadelRock);
        var green = Tint.Field(scene, palette.Foliage.Lerp(Swatches.OpenSea.CitadelGreen, 0.5));
        var seed = rng.Next(1000);

        // Ridge(x) for x in −1..1 is a dome that stands 0.05·s above waterV at x = 0 and falls to
        // waterV at x = ±1, roughened by noise; outside ±1 the dome term is zero.
        double Ridge(double x)
            => waterV - Math.Pow(Math.Max(0, 1 - x * x), 0.35) * 0.05 * s
                      - (scene.Noise.Fbm1D(x * 6 + seed, 2) - 0.5) * 0.012 * s;

        // There are 41 ridge points with x stepping by 0.05; the ends go 0.002 below the water so
        // the hill meets it without a gap.
        var hill = new List<Vec> { new(u - half, waterV + 0.002) };
        for (var i = 0; i <= 40; i++)
        {
            var x = i / 20.0 - 1;
            hill.Add(new(u + x * half, Ridge(x)));
        }

        hill.Add(new(u + half, waterV + 0.002));

        // Everything on the hill goes into one mask, to be reflected
        // in the water below.
        canvas.BeginMask();
        // Two or three tall towers go in before the hill, so the hill painted afterwards covers
        // their feet.
        var towers = 2 + rng.Next(2);
        for (var i = 0; i < towers; i++)
        {
            var x = rng.Range(-0.35, 0.35);
            var height = rng.Range(0.24, 0.32) * s;
            var width = rng.Range(0.030, 0.042) * s;
            Castles.RoundTower(canvas, scene, u + x * half,
                Ridge(x) + 0.004, width, height, lit, shadow, double.MaxValue);
        }

        canvas.FillPolygon(hill, (pu, pv) =>
        {
            var dither = (scene.Noise.Fbm(pu * aspect * 40, pv * 60, 3) - 0.5) * 0.6;
            // The shade brightens across the width from the Round term and darkens toward the
            // water: 0 at the hilltop (pv = waterV − 0.05) and −0.2 at the waterline.
            return scene.Shade(rock, dither + scene.Round(pu, u, half) * 0.3
                                            - (pv - waterV + 0.05) * 4);
        });

        // One or two shorter towers stand on each flank at |x| 0.4–0.8, drawn after the hill so
        // they stand in front of it.
        foreach (var side in new[] { -1.0, 1.0 })
            for (var i = 1 + rng.Next(2); i > 0; i--)
            {
                var x = side * rng.Range(0.4, 0.8);
                var height = rng.Range(0.1, 0.17) * s;
                var width = rng.Range(0.024, 0.032) * s;
                Castles.RoundTower(canvas, scene, u + x * half,
                    Ridge(x) + 0.004, width, height, lit, shadow, double.MaxValue);
            }

        var domes = 2 + rng.Next(2);
        for (var i = 0; i < domes; i++)
        {
            // Domes are spread over evenly spaced slots: with two domes the first falls between x
            // −0.41 and −0.14 and the second between 0.14 and 0.41, so they never bunch together.
            var x = -0.55 + 1.1 * (i + rng.Range(0.25, 0.75)) / domes;
            Classical.Dome(canvas, scene, u + x * half,
                Ridge(x) + 0.006, rng.Range(0.035, 0.05) * s,
                rng.Range(0.07, 0.1) * s, lit, deep);
        }

        for (var i = 0; i < 9; i++)
        {
            var x = rng.Range(-0.95, 0.95);
            Flora.Bush(canvas, scene, u + x * half, Ridge(x) + 0.008,
                rng.Range(0.020, 0.035) * s, green);
        }

        // There are four pearls, lit from above by the (at.V − pv) term; they glow only when the
        // scene's lights are on.
        var pearl = Tint.Field(scene, Swatches.OpenSea.Pearl);
        for (var i = 0; i < 4; i++)
        {
            var x = rng.Range(-0.85, 0.85);
            var at = new Vec(u + x * half, Ridge(x) - 0.006);
            canvas.FillCircle(at, 0.007 * s, (pu, pv) => scene.Shade(pearl,
                scene.Round(pu, at.U, 0.007 * s / aspect) * 0.6 + (at.V - pv) * 40));
            if (scene.LightsOn) canvas.AddGlow(at, 0.025 * s, pearl, 0.3);
        }

        // EndMask takes everything drawn since BeginMask and reflects it about waterV at strength
        // 0.8, but only below the horizon.
        Shore.Reflect(canvas, scene, canvas.EndMask(), waterV, 0.8, (_, v) => v > horizonV);

        // This mist is laid after the reflection, so it softens the seam between the island and
        // its mirror image.
        Ambience.Mist(canvas, scene, waterV - 0.004, 0.25);
        Gulls(canvas, scene, u);
    }

    /// <summary>
    ///     An old city settling into the sea: house-fronts and towers
    ///     on the skyline, a row of colonnades, a domed pavilion just
    ///     off centre, and a rotunda near at hand — all above their
    ///     own reflections.
    /// </summary>
    private static void DrownedCity(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;
        var horizonV = scene.HorizonV;

        var stone = palette.Stone.Lerp(Swatches.OpenSea.DrownedStone, 0.45);
        var copper = Swatches.OpenSea.WeatheredCopper.Lerp(palette.Stone, 0.2);

        // The skyline ruins are blended 60% into haze so they read as far away.
        var ruins = stone.Lerp(palette.Haze, 0.6);
        var ruinsV = horizonV + 0.01;
        // The loop starts just left of 0 and keeps going past 1.03 with gaps of 0.025–0.06, so the
        // skyline spans the full width; ruinsV is 0.01 under the horizon and the ocean is painted
        // afterwards.
        for (var u = rng.Range(-0.03, 0.02); u < 1.03; u += rng.Range(0.025, 0.06))
        {
            var halfWidth = rng.Range(0.012, 0.03);
            var height = rng.Range(0.012, 0.035);
            var tone = scene.Shade(ruins, rng.Range(-0.2, 0.15));
            canvas.FillRect(u - halfWidth, ruinsV - height, u + halfWidth, ruinsV, tone);
            // Next(3) picks one of three outcomes; a 2 leaves a plain block.
            switch (rng.Next(3))
            {
                case 0: // an arched house-front
                    canvas.FillPolygon([.. Shapes.ArcTop(u, ruinsV - height,
                        halfWidth * 0.7, halfWidth * aspect * 0.8, 10)], tone);
                    break;
                case 1: // with a chimney or a campanile
                    // The chimney is half the block's width and rises 0.015–0.03 above it.
                    canvas.FillRect(
                        u - halfWidth * 0.25,
                        ruinsV - height - rng.Range(0.015, 0.03),
                        u + halfWidth * 0.25, ruinsV - height,
                        tone);
                    break;
            }
        }

        var (seaTop, seaBottom) = Shore.SeaColours(scene);
        Shore.Ocean(canvas, scene, horizonV, seaTop, seaBottom,
            swell: 0.3, foam: 0.45);
        Ambience.Mist(canvas, scene, horizonV + 0.006, 0.35);

        var reflectionV = horizonV + rng.Range(0.045, 0.06);
        var columned = stone.Lerp(palette.Haze, 0.3);
        var focus = scene.FocusU;
        var scale = scene.Scale;
        // pavilionHalf is the pavilion's half-width, and it also sets the gap kept clear for it.
        var pavilionHalf = rng.Range(0.11, 0.14) * scale;
        // A row of colonnades, leaving the middle bare for the pavilion.
        for (var u = rng.Range(0.02, 0.08); u < 1;
             u += rng.Range(0.13, 0.2))
        {
            // With pavilionHalf 0.12, no colonnade centre falls within 0.096 of the focus.
            if (Math.Abs(u - focus) < pavilionHalf * 0.8) continue;
            var height = rng.Range(0.03, 0.045);
            var halfWidth = rng.Range(0.035, 0.05);
            // Each colonnade gets its own mask, so it is reflected about its own base line.
            canvas.BeginMask();
            // Colonnade returns the top edge it reached, which is where the optional dome is
            // seated.
            var top = Classical.Colonnade(canvas, scene, u, reflectionV,
                halfWidth, height, 5, columned);
            if (rng.Chance(0.6))
                Classical.Dome(canvas, scene, u, top, halfWidth * 0.45,
                    rng.Range(0.04, 0.06), columned, copper);
            Shore.Reflect(canvas, scene, canvas.EndMask(), reflectionV, 0.6,
                (_, v) => v > horizonV);
        }

        // The pavilion stands 0.11–0.15 under the horizon, nearer than the colonnades at
        // 0.045–0.06.
        var pavilionV = horizonV + rng.Range(0.11, 0.15);
        var pavilionHeight = rng.Range(0.09, 0.11) * scale;

        // The pavilion takes the clear ground in the middle.
        canvas.BeginMask();
        // The plinth reaches 1.06·pavilionHalf each side and is 0.012 tall, and the colonnade stands
        // on its top.
        Classical.Step(canvas, scene, focus - pavilionHalf * 1.06, focus + pavilionHalf * 1.06,
            pavilionV - 0.012, pavilionV, stone);
        var crown = Classical.Colonnade(canvas, scene, focus,
            pavilionV - 0.012, pavilionHalf, pavilionHeight, 8, stone);
        // Two small domes sit at ±0.78·pavilionHalf, and a large central dome of 0.42·pavilionHalf is
        // drawn after them.
        foreach (var side in new[] { -1.0, 1.0 })
            Classical.Dome(canvas, scene, focus + side * pavilionHalf * 0.78, crown,
                pavilionHalf * 0.14, 0.05 * scale, stone, copper);
        Classical.Dome(canvas, scene, focus, crown, pavilionHalf * 0.42,
            rng.Range(0.15, 0.19) * scale, stone, copper);
        Shore.Reflect(canvas, scene, canvas.EndMask(), pavilionV, 0.65, (_, v) => v > horizonV);

        // A rotunda on steps near at hand, on the side away from the
        // pavilion.
        var rotundaU = focus < 0.5
            ? rng.Range(0.84, 0.92) : rng.Range(0.08, 0.16);
        // rotundaU is 0.84–0.92 when the focus lies left of centre and 0.08–0.16 otherwise; the
        // rotunda stands low, at 0.86–0.92.
        var rotundaV = rng.Range(0.86, 0.92);
        var rotundaHalf = rng.Range(0.07, 0.09);
        canvas.BeginMask();
        // Two stacked steps, each 0.014 tall, with the lower one wider (1.15 against 1.05 of
        // rotundaHalf); the rotunda rests on the upper one at rotundaV − 0.028.
        Classical.Step(canvas, scene, rotundaU - rotundaHalf * 1.15,
            rotundaU + rotundaHalf * 1.15, rotundaV - 0.014, rotundaV, stone);
        Classical.Step(canvas, scene, rotundaU - rotundaHalf * 1.05,
            rotundaU + rotundaHalf * 1.05, rotundaV - 0.028,
            rotundaV - 0.014, stone);
        Classical.Rotunda(canvas, scene, rotundaU, rotundaV - 0.028, rotundaHalf,
            rng.Range(0.34, 0.4), stone, copper);
        Shore.Reflect(canvas, scene, canvas.EndMask(), rotundaV, 0.6,
            (_, v) => v > horizonV);

        // With the focus at 0.4 the rotunda goes right of 0.84 and the gulls to 0.62–0.85, so the
        // birds fly above the rotunda's side.
        Gulls(canvas, scene, focus);
    }
}
