/*
 * How wisps move on the field: bouncing off revealed ground one axis at a time, turning back from
 * a corner, bouncing off the warded line, sleeping while dormant, and where they are spawned.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Tests;

/// <summary>
/// Checks how wisps move, bounce, wake and spawn, on a 10 by 10 field built by Field and advanced a
/// quarter second at a time by Step. Each movement test gives its wisp 4 cells a second, so one
/// Step is one cell of movement. The spawning tests check that the spawner is repeatable for a seed
/// and places wisps inside the border.
/// </summary>
public class WispTests
{
    private static PlayfieldSimulation Field(params Wisp[] wisps)
    {
        var grid = new PlayfieldGrid(10, 10);
        // The player starts at (5, 0) on the top row, and the wisps move among the field's empty
        // cells.
        return new PlayfieldSimulation(grid, new(5, 0), new WispSwarm(grid, wisps), new RevealResolver(), 15);
    }

    /// <summary>One frame long enough for exactly one step at one cell a second.</summary>
    private static void Step(PlayfieldSimulation field) => field.Update(1.0 / 4, Direction.None);

    [Fact]
    public void A_wisp_bounces_off_revealed_cells_on_the_axis_that_meets_them()
    {
        // Moving to (0, 5) would reach the left border, so only X turns back while Y keeps going
        // down: the wisp ends at (2, 6), and the bounce reports that border cell and the heading
        // it had when it arrived.
        var wisp = new Wisp(new(1, 5), new(-1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        var bounces = new List<(GridPosition Cell, WispHeading Incoming)>();
        field.Wisps.BouncedOffRevealed += (_, cell, incoming) => bounces.Add((cell, incoming));

        Step(field);

        Assert.Equal(new WispHeading(1, 1), wisp.Heading);
        Assert.Equal(new GridPosition(2, 6), wisp.Position);
        Assert.Equal([(new GridPosition(0, 5), new WispHeading(-1, 1))], bounces);
    }

    [Fact]
    public void A_corner_met_only_diagonally_turns_the_wisp_straight_back()
    {
        // Neither (5, 4) nor (4, 5) is revealed, so only the diagonal cell (5, 5) blocks, and both
        // axes turn back.
        var wisp = new Wisp(new(4, 4), new(1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        field.Grid.Set(new(5, 5), CellState.Revealed);

        Step(field);

        Assert.Equal(new WispHeading(-1, -1), wisp.Heading);
        Assert.Equal(new GridPosition(3, 3), wisp.Position);
    }

    [Fact]
    public void A_wisp_with_nowhere_to_go_stays_put()
    {
        var wisp = new Wisp(new(4, 4), new(1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        // Both straight neighbours block, and so does every cell on the reversed path to (3, 3),
        // so the wisp has no cell left to step to.
        foreach (var cell in new GridPosition[] { new(5, 4), new(4, 5), new(3, 3), new(3, 4), new(4, 3) })
        {
            field.Grid.Set(cell, CellState.Revealed);
        }

        Step(field);

        Assert.Equal(new GridPosition(4, 4), wisp.Position);
    }

    [Fact]
    public void While_warded_the_line_is_a_wall_and_costs_no_life()
    {
        var wisp = new Wisp(new(4, 4), new(1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        // Line is the state of the trail being drawn; with Warded set it deflects the wisp on X,
        // like revealed ground, and raises WispWarded instead of LifeLost.
        field.Grid.Set(new(5, 4), CellState.Line);
        field.Warded = true;
        var lost = 0;
        var warded = new List<Wisp>();
        field.Player.LifeLost += _ => lost++;
        field.WispWarded += warded.Add;

        Step(field);

        Assert.Equal(new WispHeading(-1, 1), wisp.Heading);
        Assert.Equal([wisp], warded);
        Assert.Equal(0, lost);
    }

    [Fact]
    public void A_wisp_slipping_diagonally_between_two_line_cells_touches_the_line()
    {
        var wisp = new Wisp(new(4, 4), new(1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        var lost = 0;
        field.Player.LifeLost += _ => lost++;
        // Neither cell lies on the diagonal path, yet passing between them counts as touching the
        // line.
        field.Grid.Set(new(5, 4), CellState.Line);
        field.Grid.Set(new(4, 5), CellState.Line);

        Step(field);

        Assert.Equal(1, lost);
    }

    [Fact]
    public void A_dormant_wisp_waits_then_moves()
    {
        var wisp = new Wisp(new(4, 4), new(1, 1), cellsPerSecond: 4, dormantSeconds: 0.5);
        var field = Field(wisp);

        // After 0.25 s the 0.5 s of dormancy have not run out, so the wisp has not moved.
        Step(field);
        Assert.True(wisp.IsDormant);
        Assert.Equal(new GridPosition(4, 4), wisp.Position);

        // By 0.75 s the wisp is awake, but it has moved only one cell, to (5, 5).
        Step(field);
        Step(field);
        Assert.False(wisp.IsDormant);
        Assert.Equal(new GridPosition(5, 5), wisp.Position);
    }

    [Fact]
    public void The_swarm_speed_multiplier_slows_every_wisp()
    {
        var wisp = new Wisp(new(2, 2), new(1, 1), cellsPerSecond: 4);
        var field = Field(wisp);
        // Half of 4 cells a second is 2, so one quarter-second Step covers half a cell and the
        // wisp moves only on the second Step.
        field.Wisps.SpeedMultiplier = 0.5;

        Step(field);
        Assert.Equal(new GridPosition(2, 2), wisp.Position);
        Step(field);
        Assert.Equal(new GridPosition(3, 3), wisp.Position);
    }

    [Fact]
    public void Spawning_from_the_same_draws_gives_the_same_wisps_on_distinct_empty_cells()
    {
        WispProgress[] Spawn() => [.. new WispSpawner(new SeededRandomSource(3))
            .Spawn(new PlayfieldGrid(20, 12), 6, 10).Wisps.Select(wisp => wisp.CaptureProgress())];

        var first = Spawn();

        Assert.Equal(first, Spawn());
        Assert.Equal(6, first.Select(wisp => wisp.Position).Distinct().Count());
        // On a 20-wide field, columns 0 and 19 are the border, so every wisp stays in columns 1 to
        // 18.
        Assert.All(first, wisp => Assert.InRange(wisp.Position.X, 1, 18));
    }

    [Fact]
    public void A_rift_wisp_keeps_its_distance_and_sleeps_or_does_not_come_at_all()
    {
        var spawner = new WispSpawner(new SeededRandomSource(5));
        var grid = new PlayfieldGrid(30, 10);

        var wisp = spawner.SpawnAwayFrom(grid, new(1, 1), 4, minDistance: 20, dormantSeconds: 1);

        Assert.NotNull(wisp);
        // At least 20 columns from column 1 leaves only columns 21 and up on the 30-wide field.
        Assert.True(wisp.Position.X >= 21);
        Assert.True(wisp.IsDormant);
        // No cell on a 30-wide field is 40 columns away, so the spawner returns null instead of a
        // wisp.
        Assert.Null(spawner.SpawnAwayFrom(grid, new(1, 1), 4, minDistance: 40, dormantSeconds: 1));
    }

    [Fact]
    public void A_saved_wisp_that_does_not_fit_the_field_is_refused_and_the_swarm_kept()
    {
        var field = Field(new Wisp(new(2, 2), new(1, 1), 4));
        var onTheBorder = new WispProgress(new(0, 5), new(2, 2), new(1, 1), 4, 0, 0);

        // Column 0 is the border. The second restore puts the wisp inside the field but gives it
        // the straight heading (1, 0), and both are refused.
        Assert.Throws<ArgumentException>(() => field.Wisps.Restore([onTheBorder]));
        Assert.Throws<ArgumentException>(() => field.Wisps.Restore([onTheBorder with { Position = new(3, 3), Heading = new(1, 0) }]));
        // After both failed restores the swarm still holds its first wisp, at its place.
        Assert.Equal(new GridPosition(2, 2), field.Wisps.Wisps[0].Position);
    }
}
