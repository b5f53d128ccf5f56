/*
 * Draws two northern trees straight onto the canvas. Conifer stacks a trunk and four lobed tiers,
 * each shaded per pixel from its position across the tier, its depth into the tier and needle
 * noise. Birch builds a leaning, tapering stem polygon, grows a recursive twig tree from points up
 * the stem while collecting the outermost segments, then dabs leaf circles along those segments
 * unless the tree is bare for winter. The season changes color: autumn darkens spruce needles and
 * turns birch leaves gold, and winter strips a birch crown unless it is frosted. All jitter comes
 * from scene.Random, so call order decides the outcome.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Birch and spruce — the northern green. A birch is pale and very airy;
/// a spruce is dense, narrow, and layered.
/// </summary>
public static class NorthernTrees
{
    /// <summary>
    /// A spruce: dark, conical, built from stacked tiers.
    /// </summary>
    public static void Conifer(
        Canvas canvas, UniverseScene scene,
        double u, double baseV, double height, Rgb needles)
    {
        // In autumn the needles darken a little toward a deep green.
        if (scene.Season == Season.Autumn)
        {
            // The brightest channel serves as the needles' HSV value and carries into a green of
            // hue 0.36 at 80%, with 15% of the original mixed back; needles peaking at 0.5 start
            // from a green of value 0.4.
            var v = Math.Max(needles.R, Math.Max(needles.G, needles.B));
            needles = Rgb.FromHsv(0.36, 0.45, v * 0.8).Lerp(needles, 0.15);
        }
        var aspect = canvas.Aspect;
        // The widest tier spans 48% of the height, corrected by canvas.Aspect so the cone keeps
        // its proportions on a wide canvas.
        var halfWidth = height * 0.24 / aspect;
        var trunk = Swatches.NorthernTrees.ConiferBark.Lerp(scene.Palette.GroundBottom, 0.4);

        // A short trunk under the lowest tier.
        canvas.FillRect(u - halfWidth * 0.12, baseV - height * 0.2,
            u + halfWidth * 0.12, baseV, scene.Shade(trunk, -0.3));

        // Four tiers, each a lobed polygon with noise on its surface.
        const int tiers = 4;
        for (var tier = 0; tier < tiers; tier++)
        {
            // Tiers start 12% of the height above the foot and step up 20% each while each is 38%
            // tall, so they overlap and the top tier peaks at 0.72 + 0.38 = 1.1 of the height
            // above the foot.
            var tierBase = baseV - height * 0.12 - height * 0.2 * tier;
            var tierHeight = height * 0.38;
            // Tier widths run 1, 0.8, 0.6 and 0.4 of halfWidth from the bottom up.
            var tierHalf = halfWidth * (1 - tier * 0.2);
            var tierTop = tierBase - tierHeight;

            var outline = new List<Vec> { new(u, tierTop) };
            const int lobes = 4;
            // The hem runs from the right tip (i = 4) to the left (i = -4); odd i points rise by
            // 12% of the tier height, scalloping the hem, and the fill closes back to the apex.
            for (var i = lobes; i >= -lobes; i--)
            {
                var x = tierHalf * i / lobes;
                var lobe = Math.Abs(i) % 2; // alternating lobe depth per side
                outline.Add(new Vec(u + x,
                    tierBase - lobe * tierHeight * 0.12));
            }

            canvas.FillPolygon(outline, (pu, pv) =>
            {
                // Light across the tier minus 0.45 times the depth below its apex, so each tier is
                // darkest at its hem, plus needle noise of ±0.25.
                var across = scene.Round(pu, u, tierHalf) * 0.8;
                var into = (pv - tierTop) / tierHeight;
                var texture = (scene.Noise.Fbm(pu * aspect * 90, pv * 90, 2) - 0.5) * 0.5;
                return scene.Shade(needles, across - into * 0.45 + texture);
            });
        }
    }

    /// <summary>
    /// A birch: pale bark, white markings, and a crown of leaves dabbed on
    /// in loose, overlapping strokes.
    /// `frosted` keeps the crown even through winter.
    /// </summary>
    public static void Birch(
        Canvas canvas, UniverseScene scene,
        double u, double baseV, double height, Rgb crown, bool frosted)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        // Leans up to 5% of the height either way at the top, corrected by canvas.Aspect.
        var lean = r.Range(-0.05, 0.05) * height / aspect;
        // A single strand of a trunk this high is a thin line and the bark
        // reads as a scribble — so the stem has to be broad enough to carry
        // its own grain.
        var half = height * 0.022 / aspect;

        // The centre line bends quadratically: no offset at the foot, a quarter of the lean at
        // half height, and the full lean at the full height.
        static Vec PointAt(double baseV, double height, double u, double lean, double v)
        {
            var frac = (baseV - v) / height;
            return new Vec(u + lean * frac * frac, v);
        }

        // The stem narrows linearly to 25% of half at full height; the clamp keeps rows below the
        // foot or above the top at the end widths.
        static double HalfAt(double baseV, double height, double half, double v) =>
            half * (1 - Math.Clamp((baseV - v) / height, 0, 1) * 0.75);

        var outline = new List<Vec>();
        const int steps = 12;
        // The outline climbs the left edge in 13 points to 92% of the height, then comes down the
        // right edge, so the polygon closes at the foot.
        for (var i = 0; i <= steps; i++)
        {
            var v = baseV - height * 0.92 * i / steps;
            var p = PointAt(baseV, height, u, lean, v);
            outline.Add(new Vec(p.U - HalfAt(baseV, height, half, v), v));
        }
        for (var i = steps; i >= 0; i--)
        {
            var v = baseV - height * 0.92 * i / steps;
            var p = PointAt(baseV, height, u, lean, v);
            outline.Add(new Vec(p.U + HalfAt(baseV, height, half, v), v));
        }

        var bark = Tint.Field(scene, Swatches.NorthernTrees.BirchBark);
        var marks = Tint.Field(scene, Swatches.NorthernTrees.BirchMarks);
        // Shifts every noise lookup on this tree so each birch gets its own markings.
        var offset = r.Next(1000);

        canvas.FillPolygon(outline, (pu, pv) =>
        {
            // Centre and half-width are recomputed for the pixel's own row, so the marking noise
            // is measured across the stem's local width.
            var centerU = PointAt(baseV, height, u, lean, pv).U;
            var widthAtV = Math.Max(0.000_001, HalfAt(baseV, height, half, pv));
            var wobble = scene.Noise.Fbm(
                (pu - centerU) / widthAtV * 1.5 + offset, pv * 160, 2);

            // The pale markings, plus a band of them near the foot.
            var fraction = (baseV - pv) / height;
            // A marking forms where wobble passes 0.67, or in the bottom 10% where finer noise
            // passes a threshold that falls toward the foot: 0.3 at a tenth of the way to the top
            // (fraction 0.05), 0.15 at the foot.
            var mark = wobble > 0.67 ||
                fraction < 0.1 &&
                scene.Noise.Fbm(
                    pu * aspect * 400 + offset, pv * 260, 2) >
                    0.45 - (0.1 - fraction) * 3;

            // Rounding uses 1.3 times the local width, so the stem's edges do not fall all the way
            // to the darkest shade.
            return scene.Shade(mark ? marks : bark,
                scene.Round(pu, centerU, widthAtV * 1.3) * 0.75);
        });

        // Twigs running up into the crown.
        var twigs = Tint.Field(scene, Swatches.NorthernTrees.BirchTwigs);

        // The outermost twig segments, where the leaves go.
        var outer = new List<(Vec From, Vec To)>();

        // Draws one segment, with cos scaled by canvas.Aspect, then recurses into two children
        // 60–75% as long and 0.6 as thick, bent ±0.45 rad plus jitter. Depth-1 and depth-0
        // segments and each drooping tip go into outer; a depth-2 strand draws seven segments and
        // four tips and adds ten entries.
        void Branch(Vec from, double angle, double length, double thickness, int depth)
        {
            var to = new Vec(
                from.U + Math.Cos(angle) * length / aspect,
                from.V + Math.Sin(angle) * length);
            // Lines never go thinner than 0.0012, however far the 0.6 thinning has run.
            canvas.DrawLine(from, to, Math.Max(0.0012, thickness),
                scene.Shade(twigs, -0.2));
            if (depth <= 1)
            {
                outer.Add((from, to));
            }

            if (depth == 0)
            {
                // A hanging finger at the end — birch twigs droop.
                var tip = new Vec(to.U + Math.Cos(angle) * length * 0.2 / aspect,
                    to.V + length * r.Range(0.8, 1.4));
                canvas.DrawLine(to, tip, Math.Max(0.001, thickness * 0.7),
                    scene.Shade(twigs, -0.1), 0.8);
                outer.Add((to, tip));
                return;
            }

            for (var side = 0; side < 2; side++)
            {
                var bend = (side - 0.5) * 0.9;
                Branch(to, angle + bend + r.Range(-0.2, 0.2),
                    length * r.Range(0.6, 0.75), thickness * 0.6, depth - 1);
            }
        }

        // A little trunk of twigs, then the crown they hold up.
        {
            // Twigs fan from mid-stem, left and right of the trunk centre.
            var strands = 6 + r.Next(4);
            for (var i = 0; i < strands; i++)
            {
                // Strands sit from 38% to 90% of the height, evenly spaced with ±3% jitter and
                // alternating sides; with 6 strands, i = 3 lands near 64%.
                var frac = 0.38 + 0.52 * i / strands + r.Range(-0.03, 0.03);
                var at = PointAt(baseV, height, u, lean, baseV - height * frac);
                var side = i % 2 == 0 ? 1.0 : -1.0;
                // Fan outward from vertical — twigs lean away, not along the trunk.
                var angle = -Math.PI / 2 + side * r.Range(0.55, 1.05);
                // Strands get shorter higher up through (1.15 - frac), and start at 55% of the
                // stem half-width, with the aspect correction taken back out.
                Branch(at, angle, height * r.Range(0.11, 0.17) * (1.15 - frac),
                        half * aspect * 0.55, depth: 2);
            }
        }

        // Returning here skips the leaves, leaving only twigs on a winter birch.
        if (scene.IsWinter && !frosted)
        {
            return; // bare in winter, unless frosted
        }

        // Autumn turns the crown to gold, ochre, and brown rather than green.
        // Drawn after the twigs so the bare branches show through between
        // leaves.
        var autumn = !frosted && scene.Season == Season.Autumn;
        // Autumn moves 75% toward a gold of hue 0.13 whose value is crown.G + 0.1; frosted crowns
        // keep their own color.
        var leaves = autumn
            ? crown.Lerp(Rgb.FromHsv(0.13, 0.75, crown.G + 0.1), 0.75)
            : crown;

        // Leaf shading is centred on the stem at 66% of the height and spread over 22% of the
        // height, aspect-corrected.
        var trunkU = PointAt(baseV, height, u, lean, baseV - height * 0.66).U;
        var extent = height * 0.22 / aspect;
        foreach (var (from, to) in outer)
        {
            // Dab several leaf circles along each outer twig, so the crown is
            // a mass of small leaves rather than one overlapping blob.
            for (var k = 0; k < 4; k++)
            {
                // Four leaves at random points along each outer segment: 6 strands of 10 segments
                // give 240 dabs.
                var t = r.NextDouble();
                var at = new Vec(
                    from.U + (to.U - from.U) * t,
                    from.V + (to.V - from.V) * t);
                // Round about the crown centre plus a height term that is zero at 80% of the
                // height, brighter above and darker below, with ±0.12 jitter.
                var offsetFrac = scene.Round(at.U, trunkU, extent) * 0.6
                               - ((at.V - (baseV - height * 0.8)) / height * 0.6)
                               + r.Range(-0.12, 0.12);
                // Frosted leaves stay smaller, at most 1.5% of the height against 2%.
                var leafRadius = height * r.Range(0.008, frosted ? 0.015 : 0.02);
                canvas.FillCircle(at, leafRadius, scene.Shade(leaves, offsetFrac),
                    r.Range(0.6, 0.9), softness: 0.5);
            }
        }
    }
}
