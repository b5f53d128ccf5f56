/*
 * The start of the game: from the intro to the main menu.
 */
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class StartTests
{
    [Fact]
    public void The_intro_hands_over_to_the_main_menu_on_enter()
    {
        using var game = new Game();
        game.Wait(0.5);
        Assert.IsType<IntroScreen>(game.Screen);

        game.Press(Key.Enter).Wait(0.5);

        Assert.IsType<MainMenuScreen>(game.Screen);
    }
}
