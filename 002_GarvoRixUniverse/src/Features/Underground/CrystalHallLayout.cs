/*
 * Paints a crystal cavern. It draws the rock ceiling and a randomly placed pool straight onto the
 * canvas, then sets up a Stage to hold the props. The pool's area is reserved on the stage before
 * any prop is placed. Stalagmites and crystal clusters are then offered to the stage, and nothing
 * reaches the canvas until stage.Paint runs. Every position and size comes from the scene's shared
 * random source, in call order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// A crystal cavern: a rock ceiling, a pool, stalagmites and tinted crystal clusters placed around it.
/// </summary>
internal static class CrystalHallLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        UniversePalette palette = scene.Palette;
        IRandomSource r = scene.Random;
        Rgb rock = palette.Stone.Darken(0.55);

        UndergroundScenery.Ceiling(canvas, scene, rock);

        double poolU = r.Range(0.25, 0.75);
        double poolV = r.Range(0.8, 0.88);
        double poolHalf = r.Range(0.15, 0.25);
        Pools.CavePool(canvas, scene, poolU, poolV, poolHalf);

        var stage = new Stage(canvas, scene);

        // Nothing is placed in the pool.
        stage.ReserveArea(PropKind.Water, (pu, pv) => UndergroundScenery.InPool(pu, pv, poolU, poolV, poolHalf));

        // Stalagmites are placed before clusters, so they take their spots first.
        ScatterStalagmites(stage, r, rock);
        ScatterClusters(stage, palette.Accent, r);
        stage.Paint();
    }

    private static void ScatterStalagmites(Stage stage, IRandomSource r, Rgb rock)
    {
        // There are always ten stalagmite attempts, each at a random u. Each sits up to 0.08 below
        // the ground line, and its two size ranges are passed on unchanged.
        for (int i = 0; i < 10; i++)
        {
            double u = r.Range(0, 1.0);
            UndergroundScenery.PlaceStalagmite(stage, u, stage.Scene.GroundV(u) + r.Range(0, 0.08),
                r.Range(0.012, 0.03), r.Range(0.07, 0.2), rock.Lighten(0.08), fixedSpot: false);
        }
    }

    private static void ScatterClusters(Stage stage, Rgb accent, IRandomSource r)
    {
        // This places between four and seven clusters.
        int count = 4 + r.Next(4);
        for (int i = 0; i < count; i++)
        {
            // Each cluster blends 30% of the way from the accent colour towards a saturated colour
            // of random hue. The clusters share a palette tone but differ from one another.
            Rgb tint = accent.Lerp(Rgb.FromHsv(r.NextDouble(), 0.7, 1.0), 0.3);
            double scale = r.Range(0.8, 1.3);
            // Each cluster gets up to five random spots. It stops at the first spot PlaceCluster
            // accepts, and it is dropped if all five fail.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                double u = r.Range(0.05, 0.95);
                if (UndergroundScenery.PlaceCluster(stage, u, stage.Scene.GroundV(u) + r.Range(0.02, 0.18), tint,
                        scale, fixedSpot: false))
                {
                    break;
                }
            }
        }
    }
}
