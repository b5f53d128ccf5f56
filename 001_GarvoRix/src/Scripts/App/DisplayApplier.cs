/*
 * Applies the settings' fullscreen flag or window size to the main window and sets the engine's
 * clear colour. Fullscreen and an already windowed window are handled at once. Leaving another
 * mode puts off sizing for a few frames, and a request counter lets the newest Apply cancel an
 * older sizing that is still waiting.
 */
using GarvoRix.Core.Settings;
using GarvoRix.Scripts.Hud;
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>Puts the player's display choice on the game window, in both builds.</summary>
public static class DisplayApplier
{
    /// <summary>The colour the game draws around its canvas when its window is bigger than the
    ///  canvas.</summary>
    private static readonly Color FrameFiller = UiColors.Board.WindowFiller;

    /// <summary>Sizes the window and centres it on the screen of the main window.</summary>
    public static void Apply(GameSettings settings)
    {
        RenderingServer.SetDefaultClearColor(FrameFiller);
        // Each later Apply increases this, so a sizing still waiting from an earlier call sees a
        // different number and gives up; a switch to fullscreen cancels it the same way.
        var request = ++_request;
        var windowed = new Vector2I(settings.WindowSize.Width, settings.WindowSize.Height);
        if (settings.Fullscreen)
        {
            DisplayServer.WindowSetMode(DisplayServer.WindowMode.Fullscreen);
            return;
        }

        // A window that is already windowed changes no mode, so it is sized at once.
        if (DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Windowed)
        {
            SizeAndCentre(windowed);
            return;
        }

        DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
        // Leaving another mode fires a resize that is processed several frames after the mode change
        // itself — so sizing here lets that later resize overwrite it. Wait until it has settled,
        // bounded by frames, and let a newer apply supersede this one.
        SizeWhenSettled(windowed, request);
    }

    private static int _request;

    private const int SettleFrames = 3;

    private static void SizeWhenSettled(Vector2I size, int request)
    {
        if (Engine.GetMainLoop() is not SceneTree tree)
        {
            SizeAndCentre(size);
            return;
        }

        // Each ProcessFrame counts down, 3 to 2, 2 to 1, then 1 to 0, so the window is sized on
        // the third frame.
        var framesLeft = SettleFrames;
        void Settled()
        {
            if (--framesLeft > 0)
            {
                return;
            }

            // Unsubscribed before sizing, so the handler checks and sizes only once.
            tree.ProcessFrame -= Settled;
            if (request == _request && DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Windowed)
            {
                SizeAndCentre(size);
            }
        }

        tree.ProcessFrame += Settled;
    }

    private static void SizeAndCentre(Vector2I size)
    {
        DisplayServer.WindowSetSize(size);
        var place = DisplayServer.ScreenGetPosition();
        var displaySize = DisplayServer.ScreenGetSize();
        // Centres within the screen's rectangle: a 1280x720 window on a 1920x1080 screen at the
        // origin lands at (320, 180).
        DisplayServer.WindowSetPosition(place + (displaySize - size) / 2);
    }

    /// <summary>The size of the display the window is presented on.</summary>
    public static Resolution ScreenSize()
    {
        var size = DisplayServer.ScreenGetSize();
        return new Resolution(size.X, size.Y);
    }
}
