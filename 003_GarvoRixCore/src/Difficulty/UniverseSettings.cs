namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The gameplay-relevant settings of one universe: how many wisps it has and how fast they
/// move, the win bar, the clock, and the player's map speed.
/// </summary>
/// <param name="WispCount">How many wisps the universe has.</param>
/// <param name="WispCellsPerSecond">How quickly wisps move, in map cells per second of gameplay time.</param>
/// <param name="WinPercent">The percent of the map the cleared region must reach for the universe to be cleared.</param>
/// <param name="TimeLimitSeconds">The play clock in seconds of gameplay; reaching it loses the universe.</param>
/// <param name="PlayerCellsPerSecond">How quickly the player (and their clearing line) moves on the map, in cells per second.</param>
public sealed record UniverseSettings(
    int WispCount, 
    double WispCellsPerSecond, 
    int WinPercent, 
    int TimeLimitSeconds, 
    double PlayerCellsPerSecond = Player.PlayerDefaults.CellsPerSecond);
