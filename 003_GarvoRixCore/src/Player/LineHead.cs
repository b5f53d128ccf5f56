/*
 * Works out how far the player has cut into the line cell they are stepping onto, so the
 * unfinished stretch can be drawn as a partial square. Find gets the entry direction from the
 * player's previous and current cells, then uses the interpolated display position to measure how
 * far the step has got. Piece turns that fraction into a rectangle anchored at the edge the step
 * came in from. For example, a Left step at Fill 0.3 covers (0.7, 0, 0.3, 1), the right-hand strip
 * of the cell.
 */
using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Player;

/// <summary>
/// The stretch of line that's still on its way to being a wall: the cell the
/// player is crossing and how far into it they are. Cells behind it are line
/// done and dusted; a <see cref="Direction.None"/> head isn't entering any
/// cell, and the others fill their target cell's big square from that edge.
/// </summary>
public sealed record LineHead(GridPosition Cell, Direction Entering, double Progress)
{
    /// <summary>How much of the cell has been crossed, however long a step was.</summary>
    public double Fill => Math.Clamp(Progress, 0.0, 1.0);

    /// <summary>The part of this cell's big square covered so far: X, Y, width, height, in cells, from its top-left corner.</summary>
    public (double X, double Y, double Width, double Height) Piece => Entering switch
    {
        Direction.Right => (0, 0, Fill, 1),
        Direction.Left => (1 - Fill, 0, Fill, 1),
        Direction.Down => (0, 0, 1, Fill),
        Direction.Up => (0, 1 - Fill, 1, Fill),
        _ => (0, 0, 0, 0)
    };

    /// <summary>
    /// The line cell the player is stepping into and how far the step has got.
    /// Null if there's nothing to cut: the player is respawning, standing still,
    /// not on a line cell, or the step is already complete.
    /// </summary>
    public static LineHead? Find(PlayerController player, PlayfieldGrid grid)
    {
        ArgumentNullException.ThrowIfNull(player);
        ArgumentNullException.ThrowIfNull(grid);

        GridPosition head = player.Position;
        GridPosition tail = player.PreviousPosition;
        // There is something to cut only if the player has just moved onto a Line cell and is not
        // waiting to respawn.
        if (head == tail || player.IsRespawning || grid.Get(head) != CellState.Line)
        {
            return null;
        }

        Direction entering = (head.X - tail.X, head.Y - tail.Y) switch
        {
            (1, 0) => Direction.Right,
            (-1, 0) => Direction.Left,
            (0, -1) => Direction.Up,
            (0, 1) => Direction.Down,
            _ => Direction.None
        };
        // Cells that are not orthogonal neighbours, such as a restored previous cell far from the
        // current one, give no direction and no head.
        if (entering == Direction.None)
        {
            return null;
        }

        CellPoint drawn = player.DisplayPosition;
        // Head and tail are neighbours, so the distance from the tail along the step is the
        // fraction crossed. For example, display (3.4, 5) from tail (3, 5) gives 0.4. At 1.0 the
        // cell is fully crossed and no head is returned.
        double progress = Math.Abs(drawn.X - tail.X) + Math.Abs(drawn.Y - tail.Y);
        return progress < 1.0 ? new LineHead(head, entering, progress) : null;
    }
}
