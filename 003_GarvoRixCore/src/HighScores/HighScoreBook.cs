/*
 * Holds the three high-score tables and turns them to and from JSON for the save store. The
 * private constructor always builds a table for every list, filling those that were read back and
 * leaving the rest empty. ToJson writes each list under its enum name together with the scoring
 * version. Read parses that shape back: empty text gives a fresh book, while JSON that will not
 * parse, has no lists or carries another scoring version gives a fresh book flagged as reset with
 * a reason.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Saving;

namespace GarvoRix.Core.HighScores;

/// <summary>
/// Every list the player has a score on. Each standing is
/// kept separately, since the lists measure different things.
/// </summary>
public sealed class HighScoreBook
{
    /// <summary>What the file is called inside a save store.</summary>
    public const string Slot = "highscores";

    /// <summary>
    /// The layout of the scores themselves: how a score is worked out, and how a standing is held.
    /// Bumping it makes the game start the lists again rather than show two kinds of score in one
    /// breath.
    /// </summary>
    public const int ScoringVersion = 3;

    /// <summary>
    /// Holds a key for every ScoreList value from construction on, so For never misses a defined
    /// list.
    /// </summary>
    private readonly Dictionary<ScoreList, HighScoreTable> _tables;

    public HighScoreBook() : this(new Dictionary<ScoreList, List<HighScoreEntry>>())
    {
    }

    private HighScoreBook(IReadOnlyDictionary<ScoreList, List<HighScoreEntry>> entries)
    {
        // Every list is always there, empty or not - the screen has a place for each of them.
        _tables = ScoreListExtensions.All.ToDictionary(
            list => list,
            list => entries.TryGetValue(list, out List<HighScoreEntry>? saved)
                ? new HighScoreTable(saved)
                : new HighScoreTable());
    }

    /// <summary>The standing of one list.</summary>
    public HighScoreTable For(ScoreList list) => _tables[list];

    /// <summary>Put a finished exploration on its list. The place it took, or null if it missed.</summary>
    public int? Record(ScoreList list, HighScoreEntry entry) => For(list).Insert(entry);

    /// <summary>
    /// Keys are the enum names, which is what Read parses back; if a ScoreList member is renamed, a
    /// list stored under the old name is skipped on reading.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(new HighScoreDto
    {
        Lists = _tables.ToDictionary(
            pair => pair.Key.ToString(),
            pair => pair.Value.Entries.Select(EntryDto.From).ToList()),
        Scoring = ScoringVersion
    });

    /// <summary>Read a book back; anything missing or unreadable starts the lists again.</summary>
    public static HighScoreBook FromJson(string json) => Read(json).Value;

    /// <summary>
    /// The same, but saying so when the stored lists were discarded - so the game can tell the
    /// player rather than have them vanish without a word.
    /// </summary>
    public static Loaded<HighScoreBook> Read(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return Loaded<HighScoreBook>.Fine(new HighScoreBook());

        try
        {
            HighScoreDto? dto = JsonSerializer.Deserialize<HighScoreDto>(json);
            // A literal null document, or one with no Lists property, lands here.
            if (dto?.Lists is null)
                return Loaded<HighScoreBook>.Reset(new HighScoreBook(), "no lists");

            // A score is worked out differently in this version of the game than the one that wrote
            // it, so the standings do not measure the same thing - whether the table still holds
            // together is no argument, the ranking and what each universe meant have both changed.
            if (dto.Scoring != ScoringVersion)
                return Loaded<HighScoreBook>.Reset(new HighScoreBook(),
                    $"scoring {dto.Scoring}, this game uses {ScoringVersion}");

            Dictionary<ScoreList, List<HighScoreEntry>> entries = new();
            foreach ((string title, List<EntryDto>? saved) in dto.Lists)
            {
                // TryParse also accepts numeric text, so a key such as "7" would parse to a value
                // with no member, and IsDefined drops it. Unknown names and null lists are skipped
                // without a reset, and null entries are filtered out before conversion.
                if (Enum.TryParse(title, out ScoreList list) && Enum.IsDefined(list) && saved is not null)
                    entries[list] = saved
                        .Where(entry => entry is not null)
                        .Select(entry => entry!.ToEntry())
                        .ToList();
            }

            return Loaded<HighScoreBook>.Fine(new HighScoreBook(entries));
        }
        catch (JsonException)
        {
            // Only a JsonException, for example from truncated text or a field of the wrong type,
            // becomes a reset here.
            return Loaded<HighScoreBook>.Reset(new HighScoreBook(), Loaded<HighScoreBook>.NotJson);
        }
    }

    /// <summary>The file's shape; the table's own validation still decides what may stand.</summary>
    private sealed class HighScoreDto
    {
        public Dictionary<string, List<EntryDto>>? Lists { get; set; }
        /// <summary>
        /// A file without this field reads it as 0, which never equals ScoringVersion, so such a
        /// file is reset.
        /// </summary>
        public int Scoring { get; set; }
    }

    private sealed class EntryDto
    {
        public string Name { get; set; } = null!;
        public long Score { get; set; }
        public int Universe { get; set; }

        public static EntryDto From(HighScoreEntry entry) => new()
        {
            Name = entry.Name,
            Score = entry.Score,
            Universe = entry.Universe
        };

        /// <summary>
        /// Name may be null when the field is missing from the file; Clean turns that into the
        /// default name.
        /// </summary>
        public HighScoreEntry ToEntry() => new(NameEntry.Clean(Name), Score, Universe);
    }
}
