/*
 * Paints the gate scene in layers, each drawn over the last: the cave, a ragged rock face, the
 * stepped facade and pillars, the framed bronze door with its rune border, the steps, the sconces
 * and two side crystals. Every size follows from one drawn height placed at scene.FocusU.
 * Horizontal extents are divided by the canvas aspect so they match vertical ones, and smaller v
 * lies higher. All props draw from the one scene.Random in a fixed order, so adding, removing or
 * reordering a draw changes everything placed after it for the same seed.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// A dwarven gate hewn into the cavern's rock face. A stepped facade of coursed
/// stone is flanked by two pillars. Its pointed bronze door has a rune-lit frame.
/// Steps lead down from the gate, and fire sconces burn on either side. Crystals
/// grow in the native cave beyond it.
/// </summary>
internal static class DwarvenGateLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;

        var hewn = palette.Stone.Darken(0.25);
        var rock = palette.Stone.Darken(0.55);
        var bronze = Swatches.Underground.Bronze.Lerp(hewn, 0.3);
        var rune = palette.Accent.Lerp(Swatches.MagicCyan, 0.4).Lighten(0.3);
        var aspect = canvas.Aspect;
        var fire = Swatches.Underground.Fire;

        // the cave around the gate: its ceiling and a few stalagmites off to the sides
        UndergroundScenery.Ceiling(canvas, scene, rock);
        for (var i = 0; i < 6; i++)
        {
            // Each stalagmite lands in the outer quarter on one side or the other, which keeps the
            // middle of the frame clear.
            var u = random.Chance(0.5) ? random.Range(0.0, 0.25) : random.Range(0.75, 1.0);
            Rocks.Stalagmite(canvas, scene, u, scene.GroundV(u) + random.Range(0.0, 0.08), random.Range(0.012, 0.03),
                random.Range(0.07, 0.18), rock.Lighten(0.08));
        }

        var u0 = scene.FocusU;
        var height = random.Range(0.42, 0.5) * scene.Scale;
        // The lowest step edge sits 0.2 below the ground at the focus, capped at 0.92. For
        // example, GroundV 0.6 gives spring 0.8, and with height 0.45 the foot is 0.746 and the
        // top 0.296.
        var spring = System.Math.Min(scene.GroundV(u0) + 0.2, 0.92);
        var foot = spring - height * 0.12;
        var frontHalf = height * 0.55 / aspect;
        var top = foot - height;
        // The rock face is 1.9 to 2.4 times wider than the facade, which leaves a margin of raw
        // rock on both sides.
        var wallHalf = frontHalf * random.Range(1.9, 2.4);

        // hewn stone laid in courses
        Rgb Stone(double pu, double pv, double light) =>
            scene.Shade(hewn, light + Texture.Bricks(pu, pv, aspect, 0.03) * 0.35 +
                              (scene.Noise.Fbm(pu * aspect * 50, pv * 50, 2) - 0.5) * 0.3);

        // the rock face the gate is cut into, with ragged sides rising to the ceiling
        var wall = new List<Vec> { new(u0 - wallHalf, foot + 0.02) };
        for (var i = 0; i <= 12; i++)
        {
            var t = i / 12.0;
            // Points run up the left side from just below the foot to v = 0, drifting outward by
            // up to 0.04 at the top with a small sine wobble. The right side is then walked back
            // down with a different sine phase, so the outline stays in order and the two edges
            // differ.
            wall.Add(new Vec(u0 - wallHalf - Math.Sin(t * 7) * 0.02 - t * 0.04, foot + 0.02 - t * (foot + 0.02)));
        }

        for (var i = 12; i >= 0; i--)
        {
            var t = i / 12.0;
            wall.Add(new Vec(u0 + wallHalf + Math.Sin(t * 6 + 2) * 0.02 + t * 0.04, foot + 0.02 - t * (foot + 0.02)));
        }

        canvas.FillPolygon(wall, (pu, pv) =>
        {
            // Pixels where the noise lies within 0.012 of its midpoint trace thin contour lines,
            // which are darkened by 0.2 as cracks.
            var crack = Math.Abs(scene.Noise.Fbm(pu * aspect * 14, pv * 9, 3) - 0.5) < 0.012 ? -0.2 : 0;
            return scene.Shade(rock.Lighten(0.06), -0.25 + scene.Round(pu, u0, wallHalf) * 0.3 + crack +
                                                   (scene.Noise.Fbm(pu * aspect * 30, pv * 30, 3) - 0.5) * 0.5);
        }, 1);

        // the stepped facade
        canvas.FillPolygon(new Vec[]
        {
            new(u0 - frontHalf, foot),
            new(u0 - frontHalf, top + height * 0.25),
            new(u0 - frontHalf * 0.8, top + height * 0.25),
            new(u0 - frontHalf * 0.8, top + height * 0.1),
            new(u0 - frontHalf * 0.55, top + height * 0.1),
            new(u0 - frontHalf * 0.55, top),
            new(u0 + frontHalf * 0.55, top),
            new(u0 + frontHalf * 0.55, top + height * 0.1),
            new(u0 + frontHalf * 0.8, top + height * 0.1),
            new(u0 + frontHalf * 0.8, top + height * 0.25),
            new(u0 + frontHalf, top + height * 0.25),
            new(u0 + frontHalf, foot),
        }, (pu, pv) => Stone(pu, pv, -0.15), 1);

        // pillars, each with a capital and a base
        foreach (var side in new[] { -1.0, 1.0 })
        {
            // Pillars stand at 0.68 of the facade half-width, each 0.22 of it wide. The light term
            // runs from -1 to 1 across the shaft, times -LightSide, so one flank is lit and the
            // other shaded.
            var pc = u0 + side * frontHalf * 0.68;
            var pw = frontHalf * 0.11;
            var pillarTop = top + height * 0.3;
            canvas.FillRect(pc - pw, pillarTop, pc + pw, foot,
                (pu, pv) => Stone(pu, pv, (pu - pc) / pw * -scene.LightSide * 0.25 + 0.1), 1);
            // The capital overhangs to 1.5 half-widths just above the shaft top, and the base
            // overhangs to 1.4 at the foot; both are lighter than the shaft.
            canvas.FillRect(pc - pw * 1.5, pillarTop - height * 0.04, pc + pw * 1.5, pillarTop, (pu, pv) => Stone(pu, pv, 0.3), 1);
            canvas.FillRect(pc - pw * 1.4, foot - height * 0.035, pc + pw * 1.4, foot, (pu, pv) => Stone(pu, pv, 0.2), 1);
        }

        // the pointed door: a stone frame around bronze leaves
        var doorHalf = frontHalf * 0.36;
        // The door's straight sides end 0.36 of the height below the top, and its point rises a
        // further 0.14 of the height.
        var shoulder = top + height * 0.36;
        var apex = shoulder - height * 0.14;
        // The frame is the door outline grown by 0.012 at the sides and 0.02 at the point. The
        // bronze is drawn after it, so only that border shows.
        canvas.FillPolygon(new Vec[]
        {
            new(u0 - doorHalf - 0.012, foot),
            new(u0 - doorHalf - 0.012, shoulder),
            new(u0, apex - 0.02),
            new(u0 + doorHalf + 0.012, shoulder),
            new(u0 + doorHalf + 0.012, foot),
        }, (pu, pv) => Stone(pu, pv, 0.25), 1);
        // Bronze is banded horizontally by the sine of pv, with a period of about 0.039 in v. The
        // two leaves are lit oppositely according to scene.LightSide.
        canvas.FillPolygon(new Vec[]
        {
            new(u0 - doorHalf, foot),
            new(u0 - doorHalf, shoulder),
            new(u0, apex),
            new(u0 + doorHalf, shoulder),
            new(u0 + doorHalf, foot),
        }, (pu, pv) => scene.Shade(bronze, -0.2 + Math.Sin((pv - apex) * 160) * 0.08 + (pu < u0 ? -1 : 1) * scene.LightSide * 0.12), 1);
        canvas.DrawLine(new Vec(u0, apex), new Vec(u0, foot), 0.003, scene.Shade(bronze, -0.8), 1);
        for (var band = 0; band < 4; band++)
        {
            // Bands sit at 0.15, 0.40, 0.65 and 0.90 of the way from the shoulder to the foot.
            var v = shoulder + (foot - shoulder) * (0.15 + band * 0.25);
            canvas.DrawLine(new Vec(u0 - doorHalf, v), new Vec(u0 + doorHalf, v), 0.0025, scene.Shade(bronze, -0.6), 1);
        }

        // runes running around the door's frame
        var runeU = doorHalf + 0.006;
        // The four runs go up the left jamb, up the left slope to the point, down the right slope
        // and down the right jamb, just outside the bronze.
        Runes(canvas, scene, new Vec(u0 - runeU, foot - 0.01), new Vec(u0 - runeU, shoulder), aspect, rune);
        Runes(canvas, scene, new Vec(u0 - runeU, shoulder), new Vec(u0, apex - 0.01), aspect, rune);
        Runes(canvas, scene, new Vec(u0, apex - 0.01), new Vec(u0 + runeU, shoulder), aspect, rune);
        Runes(canvas, scene, new Vec(u0 + runeU, shoulder), new Vec(u0 + runeU, foot - 0.01), aspect, rune);

        // steps leading down from the gate, widening as they come nearer
        for (var i = 0; i < 5; i++)
        {
            // The span from foot to spring is split into five equal rows. Each row widens from
            // 0.85 to 1.25 times the facade half-width, and each is darker the nearer it is.
            var t0 = i / 5.0;
            var t1 = (i + 1) / 5.0;
            var half = frontHalf * (0.75 + t1 * 0.5);
            var v0 = foot + (spring - foot) * t0;
            var v1 = foot + (spring - foot) * t1;
            canvas.FillRect(u0 - half, v0, u0 + half, v1, (pu, pv) => Stone(pu, pv, -0.2 - t0 * 0.2), 1);
            // each step is its own face: the near edge catches
            canvas.FillRect(u0 - half, v0, u0 + half, v0 + 0.003, scene.Shade(hewn, 0.4), 1);
        }

        // wall sconces with a magically steady flame
        foreach (var side in new[] { -1.0, 1.0 })
        {
            // Sconces stand at 1.2 facade half-widths, just outside the facade, with their base at
            // the level of the lowest step.
            var sx = u0 + side * frontHalf * 1.2;
            var sy = spring - 0.005;
            canvas.DrawLine(new Vec(sx, sy), new Vec(sx, sy - 0.1), 0.008, scene.Shade(hewn, -0.4), 1);
            canvas.FillRect(sx - 0.03 / aspect, sy - 0.12, sx + 0.03 / aspect, sy - 0.1, scene.Shade(hewn, -0.2), 1);
            for (var i = 0; i < 3; i++)
            {
                // Three flame discs stack upward, shrinking in radius from 0.018 to 0.010 and
                // lightening, each jittered sideways by a random draw.
                canvas.FillCircle(new Vec(sx + random.Range(-0.008, 0.008) / aspect, sy - 0.13 - i * 0.012), 0.018 - i * 0.004, fire.Lighten(i * 0.2), 0.9);
            }

            canvas.AddGlow(new Vec(sx, sy - 0.14), 0.16, fire, 0.45);
        }

        // crystals in the native cave beyond this man-made place, one at a time
        var f0 = u0 - frontHalf * 1.2 - 0.09;
        // f0 and f1 keep the crystals beyond the sconces plus a margin: a left crystal is never
        // right of f0, and a right one is never left of f1.
        var f1 = u0 + frontHalf * 1.2 + 0.09;
        for (var side = 0; side < 2; side++)
        {
            var fu = side == 0
                ? Math.Min(random.Range(0.04, 0.2), f0)
                : Math.Max(random.Range(0.8, 0.96), f1);
            // When the gate sits near an edge, the bound pushes the crystal off the canvas and
            // that side is skipped. Skipping the left side also skips its later draws, which
            // shifts the values the right side receives.
            if (fu < 0.03 || fu > 0.97)
            {
                continue;
            }

            Crystals.Cluster(canvas, scene, fu, scene.GroundV(fu) + random.Range(0.1, 0.2),
                palette.Accent.Lerp(Rgb.FromHsv(random.NextDouble(), 0.7, 1), 0.3), random.Range(0.8, 1.2));
        }
    }

    /// <summary>Running rune marks along a line of hewn stone, with a faint glow.</summary>
    private static void Runes(Canvas canvas, UniverseScene scene, Vec from, Vec to, double aspect, Rgb rune)
    {
        // There is one mark per 0.018 of aspect-corrected length, truncated. For example, a jamb
        // 0.278 long gets 15 marks, and a run shorter than 0.018 gets no marks but still gets its
        // glow.
        var steps = (int)(Math.Sqrt(Math.Pow((to.U - from.U) * aspect, 2) + Math.Pow(to.V - from.V, 2)) / 0.018);
        for (var i = 0; i < steps; i++)
        {
            // The half-step offset centres each mark in its slot, so no mark falls on a corner
            // shared by two runs.
            var t = (i + 0.5) / steps;
            var at = new Vec(from.U + (to.U - from.U) * t, from.V + (to.V - from.V) * t);
            canvas.DrawLine(new Vec(at.U - 0.004 / aspect, at.V + 0.004), new Vec(at.U, at.V - 0.004), 0.0018, rune);
            // Texture.Hash(i, 5) scales the second stroke's reach, so neighbouring marks differ in
            // shape.
            canvas.DrawLine(new Vec(at.U, at.V - 0.004), new Vec(at.U + 0.004 * Texture.Hash(i, 5) / aspect, at.V + 0.004), 0.0018, rune);
        }

        canvas.AddGlow(new Vec((from.U + to.U) / 2, (from.V + to.V) / 2), 0.05, rune, 0.15);
    }
}
