/*
 * The end of a run: the last life lost to the clock, or the demo's last universe won and its rune
 * chosen, ends it, the won run with its own sound; its score is filed, and the high-score table
 * opens after it. The table is also on the menu, and leaving it returns to the menu.
 */
using System.IO;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Editions;
using GarvoRix.Core.Run;
using GarvoRix.Core.Saving;
using GarvoRix.Screens;
using GarvoRix.Scripts.App;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class HighScoreTests
{
    [Fact]
    public void A_run_out_of_lives_files_its_score_and_opens_the_table_and_the_menu_shows_it_too()
    {
        using var game = new Game();
        game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape);
        // Universe 1 won for a score, then every life goes to the clock: a first move starts it,
        // Enter explores the universe again.
        new Autopilot(game).Play();
        game.Wait(3).Press(Key.Enter).Press(Key.Enter);
        var run = game.Run!;
        while (run.State != RunState.Lost)
        {
            game.Press(run.State == RunState.UniverseTimedOut ? Key.Enter : Key.Up).Wait(0.5);
        }

        Assert.False(game.Sounds(SoundEffect.RunWon));

        game.Press(Key.Enter).Wait(0.5);
        Assert.IsType<HighScoresScreen>(game.Screen);
        var saves = Path.Combine(game.User, "saves-demo");
        Assert.Contains($"\"Score\": {run.Score}", File.ReadAllText(Path.Combine(saves, "highscores.json")));
        Assert.Contains($"\"Score\": {run.Score}", File.ReadAllText(Path.Combine(saves, "progress-e1.json")));
        game.Press(Key.Enter).Wait(0.5);
        Assert.IsType<MainMenuScreen>(game.Screen);

        // High Scores, two below Start new Exploration (Continue is gone with the run).
        game.Press(Key.Down).Press(Key.Down).Press(Key.Enter).Wait(0.5);
        Assert.IsType<HighScoresScreen>(game.Screen);
        game.Press(Key.Escape).Wait(0.5);
        Assert.IsType<MainMenuScreen>(game.Screen);
    }

    [Fact]
    public void The_demos_last_universe_ends_the_run_after_its_rune_and_opens_the_table()
    {
        using var game = new Game();
        // An explorer whose run, left by the pause menu, becomes one standing at the demo's last
        // universe.
        game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape)
            .Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Wait(0.5);
        var last = GameEdition.Demo.FinalUniverse!.Value;
        File.WriteAllText(Path.Combine(game.User, "saves-demo", "run-e1.json"), StampedSaveStore.Stamp(
            RunSnapshotSerializer.ToJson(new RunSnapshot(RunSnapshot.CurrentVersion, 7, last, 3, 50000, [])),
            GameVersion.Number));

        // Continue Exploration and the explorer; the universe won, its receipt, then a rune.
        game.Press(Key.Enter).Wait(0.5).Press(Key.Enter).Wait(0.5);
        var run = game.Run!;
        new Autopilot(game).Play();
        game.Wait(3).Press(Key.Enter).Press(Key.Enter).Wait(0.5);
        Assert.Equal((last, RunState.ChoosingRune), (run.Universe.UniverseNumber, run.State));
        game.Press(Key.Enter).Wait(0.5);
        Assert.Equal((last, RunState.Completed), (run.Universe.UniverseNumber, run.State));
        Assert.True(game.Sounds(SoundEffect.RunWon));
        Assert.False(File.Exists(Path.Combine(game.User, "saves-demo", "run-e1.json")));

        game.Press(Key.Enter).Wait(0.5);
        Assert.IsType<HighScoresScreen>(game.Screen);
    }
}
