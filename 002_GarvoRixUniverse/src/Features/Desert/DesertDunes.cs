/*
 * Builds five rows of dune crests across every canvas column, then colours each pixel by the
 * nearest row whose crest lies above it. Paint fills a shared DuneField one row at a time: first
 * the crest v for every column, then that row's slopes at three blur widths. Only after all rows
 * are filled is Shading created to read them. For each pixel it picks the covering row, chooses a
 * slope level by depth below the crest, and layers light, grain, ripples, a crest highlight and
 * haze.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Desert;

/// <summary>
/// The multi-row sand belt: precomputed dune crests, blurred slope fields for the light,
/// and optional ripples near the camera.
/// </summary>
internal static class DesertDunes
{
    /// <summary>
    /// Row math divides by 4 (k / 4.0, row / 4.0), so t runs 0, 0.25, 0.5, 0.75, 1 from the back
    /// row to the front only while there are exactly five rows.
    /// </summary>
    private const int Rows = 5;

    public static void Paint(Canvas canvas, UniverseScene scene, double size)
    {
        ValueNoise noise = new ValueNoise(scene.Recipe.Seed + 4040);
        // Row shapes draw from this stream in row order, so adding a draw or changing Rows shifts
        // every later row.
        SeededRandomSource random = new SeededRandomSource(scene.Recipe.Seed ^ 0xD0E5);
        DuneField field = new DuneField(noise, canvas.Width);
        // Each row gets its own slope at a few blur bands: sharp facets near a crest, soft undulations deeper in.
        double[] blurBands = [0.003, 0.012, 0.04];
        for (int k = 0; k < Rows; k++)
        {
            RowShape row = ShapeOf(k / 4.0, scene.HorizonV, size, random);
            field.Heights[k] = row.Height;
            field.Tops[k] = new double[field.Width];
            for (int x = 0; x < field.Width; x++)
            {
                // The whole row's Tops must be filled before BuildSlopes, which reads columns on
                // both sides of x.
                field.Tops[k][x] = CrestTop(field, k, row, x);
            }

            field.Slopes[k] = new double[blurBands.Length][];
            for (int level = 0; level < blurBands.Length; level++)
            {
                BuildSlopes(field, k, level, blurBands[level]);
            }
        }

        Rgb sand = Tint.Desert(scene, Swatches.Desert.RedSand).Lerp(scene.Palette.GroundTop, 0.3);
        new Shading(canvas, scene, field, sand).Apply();
    }

    private static RowShape ShapeOf(double t, double horizon, double size, SeededRandomSource r)
    {
        // Rows bunch toward the horizon. With horizon 0.4, t = 0.25 gives 0.412 + 0.125·0.57 ≈
        // 0.483, while t = 1 reaches 0.982. Nearer rows are also taller and hold fewer dunes:
        // frequency runs from 2.6 at the back to 1.2 at the front, each ±15%.
        double baseV = horizon + 0.012 + Math.Pow(t, 1.5) * (0.97 - horizon);
        double height = (0.012 + t * 0.1) * size;
        double frequency = (2.6 - t * 1.4) * r.Range(0.85, 1.15);
        double phase = r.Range(0.0, 50.0);
        return new RowShape(baseV, height, frequency, phase);
    }

    /// <summary>
    /// Where one column's crest sits on a row: a seeded crest pattern overlaid with a longer,
    /// lower swell at 65% height, with the arcs warped by the noise.
    /// </summary>
    private static double CrestTop(DuneField field, int k, RowShape row, int x)
    {
        double u = (x + 0.5) / field.Width;
        // Adding k·13 samples each row from a different stretch of the noise, so the rows don't
        // warp in step.
        double warp = (field.Noise.Fbm1D(u * 2.0 + k * 13.0, 3) - 0.5) * 1.4;
        double coordinate = u * row.Frequency + row.Phase + warp;
        // The second term is a stretched, shifted copy at 0.65 height. Taking the max lets a long
        // swell show between small dunes without raising the taller peaks.
        double peak = Math.Max(Peak(coordinate), 0.65 * Peak(coordinate * 0.55 + 0.37));
        // v grows downward, so subtracting lifts the crest; a peak of 0 leaves the crest on BaseV.
        return row.BaseV - row.Height * peak;
    }

    /// <summary>The crest slope of one row, measured across a window of the given blur width.</summary>
    private static void BuildSlopes(DuneField field, int k, int level, double blur)
    {
        int width = field.Width;
        double[][] tops = field.Tops;
        double[][][] slopes = field.Slopes;
        // Half-window in columns: on a 1000-wide canvas the bands give 3, 12 and 40. The floor of
        // 1 keeps a narrow canvas from getting a zero window.
        int reach = Math.Max(1, (int)(blur * width));
        slopes[k][level] = new double[width];
        for (int x = 0; x < width; x++)
        {
            int from = Math.Max(0, x - reach);
            int to = Math.Min(width - 1, x + reach);
            // Central difference over the window, one-sided at the edges. Dividing by the window
            // in u units gives change in v per unit of u, so the value doesn't depend on canvas
            // width.
            slopes[k][level][x] = (tops[k][to] - tops[k][from]) / ((double)(to - from) / width);
        }
    }

    /// <summary>One asymmetric dune per unit cell, with a seeded crest position and height.</summary>
    private static double Peak(double x)
    {
        // Peak is 0 at every cell border (ramp is 0 at f = 0 and f = 1), so neighbouring cells
        // join without a step. Example: crest 0.4, f = 0.2 gives ramp 0.5, and 1 − 0.5^1.8 ≈ 0.71
        // of peakHeight.
        int cell = (int)Math.Floor(x);
        double f = x - cell;
        // Both values are hashed from the cell index alone, so a given cell always yields the same
        // dune.
        double crest = 0.3 + Texture.Hash(cell, 7) * 0.4;
        double peakHeight = 0.45 + Texture.Hash(cell, 11) * 0.55;
        double ramp = f < crest ? f / crest : (1.0 - f) / (1.0 - crest);
        return peakHeight * (1.0 - Math.Pow(1.0 - ramp, 1.8));
    }

    // The light comes from the configured side: shade falls on the soft side of a crest.
    private sealed class Shading
    {
        private readonly Canvas canvas;
        private readonly UniverseScene scene;
        private readonly Rgb sand;
        private readonly ValueNoise noise;
        private readonly int width;
        private readonly double[][] tops;
        private readonly double[] heights;
        private readonly double[][][] slopes;
        private readonly double aspect;
        private readonly double canvasHeight;
        private readonly double horizon;
        private readonly UniversePalette p;
        private readonly Rgb lit;
        private readonly Rgb shade;
        private readonly bool rippled;

        public Shading(Canvas canvas, UniverseScene scene, DuneField field, Rgb sand)
        {
            this.canvas = canvas;
            this.scene = scene;
            this.sand = sand;
            noise = field.Noise;
            width = field.Width;
            tops = field.Tops;
            heights = field.Heights;
            slopes = field.Slopes;
            aspect = this.canvas.Aspect;
            canvasHeight = this.canvas.Height;
            horizon = this.scene.HorizonV;
            p = this.scene.Palette;
            lit = this.scene.Shade(this.sand, 0.4);
            shade = this.scene.Shade(this.sand, -0.6);
            // Ripples need at least 200 pixel rows; below that they are off for every row.
            rippled = this.canvas.Height >= 200;
        }

        public void Apply() => canvas.Shade(ShadeAt);

        private Rgb? ShadeAt(double u, double v, Rgb current)
        {
            // Clamped because u = 1 would index one past the last column.
            int x = Math.Min(width - 1, (int)(u * width));
            int row = RowAt(x, v);
            // No covering row (above the back crest) or sea returns null, leaving current as it
            // is.
            if (row < 0 || scene.IsSea(u, v))
            {
                return null;
            }

            // Never negative here, since RowAt only returns a row whose crest is at or above v.
            double below = v - tops[row][x];
            double t = row / 4.0;
            double face = SlopeFace(row, below, u);
            Rgb color = SandTint(row, face, below, u, v);
            color = Ripples(color, u, v, t, face);
            // A thin bright line just under the crest — skipped when it would sit on the crest shade.
            if (below < 0.0025 && face > -0.2)
            {
                color = color.Lighten(0.12);
            }
            // Far rows sink into the haze blue.
            return color.Lerp(p.Haze, (1.0 - t) * 0.4);
        }

        /// <summary>The frontmost row whose crest is above this point.</summary>
        private int RowAt(int x, double v)
        {
            // Scanning from the front row back makes nearer dunes hide farther ones: the first
            // crest above v wins.
            for (int k = Rows - 1; k >= 0; k--)
            {
                if (v >= tops[k][x])
                {
                    return k;
                }
            }

            return -1;
        }

        /// <summary>The level slope to use for this face: sharper texture near a crest, milder deeper in.</summary>
        private double SlopeFace(int row, double below, double u)
        {
            double height = heights[row];
            int level = 2;
            if (below < height * 0.15)
            {
                level = 0;
            }
            else if (below < height * 0.5)
            {
                level = 1;
            }

            // The sample column moves against LightSide by 1.3·below, converted from v to u by the
            // aspect. Points deep under a crest therefore take their light from farther along the
            // slope.
            int sample = Math.Clamp((int)((u - scene.LightSide * 1.3 * below / aspect) * width), 0, width - 1);
            // tanh bounds face to (−1, 1): positive is lit, negative shaded. Example: slope −0.1
            // with LightSide 1 gives tanh(0.6) ≈ 0.54.
            return Math.Tanh(slopes[row][level][sample] * 6.0 * -scene.LightSide);
        }

        private Rgb SandTint(int row, double face, double below, double u, double v)
        {
            // Light and shade fade with depth below the crest: 1 at the crest, exp(−1/0.9) ≈ 0.33
            // one row height down.
            double falloff = Math.Exp(-below / (heights[row] * 0.9));
            Rgb color = sand.Lerp(face > 0.0 ? lit : shade, Math.Abs(face) * falloff * 0.85);
            // The row·5 offset gives each row its own grain pattern.
            double grain = (noise.Fbm(u * aspect * 3.0 + row * 5, v * 8.0, 3) - 0.5) * 0.25;
            return scene.Shade(color, grain);
        }

        /// <summary>
        /// Near-camera ripples, stronger on the lit slopes — decorative only, skipped on small canvases.
        /// </summary>
        private Rgb Ripples(Rgb color, double u, double v, double t, double face)
        {
            // t ≤ 0.2 excludes only the back row.
            if (!rippled || t <= 0.2)
            {
                return color;
            }

            // Floored at 0.002 so Math.Log stays finite on or above the horizon.
            double depth = Math.Max(0.002, v - horizon);
            double warble = (noise.Fbm(u * aspect * 3, v * 5, 2) - 0.5) * 14;
            // The wave advances 170/depth per unit of v, so stripes crowd together toward the
            // horizon.
            double wave = Math.Log(depth) * 170 + warble + u * aspect * 6;
            // 2π·depth/170 is the stripe period in v, and times canvasHeight it is the period in
            // pixels. Ripples begin at 2.5 px and reach full strength at 6.5 px. Example: depth
            // 0.3 on 1000 px gives ≈ 11 px, so visibility 1.
            double visibility = Math.Clamp((2 * Math.PI * depth / 170 * canvasHeight - 2.5) / 4, 0.0, 1.0);
            // At most 0.084 on a fully lit face, and 0.042 where face ≤ 0.
            double alpha = visibility * 0.07 * (0.6 + Math.Max(0.0, face) * 0.6);
            return color.Lerp(Math.Sin(wave) > 0 ? color.Lighten(0.3) : color.Darken(0.35), alpha);
        }
    }

    /// <summary>The seeded dune-row parameters rolled once per paint.</summary>
    private readonly record struct RowShape(double BaseV, double Height, double Frequency, double Phase);

    /// <summary>The precomputed crest heights and slope fields shared across the paint.</summary>
    private sealed class DuneField
    {
        /// <summary>
        /// Only the outer arrays are allocated here; Paint fills each row's Tops, Heights and
        /// Slopes before Shading reads them.
        /// </summary>
        public DuneField(ValueNoise noise, int width)
        {
            Noise = noise;
            Width = width;
            Tops = new double[Rows][];
            Heights = new double[Rows];
            Slopes = new double[Rows][][];
        }

        public ValueNoise Noise { get; }

        public int Width { get; }

        public double[][] Tops { get; }

        public double[] Heights { get; }

        public double[][][] Slopes { get; }
    }
}
