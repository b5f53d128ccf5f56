/*
 * Turns a finished universe's UniverseResult into an itemised score. ScoreCalculator holds the
 * rates and the small formulas. ScoreReceipt.For checks the result, builds the ScoreLine rows in
 * display order and sums them. It then applies the universe multiplier, the streak multiplier and
 * the Glory multiplier one after another, rounding after each step. Every intermediate value stays
 * on the receipt so an end screen can show each step, and UniverseScore returns just its Total.
 */
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Scoring;

/// <summary>
/// How points are counted, as numbers. One rule: no
/// wall-clock time anywhere: finishing faster scores more because it leaves more time on the
/// clock, and the multiplier is set by which universe number it is.
/// </summary>
public static class ScoreCalculator
{
    /// <summary>Per percent of the cell grid revealed.</summary>
    public const int PerRevealedPercent = 10;

    /// <summary>Per second left on the clock.</summary>
    public const int PerRemainingSecond = 7;

    /// <summary>Per percent revealed above the win percentage, once the reveal is more than
    /// <see cref="MinPercentAboveTarget"/> above it.</summary>
    public const int PerPercentAboveTarget = 50;

    /// <summary>How far above the win percentage the reveal must go before the above-target
    /// line pays.</summary>
    public const int MinPercentAboveTarget = 5;

    /// <summary>Per life left when the universe ends.</summary>
    public const int PerLife = 333;

    /// <summary>Added to the multiplier per universe number (universe 1 is 1.1, universe 18 is 2.8).</summary>
    public const double MultiplierPerUniverse = 0.1;

    /// <summary>
    /// The precision bonus: this many points divided by the lines closed, so one line pays 1000
    /// and twenty pay 50. None, or more than <see cref="PrecisionMaxLines"/>, pay nothing.
    /// </summary>
    public const int PrecisionPoints = 1000;

    /// <summary>
    /// Beyond this count the bonus is 0, so 21 lines pay nothing rather than the 48 that 1000 / 21
    /// would round to.
    /// </summary>
    public const int PrecisionMaxLines = 20;

    /// <summary>Per grand sweep.</summary>
    public const int GrandSweepPoints = 300;
    public const int GrandSweepPercent = 25;

    /// <summary>
    /// A flat bonus for finishing with <see cref="JustInTimeSeconds"/> or fewer seconds left on
    /// the clock.
    /// </summary>
    public const int JustInTimePoints = 100;
    /// <summary>
    /// The check is inclusive, so 5 seconds left still pays, and so does 0.
    /// </summary>
    public const int JustInTimeSeconds = 5;

    /// <summary>Per curse broken.</summary>
    public const int CurseBrokenPoints = 1000;

    /// <summary>Each consecutive universe cleared adds <see cref="StreakStep"/> to the streak
    /// multiplier, for at most <see cref="StreakMaxSteps"/> of them.</summary>
    public const double StreakStep = 0.05;
    /// <summary>
    /// Caps the streak factor at 1 + 0.05 × 10 = 1.5, which is reached at a streak of 11; longer
    /// streaks add nothing more.
    /// </summary>
    public const int StreakMaxSteps = 10;

    /// <summary>The factor a streak of this many adds on top of the other lines:
    /// <c>Streak</c> is the universes cleared in a row now counting this one, so the first had
    /// none yet and brings none.</summary>
    public static double StreakMultiplier(int streak)
        => 1 + StreakStep * Math.Clamp(streak - 1, 0, StreakMaxSteps);

    /// <summary>
    /// The universe-number multiplier: universe 1 is 1.1, universe 18 is 2.8.
    /// </summary>
    /// <param name="universeNumber">1 or more.</param>
    public static double Multiplier(int universeNumber)
    {
        // There is no upper limit: universe 30 gives 1 + 30 × 0.1 = 4.0.
        ArgumentOutOfRangeException.ThrowIfLessThan(universeNumber, 1);
        return 1 + universeNumber * MultiplierPerUniverse;
    }

