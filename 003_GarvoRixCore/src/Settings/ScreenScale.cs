/*
 * Works out how the 640x400 scene is scaled into a window for each ScreenScaling mode. Fitting
 * gives the fractional scale, and IsSharp uses it to choose between whole-pixel and stretched
 * drawing. CanvasSize turns that choice into the scene size to draw, and Next cycles through the
 * modes.
 */
namespace GarvoRix.Core.Settings;

/// <summary>The placement math of <see cref="ScreenScaling"/>: how far the scene scales up in a
/// window, whether it keeps whole pixels, and what scene size that leaves.</summary>
public static class ScreenScale
{
    /// <summary>Auto goes sharp when whole pixels use at least this share of the fit:
    /// 900 pixels of a 1000 keeps whole pixels; 700 lets Fill have it.</summary>
    public const double AutoSharpShare = 0.9;

    /// <summary>How many times the scene fits in the window — fractional when it stretches.</summary>
    public static double Fitting(Resolution window)
        => Math.Min((double)window.Width / Resolution.Base.Width,
            (double)window.Height / Resolution.Base.Height);

    /// <summary>Whether the image stays in whole-pixel steps: never when the window is smaller
    /// than the scene; otherwise always for Sharp, never for Fill, and for Auto when whole pixels
    /// use at least <see cref="AutoSharpShare"/> of the fit.</summary>
    public static bool IsSharp(ScreenScaling mode, Resolution window)
    {
        // Takes the smaller of the two ratios so the scene fits both ways: 1920x1080 gives min(3,
        // 2.7) = 2.7.
        var fitting = Fitting(window);
        if (fitting < 1) return false; // a window smaller than the scene: one stretch for both
        // For Auto at 2.7, whole pixels are 2 / 2.7 ≈ 0.74 of the fit, below 0.9, so it stretches.
        // At 1920x1200 the fit is exactly 3, so the window stays sharp.
        return mode switch
        {
            ScreenScaling.Sharp => true,
            ScreenScaling.Fill => false,
            _ => Math.Floor(fitting) / fitting >= AutoSharpShare,
        };
    }

    /// <summary>The scene size laid over this window: <see cref="Resolution.Base"/> when
    /// stretching, otherwise the window divided by the whole-pixel scale.</summary>
    public static Resolution CanvasSize(ScreenScaling mode, Resolution window)
    {
        if (!IsSharp(mode, window)) return Resolution.Base;
        var s = (int)Math.Floor(Fitting(window)); // whole pixels, at least one (Fitting >= 1)
        // A 1920x1080 window in Sharp mode has a scale of 2, giving a 960x540 scene. Integer
        // division drops any pixels left over.
        return new(window.Width / s, window.Height / s);
    }

    /// <summary>The mode this many steps along, wrapping either end.</summary>
    public static ScreenScaling Next(ScreenScaling mode, int step)
    {
        var count = Enum.GetValues<ScreenScaling>().Length;
        // Assumes the enum values run from 0 to count − 1 with no gaps. The double modulo wraps a
        // negative step around to the last mode.
        return (ScreenScaling)((((int)mode + step) % count + count) % count);
    }
}
