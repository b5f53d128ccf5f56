/*
 * Keeps one ranked list of at most ten entries, highest score first. Every entry goes through
 * Insert, whether it was read back or newly recorded, so the order and the length always hold.
 */
namespace GarvoRix.Core.HighScores;

/// <summary>
/// One list's standings - up to <see cref="Capacity" /> entries, highest score first.
/// </summary>
public sealed class HighScoreTable
{
    /// <summary>How many places a list has.</summary>
    public const int Capacity = 10;

    private readonly List<HighScoreEntry> _entries = new();

    public HighScoreTable()
    {
    }

    public HighScoreTable(IEnumerable<HighScoreEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        // Re-entered through Insert so the order and the length hold for whatever was read back.
        foreach (HighScoreEntry entry in entries)
        {
            // A null entry, or a score of zero or less, is skipped; the name is cleaned and the
            // universe raised to at least 1 before insertion.
            if (entry?.Score > 0)
                Insert(entry with { Name = NameEntry.Clean(entry.Name), Universe = Math.Max(1, entry.Universe) });
        }
    }

    /// <summary>The standings, highest score first. Never more than <see cref="Capacity" />.</summary>
    public IReadOnlyList<HighScoreEntry> Entries => _entries;

    /// <summary>True when a score this high belongs on the list - there is a place for it.</summary>
    public bool Qualifies(long score) =>
        score > 0 && (_entries.Count < Capacity || score > _entries[^1].Score);

    /// <summary>
    /// Where a score would sit, beating every place it tops: 0 for the best on the list, and so on.
    /// Null when it does not make the list at all.
    /// </summary>
    public int? PlaceFor(long score) =>
        Qualifies(score) ? _entries.Count(existing => existing.Score >= score) : null;

    /// <summary>
    /// Put an entry on the list - the highest score standing first, ties to the entry already
    /// there. Returns the place it took, or null if it does not qualify.
    /// </summary>
    public int? Insert(HighScoreEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // When all ten places are full, a score must strictly beat the tenth: with the last at
        // 500, 500 is refused and 501 is taken.
        if (!Qualifies(entry.Score))
            return null;

        // Strictly greater, not equal: an entry tied with one already here, the earlier explorer
        // is found first, so the newcomer goes in after it.
        int index = _entries.FindIndex(existing => entry.Score > existing.Score);
        // If no lower score is found, the entry goes at the end; with 900, 700, 700 and a new 700
        // the index is 3, the same place PlaceFor counts.
        if (index < 0)
            index = _entries.Count;

        _entries.Insert(index, entry);
        // Qualifies already made sure the new score beats the last one when the list is full, so
        // the entry dropped here is never the one just added.
        if (_entries.Count > Capacity)
            _entries.RemoveAt(_entries.Count - 1);

        return index;
    }
}
