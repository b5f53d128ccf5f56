/*
 * Applies a final per-pixel pass over the whole canvas in a fixed order: horizon fog, then sun
 * glow, then vignette darkening, then a saturation and contrast lift, then the colour script's
 * grade. The strengths are chosen once from the scene before the pass. The glow strength depends
 * on the time of day and the fog strength on whether there is mist.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// Haze around the horizon, a glow around the sun or moon, a vignette, and
/// one light grade across the whole frame.
/// </summary>
internal static class Atmosphere
{
    public static void PaintAtmosphere(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var horizon = scene.HorizonV;
        var light = palette.Celestial;
        var sun = scene.Light;
        var aspect = canvas.Aspect;
        // Glow is painted only when the recipe has a sky and the sun is in view.
        var sky = scene.Recipe.HasSky && scene.SunInView;
        var glowStrength = scene.Recipe.Time switch
        {
            TimeOfDay.Dusk => 0.22,
            _ => 0.06,
        };
        var fogStrength = scene.Weather == Weather.Mist ? 0.24 : 0.12;
        var look = ColourScripts.For(scene.Layout.Script);

        canvas.Shade((u, v, current) =>
        {
            // Most fog at the horizon band, fading away from it.
            var fog = Math.Exp(-Math.Abs(v - horizon) * 16) * fogStrength;

            var dx = u - 0.5;
            var dy = v - 0.5;
            // The vignette starts where the squared distance from the centre passes 0.12 and is
            // capped at 0.3. The centre gets 0, and a corner, at 0.5 and 0.5 from it, reaches
            // 0.342 and is clamped to 0.3.
            var vignette = Math.Clamp(((dx * dx) + (dy * dy) - 0.12) * 0.9, 0, 0.3);

            // At the horizon the fog blend equals fogStrength; 0.1 away it falls to exp(-1.6),
            // about 0.2 of that.
            var c = current.Lerp(palette.Haze, fog);
            if (sky)
            {
                // The horizontal distance is scaled by canvas.Aspect before the two distances are
                // combined into the glow falloff.
                var px = (u - sun.U) * aspect;
                var py = v - sun.V;
                var glow = Math.Exp(-((px * px) + (py * py)) * 3);
                c = c.Lerp(c.Lighten(0.4).Lerp(light, 0.5), glow * glowStrength);
            }

            c = c.Darken(vignette);
            var toned = Saturate(c);

            // The script's own grade, last.
            return look is null ? toned : ColourScripts.Grade(toned, look);
        });
    }

    /// <summary>
    /// A small lift in saturation, so the whole image holds one tonal family
    /// without flattening the palette into mud.
    /// </summary>
    internal static Rgb Saturate(Rgb c)
    {
        var luma = (c.R + c.G + c.B) / 3f;
        const float Lift = 1.15f;
        // Each channel is pushed 15% further from the channel mean, then Balance adds 10% contrast
        // around 0.5. In (0.6, 0.4, 0.5) the red 0.6 becomes 0.615, then 0.6265.
        return new Rgb(
            Balance(luma + ((c.R - luma) * Lift)),
            Balance(luma + ((c.G - luma) * Lift)),
            Balance(luma + ((c.B - luma) * Lift)));
    }

    /// <summary>
    /// The clamp keeps every output in 0..1 after both lifts.
    /// </summary>
    internal static float Balance(float x) => Math.Clamp(0.5f + ((x - 0.5f) * 1.1f), 0f, 1f);
}
