/*
 * Holds a rectangular field's cell states in one row-major array, with the outer ring fixed as
 * Revealed from construction on. Every write goes through Set. Set refuses to change a border
 * cell, ignores writes that change nothing, keeps the revealed and line counts in step, and then
 * raises CellChanged. The counts and the percentage cover only the inner, playable cells, since
 * border cells never enter the counts.
 */
namespace GarvoRix.Core.Playfield;

public sealed class PlayfieldGrid
{
    /// <summary>
    /// The smallest field, 3×3, has exactly one playable cell, so PlayableCellCount is never zero.
    /// </summary>
    public const int MinimumSize = 3;

    private readonly CellState[] _cells;
    private int _revealedPlayableCount;
    private int _lineCount;

    public PlayfieldGrid(int width, int height)
    {
        if (width < MinimumSize)
        {
            throw new ArgumentOutOfRangeException(nameof(width), width, $"Width must be at least {MinimumSize}.");
        }
        if (height < MinimumSize)
        {
            throw new ArgumentOutOfRangeException(nameof(height), height, $"Height must be at least {MinimumSize}.");
        }

        Width = width;
        Height = height;
        // Every inner cell starts at default(CellState).
        _cells = new CellState[width * height];
        // The border is written straight into the array, so the counts stay at zero and no event
        // is raised for it.
        RevealBorder();
    }

    /// <summary>Raised once per cell whose state actually changes.</summary>
    public event Action<GridPosition, CellState>? CellChanged;

    public int Width { get; }

    public int Height { get; }

    /// <summary>
    /// A 10×8 field has 8×6 = 48 playable cells.
    /// </summary>
    public int PlayableCellCount => (Width - 2) * (Height - 2);

    public int RevealedPlayableCount => _revealedPlayableCount;

    public int LineCount => _lineCount;

    /// <summary>
    /// With 12 of 48 revealed, this gives 25.0.
    /// </summary>
    public double RevealedPercent => 100.0 * _revealedPlayableCount / PlayableCellCount;

    public bool IsInside(GridPosition position)
    {
        return position.X >= 0 && position.Y >= 0 && position.X < Width && position.Y < Height;
    }

    public bool IsBorder(GridPosition position)
    {
        // Positions outside the field are never border.
        return IsInside(position) &&
               (position.X == 0 || position.Y == 0 || position.X == Width - 1 || position.Y == Height - 1);
    }

    public CellState Get(GridPosition position)
    {
        EnsureInside(position);
        return _cells[IndexOf(position)];
    }

    public void Set(GridPosition position, CellState state)
    {
        EnsureInside(position);
        // The only write allowed on a border cell is Revealed, which is already its state and so
        // changes nothing.
        if (IsBorder(position) && state != CellState.Revealed)
        {
            throw new InvalidOperationException($"Border cell {position} must stay Revealed.");
        }

        int index = IndexOf(position);
        CellState previous = _cells[index];
        // A write that changes nothing skips both the count update and the event.
        if (previous == state)
        {
            return;
        }

        _cells[index] = state;
        UpdateCounts(previous, state);
        // Handlers run inside Set, after the counts have been updated, so they see the new totals.
        CellChanged?.Invoke(position, state);
    }

    private void RevealBorder()
    {
        for (int x = 0; x < Width; x++)
        {
            _cells[IndexOf(new GridPosition(x, 0))] = CellState.Revealed;
            _cells[IndexOf(new GridPosition(x, Height - 1))] = CellState.Revealed;
        }
        // The corners were already written by the row loop, so the columns cover only rows 1 to
        // Height−2.
        for (int y = 1; y < Height - 1; y++)
        {
            _cells[IndexOf(new GridPosition(0, y))] = CellState.Revealed;
            _cells[IndexOf(new GridPosition(Width - 1, y))] = CellState.Revealed;
        }
    }

    private void UpdateCounts(CellState previous, CellState next)
    {
        // The update is symmetric: Revealed to Line lowers the revealed count by one and raises
        // the line count by one.
        if (previous == CellState.Revealed)
        {
            _revealedPlayableCount--;
        }
        if (next == CellState.Revealed)
        {
            _revealedPlayableCount++;
        }

        if (previous == CellState.Line)
        {
            _lineCount--;
        }
        if (next == CellState.Line)
        {
            _lineCount++;
        }
    }

    private void EnsureInside(GridPosition position)
    {
        if (!IsInside(position))
        {
            throw new ArgumentOutOfRangeException(nameof(position), position, $"Position is outside the {Width}x{Height} playfield.");
        }
    }

    /// <summary>
    /// With a width of 10, cell (3,2) is at index 23. This is only meaningful after EnsureInside.
    /// </summary>
    private int IndexOf(GridPosition position) => position.Y * Width + position.X;
}
