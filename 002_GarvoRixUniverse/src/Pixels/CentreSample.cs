/*
 * Shrinks a canvas to a blocksX × blocksY image by reading one canvas pixel per block, at the
 * block's centre, with each channel clamped to 0..1. The blocks are filled one after another, so
 * the same canvas always gives the same image.
 */
namespace GarvoRix.Universe.Pixels;

/// <summary>
/// Renders a vector <see cref="Canvas"/> as a low-resolution bitmap by taking
/// each output block at its geometric centre. Structurally parallel to
/// BlockAverage; the only difference is the sampling strategy. Same inputs
/// produce the same image.
/// </summary>
public static class CentreSample
{
    /// <summary>
    /// Builds a <paramref name="blocksX"/> × <paramref name="blocksY"/> image by
    /// sampling each block at its centre pixel. Dimensions must
    /// be positive and must not exceed the canvas size.
    /// </summary>
    public static PixelImage Of(Canvas canvas, int blocksX, int blocksY)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentOutOfRangeException.ThrowIfLessThan(blocksX, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(blocksY, 1);
        // Keeping blocks no larger than the canvas keeps every centre inside the canvas.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(blocksX, canvas.Width);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(blocksY, canvas.Height);

        var pixels = new Rgb[blocksX * blocksY];

        for (var by = 0; by < blocksY; by++)
        {
            // The centre is (2·by + 1)/(2·blocksY) of the height, rounded down: a height of 10 in
            // 3 blocks samples rows 1, 5 and 8.
            var cy = ((by * 2) + 1) * canvas.Height / (blocksY * 2);
            for (var bx = 0; bx < blocksX; bx++)
            {
                var cx = ((bx * 2) + 1) * canvas.Width / (blocksX * 2);
                // Only the centre pixel is read, so detail elsewhere in the block does not reach
                // the output.
                var p = canvas.Get(cx, cy);
                pixels[(by * blocksX) + bx] = new Rgb(
                    Math.Clamp(p.R, 0f, 1f),
                    Math.Clamp(p.G, 0f, 1f),
                    Math.Clamp(p.B, 0f, 1f));
            }
        }

        return new PixelImage(blocksX, blocksY, pixels);
    }
}
