/*
 * Lists the ten runes, numbered from zero in the order declared.
 */
namespace GarvoRix.Core.Runes;

/// <summary>
/// The ten runes the player can earn between universes.
/// </summary>
public enum RuneKind
{
    Haste,
    Calm,
    Patience,
    Banish,
    Glory,
    Luck,
    Insight,
    Hourglass,
    Reach,
    Echo,
}
