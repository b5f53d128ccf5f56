/*
 * Tracks one pending display change as two settings and a countdown. Confirm, Revert or a Tick
 * that runs out the time resolves it, and after that Outcome never changes.
 */
namespace GarvoRix.Core.Settings;

/// <summary>
/// A display change waiting for the player's confirmation: confirmed, it keeps the proposed
/// settings; reverted, or left until the time runs out, it goes back to the previous ones.
/// </summary>
public sealed class DisplayChangeConfirmation
{
    /// <summary>How long the player has to confirm.</summary>
    public const double TimeoutSeconds = 30.0;

    /// <summary>Starts the countdown on a change from <paramref name="previous"/> to <paramref name="proposed"/>.</summary>
    public DisplayChangeConfirmation(GameSettings previous, GameSettings proposed)
    {
        Previous = previous;
        Proposed = proposed;
        SecondsLeft = TimeoutSeconds;
    }

    public GameSettings Previous { get; }

    public GameSettings Proposed { get; }

    public double SecondsLeft { get; private set; }

    public bool IsResolved => Outcome is not null;

    /// <summary>The settings chosen in the end, or null while undecided.</summary>
    public GameSettings? Outcome { get; private set; }

    public void Confirm() => Resolve(Proposed);

    public void Revert() => Resolve(Previous);

    /// <summary>Counts down; returns true when this tick ran out the time and reverted the change.</summary>
    public bool Tick(double deltaSeconds)
    {
        if (IsResolved)
            return false;

        // Clamped at zero: with 0.5 s left, a 1 s tick reads 0, reverts and reports true. Later
        // ticks return false at the IsResolved check, so true is reported at most once.
        SecondsLeft = Math.Max(SecondsLeft - deltaSeconds, 0);
        if (SecondsLeft > 0)
            return false;

        Revert();
        return true;
    }

    /// <summary>The first decision stands.</summary>
    private void Resolve(GameSettings outcome)
        => Outcome ??= outcome;
}
