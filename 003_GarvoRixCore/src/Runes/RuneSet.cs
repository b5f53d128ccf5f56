/*
 * Holds the runes a player keeps between runs and turns them into the numbers the game plays with.
 * Every rune enters through Add, so the constructor and later additions face the same checks on
 * kind, curse and per-kind cap. Each derived value sums FavourValue over one kind, boons and
 * curses alike, and is worked out again on every read, so it always follows the current list.
 * Multipliers are held to 0.25 through 3.0, while seconds and cells are not clamped. For example,
 * a 60-second base with Patience totalling -40 rounds to 20 but is floored at 30; Insight
 * totalling 2.6 rounds to 3 and moves a 90 win percent to 87, though Math.Round's default to-even
 * rounding sends 2.5 to 2.
 */
namespace GarvoRix.Core.Runes;
using GarvoRix.Core.Spells;

public sealed class RuneSet
{
    /// <summary>
    /// Kept runes in insertion order; Owned exposes this same list read-only, so callers see later
    /// Adds and Removes.
    /// </summary>
    private readonly List<Rune> _owned = [];

    /// <summary>
    /// The kept runes, in the order given.
    /// </summary>
    public RuneSet(IEnumerable<Rune>? owned = null)
    {
        // A null argument counts as no runes; a rune that fails Add's checks throws out of the
        // constructor.
        foreach (Rune rune in owned ?? [])
            Add(rune);
    }

    public IReadOnlyList<Rune> Owned => _owned;

    /// <summary>The kept curses.</summary>
    public IEnumerable<Rune> Curses => _owned.Where(rune => rune.IsCurse);

    public bool HasCurse => _owned.Exists(rune => rune.IsCurse);

    /// <summary>The kept curses, highest rarity first.</summary>
    public IReadOnlyList<Rune> CursesWorstFirst()
    {
        // Copies the curses into a new list; the sort is stable, so curses of equal rarity keep
        // the order they were kept in.
        return [.. Curses.OrderByDescending(curse => curse.Rarity)];
    }

    /// <summary>Speed of your own line.</summary>
    public double PlayerSpeedMultiplier => Clamp(1.0 + Sum(RuneKind.Haste));

    /// <summary>Speed of the wisp.</summary>
    public double WispSpeedMultiplier => Clamp(1.0 - Sum(RuneKind.Calm));

    /// <summary>
    /// Extra seconds the next run gets, counted in full.
    /// </summary>
    public double TimeBonusSeconds => Sum(RuneKind.Patience);

    /// <summary>
    /// How long the next run now gets, from the run's base allowance.
    ///
    /// The base plus the Patience bonus, rounded away from zero, floored at half the base
    /// (rounded up) and never below a second.
    /// </summary>
    public int ApplyPatience(int baseSeconds) => Math.Max(
        Math.Max(1, (int)Math.Ceiling(baseSeconds * RuneRules.PatienceFloorShare)),
        (int)Math.Round(baseSeconds + TimeBonusSeconds, MidpointRounding.AwayFromZero));

    /// <summary>
    /// How much the next score earns. Kept Glory raises it.
    /// </summary>
    public double ScoreMultiplier => Clamp(1.0 + Sum(RuneKind.Glory));

    /// <summary>Multiplier on the chance of extra orbs. Kept Luck raises it.</summary>
    public double ExtraOrbChanceMultiplier => Clamp(1.0 + Sum(RuneKind.Luck));

    /// <summary>Added to the chance of a good spell. Kept Luck raises it.</summary>
    public double GoodSpellChanceBonus => Sum(RuneKind.Luck);

    /// <summary>How far Insight moves the win percentage. Negative lowers it.</summary>
    public int WinPercentChange => -(int)Math.Round(Sum(RuneKind.Insight));

    /// <summary>
    /// The win percentage moved by Insight, held between 70 and 95 - or the base itself,
    /// where the base already lies outside that band.
    /// </summary>
    public int ApplyInsight(int baseWinPercent) =>
        Math.Clamp(baseWinPercent + WinPercentChange,
            Math.Min(RuneRules.InsightFloorPercent, baseWinPercent), Math.Max(RuneRules.InsightCeilingPercent, baseWinPercent));

    /// <summary>Extra cells from kept Reach.</summary>
    public int ReachCells => (int)Math.Round(Sum(RuneKind.Reach));

    /// <summary>Seconds from kept Echo.</summary>
    public double EchoSeconds => Sum(RuneKind.Echo);

    /// <summary>Seconds from kept Hourglass.</summary>
    public double HourglassSeconds => Sum(RuneKind.Hourglass);

    /// <summary>The in-run modifiers, for the spell engine.</summary>
    public SpellModifiers SpellModifiers => new(
        ExtraOrbChanceMultiplier, GoodSpellChanceBonus, ReachCells);

    /// <summary>
    /// Counts boons and curses of the kind together, so a curse takes a slot against the cap just
    /// as a boon does.
    /// </summary>
    public int StackCount(RuneKind kind) => _owned.Count(rune => rune.Kind == kind);

    /// <summary>
    /// True once the count reaches the cap from RuneRules, after which Add refuses any further rune
    /// of that kind.
    /// </summary>
    public bool IsAtCap(RuneKind kind) => StackCount(kind) >= RuneRules.StackCap(kind);

    public void Add(Rune rune)
    {
        ArgumentNullException.ThrowIfNull(rune);
        // The checks run in order (keepable kind, curse allowed for the kind, then the cap), and
        // nothing is added unless all pass.
        if (!RuneRules.IsKept(rune.Kind))
            throw new ArgumentException($"{rune.Kind} is used at once, not kept.", nameof(rune));
        if (rune.IsCurse && !RuneRules.CanBeCurse(rune.Kind))
            throw new ArgumentException($"{rune.Kind} is never a curse.", nameof(rune));
        if (IsAtCap(rune.Kind))
            throw new InvalidOperationException(
                $"{rune.Kind} is already at its cap of {RuneRules.StackCap(rune.Kind)}.");

        _owned.Add(rune);
    }

    /// <summary>
    /// Drops the first entry List.Remove finds equal to the rune and reports whether there was one;
    /// no kind or cap check applies here.
    /// </summary>
    public bool Remove(Rune rune) => _owned.Remove(rune);

    /// <summary>
    /// Zero when no rune of the kind is kept, which leaves each multiplier at 1.0 and each bonus at
    /// 0.
    /// </summary>
    private double Sum(RuneKind kind) =>
        _owned.Where(rune => rune.Kind == kind).Sum(rune => rune.FavourValue);

    /// <summary>
    /// Example: two Haste runes worth 0.2 each give 1.4; Calm totalling 0.9 would give 0.1 and is
    /// raised to 0.25.
    /// </summary>
    private static double Clamp(double multiplier) => Math.Clamp(multiplier, RuneRules.MinMultiplier, RuneRules.MaxMultiplier);
}
