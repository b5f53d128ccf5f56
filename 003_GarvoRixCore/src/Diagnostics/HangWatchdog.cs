/*
 * Turns per-frame beat times and periodic checks into hang and recovery signals. Beat and Check
 * share one lock, so they can be called from different threads, and both must use the same clock.
 * Once Hung is returned, Check stays quiet until a beat later than the start of the silence
 * arrives, then returns Recovered once.
 */
namespace GarvoRix.Core.Diagnostics;

/// <summary>What a check of the game's pulse found.</summary>
public enum HangSignal
{
    None,

    /// <summary>The pulse has been silent for the limit: the game has stopped answering.</summary>
    Hung,

    /// <summary>The pulse came back on its own.</summary>
    Recovered,
}

/// <summary>
/// Watches the game's own beat — the time at the end of every frame — and reports when it
/// has been silent for too long, and when it comes back. A long gap between two checks means
/// the computer slept; that restarts the wait instead of being reported.
///
/// The watchdog decides and nothing else: the caller sends the report, so this type needs
/// no device and no file.
/// </summary>
public sealed class HangWatchdog
{
    /// <summary>How long the game may go without a beat before that is a hang.</summary>
    public const double DefaultLimitSeconds = 10.0;

    /// <summary>With checks this far apart, the computer slept rather than hung.</summary>
    public const double DefaultSuspendGapSeconds = 5.0;

    private readonly object _gate = new();

    private double _lastBeat;
    private double? _lastCheck;
    /// <summary>
    /// Holds the last beat's time while a hang is open; null means no hang is being reported.
    /// </summary>
    private double? _hangSince;

    public HangWatchdog(
        double startSeconds,
        double limitSeconds = DefaultLimitSeconds,
        double suspendGapSeconds = DefaultSuspendGapSeconds)
    {
        _lastBeat = startSeconds;
        LimitSeconds = limitSeconds;
        SuspendGapSeconds = suspendGapSeconds;
    }

    public double LimitSeconds { get; }

    public double SuspendGapSeconds { get; }

    /// <summary>How long the game had gone silent: when the hang was reported, and again when it recovered.</summary>
    public double StalledSeconds { get; private set; }

    /// <summary>The game finished a beat.</summary>
    public void Beat(double now)
    {
        // Max ignores a beat time older than one already seen.
        lock (_gate) _lastBeat = Math.Max(_lastBeat, now);
    }

    public HangSignal Check(double now)
    {
        lock (_gate)
        {
            // The first check has no earlier check, so it can never count as a sleep.
            bool slept = _lastCheck is { } last && now - last > SuspendGapSeconds;
            _lastCheck = now;

            if (_hangSince is { } since)
            {
                if (_lastBeat > since)
                {
                    _hangSince = null;
                    // Example with limit 10: last beat at 100 and a check at 110 gives Hung with
                    // 10 s; a beat at 125 then makes the next check Recovered with 25 s.
                    StalledSeconds = _lastBeat - since;
                    return HangSignal.Recovered;
                }

                return HangSignal.None;
            }

            // Example: checks at 101 and 120 are 19 s apart, more than the 5 s gap, so the beat
            // moves to 120 and a hang then needs silence until 130.
            if (slept)
            {
                // The computer slept: the silence is counted again from this first check awake.
                _lastBeat = Math.Max(_lastBeat, now);
                return HangSignal.None;
            }

            if (now - _lastBeat >= LimitSeconds)
            {
                _hangSince = _lastBeat;
                StalledSeconds = now - _lastBeat;
                return HangSignal.Hung;
            }

            return HangSignal.None;
        }
    }
}
