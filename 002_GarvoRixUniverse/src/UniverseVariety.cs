/*
 * Decides the conditions a universe is shown in from a seed, a universe number, a theme and a time
 * of day. Choose looks up the theme's profile and returns the plain conditions for skyless themes.
 * Otherwise it draws season, weather, sky event and lake in that fixed order from one seeded
 * random stream, so each draw depends on the ones before it. Amount turns the universe number into
 * the share v that raises every chance and opens the rare options.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe;

/// <summary>
/// The dressing of a universe beyond its land: the <see cref="Season"/> it is shown in, the
/// <see cref="Weather"/> it is shown in, the <see cref="SkyEvent"/> hanging in its sky, and whether
/// a lake lies before it. The same world is possible in any weather, under any sky.
/// </summary>
/// <remarks>
/// Whether seasons and lakes can occur follows from the theme. The sky event also depends on the
/// time of day the universe is shown at.
/// </remarks>
public sealed record UniverseConditions(
    Season Season,
    Weather Weather,
    SkyEvent SkyEvent,
    bool HasWater)
{
    /// <summary>The world with nothing over it: summer, clear, no sky, no lake.</summary>
    public static UniverseConditions Plain { get; } = new UniverseConditions(
        Season.Summer, Weather.Clear, SkyEvent.None, HasWater: false);

    /// <summary>True when the sky is down — rain, snow, or storm.</summary>
    public bool IsOvercast =>
        Weather is Weather.Rain or Weather.Snow or Weather.Storm;
}

/// <summary>
/// The variety above the land: season, weather, sky event and lake, opening further the higher
/// the universe number.
/// </summary>
/// <remarks>
/// A theme declares the parts of that variety that belong to it. Themes without seasons stay in
/// summer; themes without lakes never get one. Geometry is never stored here: given the same seed
/// and universe the same land stands; only what hangs over and near it changes.
/// <c>HazeOnlyWeather</c> changes the choice <i>after</i> the draw, folding any weather but clear
/// into mist.
/// </remarks>
public static class UniverseVariety
{
    /// <summary>
    /// The universe from which the full variety is seen.
    /// </summary>
    public const int FullVarietyUniverse = 61;

    /// <summary>
    /// The share of <see cref="Amount"/> from which rare events — storms, the aurora, the dragon —
    /// can occur.
    /// </summary>
    public const double RareFrom = 0.25;

    /// <summary>How far a universe's variety has opened: <c>0</c> at the first universe,
    /// <c>1</c> once the variety above the land is full. Saturates there.</summary>
    public static double Amount(int universe) => Math.Clamp((universe - 1) / 60.0, 0.0, 1.0);

    /// <summary>
    /// The season, the weather, the sky event, and the lake a universe is shown with. The further
    /// <paramref name="universe"/> has opened the variety, the likelier each of them becomes.
    /// The sky event is drawn from what is seen at <paramref name="time"/> and narrowed by the
    /// weather.
    /// </summary>
    public static UniverseConditions Choose(int seed, int universe, UniverseTheme theme, TimeOfDay time)
    {
        var profile = ThemeCatalog.For(theme);

        // A theme without sky skips every draw, so the seed, the universe and the time have no
        // effect on its conditions.
        if (!profile.HasSky)
        {
            return UniverseConditions.Plain;
        }

        // The seed is mixed with a fixed constant, and the same seed always gives the same
        // conditions. Adding, removing or reordering any draw below shifts every later result for
        // all seeds.
        var random = new SeededRandomSource(seed ^ Salts.Conditions);
        // v is (universe − 1) / 60, clamped to [0, 1]. Universe 1 gives 0, universe 16 gives 0.25
        // and so reaches RareFrom, and universe 61 and above give 1; zero or negative universes
        // also give 0.
        var v = Amount(universe);

        // The chance runs from 0.15 at v = 0 to 0.75 at v = 1. On success Season value 1, 2 or 3
        // is cast; otherwise it is summer, and themes without seasons draw nothing here.
        var season = profile.HasSeasons
            ? random.Chance(0.15 + 0.6 * v) ? (Season)(1 + random.Next(3)) : Season.Summer
            : Season.Summer;

        var weather = ChooseWeather(random, v, season);
        // Haze-only themes replace any weather but clear with mist.
        if (profile.HazeOnlyWeather && weather != Weather.Clear)
        {
            // The fold happens after the draw, so the number of random values used does not depend
            // on HazeOnlyWeather. Mist is not overcast, so the sky event then gets the options of
            // a clear sky.
            weather = Weather.Mist;
        }

        var skyEvent = ChooseSkyEvent(random, v, time, weather);
        // HasLakes is checked first, so lakeless themes draw nothing here; otherwise a lake
        // appears with chance 0.15 at v = 0, rising to 0.5 at v = 1.
        var hasWater = profile.HasLakes && random.Chance(0.15 + 0.35 * v);

        return new UniverseConditions(season, weather, skyEvent, hasWater);
    }

    public static bool HasSeasons(UniverseTheme theme) => ThemeCatalog.For(theme).HasSeasons;

    public static bool HasLakes(UniverseTheme theme) => ThemeCatalog.For(theme).HasLakes;

    /// <summary>
    /// Weather appears with chance 0.1 at v = 0, up to 0.55 at v = 1, and is then picked uniformly.
    /// Below RareFrom it is mist or rain/snow at one half each; from RareFrom outside winter a
    /// storm joins, making each one third.
    /// </summary>
    private static Weather ChooseWeather(IRandomSource random, double v, Season season)
    {
        // Many universes are drawn with no weather at all.
        if (!random.Chance(0.1 + 0.45 * v))
        {
            return Weather.Clear;
        }

        // Snow is winter's weather; every other season gets rain instead.
        var options = new List<Weather> { Weather.Mist, season == Season.Winter ? Weather.Snow : Weather.Rain };

        // A storm is the rare end of the draw, and never in winter.
        if (v >= RareFrom && season != Season.Winter)
        {
            options.Add(Weather.Storm);
        }

        return options[random.Next(options.Count)];
    }

    /// <summary>
    /// What hangs in the sky at <paramref name="time"/>. The choice is always among events that are
    /// seen at that time, narrowed by <paramref name="weather"/>. The rare events (aurora, dragon)
    /// only open at v &gt;= RareFrom.
    /// </summary>
    private static SkyEvent ChooseSkyEvent(IRandomSource random, double v, TimeOfDay time, Weather weather)
    {
        // Many universes have no sky event at all; the rest hang one.
        if (!random.Chance(0.04 + 0.5 * v))
        {
            return SkyEvent.None;
        }

        // This point is reached only after the sky-event chance passes: 0.04 at v = 0, up to 0.54
        // at v = 1.
        var rare = v >= RareFrom;
        var overcast = weather is Weather.Rain or Weather.Snow or Weather.Storm;

        var options = new List<SkyEvent>();

        // Mist is not counted as overcast, so a misty sky takes the options of its time of day
        // below.
        if (overcast)
        {
            // Under an overcast sky only birds are seen, and a rainbow in daytime rain.
            options.Add(SkyEvent.Birds);
            if (weather == Weather.Rain && time == TimeOfDay.Day)
            {
                options.Add(SkyEvent.Rainbow);
            }
        }
        else if (time == TimeOfDay.Dusk)
        {
            options.AddRange([SkyEvent.Birds, SkyEvent.Comet, SkyEvent.ShootingStars]);
        }
        else if (time == TimeOfDay.Night)
        {
            // A clear night hangs comets and shooting stars; rare universes also the aurora.
            options.AddRange([SkyEvent.ShootingStars, SkyEvent.Comet]);
            if (rare)
            {
                options.Add(SkyEvent.Aurora);
            }
        }
        else
        {
            // A clear day wears birds and rainbows.
            options.AddRange([SkyEvent.Birds, SkyEvent.Rainbow]);
        }

        // The dragon flies in every sky but the night's, and not in a storm.
        if (rare && time != TimeOfDay.Night && weather != Weather.Storm)
        {
            // Rain and snow still let the dragon in, alongside the overcast options.
            options.Add(SkyEvent.Dragon);
        }

        // Every branch adds at least one option, so the list is never empty, and the pick is
        // uniform. A rare clear day offers birds, rainbow and dragon at one third each; a storm at
        // night offers only birds.
        return options[random.Next(options.Count)];
    }
}
