/*
 * Keeps one profile per theme, keyed by the theme each profile declares itself, and hands them out
 * one by one or all together.
 */
using GarvoRix.Universe.Features;

namespace GarvoRix.Universe.Themes;

/// <remarks>
/// Eighteen themes have profiles.
/// </remarks>
public static class ThemeCatalog
{
    /// <summary>
    /// ToDictionary throws if two profiles declare the same theme, so a duplicate fails when the
    /// class is first used instead of one profile quietly replacing another.
    /// </summary>
    private static readonly Dictionary<UniverseTheme, ThemeProfile> Profiles = new ThemeProfile[]
    {
        KingdomFeature.Profile,
        ForestFeature.Profile,
        RuinsFeature.Profile,
        FloatingIslandsFeature.Profile,
        CityFeature.Profile,
        VolcanoFeature.Profile,
        UndergroundFeature.Profile,
        AlienFeature.Profile,
        CyberpunkFeature.Profile,
        SteampunkFeature.Profile,
        MeadowFeature.Profile,
        DesertFeature.Profile,
        SunkenRealmFeature.Profile,
        SpiritRealmFeature.Profile,
        WildPeaksFeature.Profile,
        OpenSeaFeature.Profile,
        JungleFeature.Profile,
        StrangeFeature.Profile,
    }.ToDictionary(profile => profile.Theme);

    /// <returns>The profile registered for a theme.</returns>
    /// <exception cref="ArgumentOutOfRangeException">No profile has been written for this theme yet.</exception>
    public static ThemeProfile For(UniverseTheme theme)
    {
        // A theme with no entry throws instead of returning null or a default, so callers can use
        // the result without checking it.
        if (!Profiles.TryGetValue(theme, out var profile))
        {
            throw new ArgumentOutOfRangeException(nameof(theme), theme, "No profile for this theme in ThemeCatalog.");
        }

        return profile;
    }

    /// <summary>Every theme that currently has a profile, for the generality asserts.</summary>
    public static IEnumerable<ThemeProfile> All => Profiles.Values;
}
