/*
 * Draws the rune choice screens over the playfield: a row of offered cards with key prompts
 * beneath, and a list of curses to banish. Each draw call first fills the whole playfield
 * rectangle, so it covers whatever was drawn before. RuneChoiceIntent is the value a caller can
 * use to report what a key press on these screens means: ignored, handled, a reroll, or a chosen
 * offer with an optional curse to banish.
 */
using System.Collections.Generic;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// Offer is the index of the taken offer and only matters with Choose; Banished carries the curse
/// picked from the banish list, if any.
/// </summary>
public readonly record struct RuneChoiceIntent(
    RuneChoiceAction Action,
    int Offer = 0,
    Rune? Banished = null)
{
    public static RuneChoiceIntent Ignored => new(RuneChoiceAction.Ignored);

    public static RuneChoiceIntent Handled => new(RuneChoiceAction.Handled);

    public static RuneChoiceIntent Reroll => new(RuneChoiceAction.Reroll);

    public static RuneChoiceIntent Choose(int offer, Rune? banished = null) =>
        new(RuneChoiceAction.Choose, offer, banished);
}

public static class RuneChoicePanel
{
    private static readonly Color Fill = UiColors.Panel;
    private static readonly Color Selected = UiColors.Gold;
    private static readonly Color Dim = UiColors.Dim;
    private const float Gap = 10f;
    private const float CardsTop = 78f;
    private const float KeysTop = 316f;
    private const float KeyScale = 2f;

    private static float Center => PixelFont.GameWidth / 2f;

    public static void DrawOffers(
        CanvasItem canvas,
        IReadOnlyList<RuneOffer> offers,
        int selected,
        double time = 0,
        bool boon = false,
        int rerollsLeft = 0)
    {
        DrawBackdrop(canvas);
        PixelFont.DrawCentered(canvas, boon ? "Choose a boon" : "Choose a rune", Center, 44f, 3f, Selected, shadow: true);
        // Cards are centred as one row: three offers give 3 × 190 + 2 × 10 = 590, so the first
        // card starts at (640 − 590) / 2 = 25. With no offers the loop draws nothing.
        float totalWidth = offers.Count * RuneCard.Width + (offers.Count - 1) * Gap;
        float x = (PixelFont.GameWidth - totalWidth) / 2f;
        // The text pixel size is computed once from all offers and passed to every card, so all
        // cards share one text size.
        float textPixel = RuneCard.TextPixel(offers);
        for (int i = 0; i < offers.Count; i++)
        {
            RuneCard.Draw(canvas, new Rect2(x, CardsTop, RuneCard.Width, RuneCard.Height), offers[i], i == selected, time, textPixel);
            x += RuneCard.Width + Gap;
        }
        DrawKeys(canvas, rerollsLeft);
    }

    private static void DrawKeys(CanvasItem canvas, int rerollsLeft)
    {
        // Doubled braces give the literal {R} and {Esc} tokens; the reroll hint appears only while
        // rerolls remain.
        string second = rerollsLeft > 0
            ? $"{{R}} new runes ({rerollsLeft} left)    {{Esc}} your runes"
            : "{Esc} your runes";
        // The second row sits one key-cap height lower, counting padding above and below, plus 8.
        float pitch = PixelFont.LineHeight(KeyScale) + 2 * KeyCapText.CapPaddingY(KeyScale) + 8;
        KeyCapText.DrawCentered(canvas, "{Left}/{Right} select    {Enter} or {Space} to take it", Center, KeysTop, KeyScale, Colors.White);
        KeyCapText.DrawCentered(canvas, second, Center, KeysTop + pitch, KeyScale, Dim);
    }

    public static void DrawBanishList(CanvasItem canvas, IReadOnlyList<Rune> curses, int selected, MagicWand? wand = null)
    {
        DrawBackdrop(canvas);
        PixelFont.DrawCentered(canvas, "Banish which curse?", Center, 52f, 3f, Selected, shadow: true);
        BanishList.Draw(canvas, curses, selected, wand);
        PixelFont.DrawCentered(canvas, "Up/Down: select    Enter/Space: banish    Esc: back", Center, 362f, 1f, Colors.White, shadow: true);
    }

    private static void DrawBackdrop(CanvasItem canvas) =>
        canvas.DrawRect(PlayfieldLayout.DefaultPlayfieldRect, Fill);
}
