/*
 * Paints the rock of a cave scene around the ceiling line: first two or three tapered stone
 * columns, then three ragged wall bands from far to near. Each band fills everything below its
 * noisy top edge, so nearer bands, painted later, cover the lower parts of the columns and of the
 * bands behind them. Shape, surface texture and random placement use three sources seeded from the
 * recipe seed plus 11, 12 and 13.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Layers;

internal static class CaveWalls
{
    internal static void PaintCaveWalls(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var aspect = canvas.Aspect;
        var ceilingV = scene.HorizonV;
        var shape = new ValueNoise(scene.Recipe.Seed + 11);
        var dirt = new ValueNoise(scene.Recipe.Seed + 12);
        var random = new SeededRandomSource(scene.Recipe.Seed + 13);

        // Three bands of rock, the far ones hazier, the near one darker and in
        // front. Each is ragged stone filling everything below its noisy top edge.
        (double baseV, double height, Rgb color, double haze)[] walls =
        [
            (ceilingV - 0.04, 0.2, palette.FarRidge, 0.4),
            (ceilingV + 0.04, 0.14, palette.FarRidge.Lerp(palette.NearRidge, 0.55), 0.18),
            (ceilingV + 0.11, 0.09, palette.NearRidge, 0),
        ];

        // Columns of rock standing between the bands; there are always at least two.
        var columns = 2 + random.Next(2);
        for (var i = 0; i < columns; i++)
        {
            // Each column gets a centre across the width, a half-width, and a top 0.2 to 0.3 above
            // the ceiling line; every column ends 0.08 below it.
            var cu = random.Range(0.08, 0.92);
            var half = random.Range(0.01, 0.022);
            var top = ceilingV - random.Range(0.2, 0.3);
            var bottom = ceilingV + 0.08;
            var column = palette.FarRidge.Darken(0.4).Lerp(palette.Haze, 0.2);

            canvas.Shade((u, v, current) =>
            {
                // t runs from 0 at the column's top to 1 at its bottom.
                var t = (v - top) / (bottom - top);
                if (t is <= 0 or >= 1)
                {
                    return null;
                }

                // Widest halfway down, narrower at both ends.
                var taper = half * (0.3 + (0.7 * Math.Sin(Math.PI * t)));
                // At t 0.5 the width is the full half, and at the ends it is 0.3 of it. distance
                // is the position across the column in units of that width, from -1 to 1.
                var distance = (u - cu) / taper;
                if (Math.Abs(distance) > 1)
                {
                    return null;
                }

                // Soft at both ends.
                var depth = Math.Clamp(t / 0.25, 0, 1) * Math.Clamp((1 - t) / 0.35, 0, 1);
                var grain = (dirt.Fbm(u * aspect * 60, v * 40, 2) - 0.5) * 0.2;
                // Depth ramps up over the first quarter of t and down over the last 35%, so at t
                // 0.5 it is 1 and the blend reaches 0.85. The -distance term makes one side of the
                // column lighter than the other, and the sign of scene.LightSide decides which
                // side.
                return current.Lerp(scene.Shade(column, (-distance * scene.LightSide * 0.25) + grain), depth * 0.85);
            });
        }

        foreach (var (baseV, height, color, haze) in walls)
        {
            // phase offsets the shared shape noise for each band, so the three edges do not repeat
            // one another.
            var phase = baseV * 17;
            canvas.Shade((u, v, _) =>
            {
                var broad = shape.Fbm1D((u * 3) + phase, 4);
                var tooth = Math.Abs(shape.Fbm1D((u * 10) + phase, 2) - 0.5) * height * 0.7;
                var fine = Math.Abs(shape.Fbm1D((u * 22) + phase, 2) - 0.5) * height * 0.18;
                // The edge rises above baseV by between 0.45 and 1 times height as broad goes from
                // 0 to 1, and tooth and fine then lower it again. With broad 0.5 the far band's
                // edge sits 0.145 above baseV before that.
                var wall = baseV - height * (0.45 + (broad * 0.55)) + tooth + fine;
                if (v < wall)
                {
                    return null;
                }

                var below = v - wall;
                var grain = Math.Sin((v * 120) + (dirt.Fbm(u * aspect * 4, v * 5, 2) * 6)) * 0.09;

                // Facets: a wall is not one plane of noise. Its faces
                // are flat blocks broken by seams, each brighter or darker in
                // its own right and lit or shaded from the one sun.
                var grid = Math.Floor((u * aspect * 7) + phase);
                var row = Math.Floor(v * 9);
                var facet = (Texture.Hash((int)grid, (int)row) - 0.5) * 0.16;
                // The seam is a thin dark line wherever the noise lands within 0.012 of 0.5.
                var seam = Math.Abs(dirt.Fbm((u * aspect * 30) + 4, v * 2.5, 2) - 0.5) < 0.012 ? -0.25 : 0;

                // The bedding: flatter, horizontal strata, against the blocks
                // the grid alone would make.
                var strata = (dirt.Fbm((u * aspect * 36) + 9, v * 30, 2) - 0.5) * 0.22;
                var seepage = (dirt.Fbm((u * aspect * 24) + 60, v * 2.2, 2) - 0.5) * 0.14;

                // A lighter rim just below the edge.
                var rim = Math.Clamp(1 - (below / 0.03), 0, 1) * 0.22;
                // Below the edge the rock darkens by 1.1 per unit of depth, capped at 0.35. The
                // rim term adds 0.22 right at the edge and fades out over 0.03, so at 0.01 below
                // the edge the two give 0.147 and -0.011.
                var c = scene.Shade(color, grain + facet + seam + strata + seepage + rim
                    - Math.Min(below * 1.1, 0.35));

                // Farther walls fold towards the haze of the far horizon.
                return haze > 0 ? c.Lerp(palette.Haze, haze) : c;
            });
        }
    }
}
