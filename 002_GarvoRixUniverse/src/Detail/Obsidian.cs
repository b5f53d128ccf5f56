/*
 * Paints obsidian crags and twin-spired towers. Crag builds a closed outline from the foot
 * corners, two jagged Flank edges and a flat crest, then fills it per pixel with noise-chosen
 * facets, thin sheen edges and ember warmth that grows toward the foot. Tower draws each spire as
 * three polygons shaded by the same height rule, adds sheen lines, then lays rows of ember veins.
 * Sheen ties both to the sky's top color, and all jitter comes from scene.Random.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Obsidian — jagged dark crags and twin-spired towers with ember veins:
/// charcoal stone, glassy highlights, and warm ember light near the crests.
/// </summary>
public static class Obsidian
{
    /// <summary>
    /// The glassy highlight on obsidian: the sky's top color, lightened.
    /// </summary>
    public static Rgb Sheen(UniverseScene scene) =>
        scene.Palette.SkyTop.Lerp(Rgb.White, 0.35);

    /// <summary>
    /// One jagged crag. A crag is a sawtooth band between the foot and the
    /// crest — not a triangle, and each flank toothed at random — so a row of
    /// them does not read as a picket fence. `halfFoot` is half its width at
    /// the foot, `halfTop` at the crest.
    /// </summary>
    public static void Crag(
        Canvas canvas, UniverseScene scene,
        double u, double footV, double crestV, double halfFoot, double halfTop)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;

        var outline = new List<Vec>
        {
            new(u - halfFoot, footV),
        };
        // The outline runs from the left foot up the left flank, across the crest and down the
        // right flank to the right foot.
        outline.AddRange(Flank(r, u, footV, crestV, halfFoot, halfTop, side: -1));
        outline.Add(new Vec(u - halfTop, crestV));
        outline.Add(new Vec(u + halfTop, crestV));

        var right = Flank(r, u, footV, crestV, halfFoot, halfTop, side: 1);
        // Flank lists points from foot to crest, so the right side is reversed to carry on
        // downward without crossing the outline.
        right.Reverse();
        outline.AddRange(right);
        outline.Add(new Vec(u + halfFoot, footV));

        var sheen = Sheen(scene);
        var height = footV - crestV;

        canvas.FillPolygon(outline, (pu, pv) =>
        {
            // Fine facet grain — stone, not paint.
            var grain = scene.Noise.Fbm(pu * aspect * 7 + 3, pv * 3.2 + 11, 2) * 9;
            // Fbm times 9 is floored into bands; each band gets a tone of ±0.45 from Hash, plus up
            // to 0.35 from Round across the foot width.
            var facet = Math.Floor(grain);
            var n = Hash(facet) * 0.9 - 0.45 + scene.Round(pu, u, halfFoot) * 0.35;

            var col = scene.Shade(Swatches.Obsidian, n);
            // Sheen lands only on the first 6% of each band and only where the tone is above
            // -0.15, giving thin glassy edges on lighter faces.
            if (grain - facet < 0.06 && n > -0.15)
            {
                col = col.Lerp(sheen, 0.45);
            }

            // Warm the lower faces with ember light.
            var h = Math.Clamp((pv - crestV) / height, 0, 1);
            // h is 0 at the crest and 1 at the foot; the ember mix is h^2.5 × 0.5, about 0.09
            // halfway down and 0.5 at the foot.
            return col.Lerp(Swatches.Lava.Darken(0.25), Math.Pow(h, 2.5) * 0.5);
        });
    }

    /// <summary>
    /// A twin-spired obsidian tower with ember veins running up it.
    /// </summary>
    public static void Tower(
        Canvas canvas, UniverseScene scene,
        double u, double baseV, double half, double height, double spire)
    {
        var r = scene.Random;
        var top = baseV - height;
        // Each spire's face narrows to 72% of half at the roof line.
        var inner = half * 0.72;
        var litSide = -scene.LightSide;
        var sheen = Sheen(scene);

        // The lit side (opposite scene.LightSide) is raised by 0.3 and the other darkened by 0.45;
        // lava mixes in by h^3 × 0.35, only about 0.044 at half height.
        Rgb BodyAt(double side, double pv)
        {
            var h = Math.Clamp((pv - top) / height, 0, 1);
            return scene.Shade(Swatches.Obsidian,
                side == litSide ? 0.3 : -0.45)
                .Lerp(Swatches.Lava.Darken(0.2), Math.Pow(h, 3) * 0.35);
        }

        // Each spire: an outer face, an inner triangle and the point itself.
        foreach (var side in new[] { -1.0, 1.0 })
        {
            // Outer face.
            canvas.FillPolygon(new[]
            {
                new Vec(u, baseV),
                new Vec(u + side * half, baseV),
                new Vec(u + side * inner, top),
                new Vec(u, top),
            }, (pu, pv) => BodyAt(side, pv));

            // Inner face.
            canvas.FillPolygon(Shapes.Triangle(
                u + side * inner * 0.6, top, inner * 0.7, height * 0.12),
                BodyAt(side, top));

            // The point itself.
            canvas.FillPolygon(new[]
            {
                new Vec(u, top),
                new Vec(u + side * inner * 0.7, top),
                new Vec(u, top - spire),
            }, BodyAt(side, top));
        }

        // A sheen down the middle and along the lit flank.
        canvas.DrawLine(new Vec(u, baseV), new Vec(u, top - spire),
            0.0025, sheen, 0.55);
        // The lit flank's sheen follows the outer face's edge from the foot to the roof line.
        canvas.DrawLine(new Vec(u + litSide * half, baseV),
            new Vec(u + litSide * inner, top), 0.002, sheen, 0.35);

        // Ember veins running up the two faces.
        for (var v = top + 0.02; v < baseV - 0.025; v += 0.03)
        {
            foreach (var side in new[] { -1.0, 1.0 })
            {
                // A quarter of vein slots are skipped, so each column of veins is broken.
                if (r.Chance(0.25))
                {
                    continue;
                }
                // Veins sit halfway out on each face, 24% of inner wide and 0.014 tall, one row
                // every 0.03 from 0.02 below the roof; shaded-side veins are darker.
                var x = u + side * inner * 0.5;
                var w = inner * 0.12;
                canvas.FillRect(x - w, v, x + w, v + 0.014,
                    side == litSide ? Swatches.Ember : Swatches.Ember.Darken(0.25));
                // Every vein keeps a halo of fixed 0.25 strength on both sides, lights on or off.
                canvas.AddGlow(new Vec(x, v + 0.007), 0.014, Swatches.Ember, 0.25);
            }
        }
    }

    /// <summary>Points up one vertical edge of a crag, `side` left (-1) or right.</summary>
    private static List<Vec> Flank(
        IRandomSource r,
        double u, double footV, double crestV, double halfFoot, double halfTop, double side)
    {
        var points = new List<Vec>();
        const int teeth = 9;
        for (var i = 1; i < teeth; i++)
        {
            // t takes i/9 for i from 1 to 8, so the foot and crest points come from the caller and
            // are never duplicated.
            var t = i / (double)teeth;
            // Width eases out toward the crest rather than tapering linearly.
            var span = halfFoot + (halfTop - halfFoot) * Math.Pow(t, 0.6);
            // Teeth stick out and recess in alternation, with jitter.
            var stick = i % 2 == 1 ? r.Range(0.008, 0.028) : -r.Range(0, 0.008);
            // Odd teeth push out 0.008–0.028 and rise 0.01–0.03; even ones tuck in by up to 0.008
            // and sit on the line.
            var rise = i % 2 == 1 ? r.Range(0.01, 0.03) : 0;
            points.Add(new Vec(u + side * (span + stick),
                footV - (footV - crestV) * t - rise));
        }
        return points;
    }

    private static double Hash(double n)
    {
        // The fractional part of a scaled sine gives a value in [0, 1) that jumps between
        // neighbouring facet numbers.
        var x = Math.Sin(n * 12.9898) * 43758.5453;
        return x - Math.Floor(x);
    }
}
