/*
 * Derives a level's scene recipe from one integer seed. FromSeed draws the theme, then Build draws
 * the time of day and the hue shift from the same random stream, in that order. Conditions and
 * layout come from separate calls keyed on the seed and time. Candidate and Replacement reuse
 * FromSeed with other seeds or overrides, and the properties derive the title, layout and profile
 * values from the stored fields.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Run;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe;

/// <summary>
/// Every visual detail of a room's scene, derived deterministically from a single integer seed.
/// The same seed always produces the same recipe.
/// </summary>
public sealed record UniverseRecipe(
    int Seed,
    UniverseTheme Theme,
    TimeOfDay Time,
    double HueShift,
    UniverseConditions Conditions,
    UniverseLayout? LayoutChoice = null)
{
    public static UniverseRecipe FromSeed(int seed, int universe = 1, UniverseTheme? theme = null)
    {
        var random = new SeededRandomSource(seed);
        // A theme is drawn even when one is passed in. This keeps the stream at the same position,
        // so a seed's time and hue shift do not depend on the override.
        var chosenTheme = (UniverseTheme)random.Next(Enum.GetValues<UniverseTheme>().Length);
        return Build(seed, universe, theme ?? chosenTheme, random);
    }

    /// <summary>
    /// The recipe for one numbered level of a run.
    /// </summary>
    public static UniverseRecipe ForRun(int runSeed, int universe) =>
        RunPlanner.For(runSeed, universe);

    /// <summary>
    /// A scene with a set theme whose conditions are chosen from a seed of their own and whose
    /// layout is chosen for the given variant; everything else comes from <see cref="FromSeed"/>.
    /// </summary>
    internal static UniverseRecipe Candidate(
        int seed, int conditionsSeed, int universe, UniverseTheme theme, int variant)
    {
        var recipe = FromSeed(seed, universe, theme);
        // Seed, theme, time and hue shift come from FromSeed; only the conditions and layout are
        // replaced.
        return recipe with
        {
            Conditions = UniverseVariety.Choose(conditionsSeed, universe, theme, recipe.Time),
            LayoutChoice = UniverseLayout.Choose(seed, theme, recipe.Time, variant)
        };
    }

    public static UniverseRecipe Replacement(int runSeed, int universe, int attempt)
    {
        // The seed is mixed twice, first with the universe and then with the attempt, so each
        // attempt at each level gets its own seed, and the theme is drawn freely.
        var replacementSeed = RunRandom.Mix(
            RunRandom.Mix(runSeed, universe, RunAspect.ReplacementUniverse),
            attempt,
            RunAspect.ReplacementUniverse);

        return FromSeed(replacementSeed, universe);
    }

    private static UniverseRecipe Build(int seed, int universe, UniverseTheme theme, SeededRandomSource random)
    {
        // A uniform index over the enum's values, cast to TimeOfDay.
        var timeOfDay = (TimeOfDay)random.Next(Enum.GetValues<TimeOfDay>().Length);

        // For mostly-night themes, a Day result is redrawn from a separate stream, which gives
        // Night or Day with equal odds.
        if (ThemeCatalog.For(theme).MostlyNight && timeOfDay == TimeOfDay.Day)
        {
            timeOfDay = new SeededRandomSource(seed ^ Salts.NeonNight).Next(2) == 0 ? TimeOfDay.Night : TimeOfDay.Day;
        }

        // If NextDouble returns values in [0, 1), the shift lies in [-0.06, 0.06).
        var hueShift = (random.NextDouble() - 0.5) * 0.12;
        return new UniverseRecipe(
            Seed: seed,
            Theme: theme,
            Time: timeOfDay,
            HueShift: hueShift,
            Conditions: UniverseVariety.Choose(seed, universe, theme, timeOfDay),
            LayoutChoice: UniverseLayout.Choose(seed, theme, timeOfDay));
    }

    /// <summary>
    /// The theme's full settings.
    /// </summary>
    public ThemeProfile Profile => ThemeCatalog.For(Theme);

    public bool HasSky => Profile.HasSky;

    public Season Season => Conditions.Season;

    public Weather Weather => Conditions.Weather;

    public SkyEvent SkyEvent => Conditions.SkyEvent;

    public string Title
    {
        get
        {
            var season = TitleWords.ForSeason(Season);
            var weather = TitleWords.ForWeather(Weather);
            // Trim removes the spare space when one word is empty; for example, Winter with no
            // weather gives "Winter".
            var conditions = $"{season} {weather}".Trim();
            var place = $"{Profile.Title(Layout.Variant, Seed)} at {TitleWords.ForTime(Time)}";
            // With Summer season and no named weather, the title is just the place, such as "… at
            // Night".
            return conditions.Length == 0 ? place : $"{place}, {conditions}";
        }
    }

    /// <summary>
    /// FromSeed always sets a layout, so Classic is used only when a recipe is constructed without
    /// one.
    /// </summary>
    public UniverseLayout Layout => LayoutChoice ?? UniverseLayout.Classic;

    private static class TitleWords
    {
        public static string ForTime(TimeOfDay time) => time switch
        {
            TimeOfDay.Day => "Day",
            TimeOfDay.Dusk => "Dusk",
            _ => "Night"
        };

        /// <summary>
        /// Seasons other than Summer use their enum name as the title word.
        /// </summary>
        public static string ForSeason(Season season) =>
            season == Season.Summer ? string.Empty : season.ToString();

        public static string ForWeather(Weather weather) => weather switch
        {
            Weather.Mist => "Mist",
            Weather.Rain => "Rain",
            Weather.Snow => "Snowfall",
            Weather.Storm => "Storm",
            _ => string.Empty
        };
    }
}
