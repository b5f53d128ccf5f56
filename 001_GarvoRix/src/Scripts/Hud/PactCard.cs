/*
 * Lays out and draws a reward card whose boon is bound to a curse, on the same fixed card size as
 * a plain rune card. Layout.For plans the card first with the boon's rarity word and then without
 * it, and returns null when neither plan leaves non-negative free height. Fits asks For for that
 * answer, and RuneCard.TextPixel uses it to pick the effect text size. Draw then asks For again
 * with the same boon, curse and pixel size, and places the boon above the rule, then the line
 * binding the curse, the curse's mark and name, then the curse's effect.
 */
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// Draws a pact card: the boon above a rule, and the curse bound to it below. Shown instead of
/// the plain layout of <see cref="RuneCard"/> where an offer holds a curse, on a card of the
/// same fixed size.
/// </summary>
internal static class PactCard
{
    private const float CurseMarkGap = 4f;

    /// <summary>Whether a pact of this boon and curse fits the standard card.</summary>
    public static bool Fits(Rune boon, Rune curse, float pixel) =>
        Layout.For(boon, curse, pixel) is not null;

    // ----------------------------------------------------------------------
    //  Drawing
    // ----------------------------------------------------------------------

    /// <summary>Draws the boon and the curse bound to it on a card whose top centre is given.</summary>
    public static void Draw(CanvasItem canvas, Rune boon, Rune curse,
        float center, float top, float pixel)
    {
        // The null-forgiving operator relies on the pair fitting at this pixel size; when neither
        // plan fits, For returns null and reading l below throws.
        var l = Layout.For(boon, curse, pixel)!;

        RuneCard.DrawTitle(canvas, boon, center, top);
        // A banish shows the wand sprite where the marks would be, at the same offset that
        // RuneCard uses for a plain wand card.
        if (boon.Kind is RuneKind.Banish)
            MagicWand.DrawSprite(canvas, new Vector2(center, top + RuneCard.MarksTop + 22f), 0f, 3f, 1f);
        else
            RuneMarks.DrawCentered(canvas, boon, center, top + RuneCard.MarksTop);

        // Only the plan that kept the rarity word draws it; the other plan moved the rule and
        // effect up 20 pixels into its space.
        if (l.ShowRarity)
            PixelFont.DrawCentered(canvas, RuneTexts.Rarity(boon), center, top + RuneCard.RarityTop,
                2f, RuneCard.RarityColor(boon), true);
        RuneCard.DrawRule(canvas, center, top + l.RuleTop, RuneCard.RarityColor(boon));
        // The boon's effect uses the chosen text size, but the curse's effect below is always
        // drawn at pixel size 1, the size its height was planned at.
        RuneCard.DrawLines(canvas, RuneTexts.Effect(boon), pixel, center,
            top + l.BoonEffectTop, Colors.White);

        PixelFont.DrawCentered(canvas, BoundTo(curse), center, top + l.BoundTop, 1f,
            RuneCard.RarityColor(curse), true);
        // The row height is the plan's mark size, so both the mark and the name centre vertically
        // within the same row.
        DrawCurseName(canvas, curse, center, top + l.CurseRowTop, l.CurseRowHeight);
        RuneCard.DrawLines(canvas, RuneTexts.Effect(curse), 1f, center,
            top + l.CurseEffectTop, RuneCard.CurseColor);
    }

    /// <summary>The line that ties the curse to the boon, with the curse's rarity.</summary>
    private static string BoundTo(Rune curse) =>
        $"bound to a {RuneTexts.Rarity(curse).ToLowerInvariant()} curse of";

    /// <summary>The curse's name.</summary>
    private static string CurseName(Rune curse) => RuneTexts.KindName(curse.Kind);

    /// <summary>
    /// Draws the curse's name with the curse mark beside it, so that two things that
    /// share a place on a card are not only told apart by their colour.
    /// </summary>
    private static void DrawCurseName(CanvasItem canvas, Rune curse, float center, float rowTop, float rowHeight)
    {
        // Width example: with a mark width m and a label width L, left is Round(center - (m + 4 +
        // L) / 2), so the mark starts there and the name starts 4 pixels past the mark.
        const float Pixel = 1f;

        var label = CurseName(curse);
        // The mark and its word together are one line, and they are centred together.
        var left = Mathf.Round(center - (RuneMarks.Width(Pixel) + CurseMarkGap
            + PixelFont.Measure(label, Pixel, false)) / 2f);

        // Row height is at least the mark width, so the vertical offset computed here is never
        // negative.
        RuneMarks.DrawOne(canvas, true,
            new Vector2(left, rowTop + Mathf.Round((rowHeight - RuneMarks.Width(Pixel)) / 2f)), Pixel);
        PixelFont.Draw(canvas, label,
            new Vector2(left + RuneMarks.Width(Pixel) + CurseMarkGap,
                rowTop + Mathf.Round((rowHeight - PixelFont.LineHeight(Pixel)) / 2f)),
            Pixel, RuneCard.CurseColor, true, false);
    }

