/*
 * Answers placement questions from the scene's ground line and horizon. Depth runs from the ground
 * line to the canvas bottom, scale shrinks linearly toward the horizon, and IsSolid checks for dry
 * floor. For Scale, a horizon at 0.4 and v 0.7 give 0.3 / 0.6 = 0.5, and v at the horizon falls
 * back to MinScale.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// The horizon and its scale law as queryable math, so placement can be checked before a pixel
/// is rendered.
/// </summary>
public sealed class PerspectiveFloor(UniverseScene scene)
{
    /// <summary>Smallest fraction of full scale, so far lines stay visible instead of collapsing.</summary>
    public const double MinScale = 0.12;

    /// <summary>The ground line's v at horizontal u.</summary>
    public double LineAt(double u) => scene.GroundV(Math.Clamp(u, 0, 1));

    /// <summary>0 on the ground line, 1 at the nearest floor line.</summary>
    public double Depth(double u, double v)
    {
        double line = LineAt(u);
        // Example: with the ground line at 0.6, v 0.8 gives 0.2 / 0.4 = 0.5. Points above the line
        // clamp to 0.
        return Math.Clamp((v - line) / (1 - line), 0, 1);
    }

    /// <summary>Full size at the nearest floor line, MinScale at the horizon.</summary>
    public double Scale(double v) => Math.Max(MinScale, (v - scene.HorizonV) / (1 - scene.HorizonV));

    /// <summary>How large a lateral move at v spans in units of its span at another horizontal.</summary>
    public double ScaleRelativeTo(double v, double referenceV) => Scale(v) / Scale(referenceV);

    /// <summary>True when (u, v) can rest on the floor: below its ground line and not water.</summary>
    public bool IsSolid(double u, double v) => u >= 0 && u <= 1 && v >= LineAt(u) && !scene.IsSea(u, v);
}
