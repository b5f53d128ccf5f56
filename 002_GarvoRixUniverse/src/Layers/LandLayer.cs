/*
 * Public entry points for ridges, ground and atmosphere, each forwarding unchanged to its painter;
 * the caller decides the order, and so which layer covers which.
 */
namespace GarvoRix.Universe.Layers;

/// <summary>The visible world below the horizon: textured ridges, textured ground, and the
/// atmospheric mass rising from the ridge.</summary>
public static class LandLayer
{
    public static void PaintRidges(Canvas canvas, UniverseScene scene) => RidgePainter.PaintRidges(canvas, scene);

    public static void PaintGround(Canvas canvas, UniverseScene scene) => GroundPainter.PaintGround(canvas, scene);

    public static void PaintAtmosphere(Canvas canvas, UniverseScene scene) => Atmosphere.PaintAtmosphere(canvas, scene);
}
