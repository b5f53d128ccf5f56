/*
 * Moves the player one cell at a time and classifies each step by the state of the target cell. It
 * owns the Line being drawn, which it extends as the player crosses unrevealed ground. Position
 * and LastSafePosition differ only while the player is out on an open line; any step onto other
 * ground updates both. The caller must respond to the outcome, for example by forgetting the line
 * after LineClosed.
 */
using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Player;

/// <summary>
/// The player's position and current line. Each step steps onto a neighbouring
/// cell; stepping into an unrevealed cell extends the line, stepping back onto
/// the line is a hit, and stepping onto revealed ground closes the line.
/// </summary>
public sealed class PlayerMovement
{
    private readonly PlayfieldGrid _grid;

    public PlayerMovement(PlayfieldGrid grid, GridPosition start)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        PlaceAt(start);
    }

    public GridPosition Position { get; private set; }

    /// <summary>Where the player last stood on safe ground — respawn happens here.</summary>
    public GridPosition LastSafePosition { get; private set; }

    public Line Line { get; } = new();

    /// <summary>
    /// Steps one cell in <paramref name="direction"/>. <see cref="StepOutcome.Moved"/> and
    /// <see cref="StepOutcome.LineExtended"/> are not failures — free movement and the new line being
    /// drawn are the same hop, and how many of either happen in a second is the caller's business.
    /// </summary>
    public StepOutcome Step(Direction direction)
    {
        // The controller never asks for a step with no direction, because Advance returns no steps
        // when not moving.
        if (direction == Direction.None)
        {
            throw new ArgumentException("A step needs a direction.", nameof(direction));
        }

        (int dx, int dy) = direction.ToOffset();
        GridPosition target = Position.Offset(dx, dy);

        // Off the grid, nothing changes.
        if (!_grid.IsInside(target))
        {
            return StepOutcome.Blocked;
        }

        CellState state = _grid.Get(target);
        switch (state)
        {
            // The player isn't moved onto their own line; the caller decides what the hit costs.
            case CellState.Line:
                return StepOutcome.HitOwnLine;

            case CellState.Empty:
                // LastSafePosition stays on the ground the line left from, so a loss returns the
                // player there.
                Line.Extend(_grid, target);
                Position = target;
                return StepOutcome.LineExtended;
        }

        // Every other cell state counts as safe ground.
        Position = target;
        LastSafePosition = target;
        // Reaching ground with an open line reports LineClosed, but the line is not cleared here.
        return Line.IsOpen ? StepOutcome.LineClosed : StepOutcome.Moved;
    }

    /// <summary>Sets both the position and the safe cell — used when spawning, after a loss, and when restoring a saved run.</summary>
    public void PlaceAt(GridPosition cell)
    {
        if (!_grid.IsInside(cell) || _grid.Get(cell) != CellState.Revealed)
        {
            throw new ArgumentException($"The player can only be placed on a revealed cell, not {cell}.", nameof(cell));
        }

        Position = cell;
        LastSafePosition = cell;
    }

    /// <summary>
    /// Puts the player back where a saved run paused, line and all. The player may
    /// stand on a revealed cell or on the line's last cell.
    /// </summary>
    public void Restore(GridPosition position, GridPosition lastSafe, IReadOnlyList<GridPosition> line)
    {
        ArgumentNullException.ThrowIfNull(line);

        // A run saved mid-line has the player on the line's last cell, which is not a revealed
        // cell.
        bool onOpenLine = line.Count > 0 && line[^1] == position;
        if (!_grid.IsInside(position) || (_grid.Get(position) != CellState.Revealed && !onOpenLine))
        {
            throw new ArgumentException($"The player can't stand on {position}.", nameof(position));
        }

        Line.Restore(_grid, line);
        // PlaceAt requires lastSafe to be a revealed cell and sets both positions; Position is
        // then overwritten with the possibly mid-line cell.
        PlaceAt(lastSafe);
        Position = position;
    }
}
