/*
 * Paints the pyramid scene in one staged pass. Paint picks the centre, base and height, then
 * shades the tree line directly. The pyramid, two canopy rows, foot trees, steles, a disc and
 * undergrowth are queued on one stage and painted together. After that come mist, lianas from
 * whichever steles were actually placed to the pyramid's flanks, and beams. The half-width
 * computed here is shared by the footprint, the foot trees and the liana anchors.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Jungle;

/// <summary>
/// The Green Pyramid: a broad tiered step-pyramid with steles and a carved disc at the foot, grown over
/// out of a jungle floor band - tall trees at its base, undergrowth, mist and lianas reaching its flanks.
/// </summary>
internal static class PyramidLayout
{
    /// <summary>Places the jungle-rotted step-pyramid in its floor band.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var u = Math.Clamp(scene.FocusU, 0.3, 0.7);
        var baseV = scene.GroundV(u) + r.Range(0.05, 0.08);
        // The height is capped at baseV − 0.1, so the apex stays 0.1 below the top edge.
        var height = Math.Min(r.Range(0.4, 0.48) * scene.Scale, baseV - 0.1);
        // The half-width scales with height and is divided by aspect to read as a screen u span.
        var half = 0.72 * height / aspect;
        var stone = JungleScenery.Stone(scene);
        JungleScenery.TreeLine(canvas, scene, 0.4);
        var stage = new Stage(canvas, scene);
        stage.PlaceFixed(PropKind.Structure,
            new Footprint(u, baseV, half, 0.06, 0),
            (c, s) => Temples.StepPyramid(c, s, u, baseV, height, stone, JungleScenery.Leaves(s, 1.0), tiers: 8));
        // No clear predicate is passed, so the canopy rows are queued without a pyramid exclusion
        // of their own.
        JungleScenery.Canopy(stage, scene, rows: 2);
        PlantFootTrees(stage, scene, u, baseV, half);
        var steles = PlaceApproach(stage, scene, u, stone);
        // Keeps a strip in front of the pyramid open, 0.13 * height / aspect either side of the
        // centre and above baseV + 0.1.
        JungleScenery.Undergrowth(stage, scene, 50, baseV + 0.04,
            (pu, pv) => Math.Abs(pu - u) < 0.13 * height / aspect && pv < baseV + 0.1);
        stage.Paint();
        Ambience.Mist(canvas, scene, baseV - 0.01, strength: 0.3);
        // The lianas come after stage.Paint, so they lie over the stones and trees.
        HangLianas(canvas, scene, steles, u, baseV, half, height);
        Ambience.Beams(canvas, scene, 2 + r.Next(3), 0, baseV + 0.05);
    }

    /// <summary>Tall trees planted at the foot, either side of the build, so it reads as jungle-grown.</summary>
    private static void PlantFootTrees(Stage stage, UniverseScene scene, double u, double baseV, double half)
    {
        var r = scene.Random;
        var aspect = stage.Aspect;
        var count = 3 + r.Next(3);
        for (var k = 0; k < count; k++)
        {
            // Each tree falls 0.75–1.4 half-widths out, on a random side. With half 0.2 and a draw
            // of 1.0 it sits at u ± 0.2.
            var tu = u + (r.Chance(0.5) ? -1 : 1) * half * r.Range(0.75, 1.4);
            var tv = baseV + r.Range(0.01, 0.06);
            var th = r.Range(0.26, 0.36) * scene.Scale;
            Rgb leaves = JungleScenery.Leaves(scene, 0.85);
            stage.Place(PropKind.Standing,
                Footprint.Round(tu, tv, th * 0.05 / aspect, aspect),
                (c, s) => JunglePlants.JungleTree(c, s, tu, tv, th, leaves));
        }
    }

    /// <summary>
    /// The approach: a stele either side of the centre and a carved disc in front, off to one side.
    /// Returns the tops of the steles that were placed, for the lianas.
    /// </summary>
    private static List<Vec> PlaceApproach(Stage stage, UniverseScene scene, double u, Rgb stone)
    {
        var r = scene.Random;
        var aspect = stage.Aspect;
        var steleTops = new List<Vec>();
        foreach (var side in new[] { -1.0, 1.0 })
        {
            // The steles stay within 0.05 of the edges.
            var su = Math.Clamp(u + side * r.Range(0.26, 0.36), 0.05, 0.95);
            var sv = r.Range(0.8, 0.88);
            // The stele height follows the floor scale at its own v, relative to the scene.
            var sh = r.Range(0.16, 0.22) * stage.Floor.Scale(sv);
            var top = r.Chance(0.5) ? Monuments.SteleTop.Rounded : Monuments.SteleTop.Pointed;
            // Place returns whether the prop was accepted, and only accepted steles get a liana.
            if (stage.Place(PropKind.Structure,
                    Footprint.Round(su, sv, sh * 0.2 / aspect, aspect),
                    (c, s) => Monuments.Stele(c, s, su, sv, sh, stone, top)))
                steleTops.Add(new Vec(su, sv - sh * 0.9));
        }
        // The disc's side is chosen independently of the steles.
        var du = u + (r.Chance(0.5) ? -1 : 1) * r.Range(0.16, 0.22);
        var dv = r.Range(0.86, 0.92);
        var radius = r.Range(0.06, 0.08) * stage.Floor.ScaleRelativeTo(dv, 0.9);
        stage.Place(PropKind.Structure,
            Footprint.Round(du, dv, radius * 0.8 / aspect, aspect),
            (c, s) => Monuments.CarvedDisc(c, s, du, dv, radius, stone));
        return steleTops;
    }

    /// <summary>Lianas from the stele tops to the pyramid's flanks at different heights.</summary>
    private static void HangLianas(Canvas canvas, UniverseScene scene, List<Vec> steleTops,
        double u, double baseV, double half, double height)
    {
        var r = scene.Random;
        foreach (var top in steleTops)
        {
            // Each liana runs to the flank on its stele's side.
            var side = top.U < u ? -1.0 : 1.0;
            // The anchor lies 45–60% of the half-width out from the centre and 25–45% of the
            // height above the base.
            var anchor = new Vec(u + side * half * r.Range(0.45, 0.6), baseV - height * r.Range(0.25, 0.45));
            JunglePlants.Liana(canvas, scene, top, anchor, r.Range(0.04, 0.08), JungleScenery.Leaves(scene, 1.0));
        }
    }
}
