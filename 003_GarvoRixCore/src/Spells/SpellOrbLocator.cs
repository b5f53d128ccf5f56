/*
 * Scans the grid for every cell whose surrounding square of OrbClearance cells is all Empty, and
 * returns one of them by a single draw from the shared random source. It returns null when no cell
 * qualifies, and it only reads the grid.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Spells;

/// <summary>
/// Picks where an orb may appear: a cell that's free, with clear cells all around - so the player
/// always has room to approach it. Nothing is planted on it.
/// </summary>
public sealed class SpellOrbLocator(IRandomSource random)
{
    /// <summary>
    /// A free spot uniformly at random, or null if there's nowhere clear - then no orb appears
    /// this time and the schedule tries again a second later.
    /// </summary>
    public GridPosition? Find(PlayfieldGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        var candidates = new List<GridPosition>();
        // The bounds keep the whole checked square inside the grid. With clearance 4 on a 30-wide
        // grid, x runs 4..25, so x-4 ≥ 0 and x+4 ≤ 29. A grid under 9 cells on either side yields
        // no candidates.
        for (var y = SpellRules.OrbClearance; y < grid.Height - SpellRules.OrbClearance; ++y)
        for (var x = SpellRules.OrbClearance; x < grid.Width - SpellRules.OrbClearance; ++x)
            if (IsClear(grid, x, y, SpellRules.OrbClearance))
                candidates.Add(new GridPosition(x, y));

        // Candidates are listed row by row, so the same grid and the same draw give the same cell.
        return candidates.Count == 0 ? null : candidates[random.Next(candidates.Count)];
    }

    /// <summary>
    /// Whether every cell within <paramref name="clearance"/> of <c>(x, y)</c> is empty.
    /// </summary>
    private static bool IsClear(PlayfieldGrid grid, int x, int y, int clearance)
    {
        for (var dy = -clearance; dy <= clearance; ++dy)
        for (var dx = -clearance; dx <= clearance; ++dx)
            if (grid.Get(new GridPosition(x + dx, y + dy)) != CellState.Empty)
                return false;

        return true;
    }
}
