/*
 * Tracks one universe's picture while it is painted in the background. Start resets readiness and
 * the wait clock, and Wait accumulates time until Painted is called. Failed spends a replacement
 * budget that only a different universe number refills. The screen calls Start on each attempt and
 * then calls Wait every frame until the picture is ready.
 */
namespace GarvoRix.Core.Run;

/// <summary>
/// A universe's picture may not be ready the instant its clock runs out: it is prepared in the background. While it is
/// not yet ready the playfield stays up, and a slow preparation gives the player a notice that asks them to wait.
/// When a finished picture turns out to be unusable, up to three replacement pictures are painted
/// before the universe gives up on showing one.
/// One instance belongs to one run; the screen keeps it between universes.
/// </summary>
public sealed class UniversePictureState
{
    public const int ReplacementPictures = 3;

    public const double NoticeDelaySeconds = 0.25;

    /// <summary>
    /// Null until the first Start, so the first universe always begins with zero failures.
    /// </summary>
    private int? _universe;
    public int Failures { get; private set; }

    /// <summary>Whether the picture is on screen; while it is not, the screen keeps the playfield running.</summary>
    public bool IsReady { get; private set; }

    /// <summary>How long the finished picture has had to wait, which picks between an overlay and a panel notice.</summary>
    public double WaitingSeconds { get; private set; }

    /// <summary>Whether the wait is long enough to deserve the rounded notice panel rather than a small overlay.</summary>
    public bool ShowsPaintingNotice => !IsReady && WaitingSeconds > NoticeDelaySeconds;

    /// <summary>
    /// Starts a universe's picture. The budget is spent once per universe rather than once per attempt, so a repeated
    /// attempt at the same universe keeps the failures counted so far. Returns whether this universe's picture was
    /// already underway, in which case its picture is simply restarted rather than replaced.
    /// </summary>
    public bool Start(int universe)
    {
        // Example: universe 4 fails twice, then a retry calls Start(4). This returns true and
        // Failures stays at 2. One more failure still paints a replacement, and the failure after
        // that gives up.
        var restarted = _universe == universe;
        _universe = universe;
        if (!restarted)
        {
            Failures = 0;
        }
        IsReady = false;
        WaitingSeconds = 0;
        return restarted;
    }

    public void Wait(double deltaSeconds)
    {
        if (!IsReady)
        {
            // Only the wait before Painted is counted; the painting notice shows once that wait
            // passes 0.25 seconds.
            WaitingSeconds += deltaSeconds;
        }
    }

    /// <summary>Records the moment the picture finished.</summary>
    public void Painted() => IsReady = true;

    /// <summary>Records a picture coming out unusable and says whether a replacement should be painted.</summary>
    public PictureFailureStep Failed()
    {
        Failures++;
        return Failures <= ReplacementPictures ? PictureFailureStep.PaintReplacement : PictureFailureStep.GiveUp;
    }

    /// <summary>
    /// The later universe, if any, whose own picture should already be painted while this one is still being played:
    /// once some universe has been prepared, the next one's can run underneath it rather than waiting for it.
    /// The final universe, if there is one, has nothing beyond it.
    /// </summary>
    public static int? PaintAheadFor(int universe, int? finalUniverse)
    {
        var next = universe + 1;
        // Example: with a final universe of 5, universe 4 paints universe 5 ahead and universe 5
        // gets null. With no final universe, the next number is always returned.
        return finalUniverse is { } last && next > last ? null : next;
    }
}
