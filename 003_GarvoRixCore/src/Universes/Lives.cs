/*
 * Counts the lives of a run: three to start with, five at the most. LoseOne takes one and raises
 * Lost for whoever keeps the run's books; GainOne hands one back while there is room. EarnedBy
 * holds the three ways a completed universe earns a life.
 */
namespace GarvoRix.Core.Universes;

/// <summary>
/// The lives left in a run, counting the one being played. Every loss, whatever caused it, goes
/// through <see cref="LoseOne"/> so that <see cref="Lost"/> hears of it.
/// </summary>
public sealed class Lives
{
    /// <summary>The most lives an explorer can hold; five hearts fit on the HUD.</summary>
    private const int Most = 5;

    /// <summary>Every fifth universe completed earns a life.</summary>
    private const int EveryNthUniverse = 5;

    public Lives(int count)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        Count = count;
    }

    /// <summary>Raised each time a life is lost.</summary>
    public event Action? Lost;

    /// <summary>The lives left, counting the one being played.</summary>
    public int Count { get; private set; }

    /// <summary>Whether the next loss ends the run.</summary>
    public bool IsLast => Count == 1;

    /// <summary>Whether no life is left.</summary>
    public bool IsOut => Count == 0;

    /// <summary>Takes one life, never going below zero, and raises <see cref="Lost"/>.</summary>
    public void LoseOne()
    {
        Count = Math.Max(Count - 1, 0);
        Lost?.Invoke();
    }

    /// <summary>Adds a life unless the explorer already holds the most there can be.</summary>
    /// <returns>Whether a life was added.</returns>
    public bool GainOne()
    {
        if (Count >= Most)
        {
            return false;
        }
        Count++;
        return true;
    }

    /// <summary>
    /// Whether completing a universe earns a life: every fifth universe, one revealed In One
    /// Stroke (a single closed line), or one revealed to the boon's share or more, read as the
    /// player sees it.
    /// </summary>
    public static bool EarnedBy(int universeNumber, int closedLines, double revealedPercent) =>
        universeNumber % EveryNthUniverse == 0
        || closedLines == 1
        || ShownPercent.Whole(revealedPercent) >= Runes.RuneRules.BoonRevealPercent;
}
