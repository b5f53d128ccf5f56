/*
 * Places two alien props on a shared stage so that later placement avoids them. A pool is painted
 * at once and only its area is reserved, while a bulb is registered as a standing prop whose
 * painting is handed to the stage as a callback.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Alien;

/// <summary>
/// Shared placement vocabulary for the alien world's settlements: the standing pool and the
/// held-light bulb plant, each registered on the stage so nothing grows through them.
/// </summary>
internal static class AlienStage
{
    /// <summary>
    /// A glowing pool whose ellipse is reserved on the stage as water, so nothing else is
    /// placed in it.
    /// </summary>
    public static void PlacePool(Canvas canvas, UniverseScene scene, Stage stage, double u, double v, double half)
    {
        Detail.Pools.GlowPool(canvas, scene, u, v, half);
        // The reserved ellipse is half wide and a quarter of that tall: with half = 0.1, a point
        // 0.05 to the side scores 0.25 and is inside.
        stage.ReserveArea(PropKind.Water, (pu, pv) => Math.Pow((pu - u) / half, 2) + Math.Pow((pv - v) / (half * 0.25), 2) < 1.0);
    }

    /// <summary>
    /// A held-light bulb planted on the stage — a registered standing prop, so nothing grows
    /// through it.
    /// </summary>
    public static void PlaceBulb(Stage stage, double u, double below, double height, bool shadow = false)
    {
        // u is clamped only for the ground lookup; the bulb is planted below the ground by the
        // given offset.
        var v = stage.Scene.GroundV(Math.Clamp(u, 0, 1)) + below;
        // The round footprint's radius is 15% of the height divided by the stage aspect; a shadow
        // is cast only on request.
        stage.Place(PropKind.Standing,
            Footprint.Round(u, v, height * 0.15 / stage.Aspect, stage.Aspect),
            (canvas, scene) => Detail.StrangeFlora.BulbPlant(canvas, scene, u, v, height),
            shadow ? new ShadowCast(0.22) : null);
    }
}
