/*
 * Holds a fixed-size grid of colours in one row-major array and converts it to 8-bit RGB. The
 * constructor requires the array length to equal width times height, so every index computed as y
 * times Width plus x is in range.
 */
namespace GarvoRix.Universe.Pixels;

/// <summary>
/// An in-memory pixel image, row major, sampled 0..1 when read back.
/// Holds a mosaic (77x44) or a reveal (308x176).
/// </summary>
public sealed class PixelImage
{
    private readonly Rgb[] _pixels;

    public PixelImage(int width, int height, Rgb[] pixels)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(height, 1);
        ArgumentNullException.ThrowIfNull(pixels);
        if (pixels.Length != width * height)
        {
            throw new ArgumentException($"Expected {width * height} pixels, got {pixels.Length}.", nameof(pixels));
        }

        Width = width;
        Height = height;
        // The caller's array is kept as given, not copied, so later writes to it change this
        // image.
        _pixels = pixels;
    }

    public int Width { get; }

    public int Height { get; }

    /// <summary>
    /// Exposes that same array read-only; MedianCut and PaletteMapper read the pixels through it.
    /// </summary>
    public IReadOnlyList<Rgb> Pixels => _pixels;

    public Rgb Get(int x, int y)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(x);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(x, Width - 1);
        ArgumentOutOfRangeException.ThrowIfNegative(y);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(y, Height - 1);
        return _pixels[(y * Width) + x];
    }

    /// <summary>
    /// RGB bytes, row major, top-left first — the layout libpng and every
    /// image viewer expect. Rounded, not truncated, and clamped.
    /// </summary>
    public byte[] ToRgb8()
    {
        var bytes = new byte[_pixels.Length * 3];
        for (var index = 0; index < _pixels.Length; index++)
        {
            bytes[(index * 3) + 0] = ToByte(_pixels[index].R);
            bytes[(index * 3) + 1] = ToByte(_pixels[index].G);
            bytes[(index * 3) + 2] = ToByte(_pixels[index].B);
        }

        return bytes;
    }

    /// <summary>
    /// Counts distinct pixel values using Rgb's own equality.
    /// </summary>
    public int CountColours() => _pixels.Distinct().Count();

    private static byte ToByte(float value)
    {
        // Math.Round sends halves to even: 0.5 gives 127.5, which becomes 128. Values above 1 or
        // below 0 clamp to 255 or 0.
        var rounded = (int)Math.Round(value * 255f);
        return (byte)Math.Clamp(rounded, 0, 255);
    }
}
