/*
 * Books spawn attempts in time and answers, once per frame, whether an attempt is due and
 * succeeds. Its state is just the first-attempt flag and the next booked time. A due attempt, the
 * orb leaving, a failed placement or a restore each move that time. The window is fixed once, from
 * the time limit given to the constructor. Every random draw comes from the shared source, so the
 * order of these calls affects draws made elsewhere.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Spells;

/// <summary>
/// When orbs appear and are retried - the pure timing in its own right, with no playfield in it.
/// The rules are in <see cref="SpellRules"/>: spawning may begin a while into the run and ends a
/// while before the time limit (and never once too much has been revealed); the first spawn of a
/// run is mandatory, and after that later attempts are rolled against
/// <see cref="SpellRules.ExtraOrbChance"/>. Attempts are spaced
/// <see cref="SpellRules.SpawnIntervalMinSeconds"/> to <see cref="SpellRules.SpawnIntervalMaxSeconds"/>
/// apart.
/// </summary>
public sealed class SpellSchedule
{
    private readonly IRandomSource random;
    /// <summary>
    /// Cleared by the first due attempt, and set again only by SpawnFailed or Restore.
    /// </summary>
    private bool firstPending = true;

    public SpellSchedule(int timeLimitSeconds, IRandomSource random, double extraOrbChance = SpellRules.ExtraOrbChance)
    {
        this.random = random ?? throw new ArgumentNullException(nameof(random));
        ExtraOrbChance = extraOrbChance;
        WindowStart = SpellRules.SpawnWindowStartSeconds;
        // Clamped so a short limit never puts the end before the start: a 20 s limit gives 20 - 20
        // = 0, so the window collapses to 5..5.
        WindowEnd = Math.Max(WindowStart, timeLimitSeconds - SpellRules.SpawnWindowEndBeforeLimitSeconds);
        // The first attempt falls anywhere in the window and costs one draw at construction. With
        // a 90 s limit and a draw of 0.5, it is booked at 5 + 65 × 0.5 = 37.5 s.
        NextAttemptAt = Uniform(WindowStart, WindowEnd);
    }

    /// <summary>The chance for attempts after the mandatory first one; <see cref="SpellRules.ExtraOrbChance"/> by default.</summary>
    public double ExtraOrbChance { get; }

    public double WindowStart { get; }

    public double WindowEnd { get; }
    public double NextAttemptAt { get; private set; }

    /// <summary>
    /// If an orb is due at <paramref name="elapsedSeconds"/>, decides whether this attempt spawns
    /// one, and books the next attempt one interval later - whatever the answer. Returns false
    /// too early, past the window, while an orb is already on the board, past
    /// <see cref="SpellRules.NoSpawnAboveRevealedPercent"/>, or when the roll against
    /// <see cref="ExtraOrbChance"/> fails - which isn't made while the mandatory first attempt is
    /// still pending.
    /// </summary>
    public bool ShouldSpawn(double elapsedSeconds, bool orbOnField, double revealedPercent)
    {
        // These refusals book nothing. While an orb is out or too much is revealed, the attempt
        // stays due and is re-checked every frame. Past WindowEnd, no attempt ever succeeds again.
        if (elapsedSeconds < NextAttemptAt || elapsedSeconds > WindowEnd || orbOnField
            || revealedPercent > SpellRules.NoSpawnAboveRevealedPercent)
            return false;

        // The first attempt short-circuits the roll, so it spends no random draw.
        var spawn = firstPending || random.NextDouble() < ExtraOrbChance;
        firstPending = false;
        // A successful or failed roll both push the next attempt 8 to 15 s on; with a draw of 0.5,
        // an attempt at 30 s books the next at 41.5 s.
        NextAttemptAt = elapsedSeconds + Uniform(SpellRules.SpawnIntervalMinSeconds, SpellRules.SpawnIntervalMaxSeconds);
        return spawn;
    }

    /// <summary>The orb's cell emptied - by collection, by running out, or by a curse breaking. A later attempt already booked is kept (<see cref="Math.Max"/>).</summary>
    public void OrbGone(double elapsedSeconds)
        => NextAttemptAt = Math.Max(NextAttemptAt, elapsedSeconds + Uniform(SpellRules.SpawnIntervalMinSeconds, SpellRules.SpawnIntervalMaxSeconds));

    /// <summary>
    /// An attempt came up empty - nowhere clear for an orb. The next one is tried a second later,
    /// and a failed first attempt stays mandatory. <paramref name="wasFirst"/> is the owner's - the
    /// answer to <see cref="FirstPending"/>, captured before the attempt.
    /// </summary>
    public void SpawnFailed(double elapsedSeconds, bool wasFirst)
    {
        // ShouldSpawn has already cleared the flag for this attempt, so the OR restores it only
        // when the failed attempt was the first. For example, an attempt due at 12 s finds nowhere
        // clear, and the retry at 13 s is still mandatory.
        firstPending |= wasFirst;
        NextAttemptAt = elapsedSeconds + 1.0;
    }

    /// <summary>
    /// Puts back what <see cref="SpellSystem.CaptureProgress"/> recorded of the schedule.
    /// </summary>
    public void Restore(bool firstPending, double nextAttemptAt)
    {
        if (nextAttemptAt < 0 || double.IsNaN(nextAttemptAt))
            throw new ArgumentOutOfRangeException(
                nameof(nextAttemptAt), nextAttemptAt, "The next attempt can't be before the start.");

        this.firstPending = firstPending;
        NextAttemptAt = nextAttemptAt;
    }

    /// <summary>Whether the mandatory first attempt is still pending - until the next <em>due</em> attempt (<see cref="ShouldSpawn"/>) settles it.</summary>
    public bool FirstPending => firstPending;

    /// <summary>
    /// One uniform draw from <paramref name="min"/> to <paramref name="max"/>.
    /// </summary>
    private double Uniform(double min, double max) => min + ((max - min) * random.NextDouble());
}
