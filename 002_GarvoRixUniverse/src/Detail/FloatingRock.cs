/*
 * Draws the parts of a floating rock island centred on u with half-width half and top edge v.
 * Underside returns a per-pixel colouring for the banded lower body, Roots hangs lines beneath it,
 * and Cap lays an earth bank and a ragged grass lip along the top edge. Veined and Debris add
 * separate stones. Roots and Debris draw from scene.Random, so calling them in a different order
 * shifts every later random value. The far parameter, 0 when near, thins roots and the cap and
 * blends debris toward the haze colour.
 */

namespace GarvoRix.Universe.Detail;

internal static class FloatingRock
{
    // Stringy roots hanging from the soil under the stone, thinner with distance.
    public static void Roots(Canvas canvas, UniverseScene scene, double u, double v, double half,
        double depth, Rgb earth, double far, int count)
    {
        var random = scene.Random;
        for (int i = 0; i < count; i++)
        {
            // Roots stay within the middle 60% on each side, so along is 1 under the centre and
            // 0.4 at the outer limit.
            double offset = random.Range(-0.6, 0.6) * half;
            double along = 1 - Math.Abs((offset) / half);
            // Centre roots start lower, up to 0.4 × depth below v, following the deeper middle of
            // the underside.
            double from = v + depth * Math.Pow(along, 0.8) * 0.4;
            // Length is 0.35–0.75 × depth scaled by along, so a centre root reaches up to 0.75 ×
            // depth and an outermost one at most 0.3 × depth.
            double root = depth * random.Range(0.35, 0.75) * Math.Max(0.4, along);
            double drift = random.Range(-0.012, 0.012);
            // Width shrinks linearly with far from 0.003, and the earth colour is shaded 0.5
            // darker.
            canvas.DrawLine(new Vec(u + offset, from), new Vec(u + offset + drift, from + root),
                0.003 * (1 - far), scene.Shade(earth, -0.5));
        }
    }

    public static Func<double, double, Rgb?> Underside(UniverseScene scene, double aspect, double u, double v,
        double half, double depth, Rgb rock, Rgb earth)
    {
        // Ochre and slate are partial blends of the rock colour, so all three band colours stay
        // close to it.
        var ochre = rock.Lerp(Swatches.FloatingRock.Ochre, 0.45);
        var slate = rock.Lerp(Swatches.FloatingRock.Slate, 0.4);
        return (pu, pv) =>
        {
            double along = (pv - v) / depth;   // 0 at the measured edge, ~1 at the tip
            // Shale noise, stretched horizontally, shifts band boundaries by up to about 1.6
            // layers so the seams wave.
            double shale = scene.Noise.Sample(pu * aspect * 14, pv * 5) * 1.6;
            // There are ten bands from edge to tip: for example along 0.37 with shale 0.5 gives
            // layer 4.2, so index 4 and withinLayer 0.2.
            double layer = along * 10 + shale;
            int layerIndex = (int)Math.Floor(layer);
            double withinLayer = layer - layerIndex;

            // Each layer keeps one colour across its width; the seam above is darkened.
            double hash = Texture.Hash(layerIndex, 7);
            Rgb layerColour = hash < 0.33 ? ochre : hash < 0.66 ? rock : slate;
            // Near the top each band blends toward earth with weight 0.4 at along 0 and 0.2 at
            // along 0.25, and not at all past 0.5.
            var strata = layerColour.Lerp(earth, Math.Max(0, 0.5 - along) * 0.8);
            // The first 8% of each band darkens by 0.35 and the last 10% lightens by 0.15, which
            // makes a ridge at every seam.
            double edge = withinLayer < 0.08 ? -0.35 : withinLayer > 0.9 ? 0.15 : 0;
            double concretion = (scene.Noise.Fbm(pu * aspect * 90, pv * 90, 3) - 0.5) * 0.35;
            // A crack darkens only where the noise lies within 0.012 of 0.5, which traces thin
            // lines.
            double crack = Math.Abs(scene.Noise.Fbm(pu * aspect * 22 + 40, pv * 22 + 40, 3) - 0.5) < 0.012 ? -0.55 : 0;

            // Scattered pebbles embedded in the rock.
            double px = pu * aspect * 70, py = pv * 70;
            // Pebbles sit on a grid of 70 cells per unit; a cell whose hash passes 0.86 holds a
            // disc of radius 0.38 cells at its centre.
            int cellX = (int)Math.Floor(px), cellY = (int)Math.Floor(py);
            double pebble = 0;
            if (Texture.Hash(cellX, cellY) > 0.86)
            {
                double dx = px - cellX - 0.5, dy = py - cellY - 0.5;
                // The -dy term lights the top of the disc: its offset runs from about 0.48 at the
                // top to 0.02 at the bottom.
                pebble = Math.Sqrt(dx * dx + dy * dy) < 0.38 ? 0.25 - dy * 0.6 : 0;
            }
            // The tone darkens toward the tip by up to 0.35 and is rounded across the width by
            // Round against half.
            return scene.Shade(strata, scene.Round(pu, u, half) * 0.6 + edge + concretion + crack + pebble - along * 0.35);
        };
    }

