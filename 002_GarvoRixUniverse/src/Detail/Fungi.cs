/*
 * Draws three kinds of mushroom with one recipe: a stalk from the ground line up, a cap outlined
 * by a left rim point followed by Shapes.ArcTop's dome, a thin dark band under the cap, and a
 * glow. Vertical positions count upward by subtracting from baseV, and every horizontal size is
 * divided by canvas.Aspect. Lean and colour choices come from scene.Random, so each call advances
 * that shared sequence and shifts what later callers draw.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Fungi over garden sod: cap-up grey mushrooms, red toadstools, and glow-caps
/// in two colour families.
/// </summary>
public static class Fungi
{
    /// <summary>
    /// The grey grove fungus: a short stalk and a cap. Stalk grey shading with the
    /// sun, cap a touch paler and flat-topped, slightly sagging at the rim.
    /// </summary>
    public static void SmallFungus(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, Rgb cap)
    {
        double aspect = canvas.Aspect;
        // The stalk colour lies 65% of the way from the cap colour toward Bone.
        Rgb stalk = cap.Lerp(Swatches.Bone, 0.65);
        double stalkHalf = height * 0.08 / aspect;

        // The lean shifts the stalk's top and the whole cap sideways by up to 15% of height; for
        // example, height 0.1 and aspect 1.5 give at most about 0.01 in u.
        double lean = RandomExtensions.Range(scene.Random, -0.15, 0.15) * height / aspect;
        // The stalk stops three quarters up. The cap's rim sits 0.06 of height below that, and its
        // dome rises 0.28, so the crown ends about 0.97 of height above the ground.
        double top = baseV - height * 0.75;

        // The base is 1.3 times wider than the top, so the stalk tapers. The rounding centre in
        // the shader slides from u at the ground toward the leaned top as v rises.
        canvas.FillPolygon(new List<Vec>
        {
            new(u - stalkHalf * 1.3, baseV),
            new(u + stalkHalf * 1.3, baseV),
            new(u + lean + stalkHalf, top),
            new(u + lean - stalkHalf, top),
        }, (pu, pv) => scene.Shade(stalk, scene.Round(pu, u + lean * (baseV - pv) / height, stalkHalf) * 0.6));

        double capHalf = height * 0.32 / aspect;
        // Closing the outline back to this left rim point lets the fill run across the cap's flat
        // underside.
        var cp = new List<Vec> { new(u + lean - capHalf, top + height * 0.06) };
        cp.AddRange(Shapes.ArcTop(u + lean, top + height * 0.06, capHalf, height * 0.28, 16));
        // The second shading term is about -0.06 at the rim and about +0.24 at the crown, so the
        // cap lightens toward its top.
        canvas.FillPolygon(cp, (pu, pv) =>
            scene.Shade(cap, scene.Round(pu, u + lean, capHalf) * 0.6 + ((top - pv) / (height * 0.28)) * 0.3));
        // A band between 0.03 and 0.07 of height below the stalk top, 92% of the cap's width,
        // darkens the cap's underside.
        canvas.FillRect(u + lean - capHalf * 0.92, top + height * 0.03, u + lean + capHalf * 0.92,
            top + height * 0.07, scene.Shade(cap, -0.7), 0.8);    // the lamella rim
        // capHalf times aspect turns the half-width back into vertical units (0.32 of height). The
        // glow is always added, just weaker with the lights off.
        canvas.AddGlow(new Vec(u + lean, top + height * 0.08), capHalf * aspect, cap.Lighten(0.3),
            scene.LightsOn ? 0.25 : 0.1);
    }

    /// <summary>
    /// The toadstool — a red or orange flecked cap by day, a glowing cap of the
    /// garden colour at night, throwing a soft glow above itself.
    /// </summary>
    public static void Toadstool(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        double aspect = canvas.Aspect;
        Rgb stem = Swatches.Fungi.ToadstoolStem;
        // With the lights on, the cap is the palette accent blended 40% toward MagicCyan.
        // Otherwise it is a red hue (60% chance) or hue 0.08. The Chance call only happens with
        // the lights off, so the random sequence advances differently in the two modes.
        Rgb cap = scene.LightsOn
            ? scene.Palette.Accent.Lerp(Swatches.MagicCyan, 0.4)
            : Rgb.FromHsv(scene.Random.Chance(0.6) ? 0.00 : 0.08, 0.75, 0.8);

        double stemHalf = height * 0.12 / aspect;
        // The stem runs from the ground up to 0.3 of height below capTop. The cap's rim is lower,
        // at 0.38, so the stem's top is hidden inside the cap.
        double capTop = baseV - height;
        canvas.FillRect(u - stemHalf, capTop + height * 0.3, u + stemHalf, baseV,
            (pu, _) => scene.Shade(stem, scene.Round(pu, u, stemHalf) - 0.1));

        double capHalf = height * 0.42 / aspect;
        var cp = new List<Vec> { new(u - capHalf, capTop + height * 0.38) };
        cp.AddRange(Shapes.ArcTop(u, capTop + height * 0.38, capHalf, height * 0.38, 16));
        canvas.FillPolygon(cp, (pu, pv) =>
        {
            // a is 0 at the crown and 1 at the rim, so the squared term darkens the cap's lower
            // part most, by up to 0.5.
            double a = (pv - capTop) / (height * 0.38);
            // Two-octave Fbm is sampled at 90 times the coordinate scale. u is multiplied by
            // aspect so the flecks are not stretched sideways. The result is centred by
            // subtracting 0.5 and scaled by 0.25.
            double flecks = (scene.Noise.Fbm(pu * aspect * 90.0, pv * 90.0, 2) - 0.5) * 0.25;
            return scene.Shade(cap, scene.Round(pu, u, capHalf) * 0.7 - a * a * 0.5 + flecks);
        });
        canvas.FillRect(u - capHalf * 0.95, capTop + height * 0.36, u + capHalf * 0.95,
            capTop + height * 0.4, scene.Shade(cap, -0.75), 0.8);

        // Only the night cap throws a glow, reaching 1.2 heights.
        if (scene.LightsOn)
            canvas.AddGlow(new Vec(u, capTop + height * 0.25), height * 1.2, cap, 0.3);
    }

    /// <summary>
    /// A glow-cap: a slender stalk and a glowing cap, its colour drawn from one
    /// of two families (cyan or violet-pink).
    /// </summary>
    public static void GlowCap(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;
        // The colour family is picked first: hue 0.50 or 0.80, each jittered by ±0.05. Then the
        // lean is drawn, in that order, from the same source.
        Rgb cap = Rgb.FromHsv(
            r.Chance(0.5) ? 0.50 + r.Range(-0.05, 0.05) : 0.80 + r.Range(-0.05, 0.05), 0.6, 0.95);
        Rgb stem = Swatches.Fungi.GlowCapStem;

        double stemHalf = height * 0.10 / aspect;
        double capTop = baseV - height;
        // The stem's top, at 0.3 of height below capTop, is narrowed to 70% and shifted by the
        // lean.
        double lean = r.Range(-0.15, 0.15) * height / aspect;
        canvas.FillPolygon(new List<Vec>
        {
            new(u - stemHalf, baseV), new(u + stemHalf, baseV),
            new(u + lean + stemHalf * 0.7, capTop + height * 0.3),
            new(u + lean - stemHalf * 0.7, capTop + height * 0.3),
        }, (pu, _) => scene.Shade(stem, scene.Round(pu, u, stemHalf) * 0.5));

        double half = height * 0.45 / aspect;
        var cp = new List<Vec> { new(u + lean - half, capTop + height * 0.35) };
        cp.AddRange(Shapes.ArcTop(u + lean, capTop + height * 0.35, half, height * 0.35, 16));
        // The glow is added before the cap is filled. The glow is centred inside the dome and
        // reaches 1.4 heights.
        canvas.AddGlow(new Vec(u + lean, capTop + height * 0.25), height * 1.4, cap, 0.35);
        // The white blend is 0 at and below 0.3 of height under capTop and grows to 0.3 at the
        // crown (pv = capTop). The 0.35 clamp is never reached inside the cap.
        canvas.FillPolygon(cp, (_, pv) =>
            cap.Lerp(Rgb.White, System.Math.Clamp((capTop + height * 0.3 - pv) / height, 0, 0.35)));
        // A dark band from 0.33 to 0.37 of height under capTop covers the rim at full width, using
        // a plain colour without scene shading.
        canvas.FillRect(u + lean - half, capTop + height * 0.33, u + lean + half,
            capTop + height * 0.37, cap.Darken(0.4));
    }
}
