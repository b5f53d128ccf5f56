/*
 * Builds the two mosaics of a painted picture, one from each style. Make reduces the picture to a
 * grid of blocks, by centre sampling or by block averaging as the style says. When the style asks
 * for a number of colours, it then builds a median-cut palette from that grid and maps the grid
 * onto it.
 */
using GarvoRix.Universe.Layers;

namespace GarvoRix.Universe.Pixels;

/// <summary>Styles of the two mosaics.</summary>
public sealed record MosaicStyle(int BlocksX, int BlocksY, int Colours, double Dither,
    MosaicSampling Sampling = MosaicSampling.Average);

/// <summary>
/// The two committed mosaics: what an empty Universe looks like, and what
/// a Bearer can make out of it until they reveal it.
/// </summary>
public sealed record UniverseMosaics(PixelImage InPlay, PixelImage Revealed)
{
    /// <summary>77 x 44 blocks, averaged and reduced to 32 colours.</summary>
    public static readonly MosaicStyle InPlayStyle = new(77, 44, Colours: 32, Dither: 0, MosaicSampling.Average);

    /// <summary>308 x 176: the same image at four times the detail.</summary>
    public static readonly MosaicStyle RevealedStyle = new(308, 176, Colours: 0, Dither: 0, MosaicSampling.Centre);

    public static UniverseMosaics From(Canvas picture) => new(
        Make(picture, InPlayStyle),
        Make(picture, RevealedStyle));

    public static PixelImage Make(Canvas picture, MosaicStyle style)
    {
        ArgumentNullException.ThrowIfNull(style);

        var mosaic = style.Sampling == MosaicSampling.Centre
            ? CentreSample.Of(picture, style.BlocksX, style.BlocksY)
            : BlockAverage.Of(picture, style.BlocksX, style.BlocksY);
        // Colours 0 means no quantising; the revealed style uses it, so its grid keeps every
        // sampled colour.
        if (style.Colours == 0)
        {
            return mosaic;
        }

        // The palette comes from the mosaic's own pixels, so the in-play image uses at most 32
        // colours taken from itself. With Dither 0 the mapping is a plain nearest match.
        var palette = MedianCut.Palette(mosaic.Pixels, style.Colours);
        return PaletteMapper.Map(mosaic, palette, style.Dither);
    }
}
