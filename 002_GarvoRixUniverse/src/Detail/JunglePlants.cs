/*
 * Draws jungle plants onto a Canvas, taking shapes, shading and random variation from a
 * UniverseScene. Every method works in canvas coordinates where V grows downward, so going up
 * means subtracting from V. Horizontal offsets are divided by canvas.Aspect so that lengths
 * measured in V units look as wide as they are tall. Liana and JungleTree build on the smaller
 * pieces: both hang HangingVine strands. JungleTree stacks buttress roots, trunk, branches, ivy,
 * vines and one or two CanopyMass crowns, back to front. In winter scenes Palm stops after the
 * trunk and JungleTree after the branches, leaving bare wood.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class JunglePlants
{
    /// <summary>A tall date palm, its trunk curving into an umbrella of fronds.</summary>
    public static void Palm(Canvas canvas, UniverseScene scene, double u, double baseV, double height, double lean)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        // Trunk centreline for t from 0 at the foot to 1 at the top. The sine bow makes the lean
        // build along the trunk: it peaks at lean*height*0.35 (before aspect) near t≈0.83 and
        // eases slightly by the crown.
        Vec At(double t) => new(u + (lean * height * 0.35 * Math.Sin(t * Math.PI * 0.6)) / aspect,
                                baseV - t * height);

        var bark = Tint.Desert(scene, Swatches.JunglePlants.PalmBark);
        var leaf = Tint.Desert(scene, Swatches.JunglePlants.PalmLeaves);

        var half = height * 0.045;
        var wedgeTop = At(0.05);
        // Solid foot wedge from the base up to At(0.05), 1.5·half wide at the ground and 1.1·half
        // at its top, so the segmented strokes start on a filled base.
        canvas.FillPolygon(new[]
        {
            new Vec(u - half * 0.75 / aspect, baseV),   new Vec(u + half * 0.75 / aspect, baseV),
            new Vec(wedgeTop.U + half * 0.55 / aspect, wedgeTop.V), new Vec(wedgeTop.U - half * 0.55 / aspect, wedgeTop.V)
        }, scene.Shade(bark, -0.25 + scene.LightSide * -0.05), 1);
        for (var i = 0; i < 16; i++)
        {
            // The first band starts at 0.03 instead of 0 so it overlaps the foot wedge. Widths
            // taper from about 1.14·half at the bottom to about 0.78·half at the top, and even and
            // odd bands alternate lighter and darker.
            var from = Math.Max(0.03, i / 16.0);
            var to = (i + 1) / 16.0;
            var width = half * (1.15 - from * 0.4);
            canvas.DrawLine(At(from), At(to), width,
                scene.Shade(bark, (i % 2 == 0 ? 0.05 : -0.25) + scene.LightSide * -0.05));
        }

        var top = At(1);
        // Winter returns here with only the trunk drawn: no dates, no fronds and no further random
        // draws.
        if (scene.IsWinter) return;
        canvas.FillCircle(new Vec(top.U, top.V + height * 0.05), height * 0.04,
            Tint.Desert(scene, Swatches.JunglePlants.Dates), 1, 0);

        var frondCount = 9 + rng.Next(4);
        for (var i = 0; i < frondCount; i++)
        {
            // Spreads fronds over the upper half-circle from -π to 0, one jittered slot per frond.
            // For example, 10 fronds with slot offset 0.5 put frond 0 at -0.95π and frond 9 at
            // -0.05π, before the extra ±0.15 radian jitter.
            var angle = -Math.PI + (Math.PI * (i + rng.Range(0.2, 0.8))) / frondCount;
            angle += rng.Range(-0.15, 0.15);
            var dirU = Math.Cos(angle);
            var dirV = Math.Sin(angle);
            var length = height * rng.Range(0.38, 0.5);
            // Sag scales with how horizontal the frond is: a near-vertical frond (dirU≈0) gets 0.5
            // of the droop factor, a fully sideways one 1.1.
            var droop = length * rng.Range(0.5, 0.9) * (0.5 + Math.Abs(dirU) * 0.6);

            // Rachis point at fraction c: straight out along the direction, plus droop·c², so the
            // tip is pulled down most and the frond arches.
            Vec Point(double c) => new(top.U + (dirU * length * c) / aspect, top.V + dirV * length * c + droop * c * c);

            // Fronds whose horizontal direction is opposite in sign to scene.LightSide get +0.25
            // shade; the others get -0.25.
            var side = dirU * -scene.LightSide > 0 ? 0.25 : -0.25;
            var fill = scene.Shade(leaf, side + rng.Range(-0.1, 0.1));
            const int segments = 12;
            for (var s = 0; s < segments; s++)
            {
                var start = Point(s / (double)segments);
                var finish = Point((s + 1) / (double)segments);
                canvas.DrawLine(start, finish, height * 0.008 * (1 - s / (double)segments * 0.6), fill);
                // leaflets sprout off both sides of the rachis
                var leafLength = length * 0.22 * (1 - s / (double)segments * 0.7);
                // Unit tangent of this rachis segment, with U scaled by aspect so the
                // perpendicular is a true right angle on the canvas. The 1e-6 floor avoids
                // dividing by zero on a zero-length segment.
                var tanU = (finish.U - start.U) * aspect;
                var tanV = finish.V - start.V;
                var tanLength = Math.Max(1e-6, Math.Sqrt(tanU * tanU + tanV * tanV));
                tanU /= tanLength;
                tanV /= tanLength;
                foreach (var direction in new[] { -1.0, 1.0 })
                {
                    // Leaflet direction mixes the perpendicular (weight 0.6, side chosen by
                    // direction), some forward tangent (0.35) and a constant +0.55 in V, so
                    // leaflets on both sides hang downward.
                    var leafletU = -tanV * direction * 0.6 + tanU * 0.35;
                    var leafletV = tanU * direction * 0.6 + tanV * 0.35 + 0.55;
                    var leafletLength = Math.Sqrt(leafletU * leafletU + leafletV * leafletV);
                    var tip = new Vec(start.U + (leafletU / leafletLength * leafLength) / aspect, start.V + leafletV / leafletLength * leafLength);
                    // Leaflets on the direction>0 side are blended 40% toward a darker fill so the
                    // two rows read apart.
                    canvas.DrawLine(start, tip, height * 0.006, fill.Lerp(fill.Darken(0.3), direction > 0 ? 0.4 : 0));
                }
            }
        }
    }

    /// <summary>Wandering, dangling liana vine along a curved path with scattered leaves.</summary>
    public static void HangingVine(Canvas canvas, UniverseScene scene, double u, double topV, double length, Rgb leaves)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        // Sideways sway is 3–8% of the vine's length, converted to U units.
        var amplitude = length * rng.Range(0.03, 0.08) / aspect;
        var waves = rng.Range(0.8, 1.8);
        var phase = rng.Range(0, Math.Tau);

        // Subtracting sin(phase) pins At(0) to exactly (u, topV), so the vine starts at its anchor
        // whatever the random phase.
        Vec At(double t) => new(u + amplitude * (Math.Sin(t * Math.PI * waves + phase) - Math.Sin(phase)),
                                topV + t * length);

        var baseWidth = Math.Max(0.0012, length * 0.012);
        var leafSize = Math.Max(0.0025, length * 0.025);
        var bark = scene.Shade(leaves, -0.55);

        // One segment per 1/120 of length, clamped to 6–40. For example, length 0.2 gives 24
        // segments, and length 0.01 still gives 6.
        var segments = Math.Clamp((int)(length * 120), 6, 40);
        for (var i = 0; i < segments; i++)
        {
            var from = i / (double)segments;
            var to = (i + 1) / (double)segments;
            var point = At(from);
            canvas.DrawLine(point, At(to), baseWidth * (1 - from * 0.5), bark);

            // Leaves alternate sides on even and odd segments, sitting 0.7 leaf sizes sideways and
            // 0.3 down, and shrink to 60% by the bottom.
            var fold = (i % 2 == 0 ? -1 : 1) * leafSize * 0.7 / aspect;
            var side = fold * -scene.LightSide > 0 ? 0.25 : -0.2;
            canvas.FillCircle(new Vec(point.U + fold, point.V + leafSize * 0.3),
                              leafSize * (1 - from * 0.4), scene.Shade(leaves, side + rng.Range(-0.25, 0.25)));
        }
    }

    /// <summary>A woody liana swinging sideways across, with lianas hanging from it.</summary>
    public static void Liana(Canvas canvas, UniverseScene scene, Vec from, Vec to, double sag, Rgb leaves)
    {
        // Straight line from from to to plus a parabolic sag: sag·4t(1−t) is 0 at both ends and
        // exactly sag at t=0.5.
        Vec At(double t) => new(from.U + (to.U - from.U) * t, from.V + (to.V - from.V) * t + sag * 4 * t * (1 - t));

        var rng = scene.Random;
        var aspect = canvas.Aspect;
        // Length in V units, with the U span scaled by aspect. It sets stroke width, leaf size,
        // segment count and the lengths of the hanging vines.
        var length = Math.Sqrt(Math.Pow((to.U - from.U) * aspect, 2) + Math.Pow(to.V - from.V, 2));
        var bark = scene.Shade(Swatches.JunglePlants.LianaStem.Lerp(leaves, 0.3), -0.3);
        var stem = Math.Max(0.0015, length * 0.006);
        var leaf = Math.Max(0.0025, length * 0.012);

        // For example, length 0.5 gives 40 segments; the count is held between 10 and 60.
        var segments = Math.Clamp((int)(length * 80), 10, 60);
        for (var i = 0; i < segments; i++)
        {
            var a = i / (double)segments;
            var b = (i + 1) / (double)segments;
            canvas.DrawLine(At(a), At(b), stem, bark);
            // About 60% of segments get a leaf. It sits at a random point within the segment and
            // is jittered mostly downward (−0.5 to +1 leaf size in V).
            if (!rng.Chance(0.6))
                continue;
            var p = At(a + rng.Range(0, 1.0 / segments));
            canvas.FillCircle(new Vec(p.U + rng.Range(-1, 1) * leaf / aspect, p.V + rng.Range(-0.5, 1) * leaf),
                              leaf * rng.Range(0.6, 1.1), scene.Shade(leaves, rng.Range(-0.4, 0.35)));
        }

        // Two to five vines hang from the middle 70% of the liana, each 5–20% of its length.
        var hangers = 2 + rng.Next(4);
        for (var i = 0; i < hangers; i++)
        {
            var point = At(rng.Range(0.15, 0.85));
            HangingVine(canvas, scene, point.U, point.V, length * rng.Range(0.05, 0.2), leaves);
        }
    }

    /// <summary>Large pinnate leaf — banana and elephant-ear shaped alike.</summary>
    public static void BroadLeaf(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color,
        bool split)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        // Four to seven leaves. Having at least four keeps fronds−1 nonzero in the fan formula
        // below.
        var fronds = 4 + rng.Next(4);
        var stemColor = scene.Shade(color, -0.2);

        for (var i = 0; i < fronds; i++)
        {
            // Fans the leaves evenly across 2.2 radians centred on straight up, from −π/2−1.1 for
            // the first to −π/2+1.1 for the last.
            var angle = -Math.PI / 2 + ((i / (double)(fronds - 1)) - 0.5) * 2.2;
            angle += rng.Range(-0.15, 0.15);
            var petiole = size * rng.Range(0.3, 0.55);
            // Each petiole starts slightly off centre toward its own side and runs out to
            // leafStart, where the blade begins.
            var start = new Vec(u + Math.Cos(angle) * petiole * 0.15 / aspect, baseV);
            var leafStart = new Vec(u + Math.Cos(angle) * petiole / aspect, baseV + Math.Sin(angle) * petiole);
            canvas.DrawLine(start, leafStart, Math.Max(0.0012, size * 0.012), stemColor);

            var length = size * rng.Range(0.45, 0.65);
            // Split blades are wider, at 42–50% of their length, against 28–36% otherwise.
            var width = length * (split ? rng.Range(0.42, 0.5) : rng.Range(0.28, 0.36));
            // Curl takes the sign of the leaf's horizontal direction. Turning the tilt by curl
            // along the midrib therefore bends leaves on either side downward, away from the
            // centre.
            var curl = (Math.Cos(angle) >= 0 ? 1 : -1) * rng.Range(0.5, 1.0);

            // A tilted leaf is drawn as a polygon: the midrib curls a little at every
            // step and the blade is the outline around it.
            const int midSegments = 12;
            var midrib = new Vec[midSegments + 1];
            midrib[0] = leafStart;
            var tilt = angle;
            // Each of the 12 steps turns by curl/12, so the last midrib segment points the full
            // curl (0.5–1 radian) away from the petiole's angle.
            for (var s = 1; s <= midSegments; s++)
            {
                tilt += curl / midSegments;
                midrib[s] = new Vec(midrib[s - 1].U + Math.Cos(tilt) * length / midSegments / aspect,
                                    midrib[s - 1].V + Math.Sin(tilt) * length / midSegments);
            }

            // Both blade edges sit along the midrib's normal, swelling toward the middle.
            var left = new List<Vec>();
            var right = new List<Vec>();
            for (var s = 0; s <= midSegments; s++)
            {
                // Tangent by central difference, one-sided at the two ends. The normal (−dv, du)
                // is taken in aspect-corrected space and brought back to U by dividing by aspect.
                var before = midrib[Math.Max(0, s - 1)];
                var after = midrib[Math.Min(midSegments, s + 1)];
                var du = (after.U - before.U) * aspect;
                var dv = after.V - before.V;
                var mag = Math.Max(1e-9, Math.Sqrt(du * du + dv * dv));
                // Half-width follows sin^0.7 over 0.04…0.96 of the midrib, peaking at width/2
                // mid-leaf. At the base and tip it stays about 23% of that, since sin(0.04π)≈0.125
                // and 0.125^0.7≈0.23.
                var swell = width * 0.5 * Math.Pow(Math.Sin(Math.PI * Math.Min(1, s / (double)midSegments * 0.92 + 0.04)), 0.7);
                left.Add(new Vec(midrib[s].U + (-dv / mag) * swell / aspect, midrib[s].V + (du / mag) * swell));
                right.Add(new Vec(midrib[s].U - (-dv / mag) * swell / aspect, midrib[s].V - (du / mag) * swell));
            }
            // Reversing the right edge makes left then right one continuous outline: up one side
            // and back down the other.
            right.Reverse();
            var blade = left.Concat(right).ToArray();

            var tip = midrib[midSegments];
            var chordU = (tip.U - leafStart.U) * aspect;
            var chordV = tip.V - leafStart.V;
            var tone = rng.Range(-0.15, 0.15);
            canvas.FillPolygon(blade, (pu, pv) =>
            {
                // lit compares which side of the base-to-tip chord the pixel lies on (the sign of
                // the cross product) with the sign of LightSide. along is the pixel's projection
                // onto that chord, clamped to 0–1.
                var lit = ((pu - leafStart.U) * aspect * chordV - (pv - leafStart.V) * chordU > 0) == scene.LightSide > 0;
                var along = Math.Clamp(((pu - leafStart.U) * aspect * chordU + (pv - leafStart.V) * chordV) / (chordU * chordU + chordV * chordV + 1e-12), 0, 1);
                // sin(along·60) exceeds 0.85 in narrow bands about every 0.105 of the chord,
                // giving roughly nine dark veins. The blade also darkens by up to 0.15 toward its
                // base.
                var rib = Math.Sin(along * 60) > 0.85 ? -0.12 : 0;
                return scene.Shade(color, tone + (lit ? 0.25 : -0.2) + rib - (1 - along) * 0.15);
            });
            // midribs

            for (var s = 0; s < midSegments; s++)
                canvas.DrawLine(midrib[s], midrib[s + 1],
                    Math.Max(0.001, size * 0.006 * (1 - s / (double)midSegments)), scene.Shade(color, 0.45));
            if (split)
            {
                // Banana fronds tend to split along the midrib into tattered ribbons
                var shadow = scene.Shade(color, -0.85);
                var tear = Math.Max(0.001, size * 0.008);
                // Tears are cut at midrib stations 3, 5, 7 and 9. Because right was reversed,
                // right[Count−1−cut] is the edge point at the same station as left[cut]. Each tear
                // runs 55% of the way from the edge in to the midrib.
                for (var cut = 3; cut < midSegments - 1; cut += 2)
                {
                    var notch = midrib[cut];
                    foreach (var edge in new[] { left[cut], right[right.Count - 1 - cut] })
                        canvas.DrawLine(edge, new Vec(edge.U + (notch.U - edge.U) * 0.55, edge.V + (notch.V - edge.V) * 0.55),
                                        tear, shadow);
                }
            }
        }
    }

    /// <summary>Canopy crown silhouette — consecutive half-ellipses over a common crest and hem.</summary>
    public static void CanopyMass(Canvas canvas, UniverseScene scene, Vec at, double halfWidth, double height, Rgb leaves)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var bumpCount = 4 + rng.Next(4);
        var bumps = new (double Center, double HalfWidth, double Rise)[bumpCount];
        for (var i = 0; i < bumpCount; i++)
        {
            // Bump centres are jittered within equal slots across −0.85…0.85 of the normalised
            // width, with half-widths of 0.22–0.38 and rises of 0.75–1.05.
            var center = -0.85 + 1.7 * (i + rng.Range(0.2, 0.8)) / bumpCount;
            bumps[i] = (center, rng.Range(0.22, 0.38), rng.Range(0.75, 1.05));
        }

        // A random noise offset gives each crown its own slice of noise. leafScale makes the
        // leaf-noise frequency inverse to crown height, so clumps stay in proportion to the crown.
        var offset = rng.Next(1000);
        var leafScale = 9.0 / height;
        canvas.FillRect(at.U - halfWidth * 1.05, at.V - height * 1.15, at.U + halfWidth * 1.05, at.V + height * 0.5,
            (pu, pv) =>
            {
                // x is the pixel's offset across the crown, from −1 to 1. pediment is a semicircle
                // profile: 1 in the middle and 0 at the edges.
                var x = (pu - at.U) / halfWidth;
                if (Math.Abs(x) > 1)
                    return null;
                var pediment = Math.Sqrt(1 - x * x);

                var crestWave = 0.0;
                var gap = 1.0;
                foreach (var (center, bumpHalfWidth, rise) in bumps)
                {
                    var local = (x - center) / bumpHalfWidth;
                    if (Math.Abs(local) >= 1)
                        continue;
                    // Each bump is a half-ellipse damped by √pediment, so bumps near the edges
                    // stay low. crestWave keeps the highest bump over x, or 0 where no bump covers
                    // it.
                    var crest = rise * Math.Sqrt(1 - local * local) * Math.Sqrt(pediment);
                    if (crest > crestWave)
                        crestWave = crest;
                }

                // A gentle fbm swell to the crown top and hem
                var wave = (scene.Noise.Fbm(pu * aspect * 70 + offset, pv * 70, 2) - 0.5) * 0.18;
                // The top is 35% semicircle plus 65% highest bump, shifted by the noise wave; the
                // hem uses √pediment with 1.5× the wave. For example, at x=0 under a bump of rise
                // 1 centred there, with no wave, the top is at.V−height and the bottom is
                // at.V+0.35·height.
                var top = at.V - height * (0.35 * pediment + 0.65 * crestWave + wave);
                var bottom = at.V + height * (0.35 * Math.Sqrt(pediment) + wave * 1.5);
                if (pv < top || pv > bottom)
                    return null;

                foreach (var (center, bumpHalfWidth, rise) in bumps)
                {
                    var local = (x - center) / bumpHalfWidth;
                    if (Math.Abs(local) >= 1)
                        continue;
                    var crest = at.V - height * (0.35 * pediment + 0.65 * rise * Math.Sqrt(1 - local * local) * Math.Sqrt(pediment));
                    // gap is the smallest depth below any bump crest covering x, as a fraction of
                    // 0.35·height and clamped to 0–1. It is 0 when the pixel lies above some
                    // crest, and stays 1 where no bump covers x, which gives the full −0.35.
                    gap = Math.Min(gap, Math.Clamp((pv - crest) / (height * 0.35), 0, 1));
                }

                var depth = (pv - top) / Math.Max(1e-6, bottom - top);
                var leaf = scene.Noise.Fbm(pu * aspect * leafScale + offset, pv * leafScale * 1.3, 2);
                var colorShift = leaf > 0.6 ? 0.22 : leaf < 0.38 ? -0.22 : 0;
                // The shade adds up the scene.Round term (weight 0.35), a +0.30 base, up to −0.7
                // for depth from top to hem, the gap darkening, and ±0.22 where the leaf noise is
                // above 0.6 or below 0.38.
                var value = scene.Round(pu, at.U, halfWidth) * 0.35 + 0.30 - depth * 0.7 - gap * 0.35 + colorShift;
                return scene.Shade(leaves, value);
            });
    }

    /// <summary>Fig or banyan — a trunk that forks into branches under a wide green crown.</summary>
    public static void JungleTree(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb leaves)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var bark = Tint.Field(scene, Swatches.JunglePlants.TreeBark);
        // Trunk width is in U units. curve bows the trunk sideways by up to ±1.2 widths, and BaseX
        // gives the bowed centre at parameter t.
        var width = height * 0.04 / aspect;
        var curve = rng.Range(-0.6, 0.6) * width * 2;
        double BaseX(double t) => u + curve * Math.Sin(t * Math.PI * 0.8);

        // Buttress roots flare out on both sides at the foot of the trunk
        foreach (var side in new[] { -1.0, -0.4, 0.5, 1.0 })
        {
            // Each of the four roots starts 0.3·width out from the centre on its side and reaches
            // out by rootLength. Its outline drops from rootHeight to the ground as (1−t)^2.2 and
            // closes back at 0.2·width, 0.002 below baseV.
            var rootLength = width * rng.Range(1.6, 2.8) * side;
            var rootHeight = height * rng.Range(0.07, 0.13);
            // Roots on the side whose sign is opposite LightSide get +0.1 shade; the rest get
            // −0.45.
            var lit = side * -scene.LightSide > 0;
            var thread = new List<Vec>();
            for (var i = 0; i <= 8; i++)
            {
                var t = i / 8.0;
                thread.Add(new Vec(u + side * width * 0.3 + (rootLength - side * width * 0.3) * t,
                                   baseV - rootHeight * Math.Pow(1 - t, 2.2) + 0.002));
            }
            thread.Add(new Vec(u + side * width * 0.2, baseV + 0.002));
            canvas.FillPolygon(thread, scene.Shade(bark, lit ? 0.1 : -0.45));
        }

        // Trunk outline: the left edge bottom-up, then the right edge top-down, 13 points each.
        // Half-width tapers from 0.75 to 0.5 widths over 85% of the height.
        var trunk = new List<Vec>();
        for (var i = 0; i <= 12; i++)
        {
            var t = i / 12.0;
            trunk.Add(new Vec(BaseX(t * 0.85) - width * (0.75 - t * 0.25), baseV - t * height * 0.85));
        }
        for (var i = 12; i >= 0; i--)
        {
            var t = i / 12.0;
            trunk.Add(new Vec(BaseX(t * 0.85) + width * (0.75 - t * 0.25), baseV - t * height * 0.85));
        }
        canvas.FillPolygon(trunk, (pu, pv) =>
        {
            // t is the pixel's height as a fraction of the trunk. The bands noise runs at
            // frequency 300 across and 18 vertically, giving long vertical bark streaks.
            var t = (baseV - pv) / (height * 0.85);
            var bands = (scene.Noise.Fbm(pu * aspect * 300, pv * 18, 2) - 0.5) * 0.35;
            return scene.Shade(bark, scene.Round(pu, BaseX(t * 0.85), width * 0.75) * 0.7 + bands);
        });

        // The crotch sits at 82% of the height, just below the trunk's 85% top, so branches start
        // inside the trunk. The branches reach 87% height; the outer pair are thinner, at 0.8
        // against about 1.02 of height·0.012.
        var crotch = new Vec(BaseX(0.85), baseV - height * 0.82);
        var branchHeight = baseV - height * 0.9;
        var spread = height * rng.Range(0.28, 0.36) / aspect;
        foreach (var side in new[] { -1.0, -0.45, 0.45, 1.0 })
        {
            var tip = new Vec(crotch.U + side * spread * 0.7, branchHeight + height * 0.03);
            canvas.DrawLine(crotch, tip, height * 0.012 * (1.2 - Math.Abs(side) * 0.4), scene.Shade(bark, -0.3));
        }

        // Winter stops here with a bare trunk and branches: no ivy, vines or crowns.
        if (scene.IsWinter) return;
        // Vines climb the crown and the old bark of the trunk
        GroundPlants.Ivy(canvas, scene, BaseX(0.1), baseV - height * 0.05, height * rng.Range(0.3, 0.6),
                         14, 2, height * 0.01);
        // Vines hang from branch-tip level and are drawn before the crowns, which then cover where
        // the vines start.
        var hangers = 2 + rng.Next(4);
        for (var i = 0; i < hangers; i++)
            HangingVine(canvas, scene, crotch.U + rng.Range(-0.85, 0.85) * spread, branchHeight + height * 0.03,
                        height * rng.Range(0.12, 0.4), leaves);

        CanopyMass(canvas, scene, new Vec(crotch.U, branchHeight + height * 0.02), spread,
                   height * rng.Range(0.13, 0.17), leaves);
        // Half the trees get a second crown, narrower, set higher and shifted sideways, drawn over
        // the first.
        if (rng.Chance(0.5))
        {
            var offset = rng.Range(-0.4, 0.4) * spread;
            CanopyMass(canvas, scene, new Vec(crotch.U + offset, branchHeight - height * 0.06),
                       spread * rng.Range(0.4, 0.55), height * rng.Range(0.08, 0.11), leaves);
        }
    }
}
