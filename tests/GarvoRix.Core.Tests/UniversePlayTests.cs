/*
 * Playing one universe as a run builds it: a closed line reveals the wisp-free side, a wisp on the
 * open line costs a life, reaching the target wins and the clock running out loses.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Tests;

/// <summary>
/// Each test builds universe 1 from scripted draws, which place the one wisp and start the player
/// on the top border at column 10, then plays it in sixtieths of a second. A line held down from
/// there closes against the bottom border and splits the field at column 10; the wisp, at column
/// 100, stays on the far side. The expected share is 100 × 10 × 86 / 13072 = 6.58 %, where 13072 is
/// the 152 × 86 playable interior. Against the 5 % target that is a win, so the first test raises
/// the target to 90 % to stay in play. Time starts only on the first move, which is why the timeout
/// test first holds Right for 0.1 s and then idles 1.5 s past its 1 s limit.
/// </summary>
public class UniversePlayTests
{
    [Fact]
    public void A_line_closed_from_border_to_border_reveals_the_side_without_the_wisp()
    {
        var session = Play.Universe(Play.Easy with { WinPercent = 90 }, Play.Draws(new(100, 40), 10));
        var grid = session.Simulation.Grid;

        Play.CrossTheField(session.Update);

        Assert.Equal(1, session.ClosedLines);
        Assert.Equal(CellState.Revealed, grid.Get(new(5, 40)));
        Assert.Equal(CellState.Revealed, grid.Get(new(10, 40)));
        Assert.Equal(CellState.Empty, grid.Get(new(11, 40)));
        Assert.Equal(100.0 * 10 * 86 / 13072, session.RevealedPercent, 6);
        Assert.Equal(UniverseState.Playing, session.State);
    }

    [Fact]
    public void A_wisp_reaching_the_open_line_costs_a_life_and_the_line()
    {
        var session = Play.Universe(Play.Easy, Play.Draws(new(13, 10), 10));
        var wisp = session.Simulation.Wisps.Wisps[0];
        // Heading up and left, the wisp reaches the column the line is drawn down.
        session.Simulation.Wisps.Restore([wisp.CaptureProgress() with { Heading = new(-1, -1) }]);

        Play.Hold(session.Update, Direction.Down, 1.4);
        Play.Hold(session.Update, Direction.None, 3);

        Assert.Equal(2, session.Lives);
        Assert.Equal(0, session.Simulation.Grid.LineCount);
        Assert.Equal(new GridPosition(10, 0), session.Simulation.Player.Position);
    }

    [Fact]
    public void Reaching_the_target_completes_the_universe_and_scores_it()
    {
        var run = Play.Run(Play.Easy, Play.Draws(new(100, 40), 10));
        var changes = new List<RunChangeKind>();
        run.Changed += change => changes.Add(change.Kind);

        Play.CrossTheField(run.Update);

        Assert.Equal(UniverseState.Won, run.Universe.State);
        Assert.Equal(RunState.UniverseComplete, run.State);
        Assert.Contains(RunChangeKind.UniverseCompleted, changes);
        Assert.True(run.Score > 0);
    }

    [Fact]
    public void The_clock_running_out_loses_a_life_and_offers_a_retry()
    {
        var run = Play.Run(Play.Easy with { TimeLimitSeconds = 1 }, Play.Draws(new(100, 40), 10));

        Play.Hold(run.Update, Direction.Right, 0.1);
        Play.Hold(run.Update, Direction.None, 1.5);

        Assert.Equal(UniverseState.LostOutOfTime, run.Universe.State);
        Assert.Equal(RunState.UniverseTimedOut, run.State);
        Assert.Equal(2, run.Lives);
        run.RetryUniverse();
        Assert.Equal(RunState.InUniverse, run.State);
    }

    [Fact]
    public void The_clock_waits_for_the_first_move()
    {
        var session = Play.Universe(Play.Easy with { TimeLimitSeconds = 1 }, Play.Draws(new(100, 40), 10));

        Play.Hold(session.Update, Direction.None, 2);

        Assert.Equal(UniverseState.WaitingForFirstMove, session.State);
        Assert.True(session.AwaitsFirstMove);
    }
}
