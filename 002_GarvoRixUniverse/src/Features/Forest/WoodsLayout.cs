/*
 * Paints a wood as four rows of trees from far to near on one stage, with a mist effect slotted in
 * behind every row but the nearest. Toadstools and ferns are staged in front, the stage paints
 * everything in depth order, and light shafts and motes go over the finished picture.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Forest;

/// <summary>
/// A wood in rows of trees. The farther rows are paler toward the haze, and mist lies between the rows.
/// Toadstools and ferns stand in front, with light shafts and motes over all.
/// </summary>
internal static class WoodsLayout
{
    private const int Rows = 4;
    private const double RowStep = 0.045; // the rows step down the picture by this much, so each row is distinguishable

    /// <summary>Paints the wood onto <paramref name="canvas"/>.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        Stage stage = new(canvas, scene);
        // One choice per picture sets the chance that each tree is a conifer.
        double coniferShare = scene.Random.Chance(0.5) ? 0.8 : 0.25; // a mostly coniferous or a mostly broadleaf wood
        for (int row = 0; row < Rows; row++)
        {
            TreeRow(stage, scene, row, coniferShare);
        }
        Toadstools(stage, scene);
        Ferns(stage, scene);
        stage.Paint();

        Ambience.LightShafts(canvas, scene);
        Ambience.Motes(canvas, scene);
    }

    private static void TreeRow(Stage stage, UniverseScene scene, int row, double coniferShare)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        double depth = row / (double)(Rows - 1);
        // The farther rows are lerped further toward the haze; the nearer ones keep their own colour.
        Rgb foliage = p.Foliage.Lerp(p.Haze, 0.55 * (1 - depth));
        Rgb leaves = foliage.Darken(depth * 0.1);
        // There are 16, 13, 10 and 7 trees from far to near.
        int trees = 16 - row * 3;
        for (int i = 0; i < trees; i++)
        {
            // Each tree sits at a random point in its own equal slot, and the slots span −0.05 to
            // 1.05.
            double u = (i + r.Range(0.0, 1.0)) / trees * 1.1 - 0.05; // a little beyond either edge, for continuity
            double v = scene.GroundV(Math.Clamp(u, 0.0, 1.0)) + row * RowStep + r.Range(0.0, 0.012);
            // Heights are scaled from ×0.55 in the farthest row up to ×1.3 in the nearest.
            double height = r.Range(0.13, 0.2) * (0.55 + depth * 0.75);
            if (!scene.IsLandAt(Math.Clamp(u, 0.0, 1.0), 0.02)) continue;
            height *= scene.Scale;
            bool conifer = r.Chance(coniferShare);
            ForestWoods.PlaceTree(stage, u, v, conifer ? height * 1.25 / 1.2 : height, conifer, leaves);
        }

        // A thin mist after each row but the nearest.
        if (row >= Rows - 1) return;
        // The mist steps down with the rows and thins from 0.35 to 0.27 to 0.19. Its stage depth
        // places it between the row it follows and the next.
        double mistV = scene.HorizonV + 0.07 + row * RowStep;
        double strength = 0.35 - row * 0.08;
        stage.Effect(ForestWoods.MistDepth(scene, row, RowStep),
            (canvas, s) => Ambience.Mist(canvas, s, mistV, strength));
    }

    private static void Toadstools(Stage stage, UniverseScene scene)
    {
        IRandomSource r = scene.Random;
        int count = 2 + r.Next(3);
        for (int i = 0; i < count; i++)
        {
            double u = r.Chance(0.5) ? r.Range(0.05, 0.3) : r.Range(0.7, 0.95);
            double v = r.Range(0.86, 0.95);
            double height = r.Range(0.05, 0.09) * stage.Floor.ScaleRelativeTo(v, 0.9);
            stage.Place(PropKind.Standing,
                Footprint.Round(u, v, height * 0.42 / stage.Aspect, stage.Aspect),
                (canvas, s) => Fungi.Toadstool(canvas, s, u, v, height),
                new ShadowCast(0.24));
        }
    }

    private static void Ferns(Stage stage, UniverseScene scene)
    {
        IRandomSource r = scene.Random;
        int count = 5;
        for (int i = 0; i < count; i++)
        {
            double u = r.Range(0.0, 1.0);
            double v = r.Range(0.82, 0.97);
            double height = r.Range(0.04, 0.07) * stage.Floor.ScaleRelativeTo(v, 0.9);
            Rgb fern = scene.Palette.Foliage.Lighten(0.05);
            stage.Place(PropKind.Cover,
                Footprint.Round(u, v, height / stage.Aspect, stage.Aspect),
                (canvas, s) => GroundPlants.Fern(canvas, s, u, v, height, fern));
        }
    }
}
