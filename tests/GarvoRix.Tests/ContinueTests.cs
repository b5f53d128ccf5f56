/*
 * Continuing a run: leaving it by the pause menu or closing the window keeps its save, Continue
 * Exploration on the menu picks it up in the same universe with the same score and lives, and a
 * new exploration drops it.
 */
using System.IO;
using GarvoRix.Core.Playfield;
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class ContinueTests
{
    [Fact]
    public void Continue_resumes_the_run_left_or_closed_and_a_new_exploration_drops_it()
    {
        string user;
        (int, long, int, double) where;
        using (var game = new Game())
        {
            user = game.User;
            game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape);
            // Universe 1 won and universe 2 begun, with something revealed in it.
            var wand = new Autopilot(game);
            wand.Play();
            game.Wait(3).Press(Key.Enter).Press(Key.Enter);
            // A small box off the top left corner: too little to win the universe.
            game.WaitForPicture().ToCorner().Go(new(8, 0), true).Go(new(8, 8), false).Go(new(0, 8), true);
            where = Where(game);

            // Return to main menu, then Continue Exploration (selected) and the explorer.
            game.Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Wait(0.5);
            Assert.IsType<MainMenuScreen>(game.Screen);
            game.Press(Key.Enter).Wait(0.5).Press(Key.Enter).Wait(0.5);
            Assert.Equal(where, Where(game));
            game.Close();
        }

        // The window closed on the run: the next start continues it.
        using (var game = new Game(user))
        {
            game.ToMenu().Press(Key.Enter).Wait(0.5).Press(Key.Enter).Wait(0.5);
            Assert.Equal(where, Where(game));

            // Back to the menu, then Start new Exploration, one above Continue, for the same
            // explorer.
            game.Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Wait(0.5);
            game.Press(Key.Up).Press(Key.Enter).Wait(0.5).Press(Key.Enter).Wait(0.5);
            Assert.False(File.Exists(Path.Combine(user, "saves-demo", "run-e1.json")));
            Assert.Equal((1, 0L, 3, 0.0), Where(game));
        }
    }

    /// <summary>The universe, score, lives and revealed share of the run on the screen.</summary>
    private static (int, long, int, double) Where(Game game)
    {
        var run = game.Run!;
        return (run.Universe.UniverseNumber, run.Score, run.Lives, run.Universe.RevealedPercent);
    }
}
