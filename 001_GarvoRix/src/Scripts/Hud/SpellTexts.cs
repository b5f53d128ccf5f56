/*
 * Supplies the spell names and effect lines for screens that announce spells. Name uses the enum
 * member's own name except for TimeWeave, which gains a space, and Cast appends an exclamation
 * mark.
 */
using System;
using GarvoRix.Core.Scoring;
using GarvoRix.Core.Spells;

namespace GarvoRix.Scripts.Hud;

/// <summary>The texts the mage speaks, shared by every screen that warns or names a spell.</summary>
public static class SpellTexts
{
    /// <summary>What the wisps say when one hits the ward.</summary>
    public const string Warded = "Warded!";

    public static string Name(SpellKind kind) => kind switch
    {
        SpellKind.TimeWeave => "Time Weave",
        _ => kind.ToString(),
    };

    public static string Cast(SpellKind kind) => Name(kind) + "!";

    /// <summary>
    /// Fixed text, not computed from any score.
    /// </summary>
    public static string CurseBroken => "Curse broken +1000";

    /// <summary>
    /// Each kind needs its own line here, since an unknown value throws.
    /// </summary>
    public static string Effect(SpellKind kind) => kind switch
    {
        SpellKind.Dispel => "Dispel: a wisp fades away",
        SpellKind.TimeWeave => "Time Weave: +10 seconds",
        SpellKind.Swiftness => "Swiftness: you move faster",
        SpellKind.Frost => "Frost: the wisps slow down",
        SpellKind.Ward => "Ward: wisps bounce off your line",
        SpellKind.Revelation => "Revelation: target lowered",
        SpellKind.Veil => "Veil: target raised by 2%",
        SpellKind.Rift => "Rift: a new wisp appears",
        SpellKind.Drain => "Drain: -5 seconds",
        SpellKind.Petrify => "Petrify: you are frozen",
        SpellKind.Blight => "Blight: the wisps erode the revealed universe",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown spell."),
    };
}
