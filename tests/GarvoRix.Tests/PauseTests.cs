/*
 * The pause menu over a run: Escape opens it and pauses the tree; it resumes, shows How to Play,
 * switches music and sounds, and abandons the run to the main menu with the run saved.
 */
using System.IO;
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class PauseTests
{
    [Fact]
    public void Escape_pauses_the_run_and_its_menu_resumes_toggles_sound_and_abandons_to_the_menu()
    {
        using var game = new Game();
        game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape).Wait(1);
        var tree = game.Root.GetTree();
        var settings = Path.Combine(game.User, "saves-demo", "settings.json");

        game.Press(Key.Escape);
        Assert.True(tree.Paused);
        game.Press(Key.Enter);
        Assert.False(tree.Paused);

        // How to Play (the third row) takes Escape for its cards, so the pause stays open.
        game.Press(Key.Escape).Press(Key.Down).Press(Key.Down).Press(Key.Enter).Press(Key.Escape);
        Assert.True(tree.Paused);
        // Music and Sounds, the two rows below it, switch off.
        game.Press(Key.Down).Press(Key.Enter).Press(Key.Down).Press(Key.Right);
        Assert.Contains("\"MusicMuted\": true", File.ReadAllText(settings));
        Assert.Contains("\"SfxMuted\": true", File.ReadAllText(settings));

        // Return to main menu, the second row.
        game.Press(Key.Up).Press(Key.Up).Press(Key.Up).Press(Key.Enter).Wait(0.5);
        Assert.IsType<MainMenuScreen>(game.Screen);
        Assert.False(tree.Paused);
        Assert.True(File.Exists(Path.Combine(game.User, "saves-demo", "run-e1.json")));
    }
}
