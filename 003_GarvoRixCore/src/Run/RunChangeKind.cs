/*
 * Each kind has an explicit number, so reordering the members leaves its value unchanged.
 */
namespace GarvoRix.Core.Run;

/// <summary>
/// Why SpellRun raised the change; the game maps each kind to its own screen and sound.
/// </summary>
public enum RunChangeKind
{
    UniverseStarted = 0,
    UniverseRestarted = 1,
    UniverseCompleted = 2,
    RuneOfferRerolled = 3,
    LifeLost = 4,
    TimedOut = 5,
    Ended = 6,
}
