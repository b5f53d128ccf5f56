/*
 * Turns a RuneSet into one display row per ownable kind: always all nine rows in OwnableKinds
 * order, including kinds with no stacks. Total is read back from RuneSet's derived values, so it
 * carries their clamping and rounding. BoonStrength and CurseStrength add up RuneRules.Amount by
 * rarity, apart from those derived values.
 */
namespace GarvoRix.Core.Runes;

/// <summary>
/// One kind's row in the bag, summed across everything kept of it - including a curse of
/// that kind. One kind is one summary: owning two Haste runes is one row.
/// </summary>
public sealed record RuneSummary(
    RuneKind Kind,
    int Boons,
    int Curses,
    double Total,
    double BoonStrength = 0,
    double CurseStrength = 0)
{
    /// <summary>
    /// Lets a total that floating-point arithmetic leaves a hair off zero read as neutral rather
    /// than favourable.
    /// </summary>
    private const double Epsilon = 1e-9;

    /// <summary>
    /// Every kind a player can own, in the order the bag shows them. Public so a screen
    /// can keep a stable order rather than guess one.
    /// </summary>
    public static readonly IReadOnlyList<RuneKind> OwnableKinds =
        [RuneKind.Haste, RuneKind.Calm, RuneKind.Patience,
            RuneKind.Glory, RuneKind.Luck, RuneKind.Insight,
            RuneKind.Reach, RuneKind.Echo, RuneKind.Hourglass];

    public int Stacks => Boons + Curses;

    /// <summary>The most of this kind the player may carry.</summary>
    public int Cap => RuneRules.StackCap(Kind);

    /// <summary>The unit <see cref="Amount"/> is in.</summary>
    public RuneUnit Unit => RuneRules.UnitOf(Kind);

    /// <summary>The favoured total as magnitude, for a screen to show plain.</summary>
    public double Amount => Math.Abs(Total);

    /// <summary>
    /// A negative total is neither favourable nor neutral, so a screen can spot it by both being
    /// false.
    /// </summary>
    public bool IsFavourable => Total > Epsilon;

    public bool IsNeutral => Amount < Epsilon;

    // Everything kept of each kind, boons and curses together: one row per kind, with
    // what it totals and how many curses it carries.
    public static IReadOnlyList<RuneSummary> Of(RuneSet runes)
    {
        ArgumentNullException.ThrowIfNull(runes);
        // Each row counts and sums over Owned for its own kind only, so a rune whose kind is
        // missing from OwnableKinds never appears.
        return [.. OwnableKinds.Select(kind => new RuneSummary(
            kind,
            runes.Owned.Count(rune => rune.Kind == kind && !rune.IsCurse),
            runes.Owned.Count(rune => rune.Kind == kind && rune.IsCurse),
            TotalOf(runes, kind),
            runes.Owned.Where(rune => rune.Kind == kind && !rune.IsCurse).Sum(rune => RuneRules.Amount(rune.Kind, rune.Rarity)),
            runes.Owned.Where(rune => rune.Kind == kind && rune.IsCurse).Sum(rune => RuneRules.Amount(rune.Kind, rune.Rarity))))];
    }

    /// <summary>
    /// Example: Haste summing 2.5 clamps the speed multiplier at 3.0, so Total is 2.0, not 2.5;
    /// Insight's Total is the rounded whole-percent shift. Of only passes OwnableKinds, so the
    /// throw covers any other kind passed here.
    /// </summary>
    private static double TotalOf(RuneSet runes, RuneKind kind) => kind switch
    {
        RuneKind.Haste => runes.PlayerSpeedMultiplier - 1.0,
        RuneKind.Calm => 1.0 - runes.WispSpeedMultiplier,
        RuneKind.Patience => runes.TimeBonusSeconds,
        RuneKind.Glory => runes.ScoreMultiplier - 1.0,
        RuneKind.Luck => runes.ExtraOrbChanceMultiplier - 1.0,
        RuneKind.Insight => -runes.WinPercentChange,
        RuneKind.Reach => runes.ReachCells,
        RuneKind.Echo => runes.EchoSeconds,
        RuneKind.Hourglass => runes.HourglassSeconds,
        _ => throw new InvalidOperationException($"{kind} is not an ownable rune."),
    };
}
