/*
 * Keeps up to eight players in add order, with one selected, and gives out their ids from a
 * counter that only rises. Check decides whether a name may be used: it rejects blank text, then a
 * full roster, then a name already taken, ignoring case after cleaning. Add runs the same check
 * before making the player, who becomes the selected one. Remove moves the selection to the first
 * player left. Read rebuilds a roster from saved JSON through the same Check, so even a damaged
 * save yields unique ids, unique names, at most eight players and a counter past every id.
 */
using System.Text.Json;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Saving;

namespace GarvoRix.Core.Explorers;

/// <summary>
/// The adventurers saved on this device: their names, which is selected, and (in step with
/// <see cref="Explorer.Id"/>) the counter for the ids of those not yet made.
/// </summary>
/// <remarks>
/// <see cref="Add"/>, <see cref="Select"/> and <see cref="Remove"/> are the moves the menu
/// makes; creating an adventurer doesn't start a run, and removing one doesn't either (the
/// selection may move, and the roster may be empty — then the player makes a new one).
/// </remarks>
public sealed class ExplorerRoster
{
    /// <summary>The save slot holding the roster.</summary>
    public const string Slot = "explorers";

    /// <summary>The most adventurers one roster holds — past it, no new adventurer.</summary>
    public const int Capacity = 8;

    /// <summary>
    /// Add order is kept, and Remove falls back to the first entry in it.
    /// </summary>
    private readonly List<Explorer> _explorers = [];
    /// <summary>
    /// Gives the next id as e1, e2 and so on; it never goes down, so a removed player's id is not
    /// handed out again.
    /// </summary>
    private int _nextNumber = 1;

    /// <summary>The adventurers, in the order they were added.</summary>
    public IReadOnlyList<Explorer> Explorers => _explorers;

    /// <summary>
    /// The explorer the next play-through belongs to; <see langword="null"/> until there is
    /// one (the menu asks for a new adventurer first).
    /// </summary>
    public Explorer? Selected { get; private set; }

    /// <summary>Whether the roster holds its <see cref="Capacity"/>.</summary>
    public bool IsFull => _explorers.Count >= Capacity;

    /// <summary>The adventurer with this <see cref="Explorer.Id"/>, or <see langword="null"/>.</summary>
    public Explorer? Find(string id) => _explorers.Find(explorer => explorer.Id == id);

    /// <summary>
    /// Whether <paramref name="name"/> could make an adventurer: it has to be a name at
    /// all (anything but blanks), the roster must have room, and the name must not be
    /// taken (compared <see cref="StringComparison.OrdinalIgnoreCase"/> — "Quinn" and "quinn"
    /// are one adventurer to the player).
    /// </summary>
    /// <remarks>
    /// Judged on the <see cref="NameEntry.Clean"/>ed name: two entries that clean to the same
    /// name are one adventurer.
    /// </remarks>
    public ExplorerNameCheck Check(string name)
    {
        // Null counts as empty. Blank text is caught first, so a blank name on a full roster
        // reports Empty, not Full.
        var entered = (name ?? string.Empty).Trim(); // Clean itself keeps blanks
        if (entered.Length == 0) return ExplorerNameCheck.Empty;
        if (IsFull) return ExplorerNameCheck.Full;
        // Stored names are already cleaned, so cleaned is compared with cleaned.
        var cleaned = NameEntry.Clean(entered);
        return _explorers.Exists(explorer =>
            string.Equals(explorer.Name, cleaned, StringComparison.OrdinalIgnoreCase))
            ? ExplorerNameCheck.Taken
            : ExplorerNameCheck.Ok;
    }

    /// <summary>
    /// Makes a new adventurer from an allowed name (<see cref="Check"/> gives
    /// <see cref="ExplorerNameCheck.Ok"/>) and selects it: a new explorer starts on the
    /// adventure. The name is the <see cref="NameEntry.Clean"/>ed one the player entered.
    /// </summary>
    /// <exception cref="InvalidOperationException">The name is not admissible: use <see cref="Check"/> first.</exception>
    public Explorer Add(string name)
    {
        // Add repeats the check instead of relying on the caller, so an invalid name fails here
        // with the check's result in the message.
        var check = Check(name);
        if (check != ExplorerNameCheck.Ok)
        {
            throw new InvalidOperationException(
                $"Can't add explorer '{name}': {check}.");
        }

        // Post-increment: the first player on a fresh roster gets e1 and leaves the counter at 2.
        var explorer = new Explorer($"e{_nextNumber++}", NameEntry.Clean(name));
        _explorers.Add(explorer);
        Selected = explorer;
        return explorer;
    }

    /// <summary>Selects the adventurer with this <see cref="Explorer.Id"/>; <see langword="false"/> if there is none.</summary>
    public bool Select(string id)
    {
        var explorer = Find(id);
        if (explorer is null) return false;
        Selected = explorer;
        return true;
    }

