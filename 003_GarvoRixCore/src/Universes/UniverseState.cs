/*
 * SpellMusic counts only WaitingForFirstMove and Playing as in play; the two Lost states differ by
 * cause.
 */
namespace GarvoRix.Core.Universes;

/// <summary>
/// Where a universe's round stands: waiting, in play, won, or lost for want of lives or time.
/// </summary>
public enum UniverseState
{
    /// <summary>Universe just loaded, timer not yet running — starts on first move.</summary>
    WaitingForFirstMove,

    Playing,

    Won,

    LostOutOfLives,

    LostOutOfTime,
}