    // ----------------------------------------------------------------------
    //  Layout
    // ----------------------------------------------------------------------

    /// <summary>
    /// Where each part of a pact's card sits, from the card's top: the boon's rule and effect,
    /// the line binding the curse, the curse's mark and name, and its effect;
    /// <see cref="Free" /> is what is left over.
    /// </summary>
    /// <remarks>Every gap spent is a gap the other group loses, so the two are placed together.</remarks>
    private sealed record Layout(bool ShowRarity, float RuleTop, float BoonEffectTop,
        float BoundTop, float CurseRowTop, float CurseRowHeight, float CurseEffectTop)
    {
        /// <summary>Between the boon's effect and the curse below it.</summary>
        private const float GroupGap = 10f;

        /// <summary>Between the lines of the curse's group.</summary>
        private const float CurseGap = 5f;

        /// <summary>The most any gap grows, however free the card is.</summary>
        private const float MaxSpread = 6f;

        /// <summary>The height left over; negative when the pact does not fit.</summary>
        public float Free { get; private init; }

        /// <summary>The layout with a rarity word, else without one, or <c>null</c> if nothing fits.</summary>
        public static Layout? For(Rune boon, Rune curse, float pixel)
        {
            // The rarity word is shown where it fits, and dropped before the pair would not fit.
            var with = Plan(boon, curse, pixel, showRarity: true);
            // The rarity word is kept whenever the plan with it leaves any height, even zero.
            if (with.Free >= 0) return with;

            var without = Plan(boon, curse, pixel, showRarity: false);
            return without.Free >= 0 ? without : null;
        }

        public static Layout Plan(Rune boon, Rune curse, float pixel, bool showRarity)
        {
            // With Height 224 and BottomMargin 16, text may use down to 208 pixels from the card's
            // top.
            float textHeight = RuneCard.Height - RuneCard.BottomMargin;

            // The rule always sits 7 pixels above the unfilled effect top: 93 with the rarity word
            // and 73 without.
            var ruleTop = (showRarity ? RuneCard.EffectTop : RuneCard.EffectTop - 20f) - 7f;
            var boonEffect = showRarity ? RuneCard.EffectTop : RuneCard.EffectTop - 20f;
            var boonHeight = RuneCard.LinesHeight(RuneTexts.Effect(boon), pixel);
            var nameLine = PixelFont.LineHeight(1f);
            // The curse row is as tall as the larger of the mark and a text line.
            var markSize = Mathf.Max(RuneMarks.Width(1f), PixelFont.LineHeight(1f));
            var curseHeight = RuneCard.LinesHeight(RuneTexts.Effect(curse), 1f);

            // The spread and the fill share what is left; a full card has neither.
            var fixedHeight = boonEffect + boonHeight + GroupGap + nameLine + CurseGap
                + markSize + CurseGap + curseHeight;
            // Free is negative when the content overflows; spread and fill below then clamp to
            // zero, and For rejects this plan.
            var free = textHeight - fixedHeight;
            // Example: a free height of 30 gives a spread of Floor(Clamp(10, 0, 6)) = 6, then a
            // fill of Floor((30 - 18) / 2) = 6, and 6 pixels stay unused at the bottom.
            var spread = Mathf.Floor(Mathf.Clamp(free / 3f, 0f, MaxSpread));
            var fillHeight = Mathf.Max(0f, Mathf.Floor((free - 3f * spread) / 2f));

            // The fill moves the boon's effect and everything after it down, but not the rule,
            // whose top was fixed above.
            boonEffect += fillHeight;
            // Two spreads go between the groups and one goes inside the curse group, which
            // accounts for the 3 * spread taken before the fill.
            var boundTop = boonEffect + boonHeight + GroupGap + 2f * spread;
            var curseRow = boundTop + nameLine + CurseGap;
            var curseEffect = curseRow + markSize + CurseGap + spread;

            return new Layout(showRarity, ruleTop, boonEffect, boundTop, curseRow, markSize, curseEffect)
                { Free = free };
        }
    }
}
