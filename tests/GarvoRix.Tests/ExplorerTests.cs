/*
 * Explorers: named through the name input, chosen for a run, removed with their confirmation, and
 * kept in the user folder from one start to the next.
 */
using System.IO;
using System.Linq;
using GarvoRix.Core.Explorers;
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class ExplorerTests
{
    [Fact]
    public void An_explorer_is_named_chosen_kept_and_removed()
    {
        string user;
        using (var game = new Game())
        {
            user = game.User;
            // On an empty roster New asks for a name at once, and an empty name is refused.
            game.ToMenu().Press(Key.Enter).Wait(0.3).Press(Key.Enter);
            Assert.IsType<MainMenuScreen>(game.Screen);

            // Letters, an accented one and a Backspace: the new explorer is chosen for a run.
            game.Type("Zoëy").Press(Key.Backspace).Press(Key.Enter);
            Assert.IsType<PlayfieldView>(game.Screen);
            game.Close();
        }
        Assert.Equal(["Zoë"], Names(user));

        using (var game = new Game(user))
        {
            // The saved run makes Continue the first choice, so New is one up. In the list, under
            // Zoë, New explorer asks for a name, and a taken one is refused.
            game.ToMenu().Press(Key.Up).Press(Key.Enter).Press(Key.Down).Press(Key.Enter).Wait(0.3)
                .Type("Zoë").Press(Key.Enter);
            Assert.IsType<MainMenuScreen>(game.Screen);

            // Back to the list, up to Zoë, Delete and Enter to confirm: she and her run are gone.
            game.Press(Key.Escape).Press(Key.Up).Press(Key.Delete).Press(Key.Enter);
        }
        Assert.Empty(Names(user));
        Assert.False(File.Exists(Path.Combine(user, "saves-demo", "run-e1.json")));
    }

    /// <summary>The names in the roster the game saved.</summary>
    private static string[] Names(string user) =>
        [.. ExplorerRoster.FromJson(File.ReadAllText(Path.Combine(user, "saves-demo", "explorers.json")))
            .Explorers.Select(explorer => explorer.Name)];
}
