/*
 * Builds the shield from concentric 32-point discs made by Disc, each squeezed horizontally by
 * 0.82 and divided by aspect. The layers go rim band, inner field, twelve ribs, boss, a highlight
 * and a dark stroke, each painted over the previous one.
 */
using System;
using System.Collections.Generic;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// The round shield at the foot of the god-giant: a circular rim, a field of
/// radial ribs, and a central boss, all in weathered marble.
/// </summary>
public static class GiantShield
{
    /// <summary>
    /// Paints the shield centred at <c>cu/aspect</c> with its bottom point on
    /// <paramref name="bottomV"/> and rim radius <paramref name="radius"/>. The
    /// discs are squeezed horizontally so the shield reads slightly turned.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb marble,
        double cu, double bottomV, double radius)
    {
        double aspect = canvas.Aspect;
        const double Squeeze = 0.82;
        // The centre sits one radius above bottomV, so the outer disc's lowest point (sine 1)
        // lands on bottomV.
        var centre = new Vec(cu, bottomV - radius);
        Rgb band = scene.Shade(marble, -0.3);
        Rgb shade = scene.Shade(marble, -0.65);

        // The outer disc uses the darker band colour. The field at 84% radius covers all of it but
        // a 16% ring. Both pass the same half-width to Weathered.
        canvas.FillPolygon(Disc(centre, radius, Squeeze, aspect), (pu, pv) =>
            Classical.Weathered(scene, pu, pv, band, cu, radius * Squeeze / aspect, aspect, 0));
        canvas.FillPolygon(Disc(centre, radius * 0.84, Squeeze, aspect), (pu, pv) =>
            Classical.Weathered(scene, pu, pv, marble, cu, radius * Squeeze / aspect, aspect, 0.04));
        // Twelve ribs sit 30 degrees apart and run from 30% to 70% of the radius. Their direction
        // is squeezed like the discs, so they follow the ellipse.
        for (int i = 0; i < 12; i++)
        {
            double angle = Math.PI * 2 * i / 12;
            var dir = new Vec(Math.Cos(angle) * Squeeze / aspect, Math.Sin(angle));
            canvas.DrawLine(new Vec(cu + dir.U * radius * 0.3, centre.V + dir.V * radius * 0.3),
                new Vec(cu + dir.U * radius * 0.7, centre.V + dir.V * radius * 0.7), radius * 0.035, shade, 0.55);
        }
        canvas.FillPolygon(Disc(centre, radius * 0.24, Squeeze, aspect), scene.Shade(marble, 0.1));
        // A highlight sits offset up and left by 0.07 of the radius from the boss centre.
        canvas.FillCircle(new Vec(cu - radius * 0.07 / aspect, centre.V - radius * 0.07), radius * 0.08,
            scene.Shade(marble, 0.6), 0.7, 0.6);   // a catch of sun on the boss crown
        // A dark stroke crosses the field's upper right, from 0.75 to 0.4 of the radius above the
        // centre.
        canvas.DrawLine(new Vec(cu + radius * 0.35 / aspect, centre.V - radius * 0.75),
            new Vec(cu + radius * 0.5 / aspect, centre.V - radius * 0.4), radius * 0.03, shade, 0.7);
    }

    /// <summary>
    /// Returns 32 evenly spaced points, starting at angle 0 on the right. The horizontal radius is
    /// radius times squeeze divided by aspect; for example, radius 0.1 and aspect 2 give 0.041
    /// across against 0.1 vertically.
    /// </summary>
    private static List<Vec> Disc(Vec center, double radius, double squeeze, double aspect)
    {
        var pts = new List<Vec>(32);
        for (int i = 0; i < 32; i++)
        {
            double angle = Math.PI * 2 * i / 32;
            pts.Add(new Vec(
                center.U + Math.Cos(angle) * radius * squeeze / aspect,
                center.V + Math.Sin(angle) * radius));
        }
        return pts;
    }
}
