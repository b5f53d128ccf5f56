/*
 * Draws three plant types and takes every variation from scene.Random, so each call advances the
 * shared random sequence. GrassTuft picks a blade count and a draw order, then paints each blade
 * either as one triangle or as an eight-step bent strip. Fern places five fronds of shrinking leaf
 * discs. Ivy climbs in equal steps, drawing a stem segment and leaf discs at each step; DenseIvy
 * calls it with twelve steps, two leaves per step and vertical jitter. Ivy's stem width, leaf
 * sizes and wander are fixed canvas amounts, not scaled by height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Low ground vegetation — grass tufts, ferns, ivy.
/// </summary>
public static class GroundPlants
{
    /// <summary>
    /// A tuft of grass — blades fanning from the base, each slightly curved,
    /// shading from a dark root to a lit tip.
    /// </summary>
    public static void GrassTuft(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, Rgb color)
    {
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;
        // A tuft under ten pixels tall gets fewer blades, each a plain triangle.
        bool slender = height * canvas.Height < 10;
        int blades = slender ? 6 + r.Next(3) : 16 + r.Next(8);
        // When green exceeds red by more than 10%, the tip shifts toward yellow. Red is scaled by
        // 1.3 and green by 1.18 (each capped at 1), blue by 0.75, and the result is lightened by
        // 0.12. For example, (0.3, 0.5, 0.2) becomes about (0.39, 0.59, 0.15) before the
        // lightening. Other colours are just lightened by 0.2.
        Rgb tip = (color.G > color.R * 1.1f)
            ? new Rgb(MathF.Min(1f, color.R * 1.3f), MathF.Min(1f, color.G * 1.18f), color.B * 0.75f).Lighten(0.12)
            : color.Lighten(0.2);
        // Order blades: those in shade first, the sun-leaning ones last onto the
        // pile, the outer blades before the inner ones.
        var order = Enumerable.Range(0, blades)
            .Select(i => (i, lean: RandomExtensions.Chance(r, 0.5), t: ((double)i / (blades - 1) - 0.5) * 2))
            .OrderBy(b => b.lean).ThenByDescending(b => Math.Abs(b.t)).ToList();
        // tv runs evenly from -1 for the first blade to +1 for the last. blades is at least 6, so
        // blades - 1 is never zero. Every blade's lean is drawn before any drawing starts; the
        // per-blade values below are then drawn in sorted order.
        foreach (var (_, leansSun, tv) in order)
        {
            // spread is a tilt in radians: up to ±0.7 for the outermost blades, plus ±0.2 jitter.
            double spread = tv * 0.7 + r.Range(-0.2, 0.2);
            // Each blade is 55–100% of height, and up to 30% shorter at the tuft's edges.
            double h = height * r.Range(0.55, 1.0) * (1.0 - Math.Abs(tv) * 0.3);
            // Blade bases spread across ±0.12 of height around u.
            double bu = u + tv * height * 0.12 / aspect;
            double halfBase = height * (slender ? 0.06 : 0.055) / aspect;
            // Sunward blades start at +0.05 and shaded ones at -0.35, with ±0.15 jitter. The root
            // is 0.35 darker still, and the tip 0.1 lighter.
            double shading = (leansSun ? 0.05 : -0.35) + r.Range(-0.15, 0.15);
            Rgb root = scene.Shade(color, shading - 0.35);
            Rgb tipShade = scene.Shade(tip, shading + 0.1);
            if (slender)
            {
                // A small blade: a single triangle in the colour midway from root to tip.
                var bladeTip = new Vec(bu + Math.Sin(spread) * h / aspect, baseV - Math.Cos(spread) * h);
                canvas.FillPolygon(new[]
                {
                    new Vec(bu - halfBase, baseV), new Vec(bu + halfBase, baseV), bladeTip,
                }, root.Lerp(tipShade, 0.5));
                continue;
            }
            // Larger blades: a tapering strip bending along its length.
            var left = new List<Vec>(8);
            var right = new List<Vec>(8);
            double cu = bu, cv = baseV;
            // Eight samples go from root (ft 0) to tip (ft 1). The bend grows from 0.4 to 1.5
            // times spread, and the half-width tapers to zero by (1 - ft)^0.8. The centre advances
            // h / 7 along the current bend.
            for (int s = 0; s <= 7; s++)
            {
                double ft = s / 7.0;
                double bend = spread * (0.4 + ft * 1.1);
                double hw = halfBase * Math.Pow(1 - ft, 0.8);
                double hwU = Math.Cos(bend) * hw, hwV = Math.Sin(bend) * hw * aspect;
                left.Add(new Vec(cu - hwU, cv - hwV));
                right.Add(new Vec(cu + hwU, cv + hwV));
                cu += Math.Sin(bend) * h / 7 / aspect;
                cv -= Math.Cos(bend) * h / 7;
            }
            // Reversing the right edge makes the outline run up the left side and back down the
            // right.
            right.Reverse();
            left.AddRange(right);  // the outline of the bent blade
            double topV = baseV - h;
            // The gradient measures from baseV toward baseV - h, even where the bent tip ends
            // lower. Math.Max keeps a zero height from dividing by zero.
            canvas.FillPolygon(left, (_, y) => root.Lerp(tipShade,
                Math.Clamp((baseV - y) / Math.Max(1e-6, baseV - topV), 0, 1)));
        }
    }

    /// <summary>
    /// A fern frond group rising from <paramref name="baseV"/>, fanning out.
    /// </summary>
    public static void Fern(Canvas canvas, UniverseScene scene, double u, double baseV,
        double size, Rgb color)
    {
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;
        // The five fronds point straight up (-π/2, since v decreases upward) and at ±0.45 and ±0.9
        // radians from it.
        for (int f = 0; f < 5; f++)
        {
            double angle = -Math.PI / 2 + (f - 2) * 0.45;
            for (int s = 1; s <= 7; s++)
            {
                double t = s / 7.0;
                // The sign is -1, 0 or +1, so side fronds curl further outward by up to 0.6
                // radians at their tips, while the centre frond stays straight.
                double curve = angle + Math.Sign(angle + Math.PI / 2) * t * t * 0.6;
                var p = new Vec(u + Math.Cos(curve) * size * t / aspect,
                    baseV + Math.Sin(curve) * size * t);
                // Leaf radius shrinks from about 0.115 size at the first step to 0.012 size at the
                // tip.
                double leafR = size * 0.12 * (1.1 - t);
                canvas.FillCircle(p, leafR, scene.Shade(color, r.Range(-0.4, 0.3)));
            }
        }
    }

    /// <summary>
    /// An ivy vine climbing up from <paramref name="bottomV"/>: a short stem with
    /// one or more jittered leaves per step.
    /// </summary>
    public static void Ivy(Canvas canvas, UniverseScene scene, double u, double bottomV,
        double height, int steps = 10, int leaves = 1, double leafJitterV = 0)
    {
        IRandomSource r = scene.Random;
        Rgb leaf = scene.Palette.Foliage.Lighten(0.05);
        // stemU tracks the stem's u as it wanders up to ±0.004 per step.
        double stemU = u;
        for (int i = 0; i < steps; i++)
        {
            // Each step rises height / steps, so the last segment ends at bottomV - height.
            double v = bottomV - height * i / steps;
            double nextU = stemU + r.Range(-0.004, 0.004);
            canvas.DrawLine(new Vec(stemU, v), new Vec(nextU, v - height / steps),
                0.0018, scene.Shade(leaf, -0.6));
            stemU = nextU;
            // Leaves gather within ±0.006 of the new stem position. With leafJitterV 0, no random
            // value is drawn for v, so the random sequence differs from the jittered case.
            for (int j = 0; j < leaves; j++)
            {
                double lu = stemU + r.Range(-0.006, 0.006);
                double lv = leafJitterV > 0 ? v + r.Range(-leafJitterV, leafJitterV) : v;
                canvas.FillCircle(new Vec(lu, lv), r.Range(0.003, 0.006),
                    scene.Shade(leaf, r.Range(-0.5, 0.4)));
            }
        }
    }

    /// <summary>An ivy vine with double leaves and more coverage.</summary>
    public static void DenseIvy(Canvas canvas, UniverseScene scene, double u,
        double bottomV, double height) => Ivy(canvas, scene, u, bottomV, height, 12, 2, 0.008);
}
