/*
 * Draws fixed-size rune reward cards: a button base, a lift and glow for the selected card,
 * ornaments for non-common boons and banishes, and then either a plain boon layout or a pact
 * layout through PactCard. TextPixel must be called over all offers first, and its result passed
 * to Draw, so that every card's effect text uses one size. The layout constants here are shared
 * with PactCard, which also calls DrawTitle, DrawRule, DrawLines and LinesHeight so that both
 * layouts measure and wrap text the same way.
 */
using System.Collections.Generic;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// Pixel-art cards for a stage's rune offers, all of one size: the title, the marks, the
/// rarity, a rule and the effect.
/// </summary>
public static partial class RuneCard
{
    /// <summary>Every card is this big, whatever is written on it.</summary>
    public const float Width = 190f;

    /// <summary>See <see cref="Width" />.</summary>
    public const float Height = 224f;

    /// <summary>A card's bevel.</summary>
    private const float BevelWidth = 4f;

    /// <summary>How far the selected card is raised.</summary>
    private const float Lift = 2f;

    /// <summary>The layers of the selected card's glow.</summary>
    private const int GlowLayers = 7;

    private static readonly Color Frame = UiColors.Frame;
    private static readonly Color Gold = UiColors.Gold;
    internal static readonly Color Dim = UiColors.Dim;
    internal static readonly Color CurseColor = UiColors.Alert;

    /// <summary>The width text is wrapped to.</summary>
    internal const float Inner = 170f;

    /// <summary>The larger text pixel size.</summary>
    internal const float Large = 2f;

    /// <summary>The smaller text pixel size.</summary>
    internal const float Small = 1f;

    /// <summary>Where the title starts, from the card's top.</summary>
    internal const float TitleTop = 18f;

    /// <summary>Where the marks start.</summary>
    internal const float MarksTop = 40f;

    /// <summary>Where the rarity word starts.</summary>
    internal const float RarityTop = 74f;

    /// <summary>Where the rule is.</summary>
    internal const float RuleTop = 93f;

    /// <summary>Where the effect starts.</summary>
    internal const float EffectTop = 100f;

    /// <summary>Kept clear below the effect.</summary>
    internal const float BottomMargin = 16f;

    /// <summary>The rule's width.</summary>
    private const float RuleWidth = 120f;

    /// <summary>The height of the marks row.</summary>
    internal const float MarksHeight = 28f;

    /// <summary>Between two lines of the effect.</summary>
    private const float LineGap = Small * 4f;

    /// <summary>
    /// The pixel size for the offers' effect text: large only if every offer fits at it, so
    /// that all cards are written at one size.
    /// </summary>
    public static float TextPixel(IReadOnlyList<RuneOffer> offers)
    {
        // One offer that does not fit at the large size drops every card to the small size; an
        // empty list returns Large.
        foreach (var offer in offers)
        {
            // A pact is checked by PactCard's own layout; a plain boon fits when its effect,
            // starting at 100, ends by 208.
            if (!(offer.Curse is { } curse
                ? PactCard.Fits(offer.Boon, curse, Large)
                : EffectTop + LinesHeight(RuneTexts.Effect(offer.Boon), Large) <= Height - BottomMargin))
                return Small;
        }
        return Large;
    }

    /// <summary>Draws an offer's card in its box, lifted and glowing when selected.</summary>
    public static void Draw(CanvasItem canvas, Rect2 box, RuneOffer offer,
        bool selected, double time, float textPixel)
    {
        var accent = AccentColor(offer.Boon);

        // The button is drawn with the unlifted box; only the glow, ornaments and text use the
        // raised position below.
        DrawButton(canvas, box, selected, accent);

        // The selected card is lifted, and glows around its edge.
        if (selected)
        {
            // Rect2 is a value type, so raising the box changes only this method's copy.
            box.Position -= new Vector2(0f, Lift);
            GlowFrame.Draw(canvas, box, accent, time, GlowLayers, 2);
        }

        var rune = offer.Boon;
        // Ornaments are drawn for every banish and every boon above common, brighter when
        // selected, with the Epic flag passed on.
        if (rune.Kind == RuneKind.Banish || rune.Rarity != RuneRarity.Common)
            CardOrnaments.Draw(canvas, box, 6f, selected ? accent : accent.Darkened(0.45f),
                rune.Rarity == RuneRarity.Epic);

        var center = box.Position.X + box.Size.X / 2f;
        var top = box.Position.Y;

        // An offer with a curse bound to it is drawn as a pact, showing both.
        if (offer.Curse is { } curse)
            PactCard.Draw(canvas, offer.Boon, curse, center, top, textPixel);
        else
            DrawBoon(canvas, offer.Boon, center, top, textPixel);
    }

    /// <summary>
    /// The card's base: its face, lighter when selected, inside a bevel lit in the accent along the
    /// top and left and shaded along the bottom and right, and a thin frame around it all.
    /// </summary>
    private static void DrawButton(CanvasItem canvas, Rect2 box, bool selected, Color accent)
    {
        canvas.DrawRect(box, selected ? UiColors.Runes.FaceSelected : UiColors.Runes.Face);
        var light = accent.Darkened(selected ? 0.3f : 0.55f);
        var shade = accent.Darkened(0.8f);
        // The shaded sides are drawn last, so they take the corners where they meet the lit ones.
        canvas.DrawRect(new Rect2(box.Position, new Vector2(box.Size.X, BevelWidth)), light);
        canvas.DrawRect(new Rect2(box.Position, new Vector2(BevelWidth, box.Size.Y)), light);
        canvas.DrawRect(new Rect2(box.Position.X, box.End.Y - BevelWidth, box.Size.X, BevelWidth), shade);
        canvas.DrawRect(new Rect2(box.End.X - BevelWidth, box.Position.Y, BevelWidth, box.Size.Y), shade);
        canvas.DrawRect(box, Frame, false, 1f);
    }

