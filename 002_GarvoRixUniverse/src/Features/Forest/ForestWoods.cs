/*
 * Paints rows of background trees, each row followed by a mist band, either straight onto the
 * canvas or as props and effects on a Stage. In each row the trees share one foliage colour, and
 * their count, height and depth below the horizon change with the row index. PlaceTree and
 * MistDepth let the staged variant sort trees and mist by depth, and PaintTree is the single
 * painter both paths use.
 */
namespace GarvoRix.Universe.Features.Forest;

using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

/// <summary>
/// The shared wood: rows of trees and mist behind the scene.
/// </summary>
internal static class ForestWoods
{
    /// <summary>Paints the wood's horizon rows: rows of trees (conifers or round
    /// crowns at random) and a mist band per row.</summary>
    /// <param name="canvas">Canvas to draw onto.</param>
    /// <param name="scene">Shared scene parameters.</param>
    /// <param name="rows">Number of tree rows.</param>
    /// <param name="stage">When set, the trees are placed on it as props and each
    /// row's mist is added as an effect at that row's depth; otherwise everything is
    /// painted directly.</param>
    public static void Background(Canvas canvas, UniverseScene scene, int rows, Stage? stage = null)
    {
        UniversePalette pal = scene.Palette;
        IRandomSource r = scene.Random;
        for (int row = 0; row < rows; row++)
        {
            // The front row is close and large; the far one recedes.
            Rgb foliage = pal.Foliage.Lerp(pal.Haze, 0.5 - row * 0.2);
            // Row 0 gets 16 trees and row 1 gets 12; the count reaches 0 at row 4, so rows from
            // there paint only mist.
            int count = 16 - row * 4;
            for (int i = 0; i < count; i++)
            {
                // Each tree is jittered within its own slot, and the slots span −0.05 to 1.05 so
                // trees can overhang both edges. For example, count 16, i = 0 and a jitter of 0.5
                // give u ≈ −0.016; the clamp below is used only for the land and ground lookups.
                double u = (i + r.Range(0, 1)) / count * 1.1 - 0.05;
                // Trees that fall on non-land (within a 0.02 margin) are skipped; the random draws
                // for that tree are then skipped too.
                if (!scene.IsLandAt(Math.Clamp(u, 0, 1), margin: 0.02)) continue;
                // Each later row sits 0.03 lower, plus up to 0.01 of jitter.
                double bv = scene.GroundV(Math.Clamp(u, 0, 1)) + row * 0.03 + r.Range(0, 0.01);
                // The height factor is 0.7 for row 0 and 1.0 for row 1.
                double th = r.Range(0.08, 0.13) * (0.7 + row * 0.3);
                bool conifer = r.Chance(0.5);
                if (stage == null)
                    PaintTree(canvas, scene, u, bv, th, conifer, foliage);
                else
                    PlaceTree(stage, u, bv, th, conifer, foliage);
            }
            // The mist lies 0.07 below the horizon plus 0.03 per row. When staged, MistDepth with
            // a step of 0.03 places it 0.005 deeper than mistV.
            double mistV = scene.HorizonV + 0.07 + row * 0.03;
            if (stage == null)
                Ambience.Mist(canvas, scene, mistV, 0.3);
            else
                stage.Effect(MistDepth(scene, row, 0.03), (c, s) => Ambience.Mist(c, s, mistV, 0.3));
        }
    }

    /// <summary>Paints one wood tree: a conifer or a round leafy tree.</summary>
    public static void PaintTree(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, bool conifer, Rgb leaves)
    {
        // Conifers are drawn 1.2 times taller and with foliage darkened by 0.1.
        if (conifer) NorthernTrees.Conifer(canvas, scene, u, baseV, height * 1.2, leaves.Darken(0.1));
        else Flora.RoundTree(canvas, scene, u, baseV, height, leaves);
    }

    /// <summary>Places a tree on the stage with a soft shadow and reports the
    /// reservation — false when there was no room for it.</summary>
    /// <param name="stage">Stage to register the prop on.</param>
    /// <param name="u">Horizontal position of the tree's trunk.</param>
    /// <param name="baseV">Vertical position of the tree's base (its floor).</param>
    /// <param name="height">Tree height; the reservation radius is derived from it.</param>
    /// <param name="conifer">True to paint a conifer rather than a leafy round tree.</param>
    /// <param name="leaves">Foliage colour, before lighting and shadow.</param>
    public static bool PlaceTree(Stage stage, double u, double baseV, double height,
        bool conifer, Rgb leaves)
        => stage.Place(PropKind.Standing, Footprint.Round(u, baseV, height * 0.07 / stage.Aspect, stage.Aspect),
            (c, s) => PaintTree(c, s, u, baseV, height, conifer, leaves), ShadowCast.Soft);

    /// <summary>Depth at which a row's mist is staged.</summary>
    /// <returns>Depth V half a row step below the row's base line.</returns>
    public static double MistDepth(UniverseScene scene, int row, double rowStep)
        => scene.HorizonV + 0.06 + row * rowStep + rowStep * 0.5;
}
