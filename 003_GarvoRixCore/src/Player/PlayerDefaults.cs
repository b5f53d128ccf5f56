/*
 * At 15 cells per second, one step takes about 67 milliseconds.
 */
namespace GarvoRix.Core.Player;

/// <summary>
/// The player's movement pace and respawn delay.
/// </summary>
public static class PlayerDefaults
{
    public const double CellsPerSecond = 15.0;
    public const double RespawnDelaySeconds = 1.0;
}
