/*
 * Immutable records snapshot a level's state, nesting a player record and a list of wisp records;
 * with expressions copy them with changes.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Spells;

namespace GarvoRix.Core.Universes;

/// <summary>
/// List members compare by reference, not contents; the two trailing parameters default to zero and
/// false.
/// </summary>
public sealed record UniverseProgress(
    bool Started,
    double RemainingSeconds,
    double HoldSeconds,
    int WinPercent,
    int ClosedLines,
    int GrandSweeps,
    IReadOnlyList<string> Field,
    IReadOnlyList<GridPosition> Line,
    PlayerProgress Player,
    IReadOnlyList<WispProgress> Wisps,
    SpellProgress? Spells,
    int RandomDraws = 0,
    bool LifeLostHere = false);

public sealed record PlayerProgress(
    GridPosition Position,
    GridPosition PreviousPosition,
    GridPosition LastSafePosition,
    double StepProgress,
    double RespawnSecondsLeft);

/// <summary>
/// Like the player, each wisp tracks position, previous position and step progress, plus heading
/// and speed.
/// </summary>
public sealed record WispProgress(
    GridPosition Position,
    GridPosition PreviousPosition,
    Wisps.WispHeading Heading,
    double CellsPerSecond,
    double DormantSecondsLeft,
    double StepProgress);
