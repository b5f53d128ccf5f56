/*
 * Converts a level-in-progress snapshot to and from a flat, settable shape that System.Text.Json
 * can write and read. Of copies every part of the snapshot into nested plain classes. It flattens
 * grid cells to X and Y, a wisp heading to Dx and Dy, and the active spell map to a list of kind
 * and seconds pairs. ToProgress walks the same tree back, with each nested class rebuilding its
 * own piece, and returns null instead of throwing when the stored data cannot form a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Run;

/// <summary>JSON shape of an in progress universe, reading <see cref="UniverseProgress"/>.</summary>
internal sealed class UniverseProgressDto
{
    public bool Started { get; set; }
    public double RemainingSeconds { get; set; }
    public double HoldSeconds { get; set; }
    public int WinPercent { get; set; }
    public int ClosedLines { get; set; }
    public int GrandSweeps { get; set; }
    /// <summary>
    /// These initializers keep lists and nested objects non-null when a property is absent from the
    /// data, but an explicit null in the data still overwrites them, which is why ToProgress checks
    /// for null.
    /// </summary>
    public List<string> Field { get; set; } = new();
    public List<CellDto> Line { get; set; } = new();
    public PlayerDto Player { get; set; } = new();
    public List<WispDto> Wisps { get; set; } = new();
    /// <summary>
    /// Null when the snapshot has no spell state, and rebuilt as null, so the absence survives a
    /// round trip.
    /// </summary>
    public SpellsDto? Spells { get; set; }
    public int RandomDraws { get; set; }
    public bool LifeLostHere { get; set; }

    public static UniverseProgressDto Of(UniverseProgress p) => new()
    {
        Started = p.Started,
        RemainingSeconds = p.RemainingSeconds,
        HoldSeconds = p.HoldSeconds,
        WinPercent = p.WinPercent,
        ClosedLines = p.ClosedLines,
        GrandSweeps = p.GrandSweeps,
        Field = p.Field.ToList(),
        Line = p.Line.Select(CellDto.From).ToList(),
        Player = PlayerDto.From(p.Player),
        Wisps = p.Wisps.Select(WispDto.From).ToList(),
        Spells = p.Spells is null ? null : SpellsDto.From(p.Spells),
        RandomDraws = p.RandomDraws,
        LifeLostHere = p.LifeLostHere
    };

    /// <summary>
    /// Rebuilds the snapshot, or <c>null</c> when the data does not fit
    /// (a negative draw count, a missing list, or values the snapshot rejects).
    /// </summary>
    public UniverseProgress? ToProgress()
    {
        try
        {
            // Only the top-level lists and the player are checked here; a null nested cell, wisp,
            // cell entry or spell list throws in the calls below and is caught.
            if (RandomDraws < 0 || Field is null || Line is null || Player is null || Wisps is null)
            {
                return null;
            }

            // The collection expressions build new collections from the stored lists, so the
            // rebuilt snapshot shares no list with this object.
            return new UniverseProgress(
                Started,
                RemainingSeconds,
                HoldSeconds,
                WinPercent,
                ClosedLines,
                GrandSweeps,
                [.. Field],
                [.. Line.Select(cell => cell.ToPosition())],
                Player.ToPlayer(),
                [.. Wisps.Select(wisp => wisp.ToWisp())],
                Spells?.ToSpells(),
                RandomDraws,
                LifeLostHere);
        }
        catch (Exception exception) when (exception is ArgumentException or NullReferenceException)
        {
            // Reached when a snapshot constructor rejects a value, or when Active holds the same
            // spell kind twice, since ToDictionary throws an ArgumentException on a duplicate key.
            return null;
        }
    }

    /// <summary>
    /// A grid cell as two integers; no range is checked here.
    /// </summary>
    internal sealed class CellDto
    {
        public int X { get; set; }
        public int Y { get; set; }

        public static CellDto From(GridPosition cell) => new() { X = cell.X, Y = cell.Y };
        public GridPosition ToPosition() => new(X, Y);
    }

    /// <summary>
    /// Carries the player's current, previous and last safe cells plus the step and respawn timers;
    /// ToPlayer hands them to PlayerProgress in the same order From read them.
    /// </summary>
    internal sealed class PlayerDto
    {
        public CellDto Position { get; set; } = new();
        public CellDto PreviousPosition { get; set; } = new();
        public CellDto LastSafePosition { get; set; } = new();
        public double StepProgress { get; set; }
        public double RespawnSecondsLeft { get; set; }

        public static PlayerDto From(PlayerProgress p) => new()
        {
            Position = CellDto.From(p.Position),
            PreviousPosition = CellDto.From(p.PreviousPosition),
            LastSafePosition = CellDto.From(p.LastSafePosition),
            StepProgress = p.StepProgress,
            RespawnSecondsLeft = p.RespawnSecondsLeft
        };

        public PlayerProgress ToPlayer() => new(
            Position.ToPosition(), PreviousPosition.ToPosition(), LastSafePosition.ToPosition(),
            StepProgress, RespawnSecondsLeft);
    }

    /// <summary>
    /// The heading is kept only as its two components and rebuilt with new WispHeading(Dx, Dy), so
    /// nothing else about it survives.
    /// </summary>
    internal sealed class WispDto
    {
        public CellDto Position { get; set; } = new();
        public CellDto PreviousPosition { get; set; } = new();
        public int Dx { get; set; }
        public int Dy { get; set; }
        public double CellsPerSecond { get; set; }
        public double DormantSecondsLeft { get; set; }
        public double StepProgress { get; set; }

        public static WispDto From(WispProgress w) => new()
        {
            Position = CellDto.From(w.Position),
            PreviousPosition = CellDto.From(w.PreviousPosition),
            Dx = w.Heading.Dx,
            Dy = w.Heading.Dy,
            CellsPerSecond = w.CellsPerSecond,
            DormantSecondsLeft = w.DormantSecondsLeft,
            StepProgress = w.StepProgress
        };

        public WispProgress ToWisp() => new(
            Position.ToPosition(), PreviousPosition.ToPosition(), new WispHeading(Dx, Dy),
            CellsPerSecond, DormantSecondsLeft, StepProgress);
    }

    internal sealed class SpellsDto
    {
        public double ElapsedSeconds { get; set; }
        public bool FirstOrbPending { get; set; }
        public double NextAttemptAt { get; set; }
        /// <summary>
        /// Orb presence rests on this cell alone: when it is null, OrbSecondsLeft and OrbIsCurse
        /// are written as 0 and false and ignored on reading.
        /// </summary>
        public CellDto? OrbPosition { get; set; }
        public double OrbSecondsLeft { get; set; }
        public bool OrbIsCurse { get; set; }
        public int CursesBroken { get; set; }
        /// <summary>
        /// A list rather than a map, so each entry becomes a kind and seconds pair; an empty map
        /// gives an empty list.
        /// </summary>
        public List<ActiveSpellDto> Active { get; set; } = new();

        public static SpellsDto From(SpellProgress s) => new()
        {
            ElapsedSeconds = s.ElapsedSeconds,
            FirstOrbPending = s.FirstOrbPending,
            NextAttemptAt = s.NextAttemptAt,
            OrbPosition = s.Orb is null ? null : CellDto.From(s.Orb.Position),
            OrbSecondsLeft = s.Orb?.RemainingSeconds ?? 0,
            OrbIsCurse = s.Orb?.IsCurse ?? false,
            CursesBroken = s.CursesBroken,
            Active = s.Active.Select(spell => new ActiveSpellDto
            {
                Kind = spell.Key,
                SecondsLeft = spell.Value
            }).ToList()
        };

        public SpellProgress ToSpells() => new(
            ElapsedSeconds,
            FirstOrbPending,
            NextAttemptAt,
            OrbPosition is null ? null : new OrbProgress(OrbPosition.ToPosition(), OrbSecondsLeft, OrbIsCurse),
            Active.ToDictionary(spell => spell.Kind, spell => spell.SecondsLeft),
            CursesBroken);
    }

    /// <summary>
    /// One entry of the active spell map: the kind and its remaining seconds.
    /// </summary>
    internal sealed class ActiveSpellDto
    {
        public SpellKind Kind { get; set; }
        public double SecondsLeft { get; set; }
    }
}