    /// <summary>
    /// The whole score for a finished universe: its <see cref="ScoreReceipt.Lines"/>,
    /// scaled by <see cref="Multiplier"/>, the streak and the Glory, in that order, each rounding
    /// itself.
    /// </summary>
    public static long UniverseScore(UniverseResult result) => ScoreReceipt.For(result).Total;

    /// <summary>
    /// The bonus for closing <paramref name="closedLines"/> cell-grid lines: <see cref="PrecisionPoints"/>
    /// divided by that, rounded half away from zero, and 0 outside 1 .. <see cref="PrecisionMaxLines"/>.
    /// </summary>
    public static int PrecisionBonus(int closedLines)
        => closedLines is >= 1 and <= PrecisionMaxLines
            ? (int)Math.Round((double)PrecisionPoints / closedLines, MidpointRounding.AwayFromZero)
            : 0;
}

/// <summary>
/// One countable part of a score, for the end screen: how many of something and what it came
/// to. The universe number, streak and Glory that are applied later aren't rows, only the
/// arithmetic is (<see cref="ScoreReceipt.UniverseMultiplier"/>,
/// <see cref="ScoreReceipt.StreakMultiplier"/>).
/// </summary>
/// <param name="Kind">What was earned: revealed percent, seconds, lives or a bonus.</param>
/// <param name="Quantity">The count the points are paid for: a percentage, seconds, lives,
/// lines, sweeps or curses.</param>
/// <param name="Rate">The points each unit of that count pays: 10 per revealed percent, 7 per
/// second, 333 for a life; the bonuses their own value.</param>
/// <param name="Points">The points this line adds to the subtotal, before any multiplier.</param>
public sealed record ScoreLine(ScoreLineKind Kind, double Quantity, int Rate, long Points)
{
    /// <summary>True for every line but revealed percent, time left and lives.</summary>
    public bool IsBonus => Kind != ScoreLineKind.Revealed
                        && Kind != ScoreLineKind.TimeLeft
                        && Kind != ScoreLineKind.Lives;
}

/// <summary>
/// An ordered list of <see cref="ScoreLine"/>s, suitable for showing how a universe's total was
/// made.
/// </summary>
public sealed class ScoreReceipt
{
    /// <summary>The receipt's lines, in the end screen's order: revealed percent, seconds,
    /// lives, then the bonuses.</summary>
    public IReadOnlyList<ScoreLine> Lines { get; }

    /// <summary>Sum of all of <see cref="Lines"/>' Points — the number the universe number and
    /// streak are then applied to.</summary>
    public long Subtotal { get; }

    /// <summary>Needed to report the multiplier on the stage screen.</summary>
    public int UniverseNumber { get; }

    /// <summary>The factor <see cref="Subtotal"/> is multiplied by for the universe number
    /// (<see cref="ScoreCalculator.Multiplier"/>).</summary>
    public double UniverseMultiplier => ScoreCalculator.Multiplier(UniverseNumber);

    /// <summary><see cref="Subtotal"/> after <see cref="UniverseMultiplier"/>, rounded, before the
    /// streak and Glory are applied.</summary>
    public long AfterUniverse { get; }

    /// <summary>How many universes were cleared in a row now counting this one.</summary>
    public int Streak { get; }

    /// <summary>The factor <see cref="AfterUniverse"/> is multiplied by for the streak: 1.0 for
    /// the first win, then 0.05 more per consecutive win, up to 1.5.</summary>
    public double StreakMultiplier => ScoreCalculator.StreakMultiplier(Streak);

    /// <summary>True when the streak multiplier did anything (a second consecutive win).</summary>
    public bool HasStreak => StreakMultiplier > 1;

    /// <summary><see cref="AfterUniverse"/> after <see cref="StreakMultiplier"/>, rounded,
    /// before <see cref="GloryMultiplier"/>, so the end screen can show whose part each was.</summary>
    public long AfterStreak { get; }

