/*
 * A run across universes: the score adds up, a one-stroke universe earns a life, every fifth
 * universe opens the rune choice, and a saved run resumes into the same state.
 */
using GarvoRix.Core.Editions;
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Tests;

/// <summary>
/// Drives runs through the Play helpers, which feed a run's Update a held direction or a whole
/// crossing of the field, and checks score, lives, universe number, rune state and resumed saves.
/// The save tests compare runs by their serialized snapshot JSON, so every field the serializer
/// writes must match for them to pass.
/// </summary>
public class RunTests
{
    [Fact]
    public void A_run_scores_each_universe_earns_lives_and_offers_a_rune_after_the_fifth()
    {
        var run = Play.Run(Play.Easy, Play.Draws(new(100, 40), 10));

        Play.CrossTheField(run.Update);
        var firstScore = run.Score;
        // Crossing the first universe in one stroke earns a life, which takes Lives to 4.
        Assert.True(run.LastUniverseInOneStroke);
        Assert.True(run.LastUniverseGainedLife);
        Assert.Equal(4, run.Lives);

        for (var universe = 2; universe <= 5; universe++)
        {
            run.ContinueToNextUniverse();
            Assert.Equal(universe, run.Universe.UniverseNumber);
            Play.CrossTheField(run.Update);
        }
        // After four more crossings, lives stand at 5, the cap, and the score is more than four
        // times the first universe's.
        Assert.Equal(5, run.Lives);
        Assert.True(run.Score > firstScore * 4);

        // Continuing after the fifth universe opens the rune choice rather than universe 6;
        // choosing offer 0 adds one rune and only then starts universe 6.
        run.ContinueToNextUniverse();
        Assert.Equal(RunState.ChoosingRune, run.State);
        Assert.NotEmpty(run.RuneOffers);
        run.ChooseRune(0);
        Assert.Single(run.Runes.Owned);
        Assert.Equal(6, run.Universe.UniverseNumber);
        Assert.Equal(RunState.InUniverse, run.State);
    }

    [Fact]
    public void An_autosaved_run_resumes_into_the_same_state_and_plays_on_alike()
    {
        var curve = GameEdition.Demo.Difficulty();
        var run = new ExplorationRun(curve, 1234, new RevealResolver());
        var store = new MemoryStore();
        using var autosave = new RunAutosave(store, run, "explorer");
        // Half a second down, then 0.4 right, leaves the run partway through a universe before
        // SaveNow writes it to the store under the same key that Load reads.
        Play.Hold(run.Update, Direction.Down, 0.5);
        Play.Hold(run.Update, Direction.Right, 0.4);
        autosave.SaveNow();

        var resumed = ExplorationRun.Resume(RunAutosave.Load(store, "explorer")!, curve, new RevealResolver());

        Assert.Equal(RunSnapshotSerializer.ToJson(run.ToSnapshot()), RunSnapshotSerializer.ToJson(resumed.ToSnapshot()));
        // The resumed universe waits for a move; from there both play the same frames.
        Play.Hold(run.Update, Direction.Right, 1);
        Play.Hold(resumed.Update, Direction.Right, 1);
        Assert.Equal(RunSnapshotSerializer.ToJson(run.ToSnapshot()), RunSnapshotSerializer.ToJson(resumed.ToSnapshot()));
    }

    [Fact]
    public void A_save_whose_universe_does_not_fit_restarts_that_universe()
    {
        var curve = GameEdition.Demo.Difficulty();
        var run = new ExplorationRun(curve, 99, new RevealResolver());
        Play.Hold(run.Update, Direction.Down, 0.3);
        var snapshot = run.ToSnapshot();
        // Every wisp is moved to 0,0 so the saved universe no longer fits; Resume then restarts
        // that universe, waiting for the first move with no lines drawn.
        var broken = snapshot with
        {
            InUniverse = snapshot.InUniverse! with
            {
                Wisps = [.. snapshot.InUniverse.Wisps.Select(wisp => wisp with { Position = new(0, 0) })],
            },
        };

        var resumed = ExplorationRun.Resume(broken, curve, new RevealResolver());

        Assert.Equal(UniverseState.WaitingForFirstMove, resumed.Universe.State);
        Assert.Equal(0, resumed.Universe.Simulation.Grid.LineCount);
    }
}
