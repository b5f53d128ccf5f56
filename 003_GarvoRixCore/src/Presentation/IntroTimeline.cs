/*
 * Lays out the opening card as a chain of start times built from its durations. Every visual value
 * is a pure function of elapsed seconds, mostly found by clamping time into a 0-to-1 progress and
 * shaping it with smoothstep or cubic easing. Each phase begins where the one before ends, so
 * changing a duration shifts everything after it. The constants at the end are compile-time
 * values, so their place below the properties that use them doesn't matter.
 */
namespace GarvoRix.Core.Presentation;

/// <summary>
/// The opening card's timing as pure functions of elapsed seconds: the video's fades, the wand's
/// entrance, sweep, hold and exit, the "Presents" letters, the title and the prompt.
///
/// Nothing here asks the engine anything; the screen reads these and turns them into alphas,
/// angles and volumes on the frame it draws.
/// </summary>
public static class IntroTimeline
{
    /// <summary>
    /// The video begins at the card's first frame.
    /// </summary>
    public const double VideoStart = 0;

    /// <summary>
    /// The video fades in over its first half second.
    /// </summary>
    public const double VideoFadeSeconds = 0.5;

    /// <summary>
    /// The sound falls to silence over the video's last this many seconds.
    /// </summary>
    public const double SoundFadeSeconds = 1.5;

    /// <summary>
    /// The fade over the video's final frame.
    /// </summary>
    public const double LastFrameFadeSeconds = 2;

    /// <summary>How long the wand takes to enter.</summary>
    public const double WandEnterSeconds = 1;

    /// <summary>How long the casting sweep runs.</summary>
    public const double SpellSeconds = 1.5;

    /// <summary>How long the tip is held before the wand leaves.</summary>
    public const double SummonSeconds = 1.5;

    /// <summary>How long the wand takes to leave.</summary>
    public const double WandExitSeconds = 0.8;

    /// <summary>The title's fade-in.</summary>
    public const double TitleFadeInSeconds = 1;

    /// <summary>
    /// How long the shimmer across "Presents" runs.
    /// </summary>
    public const double ShimmerSeconds = 0.6;

    /// <summary>The prompt's pulse period.</summary>
    public const double PromptPulseSeconds = 3;

    /// <summary>The prompt's minimum alpha.</summary>
    public const double PromptMinAlpha = 0.3;

    /// <summary>How long the prompt takes to appear.</summary>
    public const double PromptAppearSeconds = 0.6;

    /// <summary>The wand's lean once the tip is held.</summary>
    public const double WandLean = -Math.PI * 0.4;

    /// <summary>The sweep's maximum sway in radians.</summary>
    public const double SweepSway = Math.PI * 0.12;

    /// <summary>How long each letter takes to fade in.</summary>
    public const double LetterFadeSeconds = 0.15;

    /// <summary>
    /// With the current constants the chain runs: the wand enters at 2, the sweep at 3, the summon
    /// at 4.5, the wand exits at 6, Presents at 6.8, the fade-out at 9.5, the title at 10.3 and the
    /// prompt at 11.3 seconds.
    /// </summary>
    public static double WandEnterStart => WandEnterSeconds + 1;

    public static double SpellStart => WandEnterStart + WandEnterSeconds;

    public static double SummonStart => SpellStart + SpellSeconds;

    public static double WandExitStart => SummonStart + SummonSeconds;

    public static double PresentsStart => WandExitStart + WandExitSeconds;

    /// <summary>
    /// The fade-out waits for Presents to finish showing and then for the hold: 6.8 + 2.2 + 0.5.
    /// </summary>
    public static double FadeOutStart => PresentsStart + PresentsSeconds + HoldSeconds;

    public static double TitleStart => FadeOutStart + FadeOutSeconds;

    public static double PromptStart => TitleStart + TitleFadeInSeconds;

    /// <summary>The video's alpha as it fades in.</summary>
    public static double VideoAlpha(double position) => Progress(position, VideoStart, VideoFadeSeconds);

