/*
 * Paints the lake cavern in three passes. First the far-shore crystals are staged and painted.
 * Then the lake is drawn below shoreV, with WaterBlur.Build handed the canvas only after those
 * crystals are on it. Last, the stalagmites and toadstools are placed on a second stage and
 * painted over the water. All three passes read the one scene.Random in a fixed order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// The hidden lake cavern. Crystal clusters stand along the far shore. Below them
/// a still lake mirrors the cavern with a blurred, rippled reflection. Stalagmites
/// and glowing toadstools stand in front of it along the near edge.
/// </summary>
internal static class LakeCavernLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;
        var rock = palette.Stone.Darken(0.55);

        UndergroundScenery.Ceiling(canvas, scene, rock);
        // The shore sits 0.05 below the horizon; the crystals stand along it and the water starts
        // from it.
        var shoreV = scene.HorizonV + 0.05;

        // the far shore: crystal clusters standing in their own groundplane
        var farShore = new Stage(canvas, scene);
        ShoreCrystals(farShore, palette.Accent, random, shoreV);
        farShore.Paint();

        // 0.93 is the lake's near edge at the centre of the frame.
        MirrorLake(canvas, scene, shoreV, 0.93);

        var foreground = new Stage(canvas, scene);
        WallStalagmites(foreground, random, rock, shoreV);
        GlowToadstools(foreground, canvas.Aspect, random);
        foreground.Paint();
    }

    private static void ShoreCrystals(Stage shore, Rgb accent, IRandomSource random, double shoreV)
    {
        var groups = 2 + random.Next(2);
        for (var g = 0; g < groups; g++)
        {
            CrystalGroup(shore, accent, random, g, groups, shoreV);
        }
    }

    private static void CrystalGroup(Stage shore, Rgb accent, IRandomSource random, int group, int groups, double shoreV)
    {
        var span = 0.7;
        // Each group gets its own slot, 0.7/groups wide, across 0.15 to 0.85, and lands in the
        // slot's middle half. For example, with two groups, group 1 and a draw of 0.5 give u =
        // 0.15 + 1.5 / 2 × 0.7 = 0.675.
        var u = 0.15 + (group + random.Range(0.25, 0.75)) / groups * span;
        var hue = accent.Lerp(Rgb.FromHsv(random.NextDouble(), 0.7, 1), 0.3);
        var count = 1 + random.Next(3);
        for (var i = 0; i < count; i++)
        {
            var cu = Math.Clamp(u + random.Range(-0.06, 0.06), 0.05, 0.95);
            // Each later crystal in a group sits 0.004 lower, so a group steps slightly toward the
            // viewer.
            var cv = shoreV + random.Range(-0.02, 0.006) + i * 0.004;
            UndergroundScenery.PlaceCluster(shore, cu, cv, hue, random.Range(0.5, 1.1), true);
        }
    }

    private static void WallStalagmites(Stage near, IRandomSource random, Rgb rock, double shoreV)
    {
        for (var i = 0; i < 6; i++)
        {
            var u = random.Chance(0.5) ? random.Range(0.0, 0.18) : random.Range(0.82, 1.0);
            UndergroundScenery.PlaceStalagmite(near, u, shoreV + random.Range(0.0, 0.1), random.Range(0.015, 0.03),
                random.Range(0.08, 0.2), rock.Lighten(0.08), true);
        }
    }

    private static void GlowToadstools(Stage near, double aspect, IRandomSource random)
    {
        for (var i = 0; i < 4; i++)
        {
            var u = random.Chance(0.5) ? random.Range(0.04, 0.3) : random.Range(0.7, 0.96);
            var v = random.Range(0.95, 0.99);
            var size = random.Range(0.03, 0.06);
            // The footprint radius is 0.45 of the cap size, divided by aspect. u, v and size are
            // locals of each iteration, so every lambda keeps its own values.
            near.Place(PropKind.Standing, Footprint.Round(u, v, size * 0.45 / aspect, aspect),
                (c, s) => Fungi.GlowCap(c, s, u, v, size));
        }
    }

    private static void MirrorLake(Canvas canvas, UniverseScene scene, double shoreV, double nearV)
    {
        var tint = scene.Palette.SkyTop.Darken(0.4).Lerp(scene.Palette.Accent, 0.15);
        var aspect = canvas.Aspect;
        var width = canvas.Width;
        var height = canvas.Height;
        var mirror = WaterBlur.Build(canvas, shoreV);

        var shoreRow = (int)(shoreV * height);
        canvas.Shade((u, v, _) =>
        {
            // the lake's near edge curves back toward the sides
            var edge = nearV - Math.Pow(Math.Abs(u - 0.5) * 2, 4) * 0.08;
            // The near edge bulges back by a quartic: 0.93 at u = 0.5, 0.925 at u = 0.25 and 0.85
            // at either side. Points outside the band from shoreV to the edge get null.
            return v >= shoreV && v <= edge ? Water(u, v, edge) : null;
        });
        return;

        Rgb Water(double u, double v, double edge)
        {
            var depth = v - shoreV;
            var sway = (scene.Noise.Fbm(u * aspect * 10, v * 180, 2) - 0.5) * 0.016;
            // The reflection row counts down from the shore, so row 0 is the shoreline, and it is
            // clamped at zero just above it. sway shifts the sample sideways by a noise-driven
            // offset, which makes the image waver.
            var refl = WaterBlur.Sample(mirror, width, u, Math.Max(0, (int)(v * height) - shoreRow), sway)
                .Darken(0.45);
            // The mirror fades into the tint with depth: 0.4 at the shore, 0.46 at depth 0.05, and
            // the full tint only at depth 0.5.
            var shade = refl.Lerp(tint, 0.4 + depth * 1.2);
            var ripple = scene.Noise.Fbm(u * aspect * 6 + 40, v * 260, 2);
            // Noise above 0.64 lightens the water by 0.12 and noise below 0.36 darkens it by 0.12;
            // the middle band is left as it is.
            if (ripple > 0.64)
            {
                shade = shade.Lighten(0.12);
            }
            else if (ripple < 0.36)
            {
                shade = shade.Darken(0.12);
            }

            // A bright rim marks the first 0.002 below the shore and the last 0.003 before the
            // near edge.
            return depth < 0.002 || edge - v < 0.003 ? shade.Lighten(0.25) : shade;
        }
    }
}
