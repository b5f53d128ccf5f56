/*
 * Reports when the intro should hand over: when the clip stops playing, when its reported position
 * stalls, when it nears its reported end, or when it runs too long. Update must be called once per
 * frame with that frame's delta, since both the elapsed time and the stall time add up from those
 * deltas.
 */
namespace GarvoRix.Core.Presentation;

/// <summary>
/// Decides when the intro cutscene is over. It asks the engine where the clip stands rather than how
/// long has gone past on a clock of our own: a frame that overruns is never shown, so a clock whose
/// end arrives first would have the cutscene hand over while its last frame was still on screen.
/// </summary>
public sealed class IntroVideoWatch
{
    // Where the clip's reported length is measured off. Hardware decodes stop a frame or two short of
    // what the container claims, and the end belongs to the picture rather than to any one decoder.
    public const double EndToleranceSeconds = 0.05;

    /// <summary>
    /// If the reported position stays the same for this long while the clip is playing, playback is
    /// treated as stuck and the cutscene hands over.
    /// </summary>
    public const double StallSeconds = 2.0;

    // A backstop: once this far past the clip's length, something has gone wrong enough that playback
    // is left rather than waited on.
    public const double OverrunSeconds = 2.0;

    /// <summary>
    /// The clip's reported length in seconds. At zero or below, only a stop or a stall ends the
    /// watch.
    /// </summary>
    private readonly double _length;
    private double _elapsed;
    /// <summary>
    /// The last position that differed from the one before it, used to detect a stall.
    /// </summary>
    private double _lastPosition;
    private double _sinceMoved;

    public IntroVideoWatch(double length)
    {
        _length = length;
        // NaN never equals any position, so the first Update always counts as movement and starts
        // the stall time at zero.
        _lastPosition = double.NaN;
    }

    // True once the cutscene should hand over.
    public bool Update(double delta, double position, bool playing)
    {
        _elapsed += delta;
        // A clip that is no longer playing hands over at once, whatever its position.
        if (!playing)
        {
            return true;
        }
        if (position != _lastPosition)
        {
            _lastPosition = position;
            _sinceMoved = 0;
        }
        else
        {
            _sinceMoved += delta;
        }
        if (_sinceMoved >= StallSeconds)
        {
            return true;
        }
        // For a length of 10, this is true from position 9.95 on, or once 12 seconds have been fed
        // in through delta.
        return _length > 0 && (position >= _length - EndToleranceSeconds || _elapsed >= _length + OverrunSeconds);
    }
}
