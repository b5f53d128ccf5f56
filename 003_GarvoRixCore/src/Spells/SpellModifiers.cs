/*
 * Turns difficulty settings into the clamped spell chances and orb reach that the spell system
 * reads.
 */
namespace GarvoRix.Core.Spells;

/// <summary>
/// Difficulty's spell knobs, folded into one value: <see cref="ExtraOrbChance"/> is how often a
/// reveal lays a second orb (see <see cref="SpellSystem.OnRevealed"/>), <see cref="GoodChance"/> is
/// how often an orb is a good spell - both clamped so neither can degenerate.
/// <see cref="GoldOrbCollectRadius"/> is how far from the player's own cell an orb still counts as
/// within reach to grab.
/// </summary>
public sealed record SpellModifiers(double ExtraOrbChanceMultiplier = 1.0, double GoodChanceBonus = 0,
    int ReachCells = 0)
{
    /// <summary>no change to either chance, and the default reach</summary>
    public static SpellModifiers Normal { get; } = new();

    /// <summary>
    /// A multiplier of 2 gives 1.1, held at 1; a multiplier of 0 gives 0.
    /// </summary>
    public double ExtraOrbChance => Math.Clamp(SpellRules.ExtraOrbChance * ExtraOrbChanceMultiplier, 0, 1);

    /// <summary>
    /// A bonus of 0.5 gives 1.1, held at 0.9; a bonus of -0.5 gives 0.1, raised to 0.25.
    /// </summary>
    public double GoodChance =>
        Math.Clamp(SpellRules.GoodChance + GoodChanceBonus,
            Runes.RuneRules.LuckMinGoodChance, Runes.RuneRules.LuckMaxGoodChance);

    /// <summary>
    /// ReachCells of 0 or below gives a radius of 1, and anything from 2 up gives 3.
    /// </summary>
    public int GoldOrbCollectRadius => Math.Clamp(SpellRules.OrbCollectRadius + ReachCells, SpellRules.OrbCollectRadius, Runes.RuneRules.MaxOrbCollectRadius);
}