    /// <summary>Draws a plain offer's boon.</summary>
    private static void DrawBoon(CanvasItem canvas, Rune rune, float center, float top,
        float pixel)
    {
        DrawTitle(canvas, rune, center, top);
        float effectTop;

        // A banish takes no rarity roll, so it has no rarity word, and its rule is drawn in gold
        // rather than in a rarity colour.
        if (rune.Kind == RuneKind.Banish)
        {
            // A banish shows the wand in place of the marks and the rarity.
            MagicWand.DrawSprite(canvas, new Vector2(center, top + MarksTop + 22f), 0f, 3f,
                1f);
            DrawRule(canvas, center, top + RuleTop, Gold);
            effectTop = top + EffectTop;
        }
        else
        {
            RuneMarks.DrawCentered(canvas, rune, center, top + MarksTop);

            PixelFont.DrawCentered(canvas, RuneTexts.Rarity(rune), center, top + RarityTop,
                Large, RarityColor(rune), true);
            DrawRule(canvas, center, top + RuleTop, RarityColor(rune));
            effectTop = top + EffectTop;
        }

        // Centred as a block in the space below the rule.
        var body = RuneTexts.Effect(rune);
        // Centring gives Floor((108 - height) / 2) with a floor of zero; for example, an effect 40
        // pixels tall starts 34 pixels below EffectTop.
        DrawLines(canvas, body, pixel, center, effectTop + Centring(LinesHeight(body, pixel)), Colors.White);
    }

    /// <summary>Half of what is left of the effect's space, to centre a block of this height in it.</summary>
    internal static float Centring(float height) =>
        Mathf.Max(0f, Mathf.Floor((Height - EffectTop - BottomMargin - height) / 2f));

    /// <summary>The rule across a card, darker than its colour.</summary>
    internal static void DrawRule(CanvasItem canvas, float center, float y, Color color) =>
        canvas.DrawRect(new Rect2(Mathf.Round(center - RuleWidth / 2f), y, RuleWidth, 1f),
            color.Darkened(0.35f));

    /// <summary>A card's title, at the largest size up to <see cref="Large" /> that fits its width.</summary>
    internal static void DrawTitle(CanvasItem canvas, Rune rune, float center, float top)
    {
        var title = RuneTexts.Title(rune);
        // FitPixel picks a title size no larger than Large whose width fits within the 170-pixel
        // inner width.
        PixelFont.DrawCentered(canvas, title, center, top + TitleTop,
            PixelFont.FitPixel(title, Inner, Large, null), Gold, true);
    }

    /// <summary>Draws text wrapped to a card's width, each line centred.</summary>
    internal static void DrawLines(CanvasItem canvas, string text, float pixel,
        float center, float top, Color color)
    {
        var lines = PixelFont.Wrap(text, pixel, Inner);
        for (int row = 0; row < lines.Count; row++)
        {
            // Each row advances by the line height plus a 4-pixel gap; LinesHeight counts the same
            // step but drops the last gap, so a block of n lines is n * step - 4 tall.
            var y = top + row * LineStep(pixel);
            PixelFont.DrawCentered(canvas, lines[row], center, y, pixel, color, true);
        }
    }

    /// <summary>How tall a card's effect is.</summary>
    internal static float LinesHeight(string text, float pixel) =>
        PixelFont.Wrap(text, pixel, Inner).Count * LineStep(pixel) - LineGap;

    /// <summary>One line's advance: its height and the gap below it.</summary>
    private static float LineStep(float pixel) => PixelFont.LineHeight(pixel) + LineGap;

    /// <summary>The colour of a rune's rarity, with curses in a set of their own.</summary>
    public static Color RarityColor(Rune rune)
    {
        // Curses use their own palette, and a rarity outside the four known values throws for
        // curses and boons alike.
        if (rune.IsCurse)
            return rune.Rarity switch
            {
                RuneRarity.Common => UiColors.Runes.CurseCommon,
                RuneRarity.Uncommon => UiColors.Runes.CurseUncommon,
                RuneRarity.Rare => UiColors.Runes.CurseRare,
                RuneRarity.Epic => UiColors.Runes.CurseEpic,
                _ => throw new System.ArgumentOutOfRangeException(nameof(rune), rune.Rarity, "Unknown rarity."),
            };

        return rune.Rarity switch
        {
            RuneRarity.Common => Dim,
            RuneRarity.Uncommon => UiColors.Runes.Uncommon,
            RuneRarity.Rare => UiColors.Runes.Rare,
            RuneRarity.Epic => UiColors.Runes.Epic,
            _ => throw new System.ArgumentOutOfRangeException(nameof(rune), rune.Rarity, "Unknown rarity."),
        };
    }

    /// <summary>The colour a card is framed and lit in.</summary>
    public static Color AccentColor(Rune boon)
    {
        if (boon.Kind == RuneKind.Banish)
            return Gold;

        // Common boons get a dedicated accent and rare boons get gold, while uncommon and epic
        // boons use their rarity colour.
        return boon.Rarity switch
        {
            RuneRarity.Common => UiColors.Runes.CommonAccent,
            RuneRarity.Rare => Gold,
            _ => RarityColor(boon),
        };
    }
}
