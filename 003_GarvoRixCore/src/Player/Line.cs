/*
 * Records the cells of the line being drawn, in drawing order, alongside the Line states they hold
 * on a PlayfieldGrid. Extend writes one cell and records it. Restore adopts a saved list after
 * checking it against the field. Forget drops only the record, while Erase clears both the record
 * and the field.
 */
using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Player;

public sealed class Line
{
    private readonly List<GridPosition> _cells = new();

    public IReadOnlyList<GridPosition> Cells => _cells;

    /// <summary>
    /// The line is open once it has at least one recorded cell.
    /// </summary>
    public bool IsOpen => _cells.Count > 0;

    public void Extend(PlayfieldGrid grid, GridPosition cell)
    {
        // The cell is set on the field before it is recorded, so a cell that Set rejects, whether
        // outside the field or on the border, is never recorded.
        grid.Set(cell, CellState.Line);
        _cells.Add(cell);
    }

    /// <summary>
    /// Takes back a saved line, provided it matches the line cells on the field exactly: as many
    /// cells, none repeated, each inside the field and a line cell there.
    /// </summary>
    public void Restore(PlayfieldGrid grid, IReadOnlyList<GridPosition> cells)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(cells);

        // A matching count, no duplicates, and a Line state on each cell together mean the list
        // names every line cell on the field exactly once. The IsInside check runs before Get, so
        // an outside cell fails here instead of throwing from Get.
        if (cells.Count != grid.LineCount || cells.Distinct().Count() != cells.Count ||
            cells.Any(cell => !grid.IsInside(cell) || grid.Get(cell) != CellState.Line))
        {
            throw new ArgumentException("The saved line doesn't match the line cells on the field.", nameof(cells));
        }

        // The record is replaced only after the check passes. A rejected list leaves the old
        // record in place.
        _cells.Clear();
        _cells.AddRange(cells);
    }

    /// <summary>
    /// Drops the record of the line without touching the field.
    /// </summary>
    public void Forget()
    {
        _cells.Clear();
    }

    /// <summary>
    /// Turns the line's cells that are still line cells on the field back into empty cells, and
    /// drops the line.
    /// </summary>
    public void Erase(PlayfieldGrid grid)
    {
        foreach (GridPosition cell in _cells)
        {
            // Cells that no longer hold Line, such as ones since revealed, are left as they are.
            if (grid.Get(cell) == CellState.Line)
            {
                grid.Set(cell, CellState.Empty);
            }
        }
        _cells.Clear();
    }
}
