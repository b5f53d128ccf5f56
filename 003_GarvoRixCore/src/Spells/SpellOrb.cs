/*
 * Holds one orb's fixed cell, its curse flag and a countdown that Tick lowers and clamps at zero.
 * The owner ticks it each frame, then reads IsExpired, IsBlinking and IsInReach to decide what
 * happens to it. A saved orb is rebuilt at its default lifetime and then given its saved time
 * through RestoreRemaining.
 */
using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Spells;

/// <summary>A magic orb waiting on the board: its cell and its timer. Expires if the player doesn't reach it.</summary>
public sealed class SpellOrb
{
    public SpellOrb(GridPosition position, bool isCurse = false, double? lifetimeSeconds = null)
    {
        // An explicit lifetime must be positive too, which keeps RemainingFraction from dividing
        // by zero.
        var lifetime = lifetimeSeconds ?? SpellRules.OrbSeconds(isCurse);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(lifetime);

        Position = position;
        IsCurse = isCurse;
        LifetimeSeconds = lifetime;
        RemainingSeconds = lifetime;
    }

    public GridPosition Position { get; }
    public bool IsCurse { get; }

    public double LifetimeSeconds { get; }
    public double RemainingSeconds { get; private set; }

    /// <remarks>
    /// About to run out of time: within <see cref="SpellRules.OrbBlinkSeconds"/> of expiring.
    /// </remarks>
    public bool IsBlinking => RemainingSeconds <= SpellRules.OrbBlinkSeconds;

    /// <summary>
    /// Tick clamps at zero, so an expired orb reads exactly 0. A 12 s good orb starts blinking
    /// after 9 s and expires 3 s after that.
    /// </summary>
    public bool IsExpired => RemainingSeconds <= 0;

    /// <remarks>
    /// How much of this orb's lifetime is left, for drawing its aura.
    /// </remarks>
    public double RemainingFraction => RemainingSeconds / LifetimeSeconds;

    public void Tick(double deltaSeconds)
        => RemainingSeconds = Math.Max(RemainingSeconds - deltaSeconds, 0);

    /// <summary>Sets the remaining time of a restored orb, never beyond its lifetime.</summary>
    internal void RestoreRemaining(double seconds)
        => RemainingSeconds = Math.Min(seconds, LifetimeSeconds);

    /// <summary>Whether <paramref name="player"/> is within <paramref name="reach"/> cells of the orb on both axes.</summary>
    public bool IsInReach(GridPosition player, int reach = SpellRules.OrbCollectRadius)
        => Math.Abs(player.X - Position.X) <= reach && Math.Abs(player.Y - Position.Y) <= reach;
}