    /// <summary>
    /// Removes the adventurer with this <see cref="Explorer.Id"/>; <see langword="false"/> if
    /// there is none. If it was selected, the first remaining adventurer is selected, or none
    /// is chosen at all.
    /// </summary>
    public bool Remove(string id)
    {
        var explorer = Find(id);
        if (explorer is null) return false;
        _explorers.Remove(explorer);
        // The selection falls to the first remaining player in add order: removing the selected e2
        // from e1, e2, e3 selects e1, and removing the only player leaves no selection.
        if (Selected == explorer) Selected = _explorers.Count > 0 ? _explorers[0] : null;
        return true;
    }

    /// <summary>The JSON text of this roster.</summary>
    public string ToJson()
    {
        // NextNumber is saved so the ids of removed players stay unused after a reload.
        var dto = new Dto
        {
            Explorers = _explorers
                .Select(explorer => new ExplorerDto { Id = explorer.Id, Name = explorer.Name })
                .ToList(),
            Selected = Selected?.Id,
            NextNumber = _nextNumber
        };
        return JsonSerializer.Serialize(dto);
    }

    /// <summary>
    /// The roster from JSON text; an empty roster if it can't be read.
    /// </summary>
    public static ExplorerRoster FromJson(string json) => Read(json).Value;

    /// <summary>
    /// <see cref="FromJson"/> with the outcome kept (see <see cref="Loaded{T}"/>). The
    /// boundary: what could not be read is dropped, so the ids stay unique, the selection
    /// (when it names an adventurer) survives — otherwise the first adventurer is selected —
    /// and the counter is kept clear of every id in use. Unreadable text gives an empty roster
    /// and the load counts as reset.
    /// </summary>
    public static Loaded<ExplorerRoster> Read(string json)
    {
        var roster = new ExplorerRoster();
        // No saved roster yet gives a fine empty one; only text that fails to parse, or the
        // literal null, counts as a reset.
        if (string.IsNullOrWhiteSpace(json))
            return Loaded<ExplorerRoster>.Fine(roster);
        Dto? dto;
        try { dto = JsonSerializer.Deserialize<Dto>(json); }
        catch (JsonException) { return Loaded<ExplorerRoster>.Reset(roster, Loaded<ExplorerRoster>.NotJson); }
        if (dto is null)
            return Loaded<ExplorerRoster>.Reset(roster, "empty JSON");

        // Entries go into the roster being built in saved order, so every rule of Check applies
        // against the ones kept so far; a missing list adds nothing.
        foreach (var explorer in dto.Explorers ?? [])
        {
            var id = explorer?.Id;
            // An entry with no id, or a null entry, is dropped rather than given a new id.
            if (id is null || id.Length == 0) continue;
            if (roster.Find(id) is not null) continue; // the ids are unique: the first one kept
            // Check also counts the roster, so entries past the eighth are dropped as Full. The
            // non-null assertion holds because a null entry was already dropped at the id test.
            if (roster.Check(explorer!.Name) != ExplorerNameCheck.Ok) continue; // nameless, full, or a second Quinn
            // The saved id is kept as is, not renumbered, so the counter below has to be lifted
            // past it.
            roster._explorers.Add(new Explorer(id, NameEntry.Clean(explorer.Name)));
        }

        // Reads the digits after each id's first character, so e12 gives 12. An id that does not
        // parse counts as 0, and an empty roster gives 0.
        var used = roster._explorers
            .Select(explorer => int.TryParse(explorer.Id.AsSpan(1), out var number) ? number : 0)
            .DefaultIfEmpty(0)
            .Max();
        // With a saved counter of 3 and an id e7 kept, the next id is e8; a save missing
        // NextNumber reads 0 and still gives at least 1.
        roster._nextNumber = Math.Max(dto.NextNumber, used + 1);

        // A saved selection naming a dropped or unknown id falls back to the first player, or to
        // none on an empty roster.
        roster.Selected = (dto.Selected is null ? null : roster.Find(dto.Selected))
            ?? (roster._explorers.Count > 0 ? roster._explorers[0] : null);

        // Dropped entries still count as a fine load; only parse failures are reported as a reset.
        return Loaded<ExplorerRoster>.Fine(roster);
    }

    /// <summary>The JSON shape: the adventurers and which is selected.</summary>
    private sealed class Dto
    {
        /// <summary>
        /// Names match the JSON properties as written; a missing NextNumber reads 0 and a missing
        /// Explorers list reads null.
        /// </summary>
        public List<ExplorerDto>? Explorers { get; set; }
        public string? Selected { get; set; }
        public int NextNumber { get; set; }
    }

    /// <summary>One adventurer as the save holds it — the API type carries any text.</summary>
    private sealed class ExplorerDto
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
    }
}
