/*
 * The main menu: moving the selection past the disabled Continue, the How to Play cards taking the
 * keys until Escape closes them, the high scores and back, and Exit quitting with 0, all drawn
 * without an error.
 */
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class MenuTests
{
    [Fact]
    public void The_menu_opens_how_to_play_and_the_high_scores_and_exit_quits_with_0()
    {
        using var game = new Game();
        // Down skips the disabled Continue to How to Play; the cards then take Up, Up and Enter,
        // which on the menu would be Exit.
        game.ToMenu().Press(Key.Down).Press(Key.Enter).Press(Key.Up).Press(Key.Up).Press(Key.Enter);
        Assert.False(game.Quit);

        game.Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Wait(0.2);
        Assert.IsType<HighScoresScreen>(game.Screen);
        game.Press(Key.Escape).Wait(0.2);
        Assert.IsType<MainMenuScreen>(game.Screen);

        game.Press(Key.Up).Press(Key.Enter);
        Assert.True(game.Quit);
        Assert.Equal(0, game.ExitCode);
        Assert.DoesNotContain(game.Lines, line => line.StartsWith("ERROR"));
    }
}
