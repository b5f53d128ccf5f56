/*
 * The start of the game: the settings written on a first start and read on the next, unreadable
 * saves reset with a notice on the menu, the refusal of a build without the demo tag, and the intro
 * handing over to the main menu, where the music starts.
 */
using System.IO;
using System.Linq;
using GarvoRix.Audio;
using GarvoRix.Core.Settings;
using GarvoRix.Screens;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class StartTests
{
    /// <summary>Puts <paramref name="text"/> in a slot of the demo's save folder before a start.</summary>
    internal static void Save(string user, string slot, string text)
    {
        Directory.CreateDirectory(Path.Combine(user, "saves-demo"));
        File.WriteAllText(Path.Combine(user, "saves-demo", slot + ".json"), text);
    }

    internal static string Saved(string user, string slot) =>
        File.ReadAllText(Path.Combine(user, "saves-demo", slot + ".json"));

    [Fact]
    public void A_first_start_writes_the_settings_and_the_next_start_reads_them()
    {
        string user;
        using (var first = new Game())
        {
            user = first.User;
            Assert.True(GameSettings.Read(Saved(user, "settings")).Value!.Fullscreen);
        }

        Save(user, "settings", new GameSettings(false, new Resolution(1280, 800), false).ToJson());
        using var second = new Game(user);

        Assert.Equal(DisplayServer.WindowMode.Windowed, DisplayServer.WindowGetMode());
        Assert.Equal(new Vector2I(1280, 800), EngineHost.Tree!.Root.Size);
    }

    [Theory]
    [InlineData("settings", "Options")]
    [InlineData("highscores", "HighScores")]
    public void An_unreadable_save_is_reset_and_its_notice_holds_the_menu_until_dismissed(string slot, string data)
    {
        var user = Directory.CreateTempSubdirectory("garvorix-").FullName;
        Save(user, slot, "{ not json");
        using var game = new Game(user);

        // Up then Enter would be Exit: the notice takes both, Enter dismissing it.
        game.ToMenu().Press(Key.Up).Press(Key.Enter);
        Assert.False(game.Quit);
        game.Press(Key.Up).Press(Key.Enter);

        Assert.Contains($"Saved data reset: {data}, slot '{slot}': not valid JSON", game.Lines);
        Assert.DoesNotContain(game.Lines, line => line.StartsWith("ERROR"));
        Assert.True(game.Quit);
        // Rewritten at its defaults or deleted, so the bad text is never read again.
        var path = Path.Combine(user, "saves-demo", slot + ".json");
        Assert.False(File.Exists(path) && Saved(user, slot).Contains("not json"));
    }

    [Fact]
    public void A_build_without_the_demo_tag_alerts_and_quits_with_1()
    {
        using var game = new Game(null, "pc");

        Assert.True(game.Quit);
        Assert.Equal(1, game.ExitCode);
        Assert.Contains(game.Lines, line => line.Contains("exported as the full game"));
        Assert.Null(game.Screen);
    }

    [Fact]
    public void The_intro_plays_its_clip_and_card_and_enter_hands_over_to_the_menu_and_its_music()
    {
        using var game = new Game();
        var clip = game.Screen!.Children.OfType<VideoStreamPlayer>().Single();
        var music = game.Root.Children.OfType<MusicPlayer>().Single().Children.OfType<AudioStreamPlayer>().First();
        Assert.NotNull(clip.Stream);

        game.Wait(0.5);
        Assert.IsType<IntroScreen>(game.Screen);
        // The clip is over and its last frame is held under the opening card.
        Assert.True(clip.Paused);
        Assert.Null(music.Stream);

        game.Press(Key.Enter).Wait(0.5);

        Assert.IsType<MainMenuScreen>(game.Screen);
        Assert.NotNull(music.Stream);
        Assert.DoesNotContain(game.Lines, line => line.StartsWith("ERROR"));
    }
}
