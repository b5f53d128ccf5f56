/*
 * Holds one finished universe's results as a single immutable record for the end-of-round screen.
 * Six figures must be set at creation. The sweep, curse and streak counts start at zero when left
 * unset, and the multiplier starts at one.
 */
namespace GarvoRix.Core.Scoring;

/// <summary>
/// Everything about one finished universe that should survive until the
/// transition window closes — the glory read and the faded result. Bundling
/// these means the two always clear together: you cannot forget to drop one of
/// several parallel fields, and Revive has no half-reset to lie about.
/// </summary>
/// <remarks>
/// The multiplier is the combo's last value and the GrandSweeps count is this
/// universe alone, since drops reset both before the tally runs — the numbers
/// match what the transition's row cycling counts up to.
/// </remarks>
public sealed record UniverseResult
{
    public required int UniverseNumber { get; init; }
    public required double RevealedPercent { get; init; }
    public required int WinPercent { get; init; }
    public required int ClosedLines { get; init; }
    public required int RemainingSeconds { get; init; }
    public required int Lives { get; init; }
    public int GrandSweeps { get; init; }
    public int CursesBroken { get; init; }
    public int Streak { get; init; }
    /// <summary>
    /// Starts at 1.0 rather than 0 so that a result built without a combo reads as an unscaled
    /// glory total instead of wiping it out.
    /// </summary>
    public double GloryMultiplier { get; init; } = 1.0;
}