    // Grass lip over the edge, above a dark earth bank.
    public static void Cap(Canvas canvas, UniverseScene scene, double u, double v, double half,
        Rgb earth, Rgb grass, double far)
    {
        double aspect = canvas.Aspect;
        // At far = 1 the rim is half as thick, 0.006 instead of 0.012.
        double thickness = 0.012 * (1 - far * 0.5);
        // The earth bank runs from just above v to 1.6 rim thicknesses below it, rounded across
        // the width and grained by noise.
        canvas.FillRect(u - half, v - 0.002, u + half, v + thickness * 1.6, (pu, pv) =>
            scene.Shade(earth, scene.Round(pu, u, half) * 0.4 + (scene.Noise.Fbm(pu * aspect * 60, pv * 60, 2) - 0.5) * 0.4));
        // The grass lip is 4% wider than the rock; its outline starts at the left end below v,
        // follows ArcTop across the top, then reaches the right end.
        var smooth = new List<Vec> { new Vec(u - half * 1.04, v + thickness) };
        smooth.AddRange(Shapes.ArcTop(u, v + 0.002, half * 1.04, 0.018, 20));
        smooth.Add(new Vec(u + half * 1.04, v + thickness));
        // Zig-zag back along the edge so the grass hangs unevenly.
        int teeth = Math.Max(12, (int)(half * 60)) & ~1;
        for (int tooth = teeth; tooth >= 0; tooth--)
        {
            // Walking back from right to left closes the polygon along the bottom, with odd teeth
            // hanging 0.004 lower.
            double along = u - half * 1.04 + 2.08 * half * tooth / teeth;
            smooth.Add(new Vec(along, v + thickness + (tooth % 2) * 0.004));
        }
        canvas.FillPolygon(smooth, (pu, pv) =>
        {
            // Depth is 0 at 0.016 above v and 1 at 0.014 below it, so the lip's shade drops by 0.5
            // over that span.
            double depth = (pv - (v - 0.016)) / 0.03;
            double light = (scene.Noise.Fbm(pu * aspect * 150, pv * 30, 2) - 0.5) * 0.4;
            return scene.Shade(grass, scene.Round(pu, u, half) * 0.4 + 0.2 - depth * 0.5 + light);
        });
    }

    // A dark stone slab crossed by a pale vein.
    public static void Veined(Canvas canvas, UniverseScene scene, Vec at, double size)
    {
        double aspect = canvas.Aspect;
        var rock = scene.Palette.Stone.Darken(0.3);
        // A five-point slab with a ridged top edge and a point 1.3 × size below at, set slightly
        // right of centre.
        var slab = new Vec[]
        {
            new(at.U - size * 1.2 / aspect, at.V),
            new(at.U - size * 0.6 / aspect, at.V - size * 0.5),
            new(at.U + size * 0.7 / aspect, at.V - size * 0.45),
            new(at.U + size * 1.2 / aspect, at.V),
            new(at.U + size * 0.2 / aspect, at.V + size * 1.3),
        };
        // Shading darkens downward, so the bottom point is 0.39 darker than the row through at,
        // and Round lights the slab across its 1.2 × size half-width.
        canvas.FillPolygon(slab, (pu, pv) =>
            scene.Shade(rock, scene.Round(pu, at.U, size * 1.2 / aspect) * 0.6 - (pv - at.V) / size * 0.3));
        var vein = scene.Palette.Accent.Lighten(0.4);
        // The pale vein runs from upper left to lower right across the slab, 0.002 wide.
        canvas.DrawLine(new Vec(at.U - size * 0.4 / aspect, at.V + size * 0.1),
                        new Vec(at.U + size * 0.3 / aspect, at.V + size * 0.4), 0.002, vein, 0.9);
    }

    // A few loose stones scattered beside the rock, hazier with distance.
    public static void Debris(Canvas canvas, UniverseScene scene, double u, double v, double half, double far)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        int stones = random.Next(4);
        var rock = scene.Palette.Stone.Darken(0.3).Lerp(scene.Palette.Haze, far);
        for (int i = 0; i < stones; i++)
        {
            // Each stone lands 1.1–1.6 half-widths left or right of centre, outside the rock's
            // span, and between 0.04 above and 0.12 below v.
            double x = u + (random.Chance(0.5) ? -1 : 1) * half * random.Range(1.1, 1.6);
            double y = v + random.Range(-0.04, 0.12);
            double size = half * random.Range(0.1, 0.22);
            var slab = new Vec[]
            {
                new(x - size / aspect, y),
                new(x - size * 0.5 / aspect, y - size * 0.4),
                new(x + size * 0.6 / aspect, y - size * 0.35),
                new(x + size / aspect, y),
                new(x + size * 0.2 / aspect, y + size * 1.2),
            };
            // Each stone uses the same slab outline and downward shading as Veined, scaled to its
            // own size.
            canvas.FillPolygon(slab, (pu, pv) =>
                scene.Shade(rock, scene.Round(pu, x, size / aspect) * 0.6 - (pv - y) / size * 0.3));
        }
    }
}
