/*
 * Turns a brightness offset into a colour in the scene's light. Every colour first takes a little
 * of the scene's air, so even an offset of 0 sets it in the scene; positive offsets then brighten
 * it toward a warm lit tone and negative ones darken it toward a cool shadow, deeper at night.
 */
namespace GarvoRix.Universe;

/// <summary>
/// The lit and shadowed tones of one scene, from its palette and whether it is night.
/// </summary>
internal sealed class ShadeTones
{
    private readonly Rgb _warm;
    private readonly Rgb _cool;
    private readonly Rgb _air;
    private readonly double _depth;

    public ShadeTones(UniversePalette palette, bool night)
    {
        // The light takes half its warmth from the sun or moon, and the shadow a third of its
        // coolness from the sky overhead.
        _warm = Swatches.Shading.WarmLight.Lerp(palette.Celestial, 0.5);
        _cool = Swatches.Shading.CoolShadow.Lerp(palette.SkyTop, 0.3);
        _air = palette.Haze;
        _depth = night ? 0.72 : 0.6;
    }

    /// <summary>
    /// The colour at a brightness offset <paramref name="light"/>, held to -1..1: at 1 it is 45%
    /// brighter and a little warmer, at -1 it keeps 40% of its brightness by day and 28% at night.
    /// </summary>
    public Rgb Apply(Rgb colour, double light)
    {
        light = Math.Clamp(light, -1, 1);
        var c = colour.Lerp(_air, 0.08);
        return light >= 0
            ? c.Scale(1 + (0.45 * light)).Lerp(_warm, 0.15 * light)
            : c.Scale(1 + (_depth * light)).Lerp(_cool, -0.2 * light);
    }
}
