/*
 * Decides a collected orb's spell in two steps: RollGood chooses the good or bad pool, then Pick
 * drops the kinds the board can't take and draws one of the rest. Both steps use the shared random
 * source, so Pick(int, int) consumes two draws and Pick(bool, int, int) consumes one.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Spells;

/// <summary>
/// Draws a spell for the orb in the player's hand. <see cref="GoodChance"/> is the share of draws
/// that come from the good pool: <see cref="SpellRules.GoodChance"/> (0.6) by default. What can
/// actually come up is filtered by what the board allows (<see cref="IsEligible"/>).
/// </summary>
public sealed class SpellPicker(IRandomSource random, double goodChance = SpellRules.GoodChance)
{
    /// <summary>The share of good spells in the pool; see the class summary.</summary>
    public double GoodChance { get; } = goodChance;

    /// <summary>Whether a draw comes from the good pool.</summary>
    public bool RollGood() => random.NextDouble() < GoodChance;

    // The pool order is part of the contract - an equally-seeded run depends on it.
    private static readonly SpellKind[] Good = [.. Enum.GetValues<SpellKind>().Where(k => k.IsGood())];
    private static readonly SpellKind[] Bad = [.. Enum.GetValues<SpellKind>().Where(k => !k.IsGood())];

    /// <summary>
    /// A spell for this orb: the drawn pool, filtered by what's possible here and now, picked
    /// uniformly at random. <paramref name="wispCount"/> and <paramref name="winPercent"/> are the
    /// board's state.
    /// </summary>
    public SpellKind Pick(int wispCount, int winPercent)
        => Pick(RollGood(), wispCount, winPercent);

    /// <summary>
    /// As <see cref="Pick(int, int)"/>, for an outcome already drawn with
    /// <see cref="RollGood"/>: one more draw picks from what's possible.
    /// </summary>
    public SpellKind Pick(bool good, int wispCount, int winPercent)
    {
        // The pool is rebuilt on every call from the fixed enum order, so the same draw on the
        // same board picks the same kind.
        SpellKind[] pool = [.. (good ? Good : Bad)
            .Where(kind => IsEligible(kind, wispCount, winPercent))];
        return pool[random.Next(pool.Length)];
    }

    /// <summary>
    /// Only three kinds have board conditions. With a single wisp Dispel is out, at 90 percent Veil
    /// is out, and at or below the difficulty curve's first win percent Revelation is out; every
    /// other kind always passes.
    /// </summary>
    public static bool IsEligible(SpellKind kind, int wispCount, int winPercent) => kind switch
    {
        SpellKind.Dispel => wispCount > 1,

        SpellKind.Veil => winPercent < SpellRules.VeilCapPercent,

        SpellKind.Revelation => winPercent > SpellRules.RevelationFloorPercent,

        _ => true,
    };
}