    /// <summary>
    /// The video's volume, smoothly faded to silence over its last <see cref="SoundFadeSeconds"/>;
    /// full when the length isn't known.
    /// </summary>
    public static double VideoVolume(double position, double length) =>
        length > 0 ? 1.0 - Smoothstep(Progress(position, length - SoundFadeSeconds, SoundFadeSeconds)) : 1.0;

    /// <summary>
    /// The video's final frame, faded out over <see cref="LastFrameFadeSeconds"/>.
    /// </summary>
    public static double LastFrameAlpha(double t) =>
        1.0 - Smoothstep(Progress(t, 0.0, LastFrameFadeSeconds));

    /// <summary>
    /// Whether the wand is on screen, from its entrance to the end of its exit.
    /// </summary>
    public static bool WandVisible(double t) =>
        t >= WandEnterStart && t < WandExitStart + WandExitSeconds;

    /// <summary>The wand's entrance, eased out.</summary>
    public static double WandEnter(double t) =>
        EaseOutCubic(Progress(t, WandEnterStart, WandEnterSeconds));

    /// <summary>The wand's exit, eased in.</summary>
    public static double WandExit(double t) =>
        EaseInCubic(Progress(t, WandExitStart, WandExitSeconds));

    /// <summary>
    /// The casting sweep's clock, linear from 0 to 1. Zero before the sweep starts.
    /// </summary>
    public static double Spell(double t) => Progress(t, SpellStart, SpellSeconds);

    /// <summary>
    /// Whether the sweep is being cast.
    /// </summary>
    public static bool IsCasting(double t) => t >= SpellStart && t < SummonStart;

    /// <summary>
    /// True from 4.5 up to 6 seconds, between the sweep's end and the wand's exit.
    /// </summary>
    public static bool IsSummoning(double t) => t >= SummonStart && t < WandExitStart;

    /// <summary>
    /// The held tip's clock, smoothstepped.
    /// </summary>
    public static double Summon(double t) => Smoothstep(Progress(t, SummonStart, SummonSeconds));

    /// <summary>
    /// The sweep's offset, as a fraction of the symbol cell's height: one full turn around a circle,
    /// starting and ending at rest.
    /// </summary>
    public static (double DX, double DY) SweepOffset(double t)
    {
        // The point (sin, cos - 1) traces a unit circle through the origin: it starts and ends at
        // (0, 0) and sits at (0, -2) halfway round, and smoothstep slows it at both ends.
        double theta = SweepTurn(t);
        return (Math.Sin(theta), Math.Cos(theta) - 1);
    }

    /// <summary>
    /// The wand's angle - swaying with the sweep while casting, then leaning as the tip is held.
    /// Radians, clockwise, as the drawing takes it.
    /// </summary>
    public static double WandAngle(double t)
    {
        // The sway is zero at both ends of the turn, since the sine of 0 and of a full turn is
        // zero, and zero before the sweep starts.
        double sweep = SweepSway * Math.Sin(SweepTurn(t));
        // The lean ramps in over half a second from SummonStart and then holds at full value,
        // since Progress stays at 1 afterwards.
        double summon = WandLean * Smoothstep(Progress(t, SummonStart, 0.5));
        return sweep + summon;
    }

    /// <summary>Where the sweep is, as an angle from zero to a full turn.</summary>
    private static double SweepTurn(double t) => Smoothstep(Spell(t)) * 2 * Math.PI;

    /// <summary>The shimmer's progress, or -1 outside it.</summary>
    public static double Shimmer(double t)
    {
        // Begins 0.3 seconds before Presents, so it runs from 6.5 to 7.1 seconds; -1 marks every
        // time outside it.
        double start = PresentsStart - 0.3;
        return t >= start && t < start + ShimmerSeconds ? Progress(t, start, ShimmerSeconds) : -1;
    }

