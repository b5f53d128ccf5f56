/*
 * Draws the glow as a set of outlines, each 1 px further out than the last. Each outline is a
 * polyline of points about 3 px apart. Every point is coloured by a sine pulse shared by all
 * layers plus a comet term that peaks at the moving head and decays behind it. Time alone drives
 * the result and nothing is stored, so the caller passes a steadily increasing time each frame.
 * Outer layers are fainter.
 */
using System.Collections.Generic;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The layered glow frame of the main-menu LOAD card,
/// restated in pixels: four offset layers each the window outline, pulsing
/// together, and a comet of divergent light — white at its head — circling
/// every layer in step.
/// </summary>
public static class GlowFrame
{
    const float PointSpacing = 3;
    const double PulseSeconds = 4.8;
    const double LapSeconds = 6.4;
    const float TailLength = 90;

    /// <summary>
    /// <paramref name="box"/> is the core frame; the layers sit 2.5…5.5 px
    /// outside it, the innermost adjoining the frame.
    /// <paramref name="heads"/> leads that many evenly spaced comets.
    /// </summary>
    public static void Draw(CanvasItem canvas, Rect2 box, Color accent, double time,
        int layers = 4, int heads = 1)
    {
        // Pulse swings between 0.15 and 0.65 over a 4.8 s cycle.
        var pulse = 0.4f + 0.25f * Mathf.Sin((float)(time / PulseSeconds * Mathf.Tau));
        for (var layer = 0; layer < layers; layer++)
        {
            // With four layers the alphas run 0.7, 0.525, 0.35 and 0.175 from the innermost
            // outward.
            var alpha = 0.7f * (layers - layer) / layers;
            var outline = box.Grow(2.5f + layer);
            var points = Perimeter(outline);
            var path = 2 * (outline.Size.X + outline.Size.Y);
            // The head sits at the same fraction of every layer's own perimeter, which keeps the
            // comets in step across layers.
            var head = (float)(time / LapSeconds % 1) * path;
            var colors = new Color[points.Length];
            var distanceAlong = 0f;
            for (var index = 0; index < points.Length; index++)
            {
                // Arc length along the polyline from the top-left, measured clockwise in the same
                // way as head.
                if (index > 0) distanceAlong += points[index].DistanceTo(points[index - 1]);
                // head - distanceAlong, wrapped to the spacing between heads, is the distance
                // behind the nearest head.
                // spark is 1 at a head, about 0.37 when 30 px behind, and near 0 just ahead of it.
                var spark = Mathf.Exp(-Mathf.PosMod(head - distanceAlong, path / heads) / 30);
                var opacity = alpha * Mathf.Clamp(pulse + spark, 0, 1);
                // A head point is mixed halfway toward white.
                colors[index] = new Color(accent.Lerp(Colors.White, 0.5f * spark), opacity);
            }
            canvas.DrawPolylineColors(points, colors, 1, antialiased: false);
        }
    }

    /// <summary>The clockwise outline from the top-left, spaced finely.</summary>
    static Vector2[] Perimeter(Rect2 rect)
    {
        var topLeft = rect.Position;
        var topRight = new Vector2(rect.End.X, rect.Position.Y);
        var bottomRight = rect.End;
        var bottomLeft = new Vector2(rect.Position.X, rect.End.Y);
        var points = new List<Vector2>();
        foreach (var (start, end) in new[] { (topLeft, topRight), (topRight, bottomRight),
            (bottomRight, bottomLeft), (bottomLeft, topLeft) })
        {
            // Ceiling keeps points at most 3 px apart, so a 10 px side gets 4 steps of 2.5 px. The
            // minimum of 1 step still adds the start of a zero-length side.
            var steps = Mathf.Max(1, Mathf.CeilToInt(start.DistanceTo(end) / PointSpacing));
            for (var step = 0; step < steps; step++)
                points.Add(start.Lerp(end, (float)step / steps));
        }
        // Repeats the first point so the polyline closes.
        points.Add(topLeft);
        return [.. points];
    }
}
