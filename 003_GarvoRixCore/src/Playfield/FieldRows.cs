/*
 * Converts a PlayfieldGrid to and from one string per row, row 0 first, using '#', '.' and 'L'.
 * From reads cells through Get. Apply writes through Set, so the grid's counts update and
 * CellChanged fires for each cell that actually changes. Apply validates every row and symbol
 * before it writes anything.
 */
namespace GarvoRix.Core.Playfield;

/// <summary>
/// Writing the playfield down as rows of symbols, one symbol per cell, and reading such rows back
/// onto it.
/// </summary>
public static class FieldRows
{
    public const char Revealed = '#';
    public const char Empty = '.';
    public const char Line = 'L';

    public static IReadOnlyList<string> From(PlayfieldGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        string[] rows = new string[grid.Height];
        // One buffer is reused for every row. Each new string copies it, so overwriting the buffer
        // does not change earlier rows.
        char[] symbols = new char[grid.Width];
        for (int y = 0; y < grid.Height; y++)
        {
            for (int x = 0; x < grid.Width; x++)
            {
                symbols[x] = Symbol(grid.Get(new GridPosition(x, y)));
            }
            rows[y] = new string(symbols);
        }
        return rows;
    }

    /// <summary>
    /// Sets every cell to what the rows say; the grid's counts follow as the cells change. Border
    /// cells must be revealed in the rows.
    /// </summary>
    public static void Apply(PlayfieldGrid grid, IReadOnlyList<string> rows)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(rows);

        // The shape is checked first, including null rows, so that the indexing below stays in
        // range.
        if (rows.Count != grid.Height || rows.Any(row => row == null || row.Length != grid.Width))
        {
            throw new ArgumentException($"The rows don't fit a {grid.Width}x{grid.Height} playfield.", nameof(rows));
        }
        // Whole or not at all: a stream that stopped at a bad row would leave a level half down.
        CellState[][] states = new CellState[grid.Height][];
        // The states are collected first, so an unknown symbol or a bad border throws before any
        // cell changes.
        for (int y = 0; y < grid.Height; y++)
        {
            CellState[] row = new CellState[grid.Width];
            for (int x = 0; x < grid.Width; x++)
            {
                GridPosition cell = new GridPosition(x, y);
                CellState state = State(rows[y][x]);
                // This is checked up front because Set itself throws on a border cell that is not
                // Revealed, and that would happen partway through the writes.
                if (grid.IsBorder(cell) && state != CellState.Revealed)
                {
                    throw new ArgumentException($"Border cell {cell} must be revealed.", nameof(rows));
                }
                row[x] = state;
            }
            states[y] = row;
        }
        // Only now is the grid touched. Set skips cells that already hold the new state, so only
        // real changes raise events.
        for (int y = 0; y < grid.Height; y++)
        {
            for (int x = 0; x < grid.Width; x++)
            {
                grid.Set(new GridPosition(x, y), states[y][x]);
            }
        }
    }

    /// <summary>
    /// Any state other than Revealed and Line, Empty included, is written as '.'.
    /// </summary>
    private static char Symbol(CellState state)
    {
        return state switch
        {
            CellState.Revealed => Revealed,
            CellState.Line => Line,
            _ => Empty,
        };
    }

    /// <summary>
    /// Any symbol other than the three throws. Apply reaches this before writing a single cell.
    /// </summary>
    private static CellState State(char symbol)
    {
        return symbol switch
        {
            Revealed => CellState.Revealed,
            Empty => CellState.Empty,
            Line => CellState.Line,
            _ => throw new ArgumentException($"Unknown field symbol '{symbol}'."),
        };
    }
}
