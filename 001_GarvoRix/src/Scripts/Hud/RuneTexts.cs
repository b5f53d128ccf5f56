/*
 * Builds the words shown for runes: a card's title, rarity and effect, and the owned totals per
 * kind as counts, net amounts and caps. Single-rune texts scale a fixed phrase by a degree word
 * chosen from the rarity. Summary texts format a RuneSummary's numeric amount in its unit. Unknown
 * rarities or kinds throw ArgumentOutOfRangeException rather than falling back to a default text.
 */
using System;
using System.Linq;
using GarvoRix.Core.Runes;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// Texts for the rune choice screens. Display only.
/// </summary>
public static class RuneTexts
{
    /// <summary>
    /// Banish gets the same title whether or not it counts as a curse; other curses get a "Cursed "
    /// prefix, for example "Cursed Haste".
    /// </summary>
    public static string Title(Rune rune) => rune.Kind == RuneKind.Banish
        ? "Banish"
        : rune.IsCurse ? $"Cursed {rune.Kind}" : rune.Kind.ToString();

    /// <summary>
    /// Only curses go through the explicit switch, so only they throw on an unknown rarity; boons
    /// print the enum name directly.
    /// </summary>
    public static string Rarity(Rune rune) => rune.IsCurse
        ? rune.Rarity switch
        {
            RuneRarity.Common => "Mild",
            RuneRarity.Uncommon => "Harsh",
            RuneRarity.Rare => "Severe",
            RuneRarity.Epic => "Dire",
            _ => throw new ArgumentOutOfRangeException(nameof(rune), rune.Rarity, "Unknown rarity."),
        }
        : rune.Rarity.ToString();

    private static string Degree(RuneRarity rarity) => rarity switch
    {
        RuneRarity.Common => "a little",
        RuneRarity.Uncommon => "somewhat",
        RuneRarity.Rare => "much",
        RuneRarity.Epic => "far",
        _ => throw new ArgumentOutOfRangeException(nameof(rarity), rarity, "Unknown rarity."),
    };

    public static string Effect(Rune rune)
    {
        // Degree is looked up before the kind is checked, so an unknown rarity throws even for
        // kinds whose text does not use it, such as Banish.
        string degree = Degree(rune.Rarity);
        bool boon = !rune.IsCurse;
        // Reach, Echo and Hourglass ignore the boon flag and always use the
        // favourable wording.
        return rune.Kind switch
        {
            RuneKind.Haste => boon ? $"You move {degree} faster" : $"You move {degree} slower",
            RuneKind.Calm => boon ? $"Wisps move {degree} slower" : $"Wisps move {degree} faster",
            RuneKind.Patience => boon ? $"{Capital(degree)} more time in each universe" : $"{Capital(degree)} less time in each universe",
            RuneKind.Glory => boon ? $"Universes score {degree} more" : $"Universes score {degree} less",
            RuneKind.Luck => boon ? $"{Capital(degree)} more spell orbs, more golden orbs" : $"{Capital(degree)} fewer spell orbs, more violet orbs",
            RuneKind.Insight => boon ? $"Reveal {degree} less to win" : $"Reveal {degree} more to win",
            RuneKind.Reach => $"Catch gold orbs from {degree} farther away",
            RuneKind.Echo => $"A line taking a fifth of the field gives {degree} time back",
            RuneKind.Hourglass => $"The clock waits {degree} longer after your first move",
            RuneKind.Banish => "Remove one of your curses",
            _ => throw new ArgumentOutOfRangeException(nameof(rune), rune.Kind, "Unknown rune kind."),
        };
    }

    /// <summary>
    /// Assumes a non-empty string; every degree word passed here has at least one letter.
    /// </summary>
    private static string Capital(string text) => char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>
    /// Each owned kind with its signed net total, joined by commas.
    /// </summary>
    public static string OwnedSummary(RuneSet runes) =>
        string.Join(", ", RuneSummary.Of(runes)
            .Where(s => s.Stacks > 0)
            .Select(s => KindName(s.Kind) + " " + Signed(s.Total, s.Unit)));

