/*
 * Saves and loads a run as JSON by copying the snapshot record into a mutable DTO and back.
 * Loading checks every field against the rules a real run keeps. When a check fails, it reports a
 * reset with a reason instead of throwing. A layout-1 save is accepted, given a zero score and
 * relabelled as the current layout. FitsEdition then says whether a loaded run's position is
 * reachable in a given edition.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Editions;
using GarvoRix.Core.Runes;
using GarvoRix.Core.Saving;
using GarvoRix.Core.Universes;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarvoRix.Core.Run;

/// <summary>
/// The state good enough to put a closed game back in the same place: the seed from which everything else was derived, the
/// runes and lives gathered so far, what score they had earned, and where in the sequence the player stands. Short of the
/// universe being played there is <see cref="InUniverse"/>, which fills the rest from the cells painted so far and the
/// clock. The universe under way is rebuilt, not carried; the spawns, the painting and the life and world choices come
/// back from the same numbers, and what cannot (a dash that had landed) is not written.
/// </summary>
public sealed record RunSnapshot(
    /// <summary>A number that is new whenever the meaning of <see cref="RunSnapshot"/> changes, so old saves stop being readable.</summary>
    int Version,
    /// <summary>The one seed the run was built from; together with the universe it derives every random stream.</summary>
    int RunSeed,
    int Universe,
    int Lives,
    long Score,
    IReadOnlyList<Rune> Runes,
    int RerollsLeft = RuneRules.RerollsPerRun,
    PendingRuneChoice PendingRuneChoice = PendingRuneChoice.None,
    bool PendingOfferRerolled = false,
    /// <summary>Victories in a row so far; zero is what restarting mid-universe counts as.</summary>
    int Streak = 0,
    /// <summary>The rank reached this run, which rides on the saved state rather than on its own.</summary>
    ExplorerRank Rank = ExplorerRank.Apprentice,
    /// <summary>Where in the run's sequence the player stands; <see langword="null"/> for a save written before the run could be rebuilt.</summary>
    UniverseProgress? InUniverse = null)
{
    /// <summary>The current layout of the save. Layout 2 added <see cref="Score"/>, so layout-1 states still restore: their score starts at zero.</summary>
    public const int CurrentVersion = 2;
    public const int OldScoringVersion = 1;

    public bool FitsEdition(GameEdition edition)
    {
        ArgumentNullException.ThrowIfNull(edition);
        // && binds tighter than ||. So with a final universe of 10, a save at universe 11 fits
        // only when the edition offers a rune choice after the final universe and one is pending.
        // Universe 12 never fits, and an edition with no final universe accepts any save.
        return edition.FinalUniverse is not { } finalUniverse
            || Universe <= finalUniverse
            || Universe == finalUniverse + 1 && edition.RuneChoiceAfterFinalUniverse && PendingRuneChoice != PendingRuneChoice.None;
    }
}

/// <summary>Reads and writes <see cref="RunSnapshot"/> as JSON.</summary>
public static class RunSnapshotSerializer
{
    /// <summary>
    /// Enums are written by name rather than by number, so a save depends on member names and not
    /// on their order.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static string ToJson(RunSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return JsonSerializer.Serialize(Dto.From(snapshot), Options);
    }

    public static RunSnapshot? FromJson(string? json)
    {
        // Drops the reason Read gives, so a missing save and a rejected save both come back as
        // null.
        return Read(json).Value;
    }

    public static Loaded<RunSnapshot> Read(string? json)
    {
        // Having no save at all is a normal fresh start, not an error, so it carries no reset
        // reason.
        if (string.IsNullOrWhiteSpace(json))
        {
            return Loaded<RunSnapshot>.Fine(null);
        }

        try
        {
            // A literal JSON null deserialises to no DTO. It lands in the same incompatible-save
            // branch as a DTO that fails validation.
            var snapshot = JsonSerializer.Deserialize<Dto>(json, Options)?.ToSnapshot();
            return snapshot is null
                ? Loaded<RunSnapshot>.Reset(null, "incompatible save")
                : Loaded<RunSnapshot>.Fine(snapshot);
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException or InvalidOperationException or NotSupportedException)
        {
            // Only the listed exception types become a reset; any other exception still propagates
            // to the caller.
            return Loaded<RunSnapshot>.Reset(null, $"{exception.GetType().Name}: {exception.Message}");
        }
    }

    private sealed class Dto
    {
        public int Version { get; set; }
        public int RunSeed { get; set; }
        public int Universe { get; set; }
        public int Lives { get; set; }
        public long Score { get; set; }
        public List<RuneDto> Runes { get; set; } = [];
        /// <summary>
        /// The initializer value stays when the property is absent from the JSON, so a save without
        /// this field reads as one reroll.
        /// </summary>
        public int RerollsLeft { get; set; } = RuneRules.RerollsPerRun;
        public PendingRuneChoice PendingRuneChoice { get; set; }
        public bool PendingOfferRerolled { get; set; }
        public int Streak { get; set; }
        public ExplorerRank Rank { get; set; }
        public UniverseProgressDto? InUniverse { get; set; }

        public static Dto From(RunSnapshot s) => new()
        {
            Version = s.Version,
            RunSeed = s.RunSeed,
            Universe = s.Universe,
            Lives = s.Lives,
            Score = s.Score,
            Runes = s.Runes.Select(r => new RuneDto { Kind = r.Kind, Rarity = r.Rarity, IsCurse = r.IsCurse }).ToList(),
            RerollsLeft = s.RerollsLeft,
            PendingRuneChoice = s.PendingRuneChoice,
            PendingOfferRerolled = s.PendingOfferRerolled,
            Streak = s.Streak,
            Rank = s.Rank,
            InUniverse = s.InUniverse is null ? null : UniverseProgressDto.Of(s.InUniverse),
        };

        public RunSnapshot? ToSnapshot()
        {
            var oldScore = Version == RunSnapshot.OldScoringVersion;
            // Example: a version-2 save at universe 3 with a streak of 4 is rejected, since a
            // streak cannot exceed the universes reached. Any version other than 1 or 2 is
            // rejected outright.
            if (Version != RunSnapshot.CurrentVersion && !oldScore
                || Universe < 1
                || Lives < 1
                || Score < 0
                // More than the one reroll would let a crafted save grant rerolls that were never earned.
                || RerollsLeft is < 0 or > RuneRules.RerollsPerRun
                || !Enum.IsDefined(PendingRuneChoice)
                || Streak < 0 || Streak > Universe
                || !Enum.IsDefined(Rank))
            {
                return null;
            }

            var runes = Runes.ConvertAll(r => new Rune(r.Kind, r.Rarity, r.IsCurse));
            // Built only for its constructor. If that constructor throws one of the exceptions
            // Read catches, the save is reset rather than loaded.
            new RuneSet(runes);
            // Always rewritten as the current layout, so a layout-1 save is stored as layout 2 the
            // next time it is written. The rerolled flag is dropped unless a rune choice is
            // pending.
            return new RunSnapshot(
                RunSnapshot.CurrentVersion,
                RunSeed,
                Universe,
                Lives,
                oldScore ? 0 : Score,
                runes,
                RerollsLeft,
                PendingRuneChoice,
                PendingRuneChoice != PendingRuneChoice.None && PendingOfferRerolled,
                Streak,
                Rank,
                InUniverse?.ToProgress());
        }
    }

    private sealed class RuneDto
    {
        public RuneKind Kind { get; set; }
        public RuneRarity Rarity { get; set; }
        public bool IsCurse { get; set; }
    }
}
