/*
 * None is zero, so a default value means no pick is waiting.
 */
namespace GarvoRix.Core.Run;

/// <summary>
/// Which reward pick, if any, a run has waiting.
/// </summary>
public enum PendingRuneChoice
{
    None = 0,
    Runes = 1,
    Boons = 2,
}
