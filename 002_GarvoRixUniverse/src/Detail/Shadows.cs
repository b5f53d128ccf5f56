/*
 * Works out how shadows fall from the scene's light and holds the shape helpers the detail
 * drawings share. FallFrom gives a unit direction, and ReachAt gives a length from how high the
 * light sits above the horizon. Stretch multiplies the two, while Strength and Under set how dark
 * a shadow lays. Shapes builds point lists, and ArcTop feeds Oval. Tube cuts a spine into lit
 * bands and returns its edges for outlining.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

public static class Shadows
{
    /// <summary>Furthest and nearest a shadow reaches.</summary>
    public const double LongestReach = 2.0;
    public const double ShortestReach = 0.5;

    /// <summary>Never quite upright when the light is overhead.</summary>
    public const double LeastDrop = 0.15;

    /// <summary>How far a behind light drags a shadow from straight down, and toward which side.</summary>
    public const double BehindSlant = 0.2;

    /// <summary>The direction things fall: away from the light when it is in view, else slanting to one side.</summary>
    public static (double X, double Y) Fall(UniverseScene scene, double aspect, double u, double v)
        => FallFrom(u, v, scene.Light, scene.SunInView, aspect);

    public static (double X, double Y) FallFrom(double u, double v, Vec light, bool sunInView, double aspect)
    {
        double across, drop;
        if (sunInView)
        {
            // Across is measured in V-sized units by multiplying by the aspect, so the direction
            // is not skewed on wide canvases.
            across = (u - light.U) * aspect;
            // Drop is at least a 0.15 slope of across, so a light below the point still gives a
            // shadow that leans down. Across 0.5 with the light 0.2 lower gives drop 0.075.
            drop = Math.Max(v - light.V, LeastDrop * Math.Abs(across));
            // A point straight at or above the light has no direction to normalise, so it falls
            // straight down instead of dividing by zero.
            if (across == 0 && drop <= 0)
                return (0, 1);
        }
        else
        {
            // With the sun out of view, shadows lean away from the light's half of the frame with
            // a small upward part. After normalising this is about (±0.98, -0.196).
            across = light.U < 0.5 ? 1 : -1;
            drop = -BehindSlant;
        }
        double length = Math.Sqrt(across * across + drop * drop);
        return (across / length, drop / length);
    }

    public static double Reach(UniverseScene scene)
        => ReachAt(scene.Light.V, scene.HorizonV);

    public static double ReachAt(double lightV, double horizonV)
    {
        // High is the share of the horizon's height the light sits above it, clamped to 0..1, and
        // horizonV of 0 or less counts as fully high. Horizon 0.6 with the light at 0.3 gives high
        // 0.5 and reach 2 - 1.5 × 0.5 = 1.25.
        double high = horizonV > 0 ? Math.Clamp((horizonV - lightV) / horizonV, 0, 1) : 1;
        return LongestReach - (LongestReach - ShortestReach) * high;
    }

    /// <summary>The shadow of a point of the landscape: the way the light leans things,
    /// and shorter the higher the light sits above the horizon.</summary>
    public static (double X, double Y) Stretch(UniverseScene scene, double aspect, double u, double v)
    {
        var (fallX, fallY) = Fall(scene, aspect, u, v);
        double reach = Reach(scene);
        return (fallX * reach, fallY * reach);
    }

    /// <summary>How dark a shadow lays: its own strength, thinner under a flat sky or no sky at all.</summary>
    public static double Strength(UniverseScene scene, double alpha)
    {
        // Overcast and night both thin shadows to 40% of the given alpha.
        bool flatLight = scene.IsOvercast || scene.IsNight;
        return flatLight ? alpha * 0.4 : alpha;
    }

    /// <summary>Pool of shade laying flat on the ground under a thing.</summary>
    public static void Under(Canvas canvas, UniverseScene scene, double u, double baseV,
        double halfWidth, double depth, double alpha)
    {
        canvas.FillEllipse(new Vec(u, baseV), halfWidth, depth, Rgb.Black, Strength(scene, alpha), 0.8);
    }
}

/// <summary>
/// Shapes shared by the detail drawings.
/// </summary>
internal static class Shapes
{
    /// <summary>A triangle standing on its base, its apex above.</summary>
    public static Vec[] Triangle(double u, double baseV, double width, double height) =>
        [new Vec(u - width / 2, baseV), new Vec(u + width / 2, baseV), new Vec(u, baseV - height)];

    /// <summary>A block standing on its base.</summary>
    public static void Block(Canvas canvas, double u, double baseV, double width, double height, Rgb color, double alpha = 1) =>
        canvas.FillRect(u - width / 2, baseV - height, u + width / 2, baseV, color, alpha);

    /// <summary>Half an oval's top edge, left to right.</summary>
    public static IEnumerable<Vec> ArcTop(double u, double v, double halfWidth, double height, int steps = 16)
    {
        for (int i = 0; i <= steps; i++)
        {
            // Angle runs from pi to 0, so points go from the left end over the top to the right
            // end. A negative height gives the bottom arc instead.
            double angle = double.Pi - double.Pi * i / steps;
            yield return new Vec(u + Math.Cos(angle) * halfWidth, v - Math.Sin(angle) * height);
        }
    }

    /// <summary>An oval around the given point.</summary>
    public static Vec[] Oval(double u, double v, double halfWidth, double halfHeight)
    {
        var points = new List<Vec>();
        points.AddRange(ArcTop(u, v, halfWidth, halfHeight, 12));
        // The bottom arc is reversed so the outline runs right to left and closes the loop. The
        // two end points each appear twice among the 26.
        points.AddRange(ArcTop(u, v, halfWidth, -halfHeight, 12).Reverse());
        return points.ToArray();
    }

    public static Vec[] Outline(IReadOnlyList<Vec> shape, double cu, double cv, double scale) =>
        shape.Select(point => new Vec(cu + (point.U - cu) * scale, cv + (point.V - cv) * scale)).ToArray();

    /// <summary>A shape scaled toward a point on its base line.</summary>
    public static Vec[] Inset(IReadOnlyList<Vec> shape, double cu, double baseV, double scale) =>
        shape.Select(point => new Vec(cu + (point.U - cu) * scale,
            baseV + (point.V - baseV) * scale)).ToArray();

    /// <summary>
    /// A strip along a spine, its width varying along it, shaded in bands across by how each band faces the light.
    /// Returns the strip's two edges.
    /// </summary>
    public static (Vec[] North, Vec[] South) Tube(Canvas canvas, UniverseScene scene,
        IReadOnlyList<Vec> spine, Func<double, double> width, Func<double, double, Rgb> color)
    {
        int n = spine.Count;
        double aspect = canvas.Aspect;
        var normals = new (double X, double Y)[n];
        for (int i = 0; i < n; i++)
        {
            // Tangents come from the neighbours on either side, with one-sided neighbours at the
            // two ends. The length floor stops repeated spine points from dividing by zero.
            var (p, q) = (spine[Math.Max(0, i - 1)], spine[Math.Min(n - 1, i + 1)]);
            double tangentX = (q.U - p.U) * aspect, tangentY = q.V - p.V;
            double length = Math.Max(1e-9, Math.Sqrt(tangentX * tangentX + tangentY * tangentY));
            normals[i] = (-tangentY / length, tangentX / length);
        }
        // Offsets from -1 to 1 cross the strip, scaled by half the width at fraction i/(n-1), so
        // the spine needs at least two points.
        Vec Edge(int i, double side) => new(
            spine[i].U + normals[i].X * side * width((double)i / (n - 1)) / 2 / aspect,
            spine[i].V + normals[i].Y * side * width((double)i / (n - 1)) / 2);

        double[] offsets = [-1, -0.6, -0.2, 0.2, 0.6, 1];
        for (int i = 0; i + 1 < n; i++)
        {
            double spanAt = (i + 0.5) / (n - 1);
            // Facing mixes how the normal turns toward LightSide with how it turns upward.
            double facing = -normals[i].X * scene.LightSide * 0.75
                + -normals[i].Y * 0.45;
            for (int band = 0; band + 1 < offsets.Length; band++)
            {
                double middle = (offsets[band] + offsets[band + 1]) / 2;
                // Band middles are -0.8, -0.4, 0, 0.4 and 0.8. The outer two lose 0.15 more to
                // round the edges. With facing 0.5, the 0.8 band gets 0.36 + 0.1 - 0.15 = 0.31.
                double tone = Math.Clamp(middle * facing * 0.9 + 0.1
                    - (Math.Abs(middle) > 0.7 ? 0.15 : 0), -1, 1);
                canvas.FillPolygon([
                    Edge(i, offsets[band]), Edge(i + 1, offsets[band]),
                    Edge(i + 1, offsets[band + 1]), Edge(i, offsets[band + 1])],
                    color(spanAt, tone));
            }
        }
        var north = Enumerable.Range(0, n).Select(i => Edge(i, 1)).ToArray();
        var south = Enumerable.Range(0, n).Select(i => Edge(i, -1)).ToArray();
        return (north, south);
    }
}
