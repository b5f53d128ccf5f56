/*
 * One wisp: a cell, the cell it came from, a diagonal heading and a speed. Like the player it turns
 * frame time into whole steps through a StepAccumulator, so it can be drawn between cells. Each step
 * bounces it off revealed ground (and off the line while Ward is on) by reflecting only the axis
 * that would enter it, and reports whether it touched the player's open line. A dormant wisp counts
 * its time down and stays where it is.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Wisps;

/// <summary>
/// A wisp drifting diagonally across the unrevealed playfield. It floats only on empty cells; if it
/// touches the line being drawn, the player loses a life.
/// </summary>
public sealed class Wisp
{
    private readonly StepAccumulator _accumulator;

    public Wisp(GridPosition position, WispHeading heading, double cellsPerSecond, double dormantSeconds = 0)
    {
        // The accumulator rejects a speed that is not a positive number.
        _accumulator = new StepAccumulator(cellsPerSecond);
        // A new wisp starts at the beginning of a step, so it is drawn on its own cell.
        _accumulator.Restore(0);
        Position = position;
        PreviousPosition = position;
        Heading = heading;
        CellsPerSecond = cellsPerSecond;
        DormantSecondsLeft = dormantSeconds;
    }

    /// <summary>Rebuilds a saved wisp, step progress included.</summary>
    internal Wisp(WispProgress progress)
        : this(progress.Position, progress.Heading, progress.CellsPerSecond, progress.DormantSecondsLeft)
    {
        PreviousPosition = progress.PreviousPosition;
        _accumulator.Restore(progress.StepProgress);
    }

    public GridPosition Position { get; private set; }

    /// <summary>The cell the last step left, which the display glides from.</summary>
    public GridPosition PreviousPosition { get; private set; }

    public WispHeading Heading { get; private set; }

    /// <summary>The wisp's own speed, before the swarm's multiplier.</summary>
    public double CellsPerSecond { get; }

    /// <summary>Seconds before a dormant wisp starts moving; 0 once it is awake.</summary>
    public double DormantSecondsLeft { get; private set; }

    public bool IsDormant => DormantSecondsLeft > 0;

    /// <summary>Where the wisp is on screen, gliding from its previous cell to its current one.</summary>
    public CellPoint DisplayPosition => CellPoint.Between(PreviousPosition, Position, _accumulator.Progress);

    public WispProgress CaptureProgress() => new(
        Position, PreviousPosition, Heading, CellsPerSecond, DormantSecondsLeft, _accumulator.Progress);

    /// <summary>How many whole steps this frame owes the wisp; a dormant wisp only counts down.</summary>
    internal int Advance(double deltaSeconds, double speedMultiplier)
    {
        if (IsDormant)
        {
            DormantSecondsLeft = Math.Max(DormantSecondsLeft - Math.Max(deltaSeconds, 0), 0);
            return 0;
        }
        _accumulator.CellsPerSecond = CellsPerSecond * speedMultiplier;
        return _accumulator.Advance(deltaSeconds, moving: true);
    }

    /// <summary>
    /// Takes one diagonal step. Revealed ground, the grid's edge and, while
    /// <paramref name="lineIsWall"/>, the line reflect the axis that would enter them; a corner
    /// met only diagonally reflects both. A line cell ahead or beside the step, when the line is not
    /// a wall, is a touch: the line is 4-connected, so a diagonal step could otherwise slip between
    /// two of its cells.
    /// </summary>
    /// <param name="revealedHit">The revealed cell the wisp bounced off, if any.</param>
    /// <param name="wardHit">Whether the wisp bounced off the line.</param>
    internal WispStepOutcome Step(PlayfieldGrid grid, bool lineIsWall, out GridPosition? revealedHit, out bool wardHit)
    {
        revealedHit = null;
        wardHit = false;
        PreviousPosition = Position;
        var (dx, dy) = (Heading.Dx, Heading.Dy);
        var across = Position.Offset(dx, 0);
        var along = Position.Offset(0, dy);
        var ahead = Position.Offset(dx, dy);

        if (!lineIsWall && (IsLine(grid, across) || IsLine(grid, along) || IsLine(grid, ahead)))
        {
            if (IsLine(grid, ahead))
            {
                Position = ahead;
            }
            return WispStepOutcome.TouchedLine;
        }

        var flipX = Blocks(grid, across, lineIsWall);
        var flipY = Blocks(grid, along, lineIsWall);
        if (flipX || flipY)
        {
            revealedHit = flipX && IsRevealed(grid, across) ? across
                : flipY && IsRevealed(grid, along) ? along
                : null;
            wardHit = (flipX && IsLine(grid, across)) || (flipY && IsLine(grid, along));
        }
        else if (Blocks(grid, ahead, lineIsWall))
        {
            // Only the corner is in the way: the wisp turns straight back.
            flipX = flipY = true;
            revealedHit = IsRevealed(grid, ahead) ? ahead : null;
            wardHit = IsLine(grid, ahead);
        }
        Heading = new WispHeading(flipX ? -dx : dx, flipY ? -dy : dy);

        var target = Position.Offset(Heading.Dx, Heading.Dy);
        if (!lineIsWall && IsLine(grid, target))
        {
            Position = target;
            return WispStepOutcome.TouchedLine;
        }
        if (Blocks(grid, target, lineIsWall))
        {
            return WispStepOutcome.Stayed;
        }
        Position = target;
        return WispStepOutcome.Moved;
    }

    private static bool IsLine(PlayfieldGrid grid, GridPosition cell) =>
        grid.IsInside(cell) && grid.Get(cell) == CellState.Line;

    private static bool IsRevealed(PlayfieldGrid grid, GridPosition cell) =>
        grid.IsInside(cell) && grid.Get(cell) == CellState.Revealed;

    private static bool Blocks(PlayfieldGrid grid, GridPosition cell, bool lineIsWall) =>
        !grid.IsInside(cell) || grid.Get(cell) switch
        {
            CellState.Empty => false,
            CellState.Line => lineIsWall,
            _ => true,
        };
}
