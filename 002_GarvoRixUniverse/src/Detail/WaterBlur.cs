/*
 * Builds a reflection by reading canvas rows upward from the water line, one mirror row for each
 * water row down to waterBottomV, so it must run after the scene above the water has been painted.
 * A horizontal box blur and then a vertical one widen with depth, and each pass runs in parallel
 * over rows. Build turns cells with no sample into black, while BuildMasked keeps them null and
 * averages only the pixels the covered mask marks. Sample and SampleMasked then look up a cell by
 * width fraction and row.
 */
using System.Threading.Tasks;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A water‑mirror — the scene heavily softened, for seeing in a lake or puddle.
/// </summary>
public static class WaterBlur
{
    /// <summary>
    /// The water block softened into a mirror framebuffer: the scene above reflects upside
    /// down and blurred, more so with depth — a horizontal box blur followed by a vertical one.
    /// <paramref name="squeeze"/> is how many source rows each mirror row steps up.
    /// </summary>
    /// <remarks>
    /// Mirror pixels with no sample come out black.
    /// Use <see cref="BuildMasked"/> to keep them apart instead.
    /// </remarks>
    public static Rgb[] Build(Canvas canvas, double waterV, double squeeze = 1.0, double waterBottomV = 1.0)
    {
        var results = BuildCore(canvas, waterV, squeeze, covered: null, waterBottomV);
        var output = new Rgb[results.Length];
        for (int i = 0; i < results.Length; i++)
            output[i] = results[i] ?? Rgb.Black;
        return output;
    }

    /// <summary>
    /// Nullable mirror for compositor use — null entries mean no covered sample was available.
    /// </summary>
    public static Rgb?[] BuildMasked(Canvas canvas, double waterV, double squeeze, bool[] covered,
        double waterBottomV = 1.0) => BuildCore(canvas, waterV, squeeze, covered, waterBottomV);

    /// <summary>
    /// Shared mirror construction.  When <paramref name="covered"/> is non-null, only pixels
    /// marked true contribute to the box blur — uncovered cells are skipped.
    /// </summary>
    private static Rgb?[] BuildCore(Canvas canvas, double waterV, double squeeze, bool[]? covered,
        double waterBottomV)
    {
        int width = canvas.Width, height = canvas.Height;
        int waterRow = Math.Clamp((int)(waterV * height), 0, height);
        int bottomRow = Math.Clamp((int)(waterBottomV * height), 0, height);
        // When waterBottomV is at or above the water line, rows is 0 and the mirror comes back
        // empty.
        int rows = Math.Max(0, bottomRow - waterRow);

        var mirror = new Rgb?[rows * width];
        Parallel.For(0, rows, PaintThreads.Options, j =>
        {
            // Mirror row j reads the row j·squeeze above the water line. With squeeze 0.5 most
            // source rows are read twice, which stretches the reflection; rows that would fall
            // above the canvas repeat row 0.
            int source = Math.Clamp(waterRow - (int)Math.Round(j * squeeze), 0, height - 1);
            // The reach grows with depth: row 20 averages 7 pixels (reach 3), and from row 267 on
            // the reach stays at 40.
            int reach = Math.Clamp((int)(j * 0.15), 0, 40);
            for (int x = 0; x < width; x++)
            {
                float r = 0, g = 0, b = 0;
                int taken = 0;
                for (int dx = -reach; dx <= reach; dx++)
                {
                    // Clamping repeats the edge pixel, so near the sides that pixel counts more
                    // than once.
                    int sx = Math.Clamp(x + dx, 0, width - 1);
                    // covered is indexed like the canvas, by source row rather than by mirror row.
                    if (covered != null && !covered[source * width + sx])
                    {
                        continue;
                    }
                    var c = canvas.Get(sx, source);
                    r += c.R; g += c.G; b += c.B; taken++;
                }

                mirror[j * width + x] = taken > 0
                    ? new Rgb(r / taken, g / taken, b / taken)
                    : null;
            }
        });

        // The vertical pass writes into a separate array, so each thread reads only horizontal
        // results and never a row that another thread is softening.
        var softened = new Rgb?[mirror.Length];
        Parallel.For(0, rows, PaintThreads.Options, j =>
        {
            // The vertical reach is half the horizontal one, capped at 20.
            int reach = Math.Clamp((int)(j * 0.075), 0, 20);
            for (int x = 0; x < width; x++)
            {
                float r = 0, g = 0, b = 0;
                int taken = 0;
                for (int dy = -reach; dy <= reach; dy++)
                {
                    var m = mirror[Math.Clamp(j + dy, 0, rows - 1) * width + x];
                    // Null cells are skipped, so each cell is averaged only over neighbours that
                    // had a sample.
                    if (!m.HasValue)
                    {
                        continue;
                    }
                    r += m.Value.R; g += m.Value.G; b += m.Value.B; taken++;
                }
                softened[j * width + x] = taken > 0
                    ? new Rgb(r / taken, g / taken, b / taken)
                    : null;
            }
        });
        return softened;
    }

    /// <summary>
    /// The softened mirror pixel at a horizontal fraction and a row of the water block,
    /// shifted sideways by <paramref name="ripple"/>.
    /// </summary>
    /// <param name="uV">Horizontal fraction (0–1) of the object.</param>
    /// <param name="row">Row within the mirror, clamped to its range.</param>
    /// <param name="ripple">Horizontal offset as a fraction of width.</param>
    public static Rgb Sample(Rgb[] mirror, int width, double uV, int row, double ripple = 0)
    {
        // Largest row index; negative when the mirror is empty.
        int last = mirror.Length / width - 1;
        // An empty mirror gives black here, and null in SampleMasked.
        if (last < 0)
        {
            return Rgb.Black;
        }

        row = Math.Clamp(row, 0, last);
        // ripple shifts the lookup sideways before clamping, so a large ripple pins to the edge
        // columns.
        int x = Math.Clamp((int)((uV + ripple) * width), 0, width - 1);
        return mirror[row * width + x];
    }

    /// <summary>
    /// Nullable variant of <see cref="Sample"/> for compositor use — returns null when the
    /// mirror is empty or the coordinate resolves to a null entry.
    /// </summary>
    public static Rgb? SampleMasked(Rgb?[] mirror, int width, double uV, int row, double ripple = 0)
    {
        int last = mirror.Length / width - 1;
        if (last < 0)
        {
            return null;
        }

        row = Math.Clamp(row, 0, last);
        int x = Math.Clamp((int)((uV + ripple) * width), 0, width - 1);
        return mirror[row * width + x];
    }
}
