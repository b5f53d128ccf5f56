/*
 * Keeps a run's lives and win streak in step by listening to the Lives object's Lost event. Every
 * lost life, whatever caused it, marks the universe as failed, zeroes the streak and raises a
 * one-shot death flag for the view. CompleteUniverse must run before NewUniverse clears the
 * failure mark, since that mark decides whether the streak grows.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Run;

/// <summary>
/// The three lives of a run and the streak that earns them back. The streak is the number of universes
/// won in a row; <see cref="LostInUniverse"/> is the per-universe fail detector that resets it. A timed-out universe is
/// driven through <see cref="LoseToTimeout"/> rather than through <see cref="Lives"/> directly, so its death is not
/// reported twice.
/// </summary>
internal sealed class RunLives
{
    private bool _unreportedDeath;

    public RunLives(int lives, int streak)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(streak);
        Lives = new Lives(lives);
        Streak = streak;
        // The handler is subscribed once for this object's lifetime, so every loss raised through
        // Lives passes through OnLost.
        Lives.Lost += OnLost;
    }

    public Lives Lives { get; }

    /// <summary>Universes won in a row; losing one resets it to zero.</summary>
    public int Streak { get; private set; }

    /// <summary>Whether a life has been lost in the universe being played, and so whether its win cannot earn one back.</summary>
    public bool LostInUniverse { get; private set; }

    public void NewUniverse() => LostInUniverse = false;

    public void Restore(bool lostInUniverse) => LostInUniverse = lostInUniverse;

    /// <summary>
    /// Whether any life went in the universe being played since the last time this was asked. The view knows <em>which</em>
    /// life it was, and learns of the rest from here and from the timed-out banner at the end.
    /// </summary>
    public bool TakeUnreportedDeath()
    {
        // Reads and clears in one step, so a single death is reported to at most one caller.
        var unreported = _unreportedDeath;
        _unreportedDeath = false;
        return unreported;
    }

    /// <summary>Ends the universe by the clock, which costs a life like any other failure.</summary>
    public void LoseToTimeout()
    {
        Lives.LoseOne();
        // The banner now says it, and counting the same death again would report it twice.
        _unreportedDeath = false;
    }

    /// <summary>Records a finished universe: the streak grows or resets, and a worthy win may hand back a life.</summary>
    /// <returns>Whether a life was earned.</returns>
    public bool CompleteUniverse(UniverseSession universe)
    {
        // Example: a streak of 2 becomes 3 after a clean win, but drops to 0 if any life was lost
        // in this universe.
        Streak = LostInUniverse ? 0 : Streak + 1;
        // The && skips GainOne unless EarnedBy agrees, so a life is only asked for when the win
        // qualifies. The result is false if either of them says no.
        return Core.Universes.Lives.EarnedBy(universe.UniverseNumber, universe.ClosedLines, universe.RevealedPercent)
            && Lives.GainOne();
    }

    private void OnLost()
    {
        LostInUniverse = true;
        Streak = 0;
        _unreportedDeath = true;
    }
}
