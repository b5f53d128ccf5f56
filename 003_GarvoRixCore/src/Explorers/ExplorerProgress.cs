/*
 * Holds one player's saved progress as an immutable record and converts it to and from JSON text.
 * Each ended run goes through WithRunEnded. It returns a new record in which that list's best is
 * replaced only when strictly beaten, and the old record and its map stay untouched. ToJson writes
 * a private Dto keyed by list names and stamped with scoring 3. Read parses that Dto back: blank
 * text gives a fine None, broken or null JSON gives a reset None, and bests from any other scoring
 * or with unknown names are dropped. SlotFor gives the save slot name from the player's id.
 */
using System.Text.Json;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Saving;

namespace GarvoRix.Core.Explorers;

/// <summary>
/// Cross-run progress of one adventurer: whether the explanation pages were seen and how far
/// they have gone on each score list.
/// </summary>
/// <remarks>
/// <para>
/// "How far" is counted in ARRIVED universes, never the lost one: the adventurer who never
/// arrived is in no record.
/// </para>
/// <para>
/// Bests are kept per score list, as the lists were played: switching to another list starts
/// that list fresh. Only a list with a best appears, and <see cref="WithRunEnded"/> records it.
/// Bests earned under another scoring do not carry across the rework.
/// </para>
/// </remarks>
public sealed record ExplorerProgress(
    bool TutorialSeen = false,
    IReadOnlyDictionary<ScoreList, PersonalBest>? Bests = null)
{
    /// <summary>
    /// No progress yet — the explorer's state before its first scene, and the value that reads
    /// as a missing or damaged save.
    /// </summary>
    public static ExplorerProgress None { get; } = new();

    /// <summary>
    /// The save slot holding one adventurer's progress, by id — the roster keeps the adventurers
    /// themselves (see <see cref="ExplorerRoster.Slot"/>).
    /// </summary>
    public static string SlotFor(string explorerId) => $"progress-{explorerId}";

    /// <summary>
    /// Whether starting the run shows the pages before it: only a new exploration by an
    /// adventurer who has not seen them yet.
    /// </summary>
    public bool ShowsTutorial(bool newExploration) => newExploration && !TutorialSeen;

    /// <summary>The adventurer's best on <paramref name="list"/>, or <see langword="null"/> if it hasn't one yet.</summary>
    public PersonalBest? BestFor(ScoreList list) =>
        Bests is not null && Bests.TryGetValue(list, out var best) ? best : null;

    /// <summary>
    /// The adventurer's best across the lists, or <see langword="null"/> before any run has
    /// ended.
    /// </summary>
    /// <remarks>
    /// The lists are not comparable, but the rail shows one number — the largest on record.
    /// </remarks>
    public (ScoreList list, PersonalBest best)? Best =>
        ScoreListExtensions.All
            .Where(list => BestFor(list) is not null)
            .Select(list => ((ScoreList list, PersonalBest best)?)(list, BestFor(list)!))
            .MaxBy(pair => pair!.Value.best.Score);

    /// <summary>
    /// These stats with a run's result counted: kept as <paramref name="list"/>'s best if its
    /// score beat the one on record, otherwise the progress unchanged.
    /// </summary>
    public ExplorerProgress WithRunEnded(ScoreList list, long score, int universe)
    {
        // Zero or negative scores never count, and a tie keeps the best on record: with 500
        // stored, a 500 returns this unchanged while 501 replaces it. A list with no best compares
        // against 0, so any positive score becomes its first best.
        if (score <= 0 || score <= (BestFor(list)?.Score ?? 0)) return this;
        // Copies the old map rather than changing it, because the with-copy below shares
        // everything else with this record and earlier records must keep their values. The
        // universe is clamped, so a 0 or negative arrival is stored as 1.
        var bests = new Dictionary<ScoreList, PersonalBest>(Bests ?? new Dictionary<ScoreList, PersonalBest>())
        {
            [list] = new PersonalBest(score, Math.Max(1, universe))
        };
        // TutorialSeen and the other lists' bests carry over unchanged.
        return this with { Bests = bests };
    }

    /// <summary>The JSON text of these stats.</summary>
    public string ToJson()
    {
        // Scoring 3 is the stamp Read requires before it keeps any bests, so changing it here
        // without changing Read makes every fresh save lose its bests on load.
        var dto = new Dto
        {
            TutorialSeen = TutorialSeen,
            Bests = Bests?.ToDictionary(
                pair => pair.Key.ToString(), // the list's name — the save's boundary key
                pair => BestDto.From(pair.Value)),
            Scoring = 3
        };
        // Serialized with default options, so the JSON property names are the Dto's property names
        // exactly as written.
        return JsonSerializer.Serialize(dto);
    }

    /// <summary>The stats from JSON text; <see cref="None"/> if it can't be read.</summary>
    public static ExplorerProgress FromJson(string json) => Read(json).Value;

    /// <summary>
    /// <see cref="FromJson"/> with the outcome kept (see <see cref="Loaded{T}"/>). The
    /// boundary: one name per list, and the valid bests kept — a damaged slot is damaged
    /// progress, and a valid one isn't.
    /// </summary>
    public static Loaded<ExplorerProgress> Read(string json)
    {
        // Blank text means nothing was ever saved, so it is a fine load of None rather than a
        // reset.
        if (string.IsNullOrWhiteSpace(json)) return Loaded<ExplorerProgress>.Fine(None);
        try
        {
            // The literal null parses to a null Dto, reported below as empty JSON; malformed text
            // throws JsonException and is caught as a reset.
            var dto = JsonSerializer.Deserialize<Dto>(json);
            // A parsed save is always Fine, even when its bests are discarded; only unreadable
            // text counts as a reset.
            return dto is null
                ? Loaded<ExplorerProgress>.Reset(None, "empty JSON")
                : Loaded<ExplorerProgress>.Fine(new ExplorerProgress(
                    TutorialSeen: dto.TutorialSeen,
                    // A save written under another scoring keeps no bests: those points
                    // came from other rules and are not continued.
                    Bests: dto.Scoring == 3 ? ReadBests(dto.Bests) : null));
        }
        catch (JsonException) { return Loaded<ExplorerProgress>.Reset(None, Loaded<ExplorerProgress>.NotJson); }
    }

    /// <summary>
    /// The boundary of the per-list save format: the names are plain strings (JSON map keys
    /// must be), parsed back to <see cref="ScoreList"/>s — an unknown name (say, a list removed
    /// since) is dropped, the rest of the save kept.
    /// </summary>
    private static Dictionary<ScoreList, PersonalBest>? ReadBests(Dictionary<string, BestDto>? saved)
    {
        // A save with no Bests field gives no bests.
        if (saved is null) return null;
        var bests = new Dictionary<ScoreList, PersonalBest>();
        // Enum.TryParse also accepts numeric text such as "7", which IsDefined then rejects when
        // no list has that value. A null entry is skipped by the ?. and a zero score by ToBest.
        foreach (var (name, dto) in saved)
        {
            // Only a list this build defines is a key.
            if (Enum.TryParse(name, out ScoreList list) && Enum.IsDefined(list)
                && dto?.ToBest() is { } best)
            {
                // Because this assigns by index, two keys that parse to one list, such as its name
                // and its number, leave the later entry.
                bests[list] = best;
            }
        }
        // A map with every entry dropped becomes null, so it reads the same as a save with no
        // bests.
        return bests.Count > 0 ? bests : null;
    }

    /// <summary>The stats shape: bests keyed by list <b>name</b>, the rest as themselves.</summary>
    private sealed class Dto
    {
        /// <summary>
        /// Property names are written and matched as they stand, case-sensitively under default
        /// options, so renaming one changes the save format and older saves lose that field.
        /// </summary>
        public bool TutorialSeen { get; set; }
        public Dictionary<string, BestDto>? Bests { get; set; }

        // The scoring the bests were earned under; a save without the field reads as 0.
        public int Scoring { get; set; }
    }

    /// <summary>One list's best on the save's shape — <see cref="PersonalBest"/> itself is the API's and says nothing of it.</summary>
    private sealed class BestDto
    {
        public long Score { get; set; }
        public int Universe { get; set; }

        /// <summary>
        /// Copies both fields straight across; ToBest below applies the score and universe rules on
        /// the way back in.
        /// </summary>
        public static BestDto From(PersonalBest best) => new() { Score = best.Score, Universe = best.Universe };

        // A best with no score is no best; the arrived universe is kept at 1 or more.
        public PersonalBest? ToBest() => Score > 0
            ? new PersonalBest(Score, Math.Max(1, Universe))
            : null;
    }
}
