/*
 * Manages the explorers kept in a save store, each one's saved run and progress, and records
 * finished runs in the high-score book. The constructor reads the roster first; if that read was
 * reset, it clears every run and progress slot before loading the selected explorer's progress.
 * The selected explorer's progress is kept in memory and written back through UpdateProgress only
 * when it changes. Unreadable or unfitting saves are deleted and reported through ResetNotices
 * rather than thrown.
 */
using GarvoRix.Core.Editions;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Run;
using GarvoRix.Core.Saving;

namespace GarvoRix.Core.Explorers;

/// <summary>
/// The explorers on this device, their saved runs, and what each has earned, kept in a save
/// store.
/// </summary>
public sealed class ExplorerProfiles
{
    private readonly ISaveStore _store;
    private readonly GameEdition _edition;
    private readonly ResetNotices _notices;

    public ExplorerProfiles(ISaveStore store, GameEdition edition, ResetNotices? notices = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _edition = edition ?? throw new ArgumentNullException(nameof(edition));
        _notices = notices ?? new ResetNotices();
        var loaded = ExplorerRoster.Read(store.Read(ExplorerRoster.Slot));
        Roster = loaded.Value;
        // This runs before progress is loaded, so a reset roster leaves no run or progress slots
        // from before it.
        if (loaded.WasReset)
            ResetExplorers(loaded.Reason);
        Progress = LoadProgress(Roster.Selected);
    }

    /// <summary>Who is here, and which of them is at the game.</summary>
    public ExplorerRoster Roster { get; }

    /// <summary>The selected explorer, or null on a fresh device.</summary>
    public Explorer? Selected => Roster.Selected;

    /// <summary>The selected explorer's progress.</summary>
    public ExplorerProgress Progress { get; private set; }

    /// <summary>One explorer's progress - the selected one is kept loaded.</summary>
    public ExplorerProgress ProgressOf(Explorer explorer) =>
        explorer == Selected ? Progress : LoadProgress(explorer);

    /// <summary>The exploration an explorer left mid-run, if there is one. A save that cannot be
    /// read, or that does not fit this edition, is deleted and reported, and null comes back.</summary>
    public RunSnapshot? ContinueSave(Explorer explorer)
    {
        string slot = RunAutosave.SlotFor(explorer.Id);
        var loaded = RunSnapshotSerializer.Read(_store.Read(slot));
        RunSnapshot? snapshot = loaded.Value;
        // There are three outcomes: a fitting snapshot is returned untouched; an unreadable one,
        // or a readable one that does not fit this edition, is deleted and reported; with no save
        // at all, null comes back and the store is not touched.
        if (snapshot is not null && snapshot.FitsEdition(_edition))
            return snapshot;

        if (loaded.WasReset || snapshot is not null)
        {
            _store.Delete(slot);
            // The reason tells the cases apart: the reader's own reason for an unreadable save,
            // otherwise the edition text.
            _notices.Report(SavedData.Saves, slot, loaded.WasReset ? loaded.Reason : "past this edition's end");
        }
        return null;
    }

    /// <summary>Remove one explorer's saved run. The explorer keeps their progress and their place
    /// on any list.</summary>
    public void DeleteContinueSave(Explorer explorer)
    {
        _store.Delete(RunAutosave.SlotFor(explorer.Id));
    }

    /// <summary>Begin playing under a name - the name is all a new explorer brings with them.</summary>
    public Explorer Add(string name)
    {
        Explorer explorer = Roster.Add(name);
        // Every one begins fresh.
        Progress = ExplorerProgress.None;
        // The roster is written at once, so the new explorer survives a restart.
        SaveRoster();
        return explorer;
    }

    /// <summary>Play under an explorer already saved on this device. False if there is no such explorer.</summary>
    public bool Select(Explorer explorer)
    {
        if (!Roster.Select(explorer.Id))
            return false;

        // Progress is loaded before the roster is saved; a reset progress slot is deleted and
        // reported during this load.
        Progress = LoadProgress(explorer);
        SaveRoster();
        return true;
    }

    /// <summary>Remove an explorer from this device - the saved exploration and the progress go
    /// with them. False if there is no such explorer.</summary>
    public bool Remove(Explorer explorer)
    {
        if (!Roster.Remove(explorer.Id))
            return false;

        _store.Delete(RunAutosave.SlotFor(explorer.Id));
        _store.Delete(ExplorerProgress.SlotFor(explorer.Id));
        // Whoever the roster now has selected supplies the progress; with nobody selected it is
        // ExplorerProgress.None.
        Progress = LoadProgress(Roster.Selected);
        SaveRoster();
        return true;
    }

    /// <summary>Record that the selected explorer has watched the introduction.</summary>
    public void MarkTutorialSeen()
    {
        // UpdateProgress compares records by value, so calling this twice writes the slot only
        // once; with no explorer selected, nothing is written.
        UpdateProgress(Progress with { TutorialSeen = true });
    }

    /// <summary>
    /// An exploration has ended. Keep what it showed in the selected explorer's progress and put it
    /// on its high-score list; the book is written only when the score took a place. Returns the
    /// place taken, or null when it did not make the list.
    /// </summary>
    public int? RecordRunEnded(HighScoreBook book, ScoreList list, long score, int universe)
    {
        ArgumentNullException.ThrowIfNull(book);
        // This is checked before anything changes, so with no one selected neither the progress
        // nor the book is touched.
        Explorer explorer = Selected ?? throw new InvalidOperationException("No explorer selected.");

        // Progress is kept even when the score misses the list.
        UpdateProgress(Progress.WithRunEnded(list, score, universe));

        // The entry carries the explorer's name at this moment; removing the explorer later leaves
        // the entry as it is.
        int? place = book.Record(list, new HighScoreEntry(explorer.Name, score, universe));
        if (place.HasValue)
            _store.Write(HighScoreBook.Slot, book.ToJson());
        return place;
    }

    private void UpdateProgress(ExplorerProgress updated)
    {
        if (Selected is null || updated == Progress)
            return;
        Progress = updated;
        _store.Write(ExplorerProgress.SlotFor(Selected.Id), updated.ToJson());
    }

    private ExplorerProgress LoadProgress(Explorer? explorer)
    {
        if (explorer is null)
            return ExplorerProgress.None;
        string slot = ExplorerProgress.SlotFor(explorer.Id);
        var loaded = ExplorerProgress.Read(_store.Read(slot));
        if (loaded.WasReset)
        {
            _store.Delete(slot);
            _notices.Report(SavedData.Progress, slot, loaded.Reason);
        }
        return loaded.Value;
    }

    /// <summary>Starts every explorer again - an explorer's roster, saved exploration, and progress
    /// all belong together - and records it for the next invocation of the game.
    /// The high-score book is not touched.</summary>
    private void ResetExplorers(string reason)
    {
        // Only slots whose names start with these prefixes are cleared, compared ordinally, so the
        // high-score slot survives a roster reset.
        foreach (string slot in _store.Slots().Where(slot =>
                     ExplorerSlotPrefixes.Any(prefix => slot.StartsWith(prefix, StringComparison.Ordinal))))
            _store.Delete(slot);
        _store.Delete(ExplorerRoster.Slot);
        _notices.Report(SavedData.Explorers, ExplorerRoster.Slot, reason);
    }

    private void SaveRoster() => _store.Write(ExplorerRoster.Slot, Roster.ToJson());

    private static readonly string[] ExplorerSlotPrefixes = { "run-", "progress-" };
}
