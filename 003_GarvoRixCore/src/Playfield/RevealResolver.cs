/*
 * Turns the field after a line has closed into revealed land. Resolve first converts every line
 * cell to Revealed. It then flood-fills Empty cells outward from the wisps in four directions and
 * reveals every inner Empty cell the fill did not reach. RevealWispFreeAreas runs only the last
 * two steps. Every write goes through PlayfieldGrid.Set, so the counts and CellChanged stay
 * current. The result lists the cells in the order they were revealed, together with the grid's
 * percentage afterwards.
 */
namespace GarvoRix.Core.Playfield;

public sealed record RevealResult(
    IReadOnlyList<GridPosition> NewlyRevealed,
    double RevealedPercent)
{
    public int NewlyRevealedCount => NewlyRevealed.Count;
}

/// <summary>
/// Stateless: given the grid after a line has closed, turns the line into revealed land and
/// reveals every empty area no wisp can reach, returning the cells it revealed.
/// </summary>
public sealed class RevealResolver
{
    /// <summary>
    /// There are no diagonal steps, so areas that touch only at a corner are separate for the fill.
    /// </summary>
    private static readonly (int Dx, int Dy)[] Directions = [(1, 0), (-1, 0), (0, 1), (0, -1)];

    public RevealResult Resolve(PlayfieldGrid grid, IEnumerable<GridPosition> wispPositions)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(wispPositions);

        var newlyRevealed = new List<GridPosition>();

        // The line itself becomes revealed land first, so it walls off the areas the flood fills.
        ConvertLineToRevealed(grid, newlyRevealed);

        bool[] reached = FloodFillFromWisps(grid, wispPositions);
        RevealUnreachedEmptyCells(grid, reached, newlyRevealed);

        // The percentage is read only after all the writes.
        return new RevealResult(newlyRevealed, grid.RevealedPercent);
    }

    /// <summary>
    /// Like <see cref="Resolve"/>, but leaves any line cells as they are: flooding from every wisp
    /// across the whole grid, every empty cell it misses is revealed.
    /// </summary>
    public RevealResult RevealWispFreeAreas(PlayfieldGrid grid, IEnumerable<GridPosition> wispPositions)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(wispPositions);

        var newlyRevealed = new List<GridPosition>();
        // Line cells stay Line here. Since the fill only enters Empty cells, they still wall areas
        // off.
        bool[] reached = FloodFillFromWisps(grid, wispPositions);
        RevealUnreachedEmptyCells(grid, reached, newlyRevealed);
        return new RevealResult(newlyRevealed, grid.RevealedPercent);
    }

    private static void ConvertLineToRevealed(PlayfieldGrid grid, List<GridPosition> newlyRevealed)
    {
        // With no line cells on the field, the full-grid scan below is skipped.
        if (grid.LineCount == 0)
        {
            return;
        }

        // The border is skipped because its cells are always Revealed.
        for (int y = 1; y < grid.Height - 1; y++)
        {
            for (int x = 1; x < grid.Width - 1; x++)
            {
                GridPosition position = new(x, y);
                if (grid.Get(position) == CellState.Line)
                {
                    grid.Set(position, CellState.Revealed);
                    // Line cells are listed first, row by row, ahead of the areas revealed later.
                    newlyRevealed.Add(position);
                }
            }
        }
    }

    private static bool[] FloodFillFromWisps(PlayfieldGrid grid, IEnumerable<GridPosition> wispPositions)
    {
        // This holds one flag per cell, indexed row-major the same way as the grid.
        bool[] reached = new bool[grid.Width * grid.Height];
        Stack<GridPosition> stack = new();

        // A wisp outside the field or on a non-Empty cell starts no fill. Repeated wisp positions
        // are harmless because reached cells are skipped.
        foreach (GridPosition wisp in wispPositions)
        {
            TryVisit(grid, wisp, reached, stack);
        }

        // An explicit stack keeps a large area from deepening the call stack.
        while (stack.Count > 0)
        {
            GridPosition current = stack.Pop();
            foreach ((int dx, int dy) in Directions)
            {
                TryVisit(grid, current.Offset(dx, dy), reached, stack);
            }
        }

        return reached;
    }

    private static void TryVisit(PlayfieldGrid grid, GridPosition position, bool[] reached, Stack<GridPosition> stack)
    {
        if (!grid.IsInside(position))
        {
            return;
        }

        int index = position.Y * grid.Width + position.X;
        // Cells are marked when they are pushed, so each one enters the stack at most once. The
        // fill stops at any cell that is not Empty.
        if (reached[index] || grid.Get(position) != CellState.Empty)
        {
            return;
        }

        reached[index] = true;
        stack.Push(position);
    }

    private static void RevealUnreachedEmptyCells(PlayfieldGrid grid, bool[] reached, List<GridPosition> newlyRevealed)
    {
        for (int y = 1; y < grid.Height - 1; y++)
        {
            for (int x = 1; x < grid.Width - 1; x++)
            {
                GridPosition position = new(x, y);
                int index = y * grid.Width + x;
                // If there are no wisps at all, every inner Empty cell is revealed. A walled
                // pocket with no wisp inside it is revealed whole.
                if (!reached[index] && grid.Get(position) == CellState.Empty)
                {
                    grid.Set(position, CellState.Revealed);
                    newlyRevealed.Add(position);
                }
            }
        }
    }
}
