/*
 * Reduces a recipe to what a viewer would name in its picture, then scores how much two such
 * pictures share. Of reads the recipe's profile, layout and palette once. A single blended colour
 * from the palette yields both the hue family and the brightness, while setting, layout, time,
 * weather and season give the other fields. Similarity adds a fixed weight for each matching
 * field, so two signatures can be compared without going back to their recipes.
 */
using System.Linq;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Variety;

/// <summary>
/// The recipe's PERCEPTUAL signature — what a viewer would name the picture, NOT its parts.
/// Variety is scored on what is actually LOOKED AT — what kind of place, under what light.
/// </summary>
/// <remarks>
/// Every axis reads the RECIPE'S OWN palette and layout, never a constant.
/// </remarks>
public sealed record UniverseSignature(UniverseTheme Theme, Medium Medium, Backdrop Backdrop, int HueFamily,
    Brightness Brightness, SkyBody SkyBody, Subject Subject, Ground Ground, Weather Weather)
{
    /// <summary>HueFamily for a greyscale scene, which has no hue to speak of.</summary>
    public const int Grey = 12;

    /// <summary>
    /// The total of the weighted field agreements below.
    /// </summary>
    public const double MaxSimilarity = 2 + 2 + 2.5 + 1.5 + 1 + 2 + 1.5 + 0.5;

    public static UniverseSignature Of(UniverseRecipe recipe)
    {
        ArgumentNullException.ThrowIfNull(recipe);
        var profile = recipe.Profile;
        var layout = recipe.Layout;
        var palette = UniversePalette.For(recipe);
        // One overall colour drives two fields, so a blend at saturation 0.1 becomes Grey whatever
        // its hue, yet can still be Dark, Middle or Bright.
        var overall = Overall(palette, profile, layout.HorizonV);
        // Open ridges over water read as a sea horizon, whatever the setting.
        var seaHorizon = profile.Ground == Ground.Water && layout.Ridges == RidgeStyle.Open;
        // The sea-horizon check wins over BackdropOf, even for a Sky setting whose layout would
        // give SeaHorizon or CloudSea. Weather is copied unchanged; only Similarity treats Clear
        // specially.
        return new UniverseSignature(recipe.Theme, MediumOf(profile.Setting),
            seaHorizon ? Backdrop.SeaHorizon : BackdropOf(profile.Setting, layout), HueFamilyOf(overall),
            BrightnessOf(overall), SkyBodyOf(recipe, profile), profile.Subject(layout.Variant),
            GroundOf(recipe, profile), recipe.Weather);
    }

    /// <summary>The weighted sum of the fields two signatures agree on, up to <see cref="MaxSimilarity"/>.</summary>
    /// <remarks>
    /// The theme itself is not scored. Clear weather never counts as an agreement.
    /// </remarks>
    public double Similarity(UniverseSignature other)
    {
        ArgumentNullException.ThrowIfNull(other);

        // The weights add to MaxSimilarity, 13. For example, matching medium, backdrop and subject
        // and nothing else scores 2 + 2 + 2 = 6. Two Clear signatures that agree on everything else
        // score 12.5, because the weather term needs a non-Clear match. Swapping the two signatures
        // gives the same score.
        return (Medium == other.Medium ? 2 : 0)
            + (Backdrop == other.Backdrop ? 2 : 0)
            + (HueFamily == other.HueFamily ? 2.5 : 0)
            + (Brightness == other.Brightness ? 1.5 : 0)
            + (SkyBody == other.SkyBody ? 1 : 0)
            + (Subject == other.Subject ? 2 : 0)
            + (Ground == other.Ground ? 1.5 : 0)
            + (Weather is not Weather.Clear && Weather == other.Weather ? 0.5 : 0);
    }

    /// <returns>SKY, CAVERN or UNDERWATER for those settings, else LAND.</returns>
    private static Medium MediumOf(ThemeSetting setting) => setting switch
    {
        // Which way is UP. Of every field this is the one that decides what a picture IS — a world
        // of sky and a world of caves read as different creations whatever else matched.
        ThemeSetting.Sky => Medium.Sky,

        ThemeSetting.Cavern => Medium.Cavern,

        ThemeSetting.Underwater => Medium.Underwater,

        _ => Medium.Land,
    };

    /// <returns>
    /// The backdrop STYLE — which silhouette the picture's horizon draws.
    /// </returns>
    private static Backdrop BackdropOf(ThemeSetting setting, UniverseLayout layout) => setting switch
    {
        ThemeSetting.Sky => layout.OceanBelow ? Backdrop.SeaHorizon : Backdrop.CloudSea,
        ThemeSetting.Cavern => Backdrop.CaveWalls,
        ThemeSetting.Underwater => Backdrop.Reef,

        _ => layout.Terrain switch
        {
            Terrain.Coast => Backdrop.SeaHorizon,
            Terrain.Mesas => Backdrop.Mesas,
            _ => layout.Ridges switch
            {
                RidgeStyle.Alpine => Backdrop.Alpine,
                RidgeStyle.LonePeak => Backdrop.LonePeak,
                RidgeStyle.Rolling => Backdrop.Hills,
                RidgeStyle.Open => Backdrop.Open,
                _ => layout.Terrain == Terrain.Plains ? Backdrop.Hills
                    : layout.Terrain == Terrain.Valley ? Backdrop.Valley
                    : Backdrop.Peaks,
            },
        },
    };

    /// <summary>
    /// The sky's light source.
    /// </summary>
    private static SkyBody SkyBodyOf(UniverseRecipe recipe, ThemeProfile profile)
    {
        // The checks run in a fixed order and the first hit wins: no sky, then planet, then a
        // night nebula, then a hidden source, then sun or moon. A smog-night theme at night shows
        // no body even if its layout holds a planet.
        if (!profile.HasSky || (profile.SmogNights && recipe.Time == TimeOfDay.Night))
        {
            return SkyBody.None;
        }

        var sky = recipe.Layout.Sky;
        // Planet comes before the nebula and hidden checks, so a planet layout under overcast
        // weather still scores as Planet.
        if (profile.PlanetLayouts.Contains(recipe.Layout.Variant) || sky == SkyStyle.Planet)
        {
            return SkyBody.Planet;
        }

        // A nebula only reads as one at night.
        if (sky == SkyStyle.Nebula && recipe.Time == TimeOfDay.Night)
        {
            return SkyBody.Nebula;
        }

        // Overcast weather and a daytime rainbow hide the light source; that absence is scored
        // as its own body rather than as the one it would have been.
        if (recipe.Conditions.IsOvercast ||
            (recipe.SkyEvent == SkyEvent.Rainbow && recipe.Time != TimeOfDay.Night))
        {
            return SkyBody.Hidden;
        }

        // Giant skies split only night from not-night, so dusk gives GiantSun. Ordinary skies give
        // Sun by day, LowSun at dusk and Moon for any other time.
        return sky == SkyStyle.Giant
            ? (recipe.Time == TimeOfDay.Night ? SkyBody.GiantMoon : SkyBody.GiantSun)
            : (recipe.Time == TimeOfDay.Day ? SkyBody.Sun
                : recipe.Time == TimeOfDay.Dusk ? SkyBody.LowSun : SkyBody.Moon);
    }

    /// <summary>
    /// The top surface the picture is READ as. In winter a seasonal world's dirt, flowers and paving
    /// read as snow; otherwise the theme's own surface.
    /// </summary>
    private static Ground GroundOf(UniverseRecipe recipe, ThemeProfile profile) =>
        recipe.Season == Season.Winter && profile.HasSeasons
            && profile.Ground is Ground.Grass or Ground.Flowers or Ground.Paving
                ? Ground.Snow
                : profile.Ground;

    /// <summary>
    /// The colour the viewer reads the place BY — a blend of sky and ground (or haze, or water)
    /// weighted by where the horizon sits.
    /// </summary>
    private static Rgb Overall(UniversePalette p, ThemeProfile profile, double horizonV)
    {
        var setting = profile.Setting;
        // For water, the bottom colour is also mixed from sky colours, so a water scene's overall
        // colour comes from its sky alone.
        var top = p.SkyTop.Lerp(p.SkyHorizon, 0.55);
        var bottom = setting is ThemeSetting.Sky
            ? p.Haze
            : profile.Ground is Ground.Water
                ? p.SkyHorizon.Lerp(p.SkyTop, 0.6)
                : p.GroundTop.Lerp(p.GroundBottom, 0.35);
        // The horizon position weights the blend toward the top colour. It is clamped to 0.3–0.85
        // so that neither half drops out: a horizon at 0.95 blends as if it were at 0.85. Caverns
        // ignore it and always use 0.3.
        double t = setting is ThemeSetting.Cavern ? 0.3 : Math.Clamp(horizonV, 0.3, 0.85);
        return bottom.Lerp(top, t);
    }

    /// <returns>The family's index 0-11 around the wheel, <see cref="Grey"/> when unsaturated.</returns>
    private static int HueFamilyOf(Rgb color)
    {
        var (hue, saturation, _) = color.ToHsv();
        // Colours this unsaturated all share the Grey family instead of being spread across the
        // wheel by a hue the eye barely sees.
        if (saturation < 0.15)
        {
            return Grey;
        }

        // Rounds to the nearest of twelve equal sectors and wraps at red. Hue 0.95 gives
        // floor(11.9) = 11, while 0.97 gives 12.14 % 12 = 0.14, which is family 0, the same as
        // pure red.
        return (int)Math.Floor((hue * 12d + 0.5) % 12d);
    }

    /// <returns>DARK, MIDDLE or BRIGHT by luma.</returns>
    private static Brightness BrightnessOf(Rgb color)
    {
        double luma = ColourScripts.Luma(color);
        // The cut points are 0.22 and 0.45: luma 0.3 is Middle, and exactly 0.45 is Bright.
        return luma < 0.22 ? Brightness.Dark : luma < 0.45 ? Brightness.Middle : Brightness.Bright;
    }
}
