/*
 * Dispel is fixed at zero, and the rest count up from it in order.
 */
namespace GarvoRix.Core.Spells;

/// <summary>
/// The eleven spells a universe can deal.
/// </summary>
public enum SpellKind
{
    Dispel = 0,
    TimeWeave,
    Swiftness,
    Frost,
    Ward,
    Revelation,
    Veil,
    Rift,
    Drain,
    Petrify,
    Blight,
}