    /// <summary>The wordmark's alpha - faded in from the summon, and out at the fade-out.</summary>
    public static double Alpha(double t)
    {
        // Fades in over 1.5 seconds from 4.5 and out linearly over 0.8 seconds from 9.5; taking
        // the lower value lets whichever fade is lower decide.
        double fadeIn = Smoothstep(Progress(t, SummonStart, 1.5));
        double fadeOut = 1.0 - Progress(t, FadeOutStart, FadeOutSeconds);
        return Math.Min(fadeIn, fadeOut);
    }

    /// <summary>
    /// The title's fade-in.
    /// </summary>
    public static double TitleAlpha(double t) =>
        Progress(t, TitleStart, TitleFadeInSeconds);

    /// <summary>
    /// The prompt's alpha: nothing before it starts, then a pulse between <see cref="PromptMinAlpha"/>
    /// and full, ramped in over <see cref="PromptAppearSeconds"/>.
    /// </summary>
    public static double PromptAlpha(double t)
    {
        if (t < PromptStart)
            return 0;

        // Cos starts at 1, so the pulse opens at full strength and dips to 0.3 halfway through
        // each 3-second period; 0.7 is the span from the minimum up to full.
        double phase = (t - PromptStart) / PromptPulseSeconds;
        double pulse = PromptMinAlpha + (0.7 * (0.5 + (0.5 * Math.Cos(phase * 2 * Math.PI))));
        // Multiplying by this ramp brings the pulse in from zero over 0.6 seconds instead of
        // jumping straight to full.
        double appear = Progress(t, PromptStart, PromptAppearSeconds);
        return appear * pulse;
    }

    /// <summary>
    /// One letter of "Presents": the letters start staggered so the last one finishes its
    /// <see cref="LetterFadeSeconds"/> fade as the card's time runs out, each also held to the
    /// wordmark's <see cref="Alpha"/>.
    /// </summary>
    public static double LetterAlpha(double t, int index, int letterCount)
    {
        // A single letter is allowed: the Math.Max below keeps the divisor at 1, so that letter
        // starts at PresentsStart.
        ArgumentOutOfRangeException.ThrowIfLessThan(letterCount, 1);
        // Example for 8 letters: the spacing is (2.2 - 0.15) / 7, about 0.293 seconds, so the last
        // letter starts at 8.85 and finishes at 9.0, where PresentsSeconds ends.
        double start = PresentsStart + (index * (PresentsSeconds - LetterFadeSeconds) / Math.Max(1, letterCount - 1));
        // The letter's own fade is clamped to 0 through 1, then scaled by the wordmark alpha so
        // the letters also fade out with it.
        return Math.Clamp((t - start) / LetterFadeSeconds, 0, 1) * Alpha(t);
    }

    /// <summary>The hold after "Presents", and then the fade it goes out on.</summary>
    public const double HoldSeconds = 0.5;
    /// <summary>
    /// Gives the fade-out its 9.5 to 10.3 second span, which also sets when the title starts.
    /// </summary>
    public const double FadeOutSeconds = 0.8;

    /// <summary>How long "Presents" shows.</summary>
    public const double PresentsSeconds = 2.2;

    /// <summary>How far through a span of <paramref name="duration"/> seconds from <paramref name="start"/> the time is, clamped to <c>[0, 1]</c>.</summary>
    static double Progress(double t, double start, double duration) =>
        Math.Clamp((t - start) / duration, 0, 1);

    /// <summary>
    /// 3x² - 2x³ is flat at 0 and 1; callers only pass Progress output, which already lies within
    /// [0, 1].
    /// </summary>
    static double Smoothstep(double x) => x * x * (3 - (2 * x));

    /// <summary>
    /// Starts fast and settles: at the midpoint it is already 0.875.
    /// </summary>
    static double EaseOutCubic(double x) => 1 - Math.Pow(1 - x, 3);

    /// <summary>
    /// Starts slow and speeds up: at the midpoint it is only 0.125.
    /// </summary>
    static double EaseInCubic(double x) => x * x * x;
}
