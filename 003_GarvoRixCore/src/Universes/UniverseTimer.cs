/*
 * Keeps a round's clock: Start and Stop gate Tick, each Tick spends the hold first and counts the
 * rest against the limit, and AddSeconds and Restore set the remaining time directly, which never
 * drops below zero.
 */
namespace GarvoRix.Core.Universes;

/// <summary>Counts down a universe's time limit, after an optional hold that passes first
/// without costing any of it.</summary>
public sealed class UniverseTimer
{
    /// <summary>
    /// IsRunningOut turns on once the shown seconds are at or below this, and only while the clock
    /// runs.
    /// </summary>
    public const int RunningOutSeconds = 10;

    /// <param name="holdSeconds">running time that passes before the limit starts counting down</param>
    public UniverseTimer(int limitSeconds, double holdSeconds = 0)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(limitSeconds, 1);
        ArgumentOutOfRangeException.ThrowIfNegative(holdSeconds);
        LimitSeconds = limitSeconds;
        RemainingSeconds = limitSeconds;
        HoldSeconds = holdSeconds;
    }

    /// <summary>Time that still passes without counting against the limit - each tick spends this
    /// first, before it touches <see cref="RemainingSeconds"/>.</summary>
    public double HoldSeconds { get; private set; }

    /// <summary>True while <see cref="HoldSeconds"/> hasn't run out yet.</summary>
    public bool IsHeld => HoldSeconds > 0;

    public int LimitSeconds { get; }
    public double RemainingSeconds { get; private set; }
    public bool IsRunning { get; private set; }
    public bool IsExpired => RemainingSeconds <= 0;

    /// <summary>Whole seconds for the on-screen block timer - ceiling, so it
    /// only ever shows 0 once the time has actually run out.</summary>
    public int DisplaySeconds => (int)Math.Ceiling(Math.Max(RemainingSeconds, 0.0));

    public bool IsRunningOut => IsRunning && DisplaySeconds <= RunningOutSeconds;

    public void Start() => IsRunning = true;
    public void Stop() => IsRunning = false;

    /// <summary>
    /// Negative amounts are allowed and clamp at zero, which leaves the timer expired.
    /// </summary>
    public void AddSeconds(double seconds)
    {
        RemainingSeconds = Math.Max(RemainingSeconds + seconds, 0);
    }

    /// <summary>
    /// Refuses a save with no time left, a NaN, or a negative hold; running decides whether Tick
    /// counts at all after the restore.
    /// </summary>
    public void Restore(double remainingSeconds, double holdSeconds, bool running)
    {
        if (remainingSeconds <= 0 || double.IsNaN(remainingSeconds) || holdSeconds < 0 || double.IsNaN(holdSeconds))
        {
            throw new ArgumentOutOfRangeException(nameof(remainingSeconds),
                "A saved clock needs time left and no negative hold.");
        }
        RemainingSeconds = remainingSeconds;
        HoldSeconds = holdSeconds;
        IsRunning = running;
    }

    /// <param name="deltaSeconds">real time that passed</param>
    public void Tick(double deltaSeconds)
    {
        // Stopped clocks, expired ones and zero or negative ticks change nothing, so Tick only
        // ever lowers the hold and the remaining time.
        if (!IsRunning || IsExpired || deltaSeconds <= 0)
        {
            return;
        }
        // the hold (see HoldSeconds) is spent first; only what's left over counts against the limit
        var held = Math.Min(HoldSeconds, deltaSeconds);
        HoldSeconds -= held;
        RemainingSeconds = Math.Max(RemainingSeconds - (deltaSeconds - held), 0);
    }
}
