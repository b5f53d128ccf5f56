/*
 * Paints a jungle river that starts as a thin point just below the ground line at the focus and
 * widens toward the bottom of the canvas. Centre and Half give the river's centre and half-width
 * at each depth v, and InRiver tests a point against them with a noisy edge. The far canopy, the
 * bridge with its two anchor trees, and the water and mist are painted directly. A Stage then
 * takes the bank trees, the stele and the undergrowth, and it reserves the water and the anchor
 * trees' feet first. Every random value comes from the shared scene.Random in a fixed call order,
 * so reordering the steps changes what each draw yields.
 */
namespace GarvoRix.Universe.Features.Jungle;

using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

/// <summary>
/// Bridge over a tongue of still water that comes down toward the viewer.
/// The far jungle and the bridge with its two anchor trees are painted directly;
/// the bank trees, the stele and the undergrowth go through the shared Stage.
/// </summary>
internal sealed class RiverLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _focus, _startV, _phase, _swing;
    private readonly int _seed;

    private RiverLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        // Centre returns exactly _focus at the river's start (p = 0), so clamping keeps the
        // river's source in the middle band of the width.
        _focus = Math.Clamp(scene.FocusU, 0.3, 0.7);
        // The river begins just below the ground at the focus; Half there is only 0.008, giving
        // the thin far end.
        _startV = scene.GroundV(_focus) + 0.005;
        // The phase and swing set the sine meander in Centre; _seed shifts the edge noise in
        // InRiver for each scene.
        _phase = _r.Range(0, 2 * Math.PI);
        _swing = _r.Range(0.06, 0.12);
        _seed = _r.Next(1000);
    }

    /// <summary>Paints the far jungle, a vine bridge between two trees, a still tongue
    /// of water receding from the viewer, trees and a stele on the banks.</summary>
    /// <param name="canvas">Canvas to draw onto.</param>
    /// <param name="scene">Shared scene parameters.</param>
    public static void Paint(Canvas canvas, UniverseScene scene)
        => new RiverLayout(canvas, scene).Paint();

    private void Paint()
    {
        double a = _canvas.Aspect;
        PaintFarJungle();
        (double bridgeV, double leftU, double rightU, double rightV) = PaintBridge();
        PaintRiver();

        var stage = new Stage(_canvas, _scene);
        // InRiver marks the water as a reserved area, so props placed later on this stage are kept
        // off the river.
        stage.ReserveArea(PropKind.Water, InRiver);
        // The bridge's anchor trees keep their ground.
        stage.Reserve(PropKind.Standing, Footprint.Round(leftU, bridgeV, 0.02, a));
        stage.Reserve(PropKind.Standing, Footprint.Round(rightU, rightV, 0.02, a));
        PlantBankTrees(stage, bridgeV);
        PlaceStele(stage);
        // The undergrowth starts 0.03 below the river's source and uses InRiver as its area test.
        JungleScenery.Undergrowth(stage, _scene, 50, _startV + 0.03, InRiver);
        stage.Paint();

        // The beams are drawn after stage.Paint, so they lie over every staged prop.
        Ambience.Beams(_canvas, _scene, 2 + _r.Next(3), 0, _startV + 0.1);
    }

    private void PaintFarJungle()
    {
        JungleScenery.TreeLine(_canvas, _scene, 0.4);
        var stage = new Stage(_canvas, _scene);
        // The predicate is true within 0.03 of either bank, following the river's bends.
        JungleScenery.Canopy(stage, _scene, 2,
            (u, v) => Math.Abs(u - Centre(v)) < Half(v) + 0.03);
        stage.Paint();
    }

    private (double V, double LeftU, double RightU, double RightV) PaintBridge()
    {
        double a = _canvas.Aspect;
        // The bridge sits 30–38% of the way from the river's start to the bottom; for example,
        // _startV 0.5 and a draw of 0.34 give v = 0.67.
        double v = _startV + (1 - _startV) * _r.Range(0.3, 0.38);
        // The cap keeps the anchor tree's top (v − h) at least 0.04 below the top edge.
        double h = Math.Min(_r.Range(0.42, 0.5) * _scene.Scale, v - 0.04);
        // Each anchor tree stands 0.03 outside the bank at the bridge's depth.
        double lU = Centre(v) - Half(v) - 0.03;
        double rU = Centre(v) + Half(v) + 0.03;
        Rgb leaves = JungleScenery.Leaves(_scene, 0.95);
        // The deck hangs from a point 28–36% of the tree's height above its base.
        double sag = v - h * _r.Range(0.28, 0.36);
        // The right tree's base is jittered slightly off v; it is returned as RightV.
        double rightV = v + _r.Range(-0.008, 0.008);

        JunglePlants.JungleTree(_canvas, _scene, lU, v, h, leaves);
        JunglePlants.JungleTree(_canvas, _scene, rU, rightV, h * _r.Range(0.9, 1.05), leaves);
        Bridges.Hanging(_canvas, _scene, new Vec(lU, sag), new Vec(rU, sag + _r.Range(-0.01, 0.01)),
            (rU - lU) * a * _r.Range(0.07, 0.11), leaves);

        return (v, lU, rU, rightV);
    }

    private void PaintRiver()
    {
        Pools.StillWater(_canvas, _scene, _startV, InRiver);
        Ambience.Mist(_canvas, _scene, _startV + 0.01, 0.35);
    }

    private void PlantBankTrees(Stage stage, double bridgeV)
    {
        double a = stage.Aspect;
        Rgb leaves = JungleScenery.Leaves(_scene, 1);
        for (int i = 0; i < 3; i++)
        {
            // Bank trees stand between 0.06 below the bridge and 0.92.
            double tv = _r.Range(bridgeV + 0.06, 0.92);
            double side = _r.Chance(0.5) ? -1 : 1;
            // Each tree is placed 0.12–0.3 beyond its bank, on a side picked at random.
            double tu = Centre(tv) + side * (Half(tv) + _r.Range(0.12, 0.3));
            // The floor scale shrinks trees that stand farther back; the cap of tv − 0.05 keeps
            // the top on the canvas.
            double th = Math.Min(_r.Range(0.45, 0.6) * stage.Floor.ScaleRelativeTo(tv, 0.85), tv - 0.05);
            // The footprint radius is 5% of the tree's height, corrected by the aspect ratio.
            stage.Place(PropKind.Standing, Footprint.Round(tu, tv, th * 0.05 / a, a),
                (c, s) => JunglePlants.JungleTree(c, s, tu, tv, th, leaves));
        }
    }

    private void PlaceStele(Stage stage)
    {
        // On one bank, just beside the water.
        double a = stage.Aspect;
        double sv = _r.Range(0.74, 0.84);
        double side = _r.Chance(0.5) ? -1 : 1;
        double sh = _r.Range(0.12, 0.16) * stage.Floor.ScaleRelativeTo(sv, 0.8);
        // The stele stands just beyond the bank (1.08 × Half), pushed out further in proportion to
        // its height and by a 0.015 margin.
        double su = Centre(sv) + side * (Half(sv) * 1.08 + sh * 0.17 * 1.3 / a + 0.015);
        Rgb stone = JungleScenery.Stone(_scene);
        stage.PlaceFixed(PropKind.Standing, Footprint.Round(su, sv, sh * 0.2 / a, a),
            (c, s) => Monuments.Stele(c, s, su, sv, sh, stone, Monuments.SteleTop.Pointed));
    }

    private double Centre(double v)
    {
        // p is the normalised depth: 0 at the river's start and 1 at the bottom edge, clamped.
        double p = Math.Clamp((v - _startV) / (1 - _startV), 0, 1);
        // The centre drifts linearly from _focus to 0.5 at the bottom, and the meander's amplitude
        // grows with p. For example, p = 1, _phase = 0 and _swing = 0.1 give 0.5 + sin(1.6π)·0.1 ≈
        // 0.405.
        return _focus + (0.5 - _focus) * p + (Math.Sin(p * Math.PI * 1.6 + _phase) * _swing) * p;
    }

    private double Half(double v)
        => 0.008 + Math.Pow(Math.Clamp((v - _startV) / (1 - _startV), 0, 1), 1.2) * 0.3;

    private bool InRiver(double u, double v)
        => v >= _startV && Math.Abs(u - Centre(v)) < Half(v) * (0.92 + _scene.Noise.Fbm1D(v * 30 + _seed, 2) * 0.16);
}
