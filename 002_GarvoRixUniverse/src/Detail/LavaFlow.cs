/*
 * Paints lava flows on volcano cones. Spine walks a random, flank-bounded centreline down the
 * cone, and Apron paints the pool at its lower end. Stream colours each pixel by its distance to
 * that centreline, and Surface picks the molten or crusted colour for both. DownCone runs them in
 * that order, pool first so the stream's end paints over it, then adds glows along the spine. V
 * grows downhill, and U is multiplied by aspect wherever distances are measured.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class LavaFlow
{
    /// <summary>
    /// Spine produces Steps+1 = 27 points, from just below the summit to the cone's base.
    /// </summary>
    private const int Steps = 26;

    /// <summary>A flow running down one flank of a cone between two heights.</summary>
    public static void DownCone(Canvas canvas, UniverseScene scene, double peak, double along, double baseV,
        double height, double half, double size)
    {
        var spine = Spine(canvas, scene, peak, along, baseV, height, half, size);
        var toe = spine[spine.Count - 1];
        Apron(canvas, scene, toe.U, toe.V, size * 5 / canvas.Aspect, size * 1.3);

        // Width grows along t^1.3, from 0.15·size at the top to size at the toe.
        Stream(canvas, scene, spine, t => size * (0.15 + 0.85 * Math.Pow(t, 1.3)));
        // Glows sit at spine points 2, 5, … 26, with radius growing from 1.5 to 4 times size down
        // the flow.
        for (var i = 2; i < spine.Count; i += 3)
        {
            var t = i / (double)(spine.Count - 1);
            canvas.AddGlow(spine[i], size * (1.5 + t * 2.5), Swatches.Lava, 0.12);
        }
    }

    /// <summary>The molten surface itself: warmest along curling streaks, with dark crust between.</summary>
    public static Rgb Surface(UniverseScene scene, double pu, double pv, double aspect, double crust, double streakU,
        double streakV, double fine = 1)
    {
        // fissure is how far the noise sits from its midpoint, so values near 0 trace thin contour
        // lines that become the glowing cracks. fine scales their frequency.
        var fissure = Math.Abs(scene.Noise.Fbm(pu * aspect * 40 * fine + 31, pv * 55 * fine, 3) - 0.5);
        // More crust narrows the cracks: crust 1 gives a threshold of 0.025, crust 0 gives 0.325,
        // and crust 0.35 gives about 0.18.
        var threshold = 0.025 + Math.Pow(1 - Math.Clamp(crust, 0, 1), 1.5) * 0.3;
        if (fissure < threshold)
        {
            var streak = scene.Noise.Fbm(pu * aspect * streakU, pv * streakV, 2);
            // Inside a crack the colour runs from HotLava at its centre toward Lava at its edges
            // and where the streak noise is high.
            return Swatches.HotLava.Lerp(Swatches.Lava, Math.Clamp(fissure / threshold * 0.6 + (streak - 0.4) * 1.2, 0, 1));
        }
        var grain = 0.85 + scene.Noise.Fbm(pu * aspect * 160, pv * 160, 2) * 0.30;
        // Crust within 0.05 of a crack edge darkens toward dark lava by up to 70%. The fade is
        // squared, so the shadow falls off quickly.
        var shadow = Math.Max(0, 1 - (fissure - threshold) / 0.05);
        return Swatches.LavaCrust.Scale(grain).Lerp(Swatches.Lava.Darken(0.35), shadow * shadow * 0.7);
    }

    /// <summary>A sideways pool where a flow stops, ringed by dark cooled lava.</summary>
    public static void Apron(Canvas canvas, UniverseScene scene, double u, double topV, double halfU, double halfV)
    {
        var aspect = canvas.Aspect;
        // The pool's centre lies 0.55·halfV below topV. phase depends on u, so pools in different
        // places get different outlines.
        var centerV = topV + halfV * 0.55;
        var phase = u * 37;
        canvas.FillRect(u - halfU * 1.3, centerV - halfV * 1.3, u + halfU * 1.3, centerV + halfV * 1.3, (pu, pv) =>
        {
            var x = (pu - u) / halfU;
            var y = (pv - centerV) / halfV;
            var angle = Math.Atan2(y, x);
            // The edge radius wobbles ±12% in four lobes, plus up to ±17.5% from noise.
            var radius = 1 + Math.Sin(angle * 4 + phase) * 0.12 + (scene.Noise.Fbm(pu * aspect * 30 + phase, pv * 60, 2) - 0.5) * 0.35;
            var r = Math.Sqrt(x * x + y * y) / radius;
            if (r > 1)
                return null;
            // fromArrival is the distance from (0, −0.55), which is the point (u, topV) where the
            // flow arrives. Crust grows from 0.35 there to thicker further away, and the outer 10%
            // becomes a dark rim.
            var fromArrival = Math.Sqrt(x * x + Math.Pow(y + 0.55, 2));
            return r > 0.9 ? Swatches.LavaCrust.Lerp(Swatches.Lava.Darken(0.5), (1 - r) * 2)
                : Surface(scene, pu, pv, aspect, 0.35 + fromArrival * 0.55, 14, 120);
        });
        canvas.AddGlow(new Vec(u, centerV), halfU * aspect * 0.9, Swatches.Lava, 0.22);
    }

    /// <summary>A river of lava along a path whose center swings from side to side.</summary>
    private static void Stream(Canvas canvas, UniverseScene scene, List<Vec> spine, Func<double, double> width)
    {
        var aspect = canvas.Aspect;
        // The box around the spine is widened by 1.3 times the toe width, which covers the
        // stream's ±25% noise wobble there.
        var bleed = width(1) * 1.3;
        var left = spine.Min(p => p.U) - bleed / aspect;
        var right = spine.Max(p => p.U) + bleed / aspect;
        var top = spine[0].V - bleed;
        var bottom = spine[spine.Count - 1].V + bleed;
        canvas.FillRect(left, top, right, bottom, (pu, pv) =>
        {
            var (distance, t) = Nearest(spine, pu, pv, aspect);
            var wobble = 1 + (scene.Noise.Fbm(pu * aspect * 60 + 5, pv * 60, 2) - 0.5) * 0.5;
            var fromCentre = distance / (width(t) * wobble);
            // Pixels past the toe, which project to t=1 and lie lower than the last point, are
            // dropped so the stream ends where the apron lies.
            if (fromCentre > 1 || (t >= 1 && pv > spine[spine.Count - 1].V))
                return null;
            // The outer 20% of the width is a dark rim. Inside it, crust thickens downstream
            // (0.5·t) and sharply toward the banks (0.7·fromCentre³). Streak frequencies of 140
            // across and 10 down stretch the streaks along the flow.
            return fromCentre > 0.8 ? Swatches.LavaCrust.Lerp(Swatches.Lava.Darken(0.5), (1 - fromCentre) * 2.5)
                : Surface(scene, pu, pv, aspect, 0.05 + t * 0.5 + Math.Pow(fromCentre, 3) * 0.7, 140, 10);
        });
    }

    private static (double Distance, double T) Nearest(List<Vec> spine, double pu, double pv, double aspect)
    {
        // Compares squared distances and takes one square root at the end. T counts segments plus
        // the fraction along one, so it measures position by point index, not by arc length.
        var best = double.MaxValue;
        var bestT = 0.0;
        for (var i = 0; i + 1 < spine.Count; i++)
        {
            var ax = spine[i].U * aspect;
            var ay = spine[i].V;
            var dx = spine[i + 1].U * aspect - ax;
            var dy = spine[i + 1].V - ay;
            var px = pu * aspect - ax;
            var py = pv - ay;
            // Projects the pixel onto segment i in aspect-corrected space, clamped to the
            // segment's ends.
            var fraction = Math.Clamp((px * dx + py * dy) / (dx * dx + dy * dy), 0, 1);
            var rx = px - fraction * dx;
            var ry = py - fraction * dy;
            var distance = rx * rx + ry * ry;
            if (distance < best)
            {
                best = distance;
                bestT = (i + fraction) / (spine.Count - 1);
            }
        }
        return (Math.Sqrt(best), bestT);
    }

    private static List<Vec> Spine(Canvas canvas, UniverseScene scene, double peak, double along, double baseV,
        double height, double half, double size)
    {
        var rng = scene.Random;
        // The flow starts 0.012 below the summit height.
        var topV = baseV - height + 0.012;
        var sway = 0.0;
        var heading = rng.Range(-1, 1);
        var spine = new List<Vec>();
        for (var i = 0; i <= Steps; i++)
        {
            var t = i / (double)Steps;
            var v = topV + (baseV - topV) * t;
            var flank = Volcanoes.FlankHalfWidth(v, baseV, height, half);
            // heading is a smoothed random walk (70% carried over plus a new ±0.6), clamped to ±1;
            // sway integrates it at 0.004 per step.
            heading = Math.Clamp(heading * 0.7 + rng.Range(-0.6, 0.6), -1, 1);
            sway += heading * 0.004;
            // The flow stays within 85% of the flank half-width, less a margin that grows with
            // size and further down the cone. The limit never goes below zero.
            var limit = Math.Max(0, flank * 0.85 - size * (0.2 + t) / canvas.Aspect);
            var u = Math.Clamp(along * flank * 0.75 + sway, -limit, limit);
            // Re-deriving sway from the clamped u keeps the walk from piling up past the limit, so
            // the flow moves off the edge as soon as heading turns.
            sway = u - along * flank * 0.75;
            spine.Add(new Vec(peak + u, v));
        }
        return spine;
    }
}
