/*
 * Mirrors an ExplorationRun into a single save slot per explorer by subscribing to its Changed
 * event. Checkpoint changes write a JSON snapshot, and the Ended change deletes the slot. Load
 * reads that same slot back before a run exists, giving the snapshot ExplorationRun.Resume takes.
 */
namespace GarvoRix.Core.Run;

/// <summary>Keeps the save of the explorer's one run on disk while they play it.</summary>
/// <remarks>
/// <para>One slot per explorer, named <see cref="SlotPrefix"/> followed by the identifier: every run
/// saves into, resumes from and is deleted out of that one slot.</para>
/// <para>The run is saved at each checkpoint; see <see cref="RunChange.IsCheckpoint"/>. The save is
/// deleted once the run ends.</para>
/// </remarks>
public sealed class RunAutosave : IDisposable
{
    /// <summary>
    /// The start of every save slot's name, before the explorer identifier.
    /// </summary>
    public const string SlotPrefix = "run-";

    /// <param name="store">Where the save is read from and written to.</param>
    public RunAutosave(ISaveStore store, ExplorationRun run, string explorerId)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _run = run ?? throw new ArgumentNullException(nameof(run));
        _slot = SlotFor(explorerId);
        // The run's event holds this handler, and so this instance, until Dispose removes it.
        // Until then every checkpoint keeps writing.
        run.Changed += OnRunChanged;
    }

    private readonly ISaveStore _store;
    private readonly ExplorationRun _run;
    private readonly string _slot;

    /// <summary>Stops following the run's changes, for when the player has finished with it.</summary>
    public void Dispose() => _run.Changed -= OnRunChanged;

    private void OnRunChanged(RunChange change)
    {
        // Ending is tested first, so the slot is deleted and not rewritten. Ended changes are
        // raised with checkpoint false anyway.
        if (change.EndsRun)
        {
            _store.Delete(_slot);
        }
        else if (change.IsCheckpoint)
        {
            SaveNow();
        }
    }

    /// <summary>Writes the current state of the run now, whatever the autosave last did.</summary>
    public void SaveNow()
    {
        // A direct call after the run has ended cannot recreate the save that the Ended change
        // deleted.
        if (_run.State is RunState.Completed or RunState.Lost)
        {
            return; // the save of a run that has ended is released, not overwritten
        }

        _store.Write(_slot, RunSnapshotSerializer.ToJson(_run.ToSnapshot()));
    }

    /// <summary>The save slot used for the explorer with this identifier.</summary>
    public static string SlotFor(string explorerId)
    {
        // A null or empty id throws, so no slot is ever named by the prefix alone. For example,
        // "p1" gives "run-p1".
        ArgumentException.ThrowIfNullOrEmpty(explorerId);
        return SlotPrefix + explorerId;
    }

    /// <summary>Reads the run saved for this explorer, or <see langword="null"/> when there is none.</summary>
    /// <remarks>Called before any run exists, so it cannot go through the autosave instance.</remarks>
    public static RunSnapshot? Load(ISaveStore store, string explorerId)
    {
        ArgumentNullException.ThrowIfNull(store);
        return RunSnapshotSerializer.FromJson(store.Read(SlotFor(explorerId)));
    }
}
