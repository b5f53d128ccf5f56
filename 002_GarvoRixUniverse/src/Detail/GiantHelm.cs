/*
 * Paints a helmet from polygons and lines laid out in a local frame. In that frame x runs across
 * and y runs up from the ground point, and the local function ToCanvas maps it to the canvas by
 * rotating through tilt and dividing the horizontal part by aspect. Every dimension derives from
 * hh, 30% of size. Parts are drawn back to front, crest, skull, shading and guards, each covering
 * what came before. The crest and skull fills are weathered through Classical.Weathered.
 */
using System;
using System.Collections.Generic;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// The helm at the foot of the god-giant — a great greek helmet sitting on the
/// ground: a dome topped by a low horsehair crest, with a brow guard over the
/// forehead and a pair of cheek guards hanging at the sides.
/// </summary>
public static class GiantHelm
{
    /// <summary>
    /// Paints the helm with its lowest point on <c>(baseU/aspect, baseV)</c> (the
    /// ground), the whole thing scaled by <c>size</c> and slewed <c>tilt</c>
    /// radians from upright.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb marble, Rgb crest,
        double baseU, double baseV, double size, double tilt)
    {
        double aspect = canvas.Aspect;
        double cos = Math.Cos(tilt), sin = Math.Sin(tilt);
        // With tilt 0, ToCanvas(x, y) is (baseU + x / aspect, baseV - y), so positive y moves up the
        // canvas.
        Vec ToCanvas(double x, double y) =>
            new(baseU + ((x * cos + y * sin) / aspect), baseV + x * sin - y * cos);
        // For example, size 1 gives hh 0.3, w 0.126 and skullCy 0.165.
        double hh = size * 0.3;      // the helm's height
        double w = hh * 0.42;        // the canvas half-width of the skull disc
        double skullCy = hh * 0.55;  // skull centre above the ground line

        Rgb shade = scene.Shade(marble, -0.75);     // the gap behind the cheek guards

        // The horsehair crest — a low arc over the dome, combed with a few strands.
        var plume = new List<Vec>();
        // Thirteen points trace a half-ellipse from -0.38w to +0.38w, raised by 0.42hh at its
        // middle. The polygon closes along its flat base, which lies inside the dome whose top is
        // at skullCy + w.
        for (int i = 0; i <= 12; i++)
        {
            double t = Math.PI * i / 12;
            plume.Add(ToCanvas(-Math.Cos(t) * w * 0.38, skullCy + w * 0.75 + Math.Sin(t) * hh * 0.42));
        }
        canvas.FillPolygon(plume, (pu, pv) =>
            Classical.Weathered(scene, pu, pv, crest, baseU, w * 0.38 / aspect, aspect, 0));
        // Five strands sit at k = -2 to 2. Their tops are spaced 0.14w against 0.12w at the base,
        // so they fan out slightly.
        for (int k = -2; k <= 2; k++)
        {
            canvas.DrawLine(ToCanvas(k * w * 0.12, skullCy + w * 0.85),
                ToCanvas(k * w * 0.14, skullCy + w * 0.75 + hh * 0.36), size * 0.003,
                scene.Shade(crest, -0.5), 0.5);
        }

        // The skull — a dome over a wall reaching down to the ground.
        var skull = new List<Vec>();
        // The dome runs from the left (t = 0) over the top to the right. The added points walk
        // down the right wall, across the ground and up the left wall to close the outline.
        for (int i = 0; i <= 16; i++)
        {
            double t = Math.PI * i / 16;
            skull.Add(ToCanvas(-Math.Cos(t) * w, skullCy + Math.Sin(t) * w));
        }
        // The ground points at -0.004 are a fixed offset, not scaled by size, that sets the base
        // just under baseV.
        skull.AddRange(new[] { ToCanvas(w * 1.04, hh * 0.12), ToCanvas(w * 0.55, -0.004), ToCanvas(-w * 0.55, -0.004),
            ToCanvas(-w * 1.04, hh * 0.12) });
        canvas.FillPolygon(skull, (pu, pv) =>
            Classical.Weathered(scene, pu, pv, marble, baseU, w / aspect, aspect, 0.04));
        // This covers the right half of the dome and wall, from the crown down to the ground
        // centre, with a darker tone.
        canvas.FillPolygon(new[] { ToCanvas(0, skullCy + w), ToCanvas(w, skullCy), ToCanvas(w * 1.04, hh * 0.12),
            ToCanvas(w * 0.55, -0.004), ToCanvas(0, -0.004) }, scene.Shade(marble, -0.35), 0.4);

        // A light line runs across the dome just above skullCy, at 95% of its width.
        canvas.DrawLine(ToCanvas(-w * 0.95, skullCy + hh * 0.04), ToCanvas(w * 0.95, skullCy + hh * 0.04),
            size * 0.005, scene.Shade(marble, 0.45), 0.6);

        // Cheek guards hanging at each side.
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // Each guard is a quadrilateral from near the centre line out to 0.8w, between 0.02hh
            // and 0.17hh below skullCy. All of them use the shade colour.
            canvas.FillPolygon(new[]
            {
                ToCanvas(side * w * 0.14, skullCy - hh * 0.02),
                ToCanvas(side * w * 0.8, skullCy - hh * 0.06),
                ToCanvas(side * w * 0.6, skullCy - hh * 0.17),
                ToCanvas(side * w * 0.14, skullCy - hh * 0.14),
            }, shade, 0.9);
        }

        // The brow guard dropping over the forehead, with its nasal bar.
        canvas.FillPolygon(new[]
        {
            ToCanvas(-w * 0.1, hh * 0.3), ToCanvas(w * 0.1, hh * 0.3), ToCanvas(w * 0.2, -0.004), ToCanvas(-w * 0.2, -0.004),
        }, shade, 0.9);
        // A short dark diagonal runs across the upper right of the dome, from 0.8w to 0.35w above
        // skullCy.
        canvas.DrawLine(ToCanvas(w * 0.3, skullCy + w * 0.8), ToCanvas(w * 0.5, skullCy + w * 0.35),
            size * 0.004, shade, 0.6);
    }
}
