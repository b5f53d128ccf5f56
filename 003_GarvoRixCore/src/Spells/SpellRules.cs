/*
 * Gathers every tuning number of the spell layer as constants, plus three lookups: Revelation's
 * floor, an orb's lifetime by flavour, and a timed spell's length. Revelation's floor is read from
 * the difficulty curve on each access rather than fixed at compile time. As a worked case, a 90 s
 * run lets orbs spawn from 5 s up to 70 s, with attempts 8 to 15 s apart. A curse orb waits 15 s
 * and blinks for its last 3; a good orb waits 12 s. DurationSeconds returns 0 for any kind not in
 * its table.
 */
using GarvoRix.Core.Difficulty;

namespace GarvoRix.Core.Spells;

/// <summary>
/// Every number in the spell system.
/// </summary>
public static class SpellRules
{
    // --- Orbs ---

    /// <summary>How long a good orb waits untouched.</summary>
    public const double OrbLifetimeSeconds = 12.0;

    /// <summary>How long a curse orb waits before its effect happens anyway.</summary>
    public const double CurseCountdownSeconds = 15.0;

    /// <summary>How many seconds before running out an orb starts blinking.</summary>
    public const double OrbBlinkSeconds = 3.0;

    /// <summary>How many empty cells an orb's cell needs around it - also its least distance from the border.</summary>
    public const int OrbClearance = 4;

    /// <summary>How close the player's head has to be to an orb's cell to collect it.</summary>
    public const int OrbCollectRadius = 1;

    /// <summary>Seconds from the start of a run when spawning may begin.</summary>
    public const double SpawnWindowStartSeconds = 5.0;

    /// <summary>How long before the time limit spawning must be over.</summary>
    public const double SpawnWindowEndBeforeLimitSeconds = 20.0;

    /// <summary>The shortest gap between two attempts.</summary>
    public const double SpawnIntervalMinSeconds = 8.0;

    /// <summary>The longest gap between two attempts.</summary>
    public const double SpawnIntervalMaxSeconds = 15.0;

    /// <summary>Chance for each spawn attempt after the mandatory first one.</summary>
    public const double ExtraOrbChance = 0.55;

    /// <summary>Above this revealed percentage, no orb is offered even at a due attempt.</summary>
    public const double NoSpawnAboveRevealedPercent = 60.0;

    // --- Fate ---

    /// <summary>The share of draws that come from the good pool.</summary>
    public const double GoodChance = 0.6;

    // --- Spell durations ---
    public const double TimeWeaveSeconds = 10.0;
    public const double DrainSeconds = -5.0;
    public const double SwiftnessSpeedFactor = 1.5;

    /// <summary><see cref="SpellKind.Frost"/>'s value for every wisp's speed factor, until it stops.</summary>
    public const double FrostWispSpeedFactor = 0.5;

    public const int RevelationPercent = -5;

    public const int VeilPercent = 2;

    /// <summary><see cref="SpellKind.Veil"/> is only drawn while the win percentage is below this.</summary>
    public const int VeilCapPercent = 90;

    /// <summary>The fewest cells in one <see cref="SpellKind.Blight">Blight</see> block.</summary>
    public const int BlightMinBlockSize = 2;

    /// <summary>The most cells in one <see cref="SpellKind.Blight">Blight</see> block.</summary>
    public const int BlightMaxBlockSize = 5;

    // --- Rift ---
    public const double RiftMinDistanceFromPlayer = 20.0;
    public const double RiftDormantSeconds = 1.0;

    /// <summary>The win percentage at or below which <see cref="SpellKind.Revelation"/> isn't drawn.</summary>
    public static int RevelationFloorPercent => DifficultyCurve.First.WinPercent;

    /// <summary>How long <paramref name="isCurse"/>'s flavour is on the floor before it's picked up or runs out.</summary>
    public static double OrbSeconds(bool isCurse) => isCurse ? CurseCountdownSeconds : OrbLifetimeSeconds;

    /// <summary>A timed spell's length, from the instant it's taken.</summary>
    public static double DurationSeconds(SpellKind kind) => kind switch
    {
        SpellKind.Swiftness => 10,
        SpellKind.Frost => 10,
        SpellKind.Ward => 10,
        SpellKind.Petrify => 5,
        SpellKind.Blight => 10,
        _ => 0,
    };
}
