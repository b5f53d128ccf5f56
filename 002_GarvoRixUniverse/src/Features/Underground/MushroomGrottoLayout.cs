/*
 * Paints the grotto in three steps. All fourteen cap positions are drawn into specs before any
 * staging call. The caps and two crystal clusters are then staged together and painted. Sixty
 * spore glows are added last, over everything.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// The mushroom grotto. Glowing caps are scattered across the floor at different
/// depths, larger the nearer they stand. A couple of crystal clusters grow among
/// them, and spores drift through the air as faint motes of light.
/// </summary>
internal static class MushroomGrottoLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;
        var rock = palette.Stone.Darken(0.55);

        UndergroundScenery.Ceiling(canvas, scene, rock);
        var specs = new List<(double u, double v, double size)>();
        for (var i = 0; i < 14; i++)
        {
            var u = random.Range(0.02, 0.98);
            var depth = random.NextDouble();
            var v = scene.GroundV(u) + depth * 0.3;
            // Depth pushes a cap up to 0.3 below the ground line and grows it quadratically. Depth
            // 0.5 gives size 0.09 and depth 1 gives 0.24, so most caps stay small.
            specs.Add((u, v, 0.04 + depth * depth * 0.2));
        }

        var stage = new Stage(canvas, scene);

        // glowing caps placed in the groundplane
        foreach (var (u0, v0, size) in specs)
        {
            stage.PlaceFixed(PropKind.Standing, Footprint.Round(u0, v0, size * 0.45 / canvas.Aspect, canvas.Aspect),
                (c, s) => Fungi.GlowCap(c, s, u0, v0, size));
        }

        for (var i = 0; i < 2; i++)
        {
            var u = random.Range(0.05, 0.95);
            UndergroundScenery.PlaceCluster(stage, u, scene.GroundV(u) + random.Range(0.02, 0.1),
                palette.Accent, random.Range(0.5, 0.8), false);
        }

        stage.Paint();

        // The spores come after stage.Paint, so they lie over the caps.
        for (var i = 0; i < 60; i++)
        {
            var spore = new Vec(random.NextDouble(), random.Range(0.2, 0.95));
            canvas.AddGlow(spore, 0.01, palette.Accent.Lighten(0.4), 0.35);
        }
    }
}