    /// <summary>The Glory multiplier applied last, already multiplied into
    /// <see cref="Total"/>.</summary>
    public double GloryMultiplier { get; }

    /// <summary>True when the Glory multiplier did anything.</summary>
    public bool HasGlory => Math.Abs(GloryMultiplier - 1) > 1e-9;
    /// <summary>
    /// The final score: AfterStreak times GloryMultiplier, rounded half away from zero.
    /// </summary>
    public long Total { get; }

    /// <summary>The precision bonus alone, for screens that show it next to the rest
    /// (0 when there was none).</summary>
    public long PrecisionPoints
        => Lines.FirstOrDefault(line => line.Kind == ScoreLineKind.Precision)?.Points ?? 0;

    /// <summary>
    /// Private, so only For builds receipts, and the stored totals always come from the same lines.
    /// </summary>
    private ScoreReceipt(IReadOnlyList<ScoreLine> lines, long subtotal, int universeNumber, long afterUniverse,
        int streak, long afterStreak, double gloryMultiplier, long total)
    {
        // Stores the values For has already computed. UniverseMultiplier and StreakMultiplier are
        // recomputed from the stored number and streak with the same formulas, so they match the
        // factors that were used.
        Lines = lines;
        Subtotal = subtotal;
        UniverseNumber = universeNumber;
        AfterUniverse = afterUniverse;
        Streak = streak;
        AfterStreak = afterStreak;
        GloryMultiplier = gloryMultiplier;
        Total = total;
    }

