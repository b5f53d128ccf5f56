/*
 * Turns the player's chosen frame rate into the engine limit. Outside play this is a fixed idle
 * rate; in play it is the chosen rate, or no limit when the chosen rate already meets the
 * screen's.
 */
namespace GarvoRix.Core.Settings;

/// <summary>The frame rate limit handed to the engine.</summary>
public static class FrameRateCap
{
    /// <summary>How far below the screen's refresh rate a chosen rate still counts as reaching it.</summary>
    public const double Tolerance = 1.0;

    /// <summary>The limit outside play.</summary>
    public const int IdleFps = 15;

    /// <summary><see cref="IdleFps"/> outside play, else as <see cref="EngineMaxFps(int, double)"/>.</summary>
    public static int EngineMaxFps(bool inPlay, int chosenFps, double screenRefreshRate)
        => inPlay ? EngineMaxFps(chosenFps, screenRefreshRate) : IdleFps;

    /// <summary>
    /// 0 - no engine limit - when <paramref name="chosenFps"/> reaches the screen's refresh rate
    /// (within <see cref="Tolerance"/>); the chosen rate otherwise, or when the refresh rate is unknown.
    /// </summary>
    public static int EngineMaxFps(int chosenFps, double screenRefreshRate)
    {
        // Zero, negative and NaN refresh rates all count as unknown.
        if (screenRefreshRate <= 0 || double.IsNaN(screenRefreshRate))
            return chosenFps;

        // At 60 Hz, a chosen 59 or more gives 0 and 58 stays 58. At 59.94 Hz, 59 already counts as
        // reaching it.
        return chosenFps >= screenRefreshRate - Tolerance ? 0 : chosenFps;
    }
}
