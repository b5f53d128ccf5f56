/*
 * Lists the spell kinds and sorts them two ways: IsGood splits them into good and bad, and IsTimed
 * counts a kind as timed when SpellRules gives it a positive duration.
 */
namespace GarvoRix.Core.Spells;

/// <summary>Every spell an orb can hold - six good, five bad.</summary>
public enum SpellKind
{
    // good spells - one-shot, then timed
    Dispel,
    TimeWeave,
    Revelation,
    Swiftness,
    Frost,
    Ward,

    // bad spells - one-shot, then timed
    Drain,
    Veil,
    Rift,
    Petrify,
    Blight
}

public static class SpellKindExtensions
{
    /// <summary>
    /// Throws on a value outside the enum, so each new kind has to be placed on one side here.
    /// </summary>
    public static bool IsGood(this SpellKind kind) => kind switch
    {
        SpellKind.Dispel or SpellKind.TimeWeave or SpellKind.Revelation or SpellKind.Swiftness
            or SpellKind.Frost or SpellKind.Ward => true,
        SpellKind.Drain or SpellKind.Veil or SpellKind.Rift or SpellKind.Petrify or SpellKind.Blight => false,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown spell.")
    };

    public static bool IsTimed(this SpellKind kind) => SpellRules.DurationSeconds(kind) > 0;
}
