/*
 * Draws the sword in a local frame, with x across and y up from the blade's lower end, mapped
 * through ToCanvas, which rotates by tilt and divides the horizontal part by aspect. The parts chain
 * upward: the blade spans 0 to blade, the guard sits on top of it, the grip on the guard, and the
 * pommel above the grip. Weathered marble fills are overlaid with a shaded half blade, lines, and
 * an accent gem that always glows. For size 1, the blade is 0.62 long, the grip starts at 0.655,
 * and the pommel centre is at 0.815.
 */
using System;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// The straight sword down beside the god-giant's foot: a double-edged blade
/// below a crossguard, grip and spherical pommel, all marble shaded with the sun.
/// </summary>
public static class GiantSword
{
    /// <summary>
    /// Paints the sword point-down, its blade tip on <c>baseU/aspect</c> at
    /// <paramref name="baseV"/>, the whole thing scaled by <c>size</c> and slewed
    /// <paramref name="tilt"/> radians from upright.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb marble, double baseU, double baseV,
        double size, double tilt)
    {
        double aspect = canvas.Aspect;
        double cos = Math.Cos(tilt), sin = Math.Sin(tilt);
        Vec ToCanvas(double x, double y) =>
            new(baseU + ((x * cos + y * sin) / aspect), baseV + x * sin - y * cos);
        // The shadow covers the blade's x ≥ 0 half.
        Rgb shadow = scene.Shade(marble, -0.35);   // the shaded half of the blade

        // Blade: double-edged, its right half in shade.
        double blade = size * 0.62;
        double half = size * 0.045;
        // The blade is a quadrilateral 2 × half wide, narrowing to 95% at the guard. Its lower
        // edge sits a fixed 0.004 under baseV.
        canvas.FillPolygon(new[]
        {
            ToCanvas(-half, -0.004), ToCanvas(half, -0.004), ToCanvas(half * 0.95, blade), ToCanvas(-half * 0.95, blade),
        }, (pu, pv) => Classical.Weathered(scene, pu, pv, marble, baseU, half / aspect, aspect, 0.05));
        // The same outline, cut at x = 0, is overlaid in the shadow colour.
        canvas.FillPolygon(new[] { ToCanvas(0, -0.004), ToCanvas(half, -0.004), ToCanvas(half * 0.95, blade), ToCanvas(0, blade) }, shadow, 0.45);
        // Fuller — the narrow groove down the blade's middle.
        canvas.DrawLine(ToCanvas(0, 0), ToCanvas(0, blade * 0.92),
            size * 0.008, scene.Shade(marble, -0.55), 0.6);
        // A short dark stroke runs inward from the left edge, between 35% and 42% of the blade's
        // length.
        canvas.DrawLine(ToCanvas(-half, blade * 0.35), ToCanvas(-half * 0.2, blade * 0.42),
            size * 0.004, scene.Shade(marble, -0.7), 0.7);

        // Crossguard, just above the blade's root.
        double guard = size * 0.17;
        double guardH = size * 0.035;
        // The guard is a trapezoid whose top edge is 92% of its bottom width.
        canvas.FillPolygon(new[]
        {
            ToCanvas(-guard, blade), ToCanvas(guard, blade), ToCanvas(guard * 0.92, blade + guardH), ToCanvas(-guard * 0.92, blade + guardH),
        }, (pu, pv) => Classical.Weathered(scene, pu, pv, marble, baseU, guard / aspect, aspect, 0));
        // The light line sits 15% of the way up the bar.
        canvas.DrawLine(ToCanvas(-guard, blade + guardH * 0.15), ToCanvas(guard, blade + guardH * 0.15),
            size * 0.005, scene.Shade(marble, 0.4), 0.7);   // sun-caught edge of the bar

        // Grip, a few spiral lines running up the dark cylinder.
        double gripH = size * 0.13;
        double gripHalf = size * 0.022;
        // The grip starts where the guard ends, so the guard's top and the grip's base meet
        // exactly.
        double gripBottom = blade + guardH;
        canvas.FillPolygon(new[]
        {
            ToCanvas(-gripHalf, gripBottom), ToCanvas(gripHalf, gripBottom), ToCanvas(gripHalf, gripBottom + gripH), ToCanvas(-gripHalf, gripBottom + gripH),
        }, scene.Shade(marble, -0.2));
        // t runs in 0.2 gripH steps from 0.15 gripH above the guard while it stays under the
        // grip's top. That gives five lines, at 0.15, 0.35, 0.55, 0.75 and 0.95 gripH. Each line
        // rises 0.06 gripH toward +x.
        for (double t = guardH + gripH * 0.15; t < guardH + gripH; t += gripH * 0.2)
        {
            canvas.DrawLine(ToCanvas(-gripHalf, blade + t),
                ToCanvas(gripHalf, blade + t + gripH * 0.06), size * 0.004, scene.Shade(marble, -0.6), 0.6);
        }

        // Spherical pommel at the very top, with an accent-coloured gem.
        Vec pommel = ToCanvas(0, gripBottom + gripH + size * 0.03);
        // Weathered is centred on the pommel with a half-width of its radius divided by aspect.
        canvas.FillCircle(pommel, size * 0.038, (pu, pv) => Classical.Weathered(
            scene, pu, pv, marble, pommel.U, size * 0.038 / aspect, aspect, 0));
        // The gem and its glow use the palette accent and do not depend on LightsOn.
        canvas.FillCircle(pommel, size * 0.014, scene.Palette.Accent, 0.85, 0);
        canvas.AddGlow(pommel, size * 0.04, scene.Palette.Accent, 0.25);
    }
}
