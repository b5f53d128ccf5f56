/*
 * Maps universe numbers onto evenly spaced positions of the difficulty curve and reads each
 * universe's settings from DifficultyCurve.At. A slice is fixed at construction by its first
 * position and a positive step, both checked then, so ForUniverse depends on the universe number
 * alone. Compressed picks the step so that the last universe lands on a chosen position.
 */
namespace GarvoRix.Core.Difficulty;

/// <summary>
/// A ride along the <see cref="DifficultyCurve"/>: universe 1 is played at
/// <see cref="FirstPosition"/>, and each further universe <see cref="Step"/> positions on.
/// The same ride always gives the same settings, every run from the start.
/// </summary>
public sealed class CurveSlice : IUniverseDifficulty
{
    /// <summary>
    /// A slice covering a FRACTION of the curve: <paramref name="universes"/> universes ridden
    /// evenly from the curve's start up to <paramref name="lastPosition"/>, so a shorter ride
    /// meets the same stretch, only ending sooner.
    /// </summary>
    public static CurveSlice Compressed(int universes, double lastPosition)
    {
        // At least two universes are needed, because the step divides by universes minus 1.
        ArgumentOutOfRangeException.ThrowIfLessThan(universes, 2);
        // The step spreads the distance from position 1 to lastPosition over universes minus 1
        // gaps: 10 universes to 40 gives 39 / 9 ≈ 4.33. A lastPosition of 1 or below gives a zero
        // or negative step, which the constructor rejects.
        return new CurveSlice(finalUniverse: universes, step: (lastPosition - 1) / (universes - 1));
    }

    /// <summary>
    /// <paramref name="firstPosition"/> 1 and <paramref name="step"/> 1 are the plain curve;
    /// bad values fail at once.
    /// </summary>
    public CurveSlice(int? finalUniverse, double firstPosition = 1,
                      double step = 1, ExplorerRank rank = ExplorerRank.Apprentice)
    {
        // A null cap passes, since the pattern only matches a value below 1.
        if (finalUniverse is < 1)
            throw new ArgumentOutOfRangeException(nameof(finalUniverse), finalUniverse, "A run has at least one universe.");
        // Written as a negated test so that NaN, which fails every comparison, is rejected too;
        // the step check does the same.
        if (!(firstPosition >= 1))
            throw new ArgumentOutOfRangeException(nameof(firstPosition), firstPosition, "Curve positions start at 1.");
        if (!(step > 0))
            // a negative step descends, a zero step stands still: both rejected
            throw new ArgumentOutOfRangeException(nameof(step), step, "The step must be positive.");
        FinalUniverse = finalUniverse;
        FirstPosition = firstPosition;
        Step = step;
        Rank = rank;
    }

    /// <summary>The play-through's last decided universe, or <see langword="null"/>.</summary>
    public int? FinalUniverse { get; }

    /// <summary>The ride's first curve position.</summary>
    public double FirstPosition { get; }

    /// <summary>The ride's step per universe (always positive).</summary>
    public double Step { get; }

    /// <summary>
    /// The explorer's rank (<see cref="ExplorerRank"/>) this ride was built under. Play
    /// mechanics and wisp colors never read it.
    /// </summary>
    public ExplorerRank Rank { get; }

    /// <summary>The curve position <paramref name="universe"/> is played at: the first one on this ride, then <see cref="Step"/> more each universe.</summary>
    public double PositionOf(int universe) => FirstPosition + (universe - 1) * Step;

    /// <summary>
    /// The settings of universe <paramref name="universe"/> (1, 2, ...) on this ride: the
    /// curve's settings at <see cref="PositionOf"/>. Bad values fail at once.
    /// </summary>
    public UniverseSettings ForUniverse(int universe)
    {
        // PositionOf does not check its argument; this guard keeps every position at FirstPosition
        // or more.
        ArgumentOutOfRangeException.ThrowIfLessThan(universe, 1);
        return DifficultyCurve.At(PositionOf(universe));
    }
}
