/*
 * Each kind has an explicit number, so reordering the members leaves its value unchanged.
 */
namespace GarvoRix.Core.Run;

/// <summary>
/// Why ExplorationRun raised the change, as far as a presenter has to react; the game maps each
/// kind to its own screen and sound.
/// </summary>
public enum RunChangeKind
{
    /// <summary>A new universe has begun.</summary>
    UniverseStarted = 0,
    /// <summary>The current universe has restarted after a timeout.</summary>
    UniverseRestarted = 1,
    /// <summary>The played universe's score, streak and possible extra life have been counted.</summary>
    UniverseCompleted = 2,
    /// <summary>The rune offer on screen has been rerolled.</summary>
    RuneOfferRerolled = 3,
    /// <summary>A life has been lost to a dagger stun.</summary>
    LifeLost = 4,
    /// <summary>The universe ran out of time with lives left, the player still to retry it.</summary>
    TimedOut = 5,
    /// <summary>The run has ended, won or lost: no further universes will be played.</summary>
    Ended = 6,
}
