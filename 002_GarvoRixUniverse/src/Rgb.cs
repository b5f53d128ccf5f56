/*
 * A colour as three float channels, with the few operations the painters use: building from
 * hue, saturation and value and back, and mixing toward another colour, black or white. Channels
 * are never clamped here; values outside 0..1 are clamped only when a picture is encoded or
 * sampled into mosaics.
 */
namespace GarvoRix.Universe;

/// <summary>
/// A colour with red, green and blue channels, nominally in 0..1. Equal channels make equal
/// colours, so colours can be counted, sorted and compared.
/// </summary>
public readonly record struct Rgb(float R, float G, float B)
{
    /// <summary>Full white.</summary>
    public static readonly Rgb White = new(1f, 1f, 1f);

    /// <summary>Full black.</summary>
    public static readonly Rgb Black = new(0f, 0f, 0f);

    /// <summary>
    /// The colour of a hue, saturation and value. The hue wraps, so 1.02 is the same as 0.02 and
    /// a shifted hue below 0 comes round from 1; saturation and value are held to 0..1.
    /// </summary>
    public static Rgb FromHsv(double h, double s, double v)
    {
        h -= Math.Floor(h);
        s = Math.Clamp(s, 0, 1);
        v = Math.Clamp(v, 0, 1);
        // The wheel has six sectors; f is how far through its sector the hue lies.
        var sector = h * 6;
        var i = (int)Math.Floor(sector) % 6;
        var f = sector - Math.Floor(sector);
        var p = v * (1 - s);
        var q = v * (1 - (s * f));
        var t = v * (1 - (s * (1 - f)));
        var (r, g, b) = i switch
        {
            0 => (v, t, p),
            1 => (q, v, p),
            2 => (p, v, t),
            3 => (p, q, v),
            4 => (t, p, v),
            _ => (v, p, q),
        };
        return new Rgb((float)r, (float)g, (float)b);
    }

    /// <summary>Hue in [0, 1), saturation and value of this colour; a grey has hue 0.</summary>
    public (double H, double S, double V) ToHsv()
    {
        double max = Math.Max(R, Math.Max(G, B));
        double min = Math.Min(R, Math.Min(G, B));
        var delta = max - min;
        var s = max > 0 ? delta / max : 0;
        if (delta <= 0)
        {
            return (0, s, max);
        }

        double h = max == R ? (G - B) / delta
            : max == G ? 2 + ((B - R) / delta)
            : 4 + ((R - G) / delta);
        h /= 6;
        return (h < 0 ? h + 1 : h, s, max);
    }

    /// <summary>The colour a share <paramref name="t"/> of the way to <paramref name="other"/>.</summary>
    public Rgb Lerp(Rgb other, double t) => new(
        (float)(R + ((other.R - R) * t)),
        (float)(G + ((other.G - G) * t)),
        (float)(B + ((other.B - B) * t)));

    /// <summary>The colour moved a share of the way toward black; 0 leaves it as it is.</summary>
    public Rgb Darken(double amount) => Lerp(Black, amount);

    /// <summary>The colour moved a share of the way toward white.</summary>
    public Rgb Lighten(double amount) => Lerp(White, amount);

    /// <summary>Each channel multiplied by <paramref name="factor"/>.</summary>
    public Rgb Scale(double factor) => new((float)(R * factor), (float)(G * factor), (float)(B * factor));
}
