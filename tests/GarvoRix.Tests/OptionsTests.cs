/*
 * The options panel from the menu: the rows that take effect at once are saved and come back on
 * the next start, and a display change is kept, reverted, or reverted by its own timeout.
 */
using System.Linq;
using GarvoRix.Audio;
using GarvoRix.Core.Settings;
using GarvoRix.Rendering;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class OptionsTests
{
    /// <summary>From the intro into the options panel: Options is three Downs from the first item.</summary>
    private static Game OpenOptions(Game game) =>
        game.ToMenu().Press(Key.Down).Press(Key.Down).Press(Key.Down).Press(Key.Enter);

    [Fact]
    public void Scaling_frame_rate_and_mutes_are_saved_and_reload_on_the_next_start()
    {
        string user;
        using (var game = new Game())
        {
            user = game.User;
            OpenOptions(game).Press(Key.Down).Press(Key.Down).Press(Key.Right)
                .Press(Key.Down).Press(Key.Right).Press(Key.Down).Press(Key.Right)
                .Press(Key.Down).Press(Key.Right).Press(Key.Escape);
        }

        var saved = GameSettings.Read(StartTests.Saved(user, "settings")).Value!;
        Assert.Equal((60, true, true), (saved.FrameRate, saved.MusicMuted, saved.SfxMuted));
        Assert.NotEqual(ScreenScaling.Auto, saved.Scaling);

        using var next = new Game(user);
        Assert.Equal(saved.Scaling, next.Root.Children.OfType<ScreenScaler>().Single().Mode);
        Assert.True(next.Root.Children.OfType<SfxPlayer>().Single().IsMuted);
    }

    [Fact]
    public void Scaling_stretches_the_640x400_canvas_over_the_window_or_keeps_whole_pixels()
    {
        using var game = new Game();
        // The default 1920x1080: Auto stretches the canvas and widens it to the window's shape.
        OpenOptions(game);
        Assert.Equal(new Vector2(711, 400), game.Root.GetTree().Root.GetVisibleRect().Size.Round());

        // Scaling, two rows down, goes from Auto to Sharp: 1920x1080 at a whole-pixel scale of 2.
        game.Press(Key.Down).Press(Key.Down).Press(Key.Right);
        Assert.Equal(new Vector2(960, 540), game.Root.GetTree().Root.GetVisibleRect().Size.Round());
    }

    [Theory]
    [InlineData("keep", false)]
    [InlineData("revert", true)]
    [InlineData("timeout", true)]
    public void A_display_change_asks_to_be_kept(string answer, bool fullscreenAfter)
    {
        using var game = new Game();
        // Display: Right makes it Windowed, Enter applies it and opens the prompt.
        OpenOptions(game).Press(Key.Right).Press(Key.Enter);
        Assert.Equal(DisplayServer.WindowMode.Windowed, DisplayServer.WindowGetMode());

        _ = answer switch
        {
            "keep" => game.Press(Key.Enter),
            "revert" => game.Press(Key.Right).Press(Key.Enter),
            _ => game.Wait(DisplayChangeConfirmation.TimeoutSeconds + 0.1),
        };

        Assert.Equal(fullscreenAfter, DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen);
        Assert.Equal(fullscreenAfter, GameSettings.Read(StartTests.Saved(game.User, "settings")).Value!.Fullscreen);
        Assert.DoesNotContain(game.Lines, line => line.StartsWith("ERROR"));
    }
}
