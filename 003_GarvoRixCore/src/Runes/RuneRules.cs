/*
 * Turns a rune kind and rarity into what it grants and holds the fixed numbers of the rune system.
 * Value gives the base fraction per rarity. Amount sends Patience, Insight, Reach, Echo and
 * Hourglass to their own scale helpers, Banish to zero and every other kind to that base value.
 * UnitOf splits the kinds the same way, so a Rare Haste reads 0.20 in percent while a Rare Reach
 * reads 2 cells. Insight and Echo add the rarity's enum index, so they rely on Common to Epic
 * running from zero upward.
 */
using System;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Runes;

/// <summary>How a rune spends: what it is worth, how often it appears, and how far the power runs.</summary>
public static class RuneRules
{
    /// <summary>A rune choice comes once per this many universes.</summary>
    public const int ChoiceEveryUniverses = 5;

    /// <summary>The shown percentage of the field that earns a boon.</summary>
    public const int BoonRevealPercent = 98;

    /// <summary>The floor a stacked rune never sinks below.</summary>
    public const double MinMultiplier = 0.25;

    /// <summary>The cap on a stacked rune.</summary>
    public const double MaxMultiplier = 3;

    /// <summary>Cards a choice shows.</summary>
    public const int OffersPerChoice = 3;

    /// <summary>Odds a choice is a pact rather than free.</summary>
    public const double PactChance = 0.5;

    /// <summary>
    /// One half, kept as a fraction, unlike the whole-number percent constants that follow.
    /// </summary>
    public const double PatienceFloorShare = 0.5;

    /// <summary>
    /// Together with InsightCeilingPercent this bounds a range of 70 to 95, and the ceiling sits
    /// below BoonRevealPercent of 98.
    /// </summary>
    public const int InsightFloorPercent = 70;

    public const int InsightCeilingPercent = 95;

    /// <summary>
    /// A pair of chances from 0.25 up to 0.9, both fractions of one rather than percents.
    /// </summary>
    public const double LuckMinGoodChance = 0.25;
    public const double LuckMaxGoodChance = 0.9;

    /// <summary>The largest radius at which an orb can be collected.</summary>
    public const int MaxOrbCollectRadius = 3;

    /// <summary>
    /// A whole-number percentage, unlike the seconds that EchoSeconds grants per rarity.
    /// </summary>
    public const int EchoPercent = 20;

    /// <summary>Rerolls a run gets.</summary>
    public const int RerollsPerRun = 1;

    /// <summary>
    /// Whether the shown part of the field, read through <see cref="Universes.ShownPercent.Whole"/>,
    /// reaches <see cref="BoonRevealPercent"/>.
    /// </summary>
    /// <param name="revealedPercent">The shown percentage of the field.</param>
    public static bool EarnsBoon(double revealedPercent) => ShownPercent.Whole(revealedPercent) >= BoonRevealPercent;

    /// <summary>
    /// What one rune is worth, on the common scale; a curse counts as the negative of it.
    /// </summary>
    /// <param name="rarity">The rarity to weigh.</param>
    /// <returns>Ten percent to thirty percent, from Common to Epic.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="rarity"/> is not a rarity.</exception>
    public static double Value(RuneRarity rarity) => rarity switch
    {
        RuneRarity.Common => 0.10,
        RuneRarity.Uncommon => 0.15,
        RuneRarity.Rare => 0.20,
        RuneRarity.Epic => 0.30,
        _ => throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null)
    };

    /// <summary>
    /// The amount a kind grants at a rarity, in its own unit:
    /// seconds for Patience, Hourglass and Echo, cells for Reach, points for Insight,
    /// nothing for Banish and <see cref="Value"/> everywhere else.
    /// </summary>
    public static double Amount(RuneKind kind, RuneRarity rarity) => kind switch
    {
        RuneKind.Patience => PatienceSeconds(rarity),
        RuneKind.Insight => InsightPoints(rarity),
        RuneKind.Reach => ReachCells(rarity),
        RuneKind.Echo => EchoSeconds(rarity),
        RuneKind.Hourglass => HourglassSeconds(rarity),
        RuneKind.Banish => 0,
        _ => Value(rarity)
    };

    /// <summary>The unit the kind is counted in, for showing it beside the amount.</summary>
    public static RuneUnit UnitOf(RuneKind kind) => kind switch
    {
        RuneKind.Patience or RuneKind.Hourglass or RuneKind.Echo => RuneUnit.Seconds,
        RuneKind.Insight => RuneUnit.Points,
        RuneKind.Reach => RuneUnit.Cells,
        RuneKind.Banish => RuneUnit.None,
        _ => RuneUnit.Percent
    };

    /// <summary>How often a rarity comes up, when a choice is dealt.</summary>
    /// <param name="rarity">The rarity to weigh.</param>
    /// <returns>The weight: 60, 25, 10 or 5, Common to Epic.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="rarity"/> is not a rarity.</exception>
    public static int RarityWeight(RuneRarity rarity) => rarity switch
    {
        RuneRarity.Common => 60,
        RuneRarity.Uncommon => 25,
        RuneRarity.Rare => 10,
        RuneRarity.Epic => 5,
        _ => throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null)
    };

    /// <summary>How many of a kind the run may carry; zero for kinds not listed.</summary>
    public static int StackCap(RuneKind kind) => kind switch
    {
        RuneKind.Haste or RuneKind.Calm or RuneKind.Patience or RuneKind.Glory or RuneKind.Luck => 5,
        RuneKind.Insight => 3,
        RuneKind.Reach => 2,
        RuneKind.Echo => 3,
        RuneKind.Hourglass => 1,
        _ => 0
    };

    /// <summary>Whether picking the rune keeps it.</summary>
    public static bool IsKept(RuneKind kind) => kind != RuneKind.Banish;

    /// <summary>The kinds a pact may bind as a curse.</summary>
    public static bool CanBeCurse(RuneKind kind) => kind is RuneKind.Haste or RuneKind.Calm or RuneKind.Patience
        or RuneKind.Luck or RuneKind.Insight or RuneKind.Reach;

    /// <summary>Seconds Patience grants: 8s, 12s, 16s or 24s, Common to Epic.</summary>
    public static double PatienceSeconds(RuneRarity rarity) => Value(rarity) * 80;

    /// <summary>Points Insight grants: one, two, three or four, Common to Epic.</summary>
    public static int InsightPoints(RuneRarity rarity) => (int)rarity + 1;

    /// <summary>Extra cells of collect radius: one, or two from Rare upwards.</summary>
    public static int ReachCells(RuneRarity rarity) => rarity is RuneRarity.Rare or RuneRarity.Epic ? 2 : 1;

    /// <summary>Seconds Echo grants: three, four, five or six, Common to Epic.</summary>
    public static double EchoSeconds(RuneRarity rarity) => (int)rarity + 3;

    /// <summary>Seconds the hourglass grants: one, two, three or five, Common to Epic.</summary>
    public static double HourglassSeconds(RuneRarity rarity) => rarity switch
    {
        RuneRarity.Common => 1,
        RuneRarity.Uncommon => 2,
        RuneRarity.Rare => 3,
        RuneRarity.Epic => 5,
        _ => throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null)
    };
}
