/*
 * Turns a curve position into a universe's settings, and serves as the plain schedule where
 * universe N is position N. At(position) blends linearly from First to Last over positions 1 to
 * 100 for wisp speed, win percent, time limit and player speed, rounding the two integer settings.
 * Past 100, only wisp speed keeps rising. The wisp count is worked out separately in WispsAt, from
 * the milestones and the whole positions past the rise. CurveSlice calls At with fractional
 * positions, so nothing here assumes whole numbers.
 */
namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The difficulty curve: universe N is played at curve position N. Settings run from
/// <see cref="First"/> at position 1 to <see cref="Last"/> at <see cref="RisePositions"/>;
/// past the rise the wisps keep speeding up and gain one more every
/// <see cref="UniversesPerExtraWisp"/> positions, never more than <see cref="MaxWispCount"/>.
/// Settings are by universe number alone: the same run always gets the same settings.
/// </summary>
public sealed class DifficultyCurve : IUniverseDifficulty
{
    public DifficultyCurve(int? finalUniverse = null)
    {
        // Null means no final universe; only a value below 1 fails.
        if (finalUniverse is < 1)
            throw new ArgumentOutOfRangeException(nameof(finalUniverse), finalUniverse, "A run has at least one universe.");
        FinalUniverse = finalUniverse;
    }

    public int? FinalUniverse { get; }

    public UniverseSettings ForUniverse(int universe)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(universe, 1);
        // Universe N is read at position N, with no slicing.
        return At(universe);
    }

    /// <summary>
    /// The settings of a (fractional) position on the curve (≥ 1).
    /// </summary>
    public static UniverseSettings At(double position)
    {
        // The negated test also rejects NaN.
        if (!(position >= 1))
            throw new ArgumentOutOfRangeException(nameof(position), position, "Curve positions start at 1.");
        // t runs from 0 at position 1 to 1 at 100 and stays at 1 beyond: position 40 gives 39 / 99
        // ≈ 0.394.
        var t = Math.Min(1.0, (position - 1) / (RisePositions - 1));
        // Positions past the rise, or 0 up to it: position 200 gives 100.
        var beyond = Math.Max(0.0, position - RisePositions);
        // At position 40: wisp speed 15 + 20 × 0.394 ≈ 22.9, win percent 80.9 rounded to 81, time
        // limit 92.1 rounded to 92, and player speed 15 + 7 × 0.394 ≈ 17.8, since First takes the
        // default 15. At 200 the wisp speed is 35 + 0.05 × 100 = 40.
        return new UniverseSettings(
            WispsAt(position),
            Lerp(First.WispCellsPerSecond, Last.WispCellsPerSecond, t) + SpeedPerUniverseBeyond * beyond,
            RoundToInt(Lerp(First.WinPercent, Last.WinPercent, t)),
            RoundToInt(Lerp(First.TimeLimitSeconds, Last.TimeLimitSeconds, t)),
            Lerp(First.PlayerCellsPerSecond, Last.PlayerCellsPerSecond, t));
    }

    /// <summary>
    /// The wisp count of a (fractional) position: the first universe's count, plus one for
    /// each of the <see cref="WispMilestones"/> already passed, plus one for every
    /// <see cref="UniversesPerExtraWisp"/> whole positions past the rise, capped at
    /// <see cref="MaxWispCount"/>.
    /// </summary>
    private static int WispsAt(double position)
    {
        // Milestones count as soon as the position reaches them, fractions included: position 40
        // passes 10 and 30, giving 3 wisps.
        var wisps = First.WispCount + WispMilestones.Count(milestone => position >= milestone);
        // Floor makes the extra wisps step at whole positions. Integer division then adds one per
        // full 50, so position 200 adds 2, for 1 + 5 + 2 = 8 wisps.
        var pastRise = (int)Math.Floor(position) - RisePositions;
        if (pastRise > 0) wisps += pastRise / UniversesPerExtraWisp;
        // The cap is first reached at position 300, where 1 + 5 + 4 = 10.
        return Math.Min(MaxWispCount, wisps);
    }

    private static double Lerp(double from, double to, double t) => from + (to - from) * t;

    /// <summary>
    /// Halves round away from zero, so 82.5 becomes 83 rather than 82.
    /// </summary>
    private static int RoundToInt(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

    /// <summary>The settings at curve position 1.</summary>
    public static readonly UniverseSettings First = new(
        WispCount: 1, WispCellsPerSecond: 15, WinPercent: 75, TimeLimitSeconds: 100);

    /// <summary>The settings at the end of the rise, position <see cref="RisePositions"/>.</summary>
    public static readonly UniverseSettings Last = new(
        WispCount: 6, WispCellsPerSecond: 35, WinPercent: 90, TimeLimitSeconds: 80, PlayerCellsPerSecond: 22);

    /// <summary>
    /// Strictly ascending positions, all below <see cref="RisePositions"/>: reaching one
    /// gives one more wisp at once, capped at <see cref="MaxWispCount"/>.
    /// </summary>
    public static readonly IReadOnlyList<int> WispMilestones = [.. new[] { 10, 30, 50, 70, 90 }];

    /// <summary>The curve position where the rise from <see cref="First"/> to <see cref="Last"/> ends.</summary>
    public const int RisePositions = 100;

    /// <summary>Extra wisp speed per position past the rise — keeps it getting harder once the other settings have stopped changing.</summary>
    public const double SpeedPerUniverseBeyond = 0.05;

    /// <summary>One more wisp every this many whole positions past the rise.</summary>
    public const int UniversesPerExtraWisp = 50;

    /// <summary>The most wisps, ever.</summary>
    public const int MaxWispCount = 10;
}
