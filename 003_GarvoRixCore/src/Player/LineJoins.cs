/*
 * Computes, for each cell of a line path, a LineJoin flag set naming the sides the path joins it
 * on. Each cell ORs the side towards the cell before it with the side towards the cell after it.
 * The first cell's "before" is the given start, and the last cell only records where it was
 * entered from.
 */
using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Player;

/// <summary>
/// Where each cell of a line end, and its neighbour on the end it reaches towards,
/// turn. Both the view and the checks read this.
/// </summary>
public static class LineJoins
{
    /// <param name="start">what the first cell was entered from</param>
    public static IReadOnlyDictionary<GridPosition, LineJoin> For(IReadOnlyList<GridPosition> cells, GridPosition start)
    {
        ArgumentNullException.ThrowIfNull(cells);

        Dictionary<GridPosition, LineJoin> joins = new(cells.Count);
        for (int i = 0; i < cells.Count; i++)
        {
            GridPosition cell = cells[i];
            // For example, a start of (2,0) and a first cell of (2,1) gives Up for that cell,
            // because the start lies above it.
            LineJoin join = Towards(cell, i == 0 ? start : cells[i - 1]);
            if (i + 1 < cells.Count)
            {
                join |= Towards(cell, cells[i + 1]);
            }

            // If a cell appears twice in the path, only its later entry is kept.
            joins[cell] = join;
        }

        return joins;
    }

    /// <summary>Which side of <paramref name="from"/> <paramref name="to"/> lies on — None if they're not neighbours.</summary>
    public static LineJoin Towards(GridPosition from, GridPosition to) =>
        (to.X - from.X, to.Y - from.Y) switch
        {
            (1, 0) => LineJoin.Right,
            (-1, 0) => LineJoin.Left,
            (0, -1) => LineJoin.Up,
            (0, 1) => LineJoin.Down,
            _ => LineJoin.None
        };
}
