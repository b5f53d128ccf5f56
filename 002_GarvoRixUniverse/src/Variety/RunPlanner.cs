/*
 * Chooses each universe's recipe in run order. For extends a per-seed cache under a lock, and Next
 * builds each new entry from all earlier ones. Next tries every eligible theme, each open variant
 * of it and several seeds per variant. It scores each candidate by its likeness to recent
 * universes plus an accent cost and keeps the lowest. A stream separate from the concept seed
 * shuffles the trial order, which settles ties.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Run;

namespace GarvoRix.Universe.Variety;

/// <summary>
/// Plans which recipe each universe of a run shows, so that universes shown close
/// together neither repeat a theme too soon nor look alike.
/// </summary>
public static class RunPlanner
{
    /// <summary>
    /// Also serves as ThemeGap, so a theme sits out at least ten universes.
    /// </summary>
    public const int Memory = 10;

    /// <summary>
    /// Similarity at or above which a candidate counts as a look-alike of a shown universe.
    /// </summary>
    public const double LookAlike = 9;

    readonly static UniverseTheme[] Themes = Enum.GetValues<UniverseTheme>();

    /// <summary>
    /// The wait a theme's slack is measured against (<see cref="EligibleThemes"/>).
    /// </summary>
    public static readonly int MaxThemeWait = Math.Max(15, Themes.Length - 1);

    public static int ThemeGap => Memory;

    /// <summary>
    /// Only one run's plan is cached; asking for another seed discards it. All access goes through
    /// CacheLock.
    /// </summary>
    static int _cachedSeed;
    static List<(UniverseRecipe Recipe, UniverseSignature Signature)>? _cached;
    static readonly object CacheLock = new();

    /// <summary>
    /// Which recipe run number <paramref name="universe"/> shows, on <paramref name="runSeed"/>.
    /// The run is planned in order and cached, so asking for an earlier number is just a lookup.
    /// </summary>
    public static UniverseRecipe For(int runSeed, int universe)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(universe, 1);
        lock (CacheLock)
        {
            if (_cached == null || _cachedSeed != runSeed)
            {
                _cached = [];
                _cachedSeed = runSeed;
            }

            // Each universe depends on all before it, so asking for number n plans every missing
            // earlier one first.
            while (_cached.Count < universe)
                _cached.Add(Next(runSeed, _cached));

            return _cached[universe - 1].Recipe;
        }
    }

    static (UniverseRecipe Recipe, UniverseSignature Signature) Next(
        int runSeed, List<(UniverseRecipe Recipe, UniverseSignature Signature)> shown)
    {
        var universe = shown.Count + 1;
        // The concept is a pure function of the run and the universe number; the engine
        // stream only decides the order in which themes and variants are tried.
        var conceptSeed = RunRandom.Mix(runSeed, universe, 2);

        // The PlannerOrder tag keeps this stream apart from the concept seed, which uses tag 2.
        var engine = new SeededRandomSource(RunRandom.Mix(runSeed, universe, Salts.PlannerOrder));

        (UniverseRecipe Recipe, UniverseSignature Signature)? best = null;
        var bestScore = double.MaxValue;

        var eligible = EligibleThemes(shown);
        var themes = Shuffled(eligible, engine);
        foreach (var theme in themes)
        {
            var variants = Shuffled(OpenLayouts(theme, shown), engine);
            foreach (var variant in variants)
            for (var draw = 0; draw < SeedsPerVariant; draw++)
            {
                // Seeds depend on concept, variant and draw, not on theme. Variant 2, draw 3 mixes
                // index 15.
                var seed = draw == 0
                    ? conceptSeed
                    : RunRandom.Mix(conceptSeed, variant * SeedsPerVariant + draw, Salts.PlannerCandidates);

                var recipe = UniverseRecipe.Candidate(seed, conceptSeed, universe, theme, variant);

                var signature = UniverseSignature.Of(recipe);
                var score = Penalty(signature, shown) + AccentCost(recipe.Layout);
                // Only a strictly lower score replaces the best, so on equal scores the candidate
                // tried first wins.
                if (score < bestScore)
                {
                    bestScore = score;
                    best = (recipe, signature);
                }
            }
        }

        // Throws InvalidOperationException when no candidate was scored, as when no theme is
        // eligible.
        return best!.Value;
    }

    /// <summary>
    /// The variants of <paramref name="theme"/> not yet used in its current round. Once
    /// every variant has been used the next round starts again with all of them.
    /// </summary>
    static List<int> OpenLayouts(UniverseTheme theme,
        List<(UniverseRecipe Recipe, UniverseSignature Signature)> shown)
    {
        var count = UniverseLayout.VariantCount(theme);
        var used = shown.Where(s => s.Recipe.Theme == theme).Select(s => s.Recipe.Layout.Variant).ToList();
        // The variants already used in the current round.
        var usedThisRound = used.Skip(used.Count / count * count).ToList();
        var open = Enumerable.Range(0, count).Where(variant => !usedThisRound.Contains(variant)).ToList();
        // A fresh round does not open on the variant that closed the last one.
        if (usedThisRound.Count == 0 && used.Count > 0 && count > 1)
            open.Remove(used[^1]);
        return open;
    }

    /// <summary>
    /// The themes not shown within the last <see cref="ThemeGap"/> universes. When the
    /// waits have grown tight, only those of them with the least slack are offered.
    /// </summary>
    static List<UniverseTheme> EligibleThemes(List<(UniverseRecipe Recipe, UniverseSignature Signature)> shown)
    {
        var universe = shown.Count + 1;

        // How many universes ago this theme was last shown; int.MaxValue if it never has been.
        int AgoTheme(UniverseTheme theme)
        {
            var last = shown.FindLastIndex(s => s.Recipe.Theme == theme);
            // A theme shown in the universe just before gets 1.
            return last < 0 ? int.MaxValue : universe - 1 - last;
        }

        // Never-shown themes count as waiting since the run began. With MaxThemeWait 15 at
        // universe 6, a never-shown theme has slack 10, and one shown 2 ago has 14.
        int Slack(UniverseTheme theme) => MaxThemeWait + 1 - Math.Min(AgoTheme(theme), universe);

        // A theme shown at universe k is eligible again at k + 11 at the earliest.
        var eligible = Themes.Where(t => AgoTheme(t) > ThemeGap).ToList();

        // Tight when, sorted by slack, some theme has no more slack than there are themes ahead of it.
        var tight = Themes.Select(Slack).Order().ToArray().Select((slack, i) => slack <= i).Any(isTight => isTight);
        if (!tight || eligible.Count == 0)
            return eligible;

        // Only the eligible themes tied for least slack remain, so the most overdue come first.
        var soonest = eligible.Min(Slack);
        return eligible.Where(theme => Slack(theme) == soonest).ToList();
    }

    /// <summary>
    /// A small extra cost for layouts with accents, read when candidates score close on look.
    /// </summary>
    static double AccentCost(UniverseLayout layout)
    {
        // Totals range from 0 to 9.5.
        double cost = layout.Script == ColourScript.Natural ? 0 : 5;
        cost += layout.Sky == SkyStyle.Disc ? 0 : 3;
        cost += layout.Ridges == RidgeStyle.Classic ? 0 : 1.5;
        return cost;
    }

    /// <summary>
    /// How close a candidate comes to the last <see cref="Memory"/> shown universes; the
    /// more recent a shown universe, the more its closeness counts.
    /// </summary>
    static double Penalty(UniverseSignature candidate,
        List<(UniverseRecipe Recipe, UniverseSignature Signature)> shown)
    {
        var penalty = 0.0;
        for (var ago = 1; ago <= Memory && ago <= shown.Count; ago++)
        {
            var (_, shownSignature) = shown[^ago];
            // The newest shown universe weighs 1.9 and the tenth back weighs 1.0.
            var weight = 1 + (Memory - ago) / 10.0;
            var alike = candidate.Similarity(shownSignature);
            penalty += alike * weight;
            // A look-alike of the previous universe at similarity 9 costs 9 × 1.9 + 30 = 47.1
            // before the checks below.
            if (alike >= LookAlike)
                penalty += 30;
            // Hue and brightness count over the last four universes, backdrop and sky body over
            // the last two, and subject over all ten.
            if (ago <= 4 && candidate.HueFamily == shownSignature.HueFamily)
                penalty += candidate.Brightness == shownSignature.Brightness ? 14 : 8;
            if (ago <= 2 && candidate.Backdrop == shownSignature.Backdrop)
                penalty += 6;
            if (ago <= 2 && candidate.SkyBody == shownSignature.SkyBody)
                penalty += 8;
            if (candidate.Subject == shownSignature.Subject)
                penalty += 8;
        }
        return penalty;
    }

    /// <summary>
    /// Durstenfeld shuffle of <paramref name="items"/> in place.
    /// </summary>
    static List<T> Shuffled<T>(List<T> items, IRandomSource random)
    {
        for (var i = items.Count - 1; i > 0; i--)
        {
            // Callers pass lists freshly built by ToList, so the in-place shuffle never reorders
            // Themes.
            var j = random.Next(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }

        return items;
    }

    /// <summary>
    /// Seeds tried for each open variant of a theme; the first comes straight from the concept.
    /// </summary>
    public const int SeedsPerVariant = 6;
}
