namespace GarvoRix.Core.Run;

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
