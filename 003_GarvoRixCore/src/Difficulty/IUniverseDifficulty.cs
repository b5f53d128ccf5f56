/*
 * Declares the schedule that DifficultyCurve and CurveSlice both implement: a final-universe cap
 * and a settings lookup by universe number. Rank has a default body, so DifficultyCurve, which
 * defines no Rank, reports Apprentice when read through this interface, while CurveSlice's own
 * Rank takes its place.
 */
namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The difficulty of a play-through's universes: a pure function from 1-based universe number
/// to <see cref="UniverseSettings"/> — the plain <see cref="DifficultyCurve"/> or any
/// <see cref="CurveSlice"/>.
/// </summary>
/// <remarks>
/// <para>
/// Settings are by universe number alone: no play state influences them, so the same run
/// always gets the same settings.
/// </para>
/// <para>
/// <see cref="FinalUniverse"/> is the play-through's last universe —
/// <see langword="null"/> for one with no bound.
/// </para>
/// </remarks>
public interface IUniverseDifficulty
{
    /// <summary>
    /// Both implementations reject a value below 1 when they are built.
    /// </summary>
    int? FinalUniverse { get; }

    /// <summary>
    /// The settings of the <paramref name="universe"/>'d universe (1-based) in this
    /// play-through. Settings switch between universes, never mid way.
    /// </summary>
    UniverseSettings ForUniverse(int universe);

    /// <summary>
    /// The explorer's rank (<see cref="ExplorerRank"/>) this schedule is built under; gameplay
    /// (mechanics, wisp colors) never reads it. A schedule defaults to
    /// <see cref="ExplorerRank.Apprentice"/>.
    /// </summary>
    ExplorerRank Rank => ExplorerRank.Apprentice;
}