    /// <summary>Turns a finished universe's numbers into the receipt the end screen shows.</summary>
    /// <param name="result">What was achieved. Negative counts, a universe number below 1 or a
    /// percentage outside 0 to 100 throw <see cref="ArgumentOutOfRangeException"/>.</param>
    public static ScoreReceipt For(UniverseResult result)
    {
        // Every input is checked before any line is built, so a bad result throws instead of
        // producing negative points.
        ArgumentNullException.ThrowIfNull(result);
        ArgumentOutOfRangeException.ThrowIfNegative(result.RemainingSeconds);
        ArgumentOutOfRangeException.ThrowIfNegative(result.Lives);
        ArgumentOutOfRangeException.ThrowIfLessThan(result.UniverseNumber, 1);
        ArgumentOutOfRangeException.ThrowIfNegative(result.ClosedLines);
        // A Glory of 0 passes the check and makes Total 0.
        ArgumentOutOfRangeException.ThrowIfNegative(result.GloryMultiplier);
        ArgumentOutOfRangeException.ThrowIfNegative(result.GrandSweeps);
        // A streak of 0 is allowed and, like 1, gives a factor of 1.0, because StreakMultiplier
        // clamps streak − 1 at 0.
        ArgumentOutOfRangeException.ThrowIfNegative(result.Streak);
        ArgumentOutOfRangeException.ThrowIfNegative(result.CursesBroken);
        // Both ends are allowed: exactly 0 and exactly 100 pass.
        CheckPercent(result.RevealedPercent, nameof(result.RevealedPercent));
        CheckPercent(result.WinPercent, nameof(result.WinPercent));

        // Percentages in tenths, so the lines stay whole numbers.
        var revealedTenths = GarvoRix.Core.Universes.ShownPercent.Tenths(result.RevealedPercent);
        // Multiplying by 10 puts the win percentage in the same tenths. Revealing 87.5% against a
        // 80% target gives 875 − 800 = 75 tenths, and a reveal below the target gives 0, not a
        // negative number.
        var aboveTenths = Math.Max(0, revealedTenths - result.WinPercent * 10L);

        // The revealed, time and lives rows are always present, even at 0, so the end screen
        // always shows them. Revealed points equal the tenths: 875 tenths pay 875, which is 87.5 ×
        // 10.
        var lines = new List<ScoreLine>
        {
            new(ScoreLineKind.Revealed, revealedTenths / 10.0, ScoreCalculator.PerRevealedPercent,
                revealedTenths * ScoreCalculator.PerRevealedPercent / 10),
            new(ScoreLineKind.TimeLeft, result.RemainingSeconds, ScoreCalculator.PerRemainingSecond,
                result.RemainingSeconds * (long)ScoreCalculator.PerRemainingSecond),
            new(ScoreLineKind.Lives, result.Lives, ScoreCalculator.PerLife,
                result.Lives * (long)ScoreCalculator.PerLife),
        };
        // Strictly more than 50 tenths is required, so exactly 5.0 above pays nothing. With 75
        // tenths the row pays 75 × 50 / 10 = 375, and integer division drops any fraction.
        if (aboveTenths > ScoreCalculator.MinPercentAboveTarget * 10)
            lines.Add(new(ScoreLineKind.AboveTarget, aboveTenths / 10.0, ScoreCalculator.PerPercentAboveTarget,
                aboveTenths * ScoreCalculator.PerPercentAboveTarget / 10));
        var precision = ScoreCalculator.PrecisionBonus(result.ClosedLines);
        // PrecisionBonus already returns 0 for no lines or more than 20, so this check alone
        // decides whether the row appears.
        if (precision > 0)
            lines.Add(new(ScoreLineKind.Precision, result.ClosedLines,
                ScoreCalculator.PrecisionPoints, precision));
        // Bonus rows appear only when earned, so a receipt with no sweeps or curses has no zero
        // rows for them.
        if (result.GrandSweeps > 0)
            lines.Add(new(ScoreLineKind.GrandSweep, result.GrandSweeps,
                ScoreCalculator.GrandSweepPoints, result.GrandSweeps * ScoreCalculator.GrandSweepPoints));
        if (result.CursesBroken > 0)
            lines.Add(new(ScoreLineKind.CurseBroken, result.CursesBroken,
                ScoreCalculator.CurseBrokenPoints, result.CursesBroken * ScoreCalculator.CurseBrokenPoints));
        // The row shows the seconds left as its quantity, but it pays a flat 100 however many of
        // the 0 to 5 seconds remain.
        if (result.RemainingSeconds <= ScoreCalculator.JustInTimeSeconds)
            lines.Add(new(ScoreLineKind.JustInTime,
                result.RemainingSeconds, ScoreCalculator.JustInTimePoints, ScoreCalculator.JustInTimePoints));

        // The subtotal is the sum of the row points before any multiplier. For example, 875 + 40 ×
        // 7 + 2 × 333 = 1821.
        var subtotal = lines.Sum(line => line.Points);
        // Multiplying in decimal keeps factors like 1.15 exact, so a true half rounds away from
        // zero: 30 × 1.15 is exactly 34.5, which becomes 35. With a subtotal of 1821 in universe
        // 3, 1821 × 1.3 = 2367.3 rounds to 2367.
        var afterUniverse = (long)Math.Round(
            (decimal)subtotal * (decimal)ScoreCalculator.Multiplier(result.UniverseNumber), MidpointRounding.AwayFromZero);
        var afterStreak = (long)Math.Round(
            (decimal)afterUniverse * (decimal)ScoreCalculator.StreakMultiplier(result.Streak), MidpointRounding.AwayFromZero);
        // Glory is applied last to the already rounded streak total. With a Glory of 1.5, 2367 ×
        // 1.5 = 3550.5 rounds to 3551.
        var total = (long)Math.Round(
            (decimal)afterStreak * (decimal)result.GloryMultiplier, MidpointRounding.AwayFromZero);
        return new(lines, subtotal, result.UniverseNumber,
            afterUniverse, result.Streak, afterStreak, result.GloryMultiplier, total);
    }

    /// <summary>Throws <see cref="ArgumentOutOfRangeException"/> for a percentage outside 0 to 100,
    /// or NaN, which the comparisons alone would let through.</summary>
    private static void CheckPercent(double percent, string name)
    {
        if (percent < 0 || percent > 100 || double.IsNaN(percent))
            throw new ArgumentOutOfRangeException(name, percent, "Percent must be 0–100.");
    }
}
