/*
 * Paints the temple scene in two staged passes that share the shrine's u, base and height. Paint
 * picks those values. PaintShrine paints the tree line, queues the shrine, a fainter far tower and
 * three canopy rows on one stage, paints it, then adds mist. PaintPool then paints the still
 * water, reserves it on a second stage, scatters undergrowth clear of the water and the shrine's
 * landing, and ends with light beams.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Jungle;

/// <summary>
/// Overgrown Temple: a moss-covered, ruin-grade temple-shrine in a jungle clearing over its own still
/// pool, a smaller hazy tower off to one side, tree lines behind, falling light. Built from the shared
/// jungle vocabulary.
/// </summary>
internal static class OvergrownTempleLayout
{
    /// <summary>Places the overgrown temple shrine.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        // Keeps the shrine in the middle 40% of the width.
        var u = Math.Clamp(scene.FocusU, 0.3, 0.7);
        var floorV = scene.GroundV(u);
        // The base sits 0.06–0.09 below the ground line at u.
        var baseV = floorV + r.Range(0.06, 0.09);
        // The height is capped so the top stays 0.1 below the upper edge. With baseV 0.6, scale
        // 1.5 and a draw of 0.4, 0.6 is cut to 0.5.
        var height = Math.Min(r.Range(0.38, 0.46) * scene.Scale, baseV - 0.1);
        var stone = JungleScenery.Stone(scene);
        PaintShrine(canvas, scene, u, baseV, height, stone);
        PaintPool(canvas, scene, u, baseV, height);
    }

    /// <summary>
    /// The ruined shrine: the tree line first, then the shrine, the far tower and the canopy rows
    /// through the stage's place pipeline, then the mist.
    /// </summary>
    private static void PaintShrine(Canvas canvas, UniverseScene scene, double u,
        double baseV, double height, Rgb stone)
    {
        var aspect = canvas.Aspect;
        JungleScenery.TreeLine(canvas, scene, 0.4);
        var stage = new Stage(canvas, scene);
        stage.PlaceFixed(PropKind.Structure,
            new Footprint(u, baseV, 0.42 * height / aspect, 0.04, height * 0.04),
            (c, s) => Temples.Sanctum(c, s, u, baseV, height, stone, JungleScenery.Leaves(s, 1.0), 0.7));
        PlaceFarTower(stage, scene, u, height, stone);
        JungleScenery.Canopy(stage, scene, rows: 3); // backdrop band
        stage.Paint();
        // The mist lies just above the base, over the queued props that have now been painted.
        Ambience.Mist(canvas, scene, baseV - height * 0.08, strength: 0.22);
    }

    /// <summary>The tower off to one side, in the distance: small and hazy-faded.</summary>
    private static void PlaceFarTower(Stage stage, UniverseScene scene, double u,
        double height, Rgb stone)
    {
        var r = scene.Random;
        // The far tower goes to the other half of the picture from the shrine.
        var side = u < 0.5 ? 1.0 : -1.0;
        var farU = Math.Clamp(u + side * r.Range(0.26, 0.36), 0.08, 0.92);
        var farV = scene.GroundV(farU) + 0.012;
        var farHeight = height * r.Range(0.4, 0.5);
        // The far stone is faded 45% towards the haze.
        var farStone = stone.Lerp(scene.Palette.Haze, 0.45);
        stage.PlaceFixed(PropKind.Structure,
            new Footprint(farU, farV, 0.42 * farHeight / stage.Aspect, 0.01, 0),
            (c, s) => Temples.Sanctum(c, s, farU, farV, farHeight, farStone, JungleScenery.Leaves(s, 0.45), 0.9));
    }

    /// <summary>
    /// The pool below the shrine: still water under the landing, undergrowth rimming it, surface beams.
    /// The pool footprint (`inPool`, with its flexed banks) is reserved as WATER area and the two
    /// closures shared so the undergrowth carpet leaves the pool alone.
    /// </summary>
    private static void PaintPool(Canvas canvas, UniverseScene scene, double u,
        double baseV, double height)
    {
        var aspect = canvas.Aspect;
        // The same half-width as the shrine footprint, used below to keep its steps clear.
        var half = 0.42 * height / aspect;
        // The water line lies just below the shrine base.
        var waterV = baseV + height * 0.05 + scene.Random.Range(0.012, 0.025);
        var bottomV = scene.Random.Range(0.9, 0.96);
        var poolU = u + scene.Random.Range(-0.06, 0.06);
        var poolHalf = scene.Random.Range(0.2, 0.28);
        var seed = scene.Random.Next(1000);
        bool inPool(double pu, double pv)
        {
            // t runs from −1 at the water line to 1 at the bottom.
            var t = (pv - waterV) / (bottomV - waterV) * 2 - 1;
            // An elliptical profile, widest halfway down (t = 0) and zero at both ends, scaled by
            // a 0.85–1.15 noise factor.
            var halfPool = poolHalf * Math.Sqrt(Math.Max(0, 1 - t * t))
                * (0.85 + scene.Noise.Fbm1D(pv * 40 + seed, 2) * 0.3);
            // Adding (t + 1) * 0.08 widens the pool by up to 0.16 at the bottom.
            return pv >= waterV && pv <= bottomV && Math.Abs(pu - poolU) < halfPool + (t + 1) * 0.08;
        }
        Pools.StillWater(canvas, scene, waterV, inPool);
        var stage = new Stage(canvas, scene);
        stage.ReserveArea(PropKind.Water, inPool);
        bool clear(double pu, double pv) => inPool(pu, pv)
            || Math.Abs(pu - u) < half * 0.4 && pv < waterV + 0.02; // shrine steps + landing
        JungleScenery.Undergrowth(stage, scene, 80, baseV + 0.02, clear);
        stage.Paint();
        // The beams span from 0 to the pool's bottom.
        Ambience.Beams(canvas, scene, 3 + scene.Random.Next(3), 0, bottomV);
    }
}
