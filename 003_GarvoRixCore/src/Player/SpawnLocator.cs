/*
 * Picks a random border cell, excluding the corners, with equal odds for every cell, by laying the
 * four edges end to end and indexing into them with one roll.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Player;

public sealed class SpawnLocator
{
    private readonly IRandomSource _random;

    public SpawnLocator(IRandomSource random)
    {
        _random = random ?? throw new ArgumentNullException(nameof(random));
    }

    /// <summary>Picks a random interior cell along the border, corners excluded.</summary>
    public GridPosition RandomBorderCell(PlayfieldGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        int horizontal = grid.Width - 2;
        int vertical = grid.Height - 2;
        // For example, a 10x8 grid has 8 top, 8 bottom, 6 left and 6 right cells, 28 in all. A
        // roll of 20 skips the top and bottom edges, leaving 4, which lands on the left edge at
        // (0, 5).
        int roll = _random.Next(2 * horizontal + 2 * vertical);

        if (roll < horizontal)
        {
            return new GridPosition(1 + roll, 0);
        }

        roll -= horizontal;
        if (roll < horizontal)
        {
            return new GridPosition(1 + roll, grid.Height - 1);
        }

        roll -= horizontal;
        if (roll < vertical)
        {
            return new GridPosition(0, 1 + roll);
        }

        roll -= vertical;
        return new GridPosition(grid.Width - 1, 1 + roll);
    }
}
