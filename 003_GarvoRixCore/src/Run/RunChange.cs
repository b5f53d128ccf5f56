namespace GarvoRix.Core.Run;

/// <summary>What just happened in a run, as far as a presenter has to react.</summary>
public enum RunChangeKind
{
    /// <summary>A new universe has begun.</summary>
    UniverseStarted,

    /// <summary>The current universe has restarted after a timeout.</summary>
    UniverseRestarted,

    /// <summary>The played universe's score, streak and possible extra life have been counted.</summary>
    UniverseCompleted,

    /// <summary>The rune offer on screen has been rerolled.</summary>
    RuneOfferRerolled,

    /// <summary>A life has been lost to a dagger stun.</summary>
    LifeLost,

    /// <summary>The run has ended, won or lost: no further universes will be played.</summary>
    Ended,

    /// <summary>The universe ran out of time with lives left, the player still to retry it.</summary>
    TimedOut,
}

/// <summary>One thing that has happened in a run, and whether it is a checkpoint to save at.</summary>
/// <remarks>
/// <para>Checkpoints are where a save is written: the start or restart of a universe, a lost life, a
/// reroll, a timeout, and a completed universe that is not the final one. The end of a run is not
/// one.</para>
/// </remarks>
/// <param name="Kind">What happened.</param>
/// <param name="UniverseNumber">Which universe the change belongs to.</param>
/// <param name="IsCheckpoint">Whether this moment should be saved as a checkpoint.</param>
public readonly record struct RunChange(RunChangeKind Kind, int UniverseNumber, bool IsCheckpoint)
{
    /// <summary>Whether this change ends the run outright.</summary>
    public bool EndsRun => Kind == RunChangeKind.Ended;
}
