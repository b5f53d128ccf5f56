/*
 * Provides the pieces the Kingdom layouts share: a noisy grass hill, a winding dirt road, trees
 * and cottages. The hill and the road are painted straight onto the canvas when called. Trees are
 * handed to the given stage with a draw callback and a shadow, so they appear only when that stage
 * paints. Road also reserves its strip on the stage and returns its own centre-and-half-width
 * function, so a caller can follow the road after it is drawn.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Kingdom;

/// <summary>Shared pieces of the Kingdom pictures: the hill, houses, trees and the road up to them.</summary>
internal static class KingdomScenery
{
    /// <summary>The hill the buildings stand on: an arched top of grass, rounded across its width
    /// and ruffled with a little noise.</summary>
    public static void Hill(Canvas canvas, UniverseScene scene, double u, double baseV, double half, double height)
    {
        // The foot is set 0.03 further down the picture than baseV, and the arc height is raised
        // by the same 0.03.
        var outline = new List<Vec> { new(u - half, baseV + 0.03) };
        outline.AddRange(Shapes.ArcTop(u, baseV + 0.03, half, height + 0.03));
        var grass = scene.Palette.GroundTop;
        canvas.FillPolygon(outline, (pu, pv) =>
        {
            // The noise is stretched 30 across (scaled by aspect) and 60 down for fine streaks,
            // centred by the -0.5 and scaled by 0.4.
            var blades = (scene.Noise.Fbm(pu * canvas.Aspect * 30, pv * 60, 3) - 0.5) * 0.4;
            // Round brightens the middle of the hill against its sides; the small +0.05 lifts the
            // whole hill slightly.
            return scene.Shade(grass, scene.Round(pu, u, half) * 0.4 + blades + 0.05);
        });
    }

    /// <summary>
    /// The Kingdom road: a packed-dirt strip from the bottom edge up to the hill. The dirt is mixed
    /// from the ground and stone colours, with darker ruts and edges. The strip is reserved on the
    /// stage so props stand clear of it; the road's centre and half-width at a height are returned.
    /// </summary>
    public static Func<double, (double, double)> Road(Canvas canvas, UniverseScene scene, double center, double baseV, Stage stage)
    {
        var a = canvas.Aspect;
        // bend is how far the road swings sideways. On a coast its sign is forced to be positive
        // when the sea is on the left and negative otherwise, so the road swings away from the
        // water.
        var bend = scene.Random.Range(-0.12, 0.12);
        if (scene.Terrain == Terrain.Coast)
            bend = Math.Abs(bend) * (scene.Layout.SeaOnLeft ? 1 : -1);
        (double U, double Half) At(double v)
        {
            // t runs from 0 at baseV to 1 at the bottom edge. For example, at t = 0.5 the centre
            // is center + 1.15 × bend and the half-width is 0.018 + 0.25 × 0.07 = 0.0355. At t = 1
            // the sine vanishes, leaving center + 0.6 × bend and a half-width of 0.088.
            var t = Math.Clamp((v - baseV) / (1 - baseV), 0, 1);
            return (center + Math.Sin(t * Math.PI) * bend + t * t * bend * 0.6, 0.018 + t * t * 0.07);
        }

        var dirt = scene.Palette.GroundTop.Lerp(Swatches.Kingdom.RoadDirt, 0.6).Lerp(scene.Palette.Stone, 0.2);
        // 24 steps give 25 points down each side, plus the extra point at 1.01.
        var steps = 24;
        var left = new List<Vec>();
        var right = new List<Vec>();
        for (var k = 0; k <= steps; k++)
        {
            var v = baseV + (1 - baseV) * k / steps;
            var p = At(v);
            left.Add(new Vec(p.U - p.Half, v));
            right.Add(new Vec(p.U + p.Half, v));
            if (k == steps) // end the strip at the picture's own bottom edge, so nothing is cut off
            {
                left.Add(new Vec(p.U - p.Half, 1.01));
                right.Add(new Vec(p.U + p.Half, 1.01));
            }
        }

        // With the right edge reversed, left followed by right traces one closed loop: down one
        // side and back up the other.
        right.Reverse();

        canvas.FillPolygon(
        [
            ..left, ..right
        ], (pu, pv) =>
        {
            // The road darkens by up to 0.15 towards the viewer. edge is 0 on the centre line and
            // 1 at the rim, so its square darkens the sides by up to 0.5.
            var t = Math.Clamp((pv - baseV) / (1 - baseV), 0, 1);
            var p = At(pv);
            var edge = Math.Abs(pu - p.U) / p.Half;
            var ruts = (scene.Noise.Fbm(pu * a * 60, pv * 20, 3) - 0.5) * 0.5;
            return scene.Shade(dirt, 0.15 + ruts - edge * edge * 0.5 - t * 0.15);
        });

        // This test matches the painted strip, but only from 0.01 below baseV, so the first 0.01
        // of the road is not reserved.
        stage.ReserveArea(PropKind.Path, (u, v) =>
        {
            var p = At(v);
            return v >= baseV + 0.01 && Math.Abs(u - p.U) < p.Half;
        });
        // At clamps v like the painter does, so any height above baseV gives the top of the road.
        return At;
    }

    /// <summary>A few trees set back either side of the focus: a line of six smaller ones behind
    /// it, or four larger ones in front.</summary>
    public static void PlaceTrees(Stage stage, double center, double width, bool behind)
    {
        var scene = stage.Scene;
        var rng = scene.Random;
        var leaves = scene.Palette.Foliage;
        var count = behind ? 6 : 4;
        for (var i = 0; i < count; i++)
        {
            // Even indices go left of the focus and odd ones go right, so the trees alternate
            // sides.
            var left = i % 2 == 0;
            // Each offset is measured from the edge of the given width, not from the centre.
            var u = center + (left ? -1 : 1) * (width / 2 + rng.Range(0.02, behind ? 0.2 : 0.28));
            // Trees behind sit on the ground line or up to 0.015 below it. Trees in front sit 0.05
            // to 0.1 lower, nearer the viewer.
            var v = behind ? scene.GroundV(u) + rng.Range(0, 0.015) : scene.GroundV(u) + rng.Range(0.05, 0.1);
            var height = behind ? rng.Range(0.06, 0.09) : rng.Range(0.1, 0.14);
            // All four random draws come before the land test, so a skipped tree uses up the same
            // numbers as a placed one.
            var round = rng.Chance(0.6);
            if (!scene.IsLandAt(u, 0.02))
                continue;
            // The footprint radius is 7% of the tree height, divided by aspect.
            stage.Place(PropKind.Standing, Footprint.Round(u, v, height * 0.07 / stage.Aspect, stage.Aspect),
                (c, s) => Tree(c, s, u, v, height, leaves, round), TreeShadow);
        }
    }

    /// <summary>A round broadleaf tree, or a taller, darker conifer.</summary>
    private static void Tree(Canvas canvas, UniverseScene scene, double u, double v, double height, Rgb leaves,
        bool round)
    {
        // A conifer is drawn 1.2 times taller than a round tree and with leaves darkened by 0.15.
        if (round)
            Flora.RoundTree(canvas, scene, u, v, height, leaves);
        else
            NorthernTrees.Conifer(canvas, scene, u, v, height * 1.2, leaves.Darken(0.15));
    }

    /// <summary>The soft shadow under a tree.</summary>
    public static readonly ShadowCast TreeShadow = new(0.28);

    /// <summary>A small cottage with the given roof colour.</summary>
    public static void House(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb roof) =>
        Cottage.Paint(canvas, scene, u, baseV, size, roof);
}
