/*
 * Shifts a colour according to scene.Recipe.Time for three kinds of scene; only Field also mixes
 * in distance haze.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Time-of-day tints: at dusk colours are pulled toward the celestial tone and darkened,
/// at night toward a night colour; by day they are unchanged.
/// </summary>
public static class Tint
{
    /// <summary>Time-of-day tint plus distance haze; a depth of 1 keeps the colour, lower depths fade into the haze.</summary>
    public static Rgb Field(UniverseScene scene, Rgb color, double depth = 1)
    {
        UniversePalette p = scene.Palette;
        // Any time other than dusk or night leaves the colour unchanged.
        Rgb tinted = scene.Recipe.Time switch
        {
            TimeOfDay.Dusk => color.Lerp(p.Celestial, 0.18).Darken(0.1),
            TimeOfDay.Night => color.Lerp(Swatches.Tint.Night, 0.65),
            _ => color,
        };
        // Haze is mixed after the tint, so the haze colour itself is not tinted; depth 1 adds
        // none, depth 0 mixes 45%, and depth 0.6 mixes 18%.
        return tinted.Lerp(p.Haze, (1 - depth) * 0.45);
    }

    /// <summary>Time-of-day tint for desert scenes, without distance haze.</summary>
    public static Rgb Desert(UniverseScene scene, Rgb color) => scene.Recipe.Time switch
    {
        TimeOfDay.Dusk => color.Lerp(scene.Palette.Celestial, 0.15).Darken(0.12),
        TimeOfDay.Night => color.Lerp(Swatches.Tint.DesertNight, 0.68),
        _ => color,
    };

    /// <summary>Time-of-day tint for underwater scenes, pulled toward the haze colour (darkened at night).</summary>
    public static Rgb Underwater(UniverseScene scene, Rgb color) => scene.Recipe.Time switch
    {
        TimeOfDay.Dusk => color.Lerp(scene.Palette.Haze, 0.2).Darken(0.12),
        TimeOfDay.Night => color.Lerp(scene.Palette.Haze.Darken(0.5), 0.7),
        _ => color,
    };
}