    public static string KindName(RuneKind kind) => kind.ToString();

    /// <summary>
    /// The net effect of a summary's owned stacks, in words.
    /// </summary>
    public static string CombinedEffect(RuneSummary summary)
    {
        // Checked before IsNeutral, so a kind with no stacks reads "None yet" rather than saying
        // the runes cancel out.
        if (summary.Stacks == 0)
            return "None yet";
        if (summary.IsNeutral)
            return "No effect: they cancel out";

        // Amount is formatted without a sign; IsFavourable picks the direction word instead.
        string amount = Number(summary.Amount, summary.Unit);
        bool favourable = summary.IsFavourable;
        // Banish is not ownable, so it falls to the throwing default.
        return summary.Kind switch
        {
            RuneKind.Haste => favourable ? $"You move {amount} faster" : $"You move {amount} slower",
            RuneKind.Calm => favourable ? $"Wisps move {amount} slower" : $"Wisps move {amount} faster",
            RuneKind.Patience => favourable ? $"{amount} more per universe" : $"{amount} less per universe",
            RuneKind.Glory => favourable ? $"{amount} more score" : $"{amount} less score",
            RuneKind.Luck => favourable ? $"{amount} more orbs, more gold orbs" : $"{amount} fewer orbs, more violet orbs",
            RuneKind.Insight => favourable ? $"Reveal {amount} less to win" : $"Reveal {amount} more to win",
            RuneKind.Reach => $"Catch gold orbs {amount} farther",
            RuneKind.Echo => $"{amount} back for a fifth of the field",
            RuneKind.Hourglass => $"Clock waits {amount} after your first move",
            _ => throw new ArgumentOutOfRangeException(nameof(summary), summary.Kind, "Not an ownable rune kind."),
        };
    }

    /// <summary>"2 boons +3": empty when there are none.</summary>
    public static string Boons(RuneSummary summary)
    {
        // The sign is written here, so the strength is formatted as given: two boons of 0.15 in
        // Percent read "2 boons +15%".
        return summary.Boons == 0 ? string.Empty : $"{Count(summary.Boons, "boon")} +{Number(summary.BoonStrength, summary.Unit)}";
    }

    /// <summary>"1 curse -0.25s": empty when there are none.</summary>
    public static string Curses(RuneSummary summary)
    {
        return summary.Curses == 0 ? string.Empty : $"{Count(summary.Curses, "curse")} -{Number(summary.CurseStrength, summary.Unit)}";
    }

    /// <summary>
    /// Plurals are made by adding a plain "s"; zero never reaches here from Boons or Curses, since
    /// they return empty first.
    /// </summary>
    private static string Count(int count, string noun) => count == 1 ? $"1 {noun}" : $"{count} {noun}s";

    /// <summary>How many of a kind are owned against the most you may have.</summary>
    public static string StackCount(RuneSummary summary) => $"{summary.Stacks} of {summary.Cap}";

    /// <summary>
    /// Points are printed unscaled with a % sign (15 gives "15%"), Seconds keep at most one decimal
    /// (1.5 gives "1.5s", 2.0 gives "2s"), and Cells uses the singular only for exactly 1.
    /// </summary>
    private static string Number(double amount, RuneUnit unit) => unit switch
    {
        // Fractions are shown as percentages with at most one decimal.
        RuneUnit.Percent => $"{amount * 100:0.#}%",
        RuneUnit.Seconds => $"{amount:0.#}s",
        RuneUnit.Points => $"{amount:0}%",
        RuneUnit.Cells => amount == 1 ? "1 cell" : $"{amount:0} cells",
        _ => $"{amount:0}",
    };

    // Always a sign, even for zero.
    private static string Signed(double total, RuneUnit unit) =>
        (total < 0 ? "-" : "+") + Number(Math.Abs(total), unit);
}
