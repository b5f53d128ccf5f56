/*
 * Maps the time since an area closed to the reveal's progress and to whether the run may continue.
 * Both read the same 1.5-second span.
 */
namespace GarvoRix.Core.Presentation;

/// <summary>
/// The brief window between an area closing and the run moving on, during which the tile transition
/// plays. Once it has run, the player may continue.
/// </summary>
public static class RevealTimeline
{
    public const double Seconds = 1.5;

    public static bool CanContinue(double t)
    {
        // This becomes true from exactly 1.5 seconds on.
        return !(t < Seconds);
    }

    /// <summary>The reveal's progress from 0 to 1, eased in and out.</summary>
    public static double Progress(double t)
    {
        double raw = Math.Clamp(t / Seconds, 0.0, 1.0);
        // This is a smoothstep. A time of 0.375 s gives raw 0.25 and progress 0.156, while 0.75 s
        // gives 0.5.
        return raw * raw * (3.0 - 2.0 * raw);
    }
}
