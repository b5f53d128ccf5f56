/*
 * Places wisps on the playfield with draws from a shared random source, always in the same order:
 * for each wisp a cell, then a heading. Cells are listed row by row before the draw, so the same
 * grid and the same draws give the same wisps.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Wisps;

/// <summary>
/// Puts new wisps on empty ground: a universe's swarm at its start, and the interloper Rift brings.
/// </summary>
public sealed class WispSpawner(IRandomSource random)
{
    private readonly IRandomSource _random = random ?? throw new ArgumentNullException(nameof(random));

    /// <summary>
    /// <paramref name="count"/> awake wisps on distinct empty cells, each with a random diagonal
    /// heading.
    /// </summary>
    public WispSwarm Spawn(PlayfieldGrid grid, int count, double cellsPerSecond)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentOutOfRangeException.ThrowIfNegative(count);

        var wisps = new List<Wisp>(count);
        for (var i = 0; i < count; i++)
        {
            var cell = Pick(grid, cell => wisps.All(wisp => wisp.Position != cell));
            if (cell is null)
            {
                break;
            }
            wisps.Add(new Wisp(cell.Value, RandomHeading(), cellsPerSecond));
        }
        return new WispSwarm(grid, wisps);
    }

    /// <summary>
    /// One wisp on an empty cell at least <paramref name="minDistance"/> cells from the player,
    /// dormant for <paramref name="dormantSeconds"/> so the player sees it arrive; null, with no
    /// draw taken, when no cell is far enough.
    /// </summary>
    public Wisp? SpawnAwayFrom(PlayfieldGrid grid, GridPosition player, double cellsPerSecond,
        double minDistance, double dormantSeconds)
    {
        ArgumentNullException.ThrowIfNull(grid);

        var cell = Pick(grid, cell =>
            Math.Sqrt(Math.Pow(cell.X - player.X, 2) + Math.Pow(cell.Y - player.Y, 2)) >= minDistance);
        return cell is null ? null : new Wisp(cell.Value, RandomHeading(), cellsPerSecond, dormantSeconds);
    }

    /// <summary>One empty cell that passes <paramref name="allowed"/>, by a single draw.</summary>
    private GridPosition? Pick(PlayfieldGrid grid, Func<GridPosition, bool> allowed)
    {
        var candidates = new List<GridPosition>();
        for (var y = 0; y < grid.Height; y++)
        for (var x = 0; x < grid.Width; x++)
        {
            var cell = new GridPosition(x, y);
            if (grid.Get(cell) == CellState.Empty && allowed(cell))
            {
                candidates.Add(cell);
            }
        }
        return candidates.Count == 0 ? null : candidates[_random.Next(candidates.Count)];
    }

    /// <summary>One of the four diagonals, by a single draw.</summary>
    private WispHeading RandomHeading()
    {
        var roll = _random.Next(4);
        return new WispHeading(roll % 2 == 0 ? 1 : -1, roll < 2 ? 1 : -1);
    }
}
