/*
 * Turns revealed cells back into empty ones when Blight is in effect: RollBlockSize picks a size
 * and Erode hollows a block of that size from the hit cell.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Spells;

/// <summary>
/// Resolves a wisp bouncing off revealed ground while <see cref="SpellKind.Blight"/> is active:
/// a block of cells is hollowed out from the hit cell, stepping along the wisp's incoming heading.
/// </summary>
public static class BlightErosion
{
    /// <summary>picks a block size of 2..5</summary>
    public static int RollBlockSize(IRandomSource random) =>
        2 + random.Next(4);

    /// <summary>
    /// Hollows the roll's block out, skipping the border wall, anything not already revealed, and
    /// anything on <paramref name="protectedCells"/> (the player's line has to stay intact). Returns
    /// how many cells this actually hollowed - 0 if every candidate was unavailable.
    /// </summary>
    public static int Erode(PlayfieldGrid grid, GridPosition hitCell, WispHeading incoming, int blockSize,
        IReadOnlyCollection<GridPosition> protectedCells)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(protectedCells);
        ArgumentOutOfRangeException.ThrowIfLessThan(blockSize, 1);

        var hollowed = 0;
        // Visits blockSize by blockSize offsets, each axis scaled by its own heading component:
        // with Dx 1, Dy -1 and size 2 it tries offsets (0,0), (0,-1), (1,0) and (1,-1).
        for (var along = 0; along < blockSize; along++)
        {
            for (var across = 0; across < blockSize; across++)
            {
                var cell = hitCell.Offset(along * incoming.Dx, across * incoming.Dy);
                // Unusable cells are skipped without stopping the block, so the count can be
                // anything from 0 to blockSize squared.
                if (!grid.IsInside(cell) || grid.IsBorder(cell))
                {
                    continue;
                }
                if (grid.Get(cell) != CellState.Revealed || protectedCells.Contains(cell))
                {
                    continue;
                }
                grid.Set(cell, CellState.Empty);
                hollowed++;
            }
        }
        return hollowed;
    }
}
