/*
 * Lists four rarity tiers, numbered upward from Common at zero.
 */
namespace GarvoRix.Core.Runes;

/// <summary>
/// How rare a rune is.
/// </summary>
public enum RuneRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
}
