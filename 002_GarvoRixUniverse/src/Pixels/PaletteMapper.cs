/*
 * Maps every pixel of an image to its nearest palette colour, optionally nudging the pixel by an
 * ordered Bayer offset first. Map walks the image row by row, adds the same scaled offset to all
 * three channels, and asks Nearest for the closest entry under a weighted squared distance.
 */
namespace GarvoRix.Universe.Pixels;

/// <summary>
/// Nearest palette colour per pixel, with an optional ordered dither:
/// a 4x4 Bayer pattern.
/// The threshold is position only — no seed — which is what keeps a
/// dithered mosaic byte stable across runs.
/// </summary>
public static class PaletteMapper
{
    /// <summary>4x4 Bayer thresholds, 0..15.</summary>
    private static readonly int[] Bayer4 =
    [
         0,  8,  2, 10,
        12,  4, 14,  6,
         3, 11,  1,  9,
        15,  7, 13,  5,
    ];

    /// <summary>The ordered offset for a pixel, within -0.5 .. 0.5, before it is scaled by the dither.</summary>
    public static double BayerOffset(int x, int y) => (Bayer4[((y & 3) * 4) + (x & 3)] + 0.5) / 16.0 - 0.5;

    public static PixelImage Map(PixelImage image, IReadOnlyList<Rgb> palette, double dither = 0)
    {
        ArgumentNullException.ThrowIfNull(image);
        ArgumentNullException.ThrowIfNull(palette);
        if (palette.Count == 0)
        {
            throw new ArgumentException("The palette is empty.", nameof(palette));
        }

        var result = new Rgb[image.Pixels.Count];
        for (var y = 0; y < image.Height; y++)
        {
            for (var x = 0; x < image.Width; x++)
            {
                // x and y are taken modulo 4, so the pattern repeats every four pixels. Table
                // values 0 and 15 give offsets of -0.46875 and 0.46875, and with dither 0 the
                // offset is 0, so Map becomes a plain nearest match.
                var offset = (float)(BayerOffset(x, y) * dither);
                var c = image.Get(x, y);
                // The shifted colour may leave 0..1, but it is only compared: the stored value is
                // always a palette entry.
                result[(y * image.Width) + x] =
                    Nearest(new Rgb(c.R + offset, c.G + offset, c.B + offset), palette);
            }
        }

        return new PixelImage(image.Width, image.Height, result);
    }

    public static Rgb Nearest(Rgb colour, IReadOnlyList<Rgb> palette)
    {
        // Strict less-than keeps the earlier entry on a tie, so palette order decides between
        // equally near colours.
        var best = palette[0];
        var bestDistance = double.MaxValue;
        foreach (var c in palette)
        {
            var d = Distance(colour, c);
            if (d < bestDistance)
            {
                best = c;
                bestDistance = d;
            }
        }

        return best;
    }

    /// <summary>Weighted RGB distance — the green channel is the sharpest to the eye.</summary>
    private static double Distance(Rgb a, Rgb b)
    {
        var dr = a.R - b.R;
        var dg = a.G - b.G;
        var db = a.B - b.B;
        // Squared distances are compared directly, because a square root would not change which
        // entry is nearest.
        return (2 * dr * dr) + (4 * dg * dg) + (3 * db * db);
    }
}
