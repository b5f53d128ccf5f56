/*
 * Blurs a row-major window with a separable Gaussian or dilates it with a square running maximum.
 * Each filter runs a horizontal pass into scratch and a vertical pass back into the same array, so
 * the caller's grid ends up holding the result.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// Convolution over a window of the canvas: a separable, normalized Gaussian blur, and the
/// running max along each axis (dilation by a square block).
/// </summary>
public static class ShadowFilters
{
    /// <summary>Separable Gaussian blur of standard deviation sigma (below 0.3 the grid is left as is).</summary>
    public static void Blur(float[] grid, int width, double sigma)
    {
        // ShadowCaster's minimum softness of 1.2 never reaches this early return.
        if (sigma < 0.3)
        {
            return;
        }

        // The kernel spans three standard deviations on each side; sigma 1.2 gives radius 4 and
        // nine taps, normalized below to sum to 1.
        int radius = (int)Math.Ceiling(sigma * 3);
        var kernel = new float[radius * 2 + 1];
        float total = 0;
        for (int k = -radius; k <= radius; k++)
        {
            kernel[k + radius] = (float)Math.Exp(-k * k / (2 * sigma * sigma));
            total += kernel[k + radius];
        }

        for (int i = 0; i < kernel.Length; i++)
        {
            kernel[i] /= total;
        }

        var pass = new float[grid.Length];
        BlurPass(grid, pass, width, kernel, horizontal: true);
        BlurPass(pass, grid, width, kernel, horizontal: false);
    }

    /// <summary>Running maximum along each axis.</summary>
    public static void Spread(float[] grid, int width, int radius)
    {
        if (radius < 1)
        {
            return;
        }

        var pass = new float[grid.Length];
        SpreadPass(grid, pass, width, radius, horizontal: true);
        SpreadPass(pass, grid, width, radius, horizontal: false);
    }

    private static void BlurPass(float[] source, float[] target, int width, float[] kernel, bool horizontal)
    {
        int radius = kernel.Length / 2;
        int stride = horizontal ? 1 : width;
        int run = horizontal ? width : source.Length / width;
        for (int i = 0; i < source.Length; i++)
        {
            int position = horizontal ? i % width : i / width;
            // Taps are clipped to the current row or column without renormalizing, so cells near
            // the window edge fade as if the outside were zero. ShadowCaster's gutter keeps
            // splatted cells a blur radius away from that edge unless the canvas clamps it.
            int low = Math.Max(-radius, -position);
            int high = Math.Min(radius, run - 1 - position);
            float sum = 0;
            for (int k = low; k <= high; k++)
            {
                sum += source[i + k * stride] * kernel[k + radius];
            }

            target[i] = sum;
        }
    }

    private static void SpreadPass(float[] source, float[] target, int width, int radius, bool horizontal)
    {
        int stride = horizontal ? 1 : width;
        int run = horizontal ? width : source.Length / width;
        for (int i = 0; i < source.Length; i++)
        {
            int position = horizontal ? i % width : i / width;
            // Clipping works as in the blur. The window is 2 * radius + 1 wide along each axis, so
            // the two passes together make a square block.
            int low = Math.Max(-radius, -position);
            int high = Math.Min(radius, run - 1 - position);
            float max = 0;
            for (int k = low; k <= high; k++)
            {
                max = Math.Max(max, source[i + k * stride]);
            }

            target[i] = max;
        }
    }
}
