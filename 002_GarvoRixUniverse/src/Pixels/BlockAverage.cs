/*
 * Shrinks a canvas to a blocksX × blocksY image whose every pixel is the mean of the canvas pixels
 * in its block. Block edges come from integer division, so blocks differ by at most one pixel in
 * size and together cover the canvas exactly. Rows of blocks run in parallel and each writes only
 * its own slots, so the result does not depend on how the work is split.
 */
namespace GarvoRix.Universe.Pixels;

/// <summary>
/// Renders a vector <see cref="Canvas"/> as a low-resolution bitmap by averaging
/// each output block of canvas source. Neighbouring blocks are produced in
/// parallel; the result does not depend on thread count (fixed index mapping).
/// </summary>
public static class BlockAverage
{
    /// <summary>
    /// Builds a <paramref name="blocksX"/> × <paramref name="blocksY"/> image by
    /// taking the mean colour of the canvas pixels that fall in each block.
    /// Dimensions must be positive and must not exceed the canvas size.
    /// </summary>
    public static PixelImage Of(Canvas canvas, int blocksX, int blocksY)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentOutOfRangeException.ThrowIfLessThan(blocksX, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(blocksY, 1);
        // Keeping blocks no wider or taller than the canvas makes every span at least one pixel,
        // so n in Average is never zero.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(blocksX, canvas.Width);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(blocksY, canvas.Height);

        var pixels = new Rgb[blocksX * blocksY];

        Parallel.For(0, blocksY, PaintThreads.Options, by =>
        {
            for (var bx = 0; bx < blocksX; bx++)
            {
                pixels[(by * blocksX) + bx] = Average(canvas, Span(bx, blocksX, canvas.Width), Span(by, blocksY, canvas.Height));
            }
        });

        return new PixelImage(blocksX, blocksY, pixels);
    }

    /// <summary>
    /// Example: a width of 10 in 3 blocks gives (0,3), (3,6) and (6,10). Each block ends where the
    /// next begins.
    /// </summary>
    private static (int Start, int End) Span(int block, int blocks, int size) =>
        (block * size / blocks, (block + 1) * size / blocks);

    private static Rgb Average(Canvas canvas, (int Start, int End) xs, (int Start, int End) ys)
    {
        double r = 0, g = 0, b = 0;
        for (var y = ys.Start; y < ys.End; y++)
        {
            for (var x = xs.Start; x < xs.End; x++)
            {
                var p = canvas.Get(x, y);
                // Each channel is clamped to 0..1 before summing, so out-of-range values cannot
                // push the mean outside that range.
                r += Math.Clamp(p.R, 0f, 1f);
                g += Math.Clamp(p.G, 0f, 1f);
                b += Math.Clamp(p.B, 0f, 1f);
            }
        }

        var n = (xs.End - xs.Start) * (ys.End - ys.Start);
        return new Rgb((float)(r / n), (float)(g / n), (float)(b / n));
    }
}
