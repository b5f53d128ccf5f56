/*
 * Lays the spear as a nearly flat line from butt to neck and continues it with a head built along
 * the same slope. The layers are shadow, shaft, highlight, butt spokes, weathered head, head
 * shading, groove and fillet ring. Every horizontal offset is multiplied by headSide, so one
 * routine draws both facings.
 */
namespace GarvoRix.Universe.Detail;

/// <summary>
/// The slanted spear at the foot of the god-giant: a marble shaft laid from its
/// butt on the ground up to the throat, where a barbed head continues it.
/// </summary>
public static class GiantSpear
{
    /// <summary>
    /// Paints the spear centred on <c>centerU/aspect</c>, its butt resting on
    /// <paramref name="groundV"/>, the whole thing scaled by <paramref name="size"/>,
    /// the point leaning toward <paramref name="headSide"/> (+1 right, -1 left).
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb marble, double centerU,
        double groundV, double size, double headSide)
    {
        double aspect = canvas.Aspect;
        // For example, size 1 gives a shaft from centerU - 0.32/aspect to centerU + 0.32/aspect,
        // 0.036 thick, with the neck 0.03 above the ground.
        double len = size * 0.32;          // half the run of the shaft, butt to throat
        double shaftW = size * 0.036;      // thickness of the marble shaft
        double rise = size * 0.03;         // how far the throat sits above the butt
        var butt = new Vec(centerU - headSide * len / aspect, groundV);
        var neck = new Vec(centerU + headSide * len / aspect, groundV - rise);
        Rgb groove = scene.Shade(marble, -0.7);

        // A soft shadow thrown just below the shaft.
        canvas.DrawLine(new Vec(butt.U, butt.V + shaftW * 0.5), new Vec(neck.U, neck.V + shaftW * 0.6),
            shaftW * 1.4, scene.Shade(marble, -0.8), 0.3);
        // The full-strength shaft is painted over the shadow, which was offset half a shaft width
        // lower.
        canvas.DrawLine(butt, neck, shaftW, scene.Shade(marble, -0.15), 1);
        // The highlight runs 0.3 shaft widths above the centre line, at 0.3 of its thickness.
        canvas.DrawLine(new Vec(butt.U, butt.V - shaftW * 0.3), new Vec(neck.U, neck.V - shaftW * 0.3),
            shaftW * 0.3, scene.Shade(marble, 0.4), 0.7);   // light graze along the top of the shaft

        // The butt's spread foot — a few short spokes fanning out on the ground.
        for (int k = -1; k <= 1; k++)
        {
            // Three spokes at k = -1, 0, 1 point away from the head (-headSide). Their lengths are
            // 0.020, 0.032 and 0.044 of size, spread vertically by ±0.35 shaft widths.
            canvas.DrawLine(butt, new Vec(butt.U - headSide * size * (0.020 + 0.012 * (k + 1)) / aspect, butt.V + k * shaftW * 0.35),
                shaftW * 0.3, scene.Shade(marble, -0.3), 1);
        }

        // The barbed head at the throat: a long spike out along the run, two barbs
        // across it.
        double spikeLen = size * 0.22, barbLen = size * 0.085;
        // dv keeps the head on the shaft's slope, rise over twice len. For size 1, spikeLen is 0.22 and
        // dv is -0.03 × 0.22 / 0.64 ≈ -0.010.
        double du = headSide * spikeLen / aspect, dv = -rise * spikeLen / (2 * len);   // (du, dv) along the head
        // t is the fraction along the head (0 at the neck, 1 at the point). across is a purely
        // vertical offset, positive upward.
        Vec At(double t, double across) =>
            new(neck.U + du * t, neck.V + dv * t - across);
        // The outline starts 10% behind the neck at 0.6 shaft widths, widens to the barbs 40% out,
        // and meets at the point. Weathered is centred on the head's midpoint.
        canvas.FillPolygon(new[] { At(-0.10, shaftW * 0.6), At(0.40, barbLen * 0.5), At(1, 0),
            At(0.40, -barbLen * 0.5), At(-0.10, -shaftW * 0.6) },
            (pu, pv) => Classical.Weathered(scene, pu, pv, marble,
                neck.U + du * 0.5, spikeLen / aspect * 0.5, aspect, 0));
        // The lower half of the head, where across is negative, is darkened.
        canvas.FillPolygon(new[] { At(-0.10, 0), At(0.40, -barbLen * 0.5), At(1, 0) },
            scene.Shade(marble, -0.35), 0.45);   // the shadowed edge of the spike
        // The groove runs from the neck to 90% of the way to the point.
        canvas.DrawLine(At(0, 0), At(0.9, 0), size * 0.004, groove, 0.6);   // a groove down the centre line
        // The fillet ring where the head seats onto the neck.
        canvas.DrawLine(At(-0.15, shaftW * 0.7), At(-0.15, -shaftW * 0.7),
            shaftW * 0.5, scene.Shade(marble, -0.4), 1);
    }
}
