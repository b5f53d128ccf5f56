/*
 * Describes a single rune and derives its signed favour from the kind's amount at its rarity.
 */
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Runes;

/// <summary>
/// One rune: its kind, its rarity, and whether it is a curse.
/// Its favour value is signed, good when positive.
/// </summary>
public sealed record Rune(RuneKind Kind, RuneRarity Rarity, bool IsCurse)
{
    /// <summary>The banish rune, a common boon.</summary>
    public static Rune Banish { get; } = new(RuneKind.Banish, RuneRarity.Common, false);

    /// <summary>
    /// A curse flips the sign, so a Common Haste curse is worth minus 0.10.
    /// </summary>
    public double FavourValue => (IsCurse ? -1 : 1) * RuneRules.Amount(Kind, Rarity);
}
