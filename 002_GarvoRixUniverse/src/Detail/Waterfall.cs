/*
 * Paints falls and their landings. Fall works per pixel through canvas.Shade: the local functions
 * Center and Half give the column's middle and half-width at any height, pixels outside the bounds
 * or past the wobbling edge return null, and the rest blend toward a lava or a water colour.
 * Afterwards lava gets glows along its length, and a misty fall gets a veil at its foot. Splash
 * and LavaSplash draw the landing from a random source built from their own seed rather than from
 * scene.Random.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A waterfall or lava fall — the same falling sheet, two liquids. A column leaning out from
/// the lip and widening toward its foot: water as a streaked white sheet, lava as hot bands
/// with a dark crust toward the edges.
/// </summary>
public static class Waterfall
{
    /// <summary>
    /// A fall dropping from <paramref name="topV"/> to <paramref name="bottomV"/>.
    /// </summary>
    /// <param name="lipU">Horizontal position of the lip (fraction).</param>
    /// <param name="topV">Vertical position of the lip (fraction).</param>
    /// <param name="bottomV">Vertical position where the fall meets the pool below (fraction).</param>
    /// <param name="width">Width at the lip, in units (fraction of height).</param>
    /// <param name="tint">Colour tint blended into the fall.</param>
    /// <param name="outward">Which way the fall leans away from the lip.</param>
    /// <param name="drift">Sideways offset added down the whole length — a fall meeting the pool
    /// where it was carried along with the flow above, not dropped plumb.</param>
    /// <param name="intoMist">Dissolve into mist at the foot instead of tapering to a clean end.</param>
    public static void Fall(Canvas canvas, UniverseScene scene, double lipU, double topV,
        double bottomV, double width, Rgb tint, double outward = 1, Liquid liquid = Liquid.Water,
        double drift = 0, bool intoMist = false)
    {
        double height = bottomV - topV;
        bool lava = liquid == Liquid.Lava;
        double aspect = canvas.Aspect;

        // How much the fall widens toward its foot: most when it breaks into mist, least for lava.
        double spread = intoMist ? 2.4 : lava ? 0.6 : 1.2;
        // The lip's position offsets every noise lookup, so two falls in one scene streak
        // differently.
        double seed = lipU * 37 + topV * 11;
        Rgb white = Rgb.White.Lerp(tint, 0.25), shadow = tint.Darken(0.35);

        // How far the fall leans over its length.
        double Center(double v)
        {
            double t = Math.Clamp((v - topV) / height, 0, 1);
            // The whole lean is taken in the first 15% of the drop, along a square-root curve, so
            // at 3.75% down it is half done. Widths are divided by aspect to turn them into
            // horizontal fractions.
            double lean = Math.Sqrt(Math.Min(t / 0.15, 1)) * width * (lava ? 0.4 : 0.9) / aspect;
            // wander depends only on v, so each row of the column shifts sideways as a whole.
            double wander = (scene.Noise.Fbm(v * 9.0 + seed, 4.4, 2) - 0.5)
                * width * (lava ? 0.9 : 0.5) / aspect;
            // drift grows as t^1.3, so the foot carries all of it and the lip none.
            return lipU + outward * lean + drift * Math.Pow(t, 1.3) + wander;
        }

        double Half(double v)
        {
            double t = Math.Clamp((v - topV) / height, 0, 1);
            return width * 0.5 * (1 + t * spread) / aspect;
        }

        // Local bounds — pixels far from the fall skip the column maths.
        double reach = Half(bottomV) * 1.5;
        double left = Math.Min(lipU, Center(bottomV)) - reach - 2.0 * width / aspect;
        double right = Math.Max(lipU, Center(bottomV)) + reach + 2.0 * width / aspect;

        canvas.Shade((u, v, current) =>
        {
            if (v < topV || v > bottomV || u < left || u > right)
            {
                return null;
            }

            double along = (v - topV) / height;
            double x = Center(v);
            double halfW = Half(v);
            // The edge wobble scales from half of the noise offset at the lip to one and a half
            // times it at the foot, so the foot looks ragged.
            double wobble = (scene.Noise.Fbm(u * aspect * 60 + seed, v * 25, 2) - 0.5)
                * halfW * (0.5 + along);
            double across = (u - x) / (halfW + wobble);
            // Pixels out to 1.3 half-widths are kept for spray, although the body itself ends at
            // 1.
            if (Math.Abs(across) > 1.3)
            {
                return null;
            }

            // A soft vertical edge down the fall's body.
            double body = Math.Abs(across) <= 1
                ? 1 - Math.Pow(Math.Abs(across), 3) : 0;

            if (lava)
            {
                // Hot constant-colour bands with a darker crust between them, and more crust
                // toward the edges.
                double bands = scene.Noise.Fbm((u - x) * aspect * 90 + seed, v * 4, 3);
                double split = scene.Noise.Fbm((u - x) * aspect * 45 + seed + 9, v * 9, 2);
                Rgb flesh = Swatches.Lava.Lerp(Swatches.HotLava, Math.Clamp((bands - 0.35) * 2.2, 0, 1));
                // Where split passes 0.62 a crack of crust shows, mixed about a quarter toward
                // lava at its edge and fully crust by 0.75.
                Rgb grit = split > 0.62
                    ? Swatches.Waterfall.FallCrust.Lerp(Swatches.Lava, (0.75 - split) * 2)
                    : flesh;
                // Crust closes in toward the sides, reaching 60% at the very edge.
                grit = grit.Lerp(Swatches.Waterfall.FallCrust, Math.Pow(Math.Abs(across), 2) * 0.6);
                if (body <= 0.02)
                {
                    return null;
                }

                // Coverage is full from body 0.625, about 0.72 half-widths out, and thins only
                // toward the edge; lava has no spray, so the fringe past the body is left alone.
                return current.Lerp(grit, Math.Clamp(body * 1.6, 0, 1));
            }

            // Dividing the frequency by 1 + along makes the streaks twice as wide at the foot as
            // at the lip.
            double sheet = scene.Noise.Fbm((u - x) * aspect * 220 / (1 + along) + seed,
                v * 6, 3);
            double spray = Math.Abs(across) > 0.85
                ? scene.Noise.Sample(u * aspect * 500, v * 500) * (0.3 + along) : 0;
            // Opacity is capped at 0.95 at this point, though the mist step below can add spray
            // back on top.
            double a = Math.Clamp(body * (0.55 + sheet * 0.5) + spray * 0.6, 0, 0.95);

            // As the fall nears its pool it breaks into mist — thins out over
            // the lowest part and leaves a dissolving foot.
            if (intoMist)
            {
                // dissolve runs from 0 at 45% of the drop to 1 at the foot and is smoothstepped,
                // so at along 0.725 the sheet's opacity is halved.
                double dissolve = Math.Clamp((along - 0.45) / 0.55, 0, 1);
                a *= 1 - dissolve * dissolve * (3 - 2 * dissolve);
                a += spray * dissolve * 0.4;
            }
            if (a <= 0.02)
            {
                return null;
            }

            // Streaks above 0.55 stay white; below that they shade toward the shadow tint, 40% of
            // the way at sheet 0.3.
            Rgb streak = sheet > 0.55 ? white : white.Lerp(shadow, (0.55 - sheet) * 1.6);

            // A brighter crest where it meets the ledge.
            if (along < 0.12)
            {
                // The crest adds up to 30% white at the lip and is gone by 12% of the drop.
                streak = streak.Lerp(Rgb.White, 0.3 * (1 - along / 0.12));
            }

            return current.Lerp(streak, a);
        });

        // Lava glows along its length; a misty fall gets a veil over its foot.
        if (lava)
        {
            for (int i = 0; i <= 4; i++)
            {
                // Five glows, one at each quarter of the drop, follow the leaning centre line.
                double v = topV + height * i / 4.0;
                canvas.AddGlow(new Vec(Center(v), v), width * 2.2, Swatches.Lava, 0.22);
            }
        }
        else if (intoMist)
        {
            // A sunlit mist veil over the base.
            for (int i = 0; i < 3; i++)
            {
                // The three veil circles sit 5%, 17% and 29% of the drop above the foot, widening
                // from 1.8 to 3.8 fall widths.
                double v = bottomV - height * (0.05 + i * 0.12);
                canvas.FillCircle(new Vec(Center(v), v), width * (1.8 + i),
                    Rgb.White.Lerp(tint, 0.4), 0.18, 1);
            }
        }
    }

    /// <summary>
    /// The foam where falling water hits a pool — rings of foam and a cloud of spray.
    /// </summary>
    public static void Splash(Canvas canvas, UniverseScene scene, double u, double v,
        double width, int seed)
    {
        var rng = new SeededRandomSource(seed);
        double aspect = canvas.Aspect;
        Rgb foam = Rgb.White.Lerp(scene.Palette.SkyHorizon, 0.15);

        // Foam rings spreading out from the impact.
        for (int i = 1; i <= 3; i++)
        {
            // Ring i spans (1.2 + 0.9i) widths across and (0.25 + 0.18i) down, drawn as 40 line
            // segments; an opacity of 0.35/i makes the outer rings fainter.
            double a = width * (1.2 + i * 0.9) / aspect, b = width * (0.25 + i * 0.18);
            for (int s = 0; s < 40; s++)
            {
                double t0 = Math.Tau * s / 40, t1 = Math.Tau * (s + 1) / 40;
                canvas.DrawLine(new Vec(u + Math.Cos(t0) * a, v + Math.Sin(t0) * b),
                    new Vec(u + Math.Cos(t1) * a, v + Math.Sin(t1) * b),
                    0.0015, foam, 0.35 / i);
            }
        }

        // White foam churned up across the top, in flat spots off the impact point.
        for (int i = 0; i < 9; i++)
        {
            var at = new Vec(u + rng.Range(-1.4, 1.4) * width / aspect,
                v - rng.Range(0, width * 0.5));
            canvas.FillCircle(at, width * rng.Range(0.25, 0.5), foam,
                rng.Range(0.5, 0.85), 0.6);
        }

        // A cloud of sprayed water rising and drifting off on either side.
        for (int i = 0; i < 5; i++)
        {
            var at = new Vec(u + rng.Range(-1.5, 1.5) * width / aspect,
                v - width * rng.Range(0.6, 2.5));
            canvas.FillCircle(at, width * rng.Range(0.8, 1.6), foam, rng.Range(0.12, 0.25), 1);
        }
        for (int i = 0; i < 24; i++)
        {
            double side = rng.Chance(0.5) ? -1 : 1;
            var at = new Vec(u + side * rng.Range(0.6, 2.4) * width / aspect,
                v - rng.Range(0, width * 1.8));
            canvas.FillCircle(at, rng.Range(0.0012, 0.0028), foam, rng.Range(0.5, 0.9));
        }
    }

    /// <summary>
    /// Where a lava fall lands — a glow, bright clumps of lava, glowing droplets, and a dark
    /// haze rising above.
    /// </summary>
    public static void LavaSplash(Canvas canvas, UniverseScene scene, double u, double v,
        double width, int seed)
    {
        var rng = new SeededRandomSource(seed);
        double aspect = canvas.Aspect;
        canvas.AddGlow(new Vec(u, v), width * 4, Swatches.Lava, 0.4);

        // The splay of lava where it lands — bright clumps.
        for (int i = 0; i < 6; i++)
        {
            var at = new Vec(u + rng.Range(-1.2, 1.2) * width / aspect,
                v - rng.Range(0, width * 0.4));
            canvas.FillCircle(at, width * rng.Range(0.2, 0.4), Swatches.HotLava, rng.Range(0.6, 0.9), 0.5);
        }

        // A spray of glowing droplets.
        for (int i = 0; i < 14; i++)
        {
            var at = new Vec(u + rng.Range(-2.0, 2.0) * width / aspect,
                v - rng.Range(width * 0.3, width * 2.5));
            canvas.FillCircle(at, rng.Range(0.0012, 0.003), Swatches.HotLava, rng.Range(0.6, 1));
        }

        // A dark haze rising above the landing.
        var skirt = scene.Palette.Haze.Darken(0.3);
        for (int i = 0; i < 4; i++)
        {
            // The haze puffs start 1.5 widths above the landing and climb 1.2 more for each puff,
            // growing as they rise.
            var at = new Vec(u + rng.Range(-0.5, 0.5) * width / aspect,
                v - width * (1.5 + i * 1.2));
            canvas.FillCircle(at, width * (0.8 + i * 0.4), skirt, 0.18, 1);
        }
    }
}
