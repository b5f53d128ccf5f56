/*
 * Draws the Lives and Runes cards inside a given card rectangle: a gold title at scale 3, then
 * text blocks stacked downward. Each block's top comes from the bottom edge returned by the
 * previous TutorialWriting call, so longer wrapped text pushes everything below it down.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>How Lives work and how runes, pacts and score come about.</summary>
public static class TutorialRuleCards
{
    public static void DrawLives(CanvasItem canvas, Rect2 card)
    {
        // Body text is 40 pixels narrower than the card, and the bullets run from 60 pixels in to
        // 40 pixels before the right edge.
        const float side = 40;
        float centerX = card.Position.X + card.Size.X / 2;
        float width = card.Size.X - side;
        PixelFont.DrawCentered(canvas, TutorialTexts.LivesTitle, centerX, card.Position.Y + 16, 3, UiColors.Gold, true);
        // LivesIntro starts 56 pixels below the card's top, leaving room for the scale-3 title.
        float y = TutorialWriting.Centered(canvas, TutorialTexts.LivesIntro, centerX,
            card.Position.Y + 56, width) + 12;
        y = TutorialWriting.Centered(canvas, TutorialTexts.TimeoutLine, centerX, y, width) + 16;
        y = TutorialWriting.Centered(canvas, TutorialTexts.LivesEarnedHeading, centerX, y, width) + 8;
        TutorialWriting.Bullets(canvas, TutorialTexts.LivesEarnedLines,
            card.Position.X + 60, card.End.X - side, y);
    }

    public static void DrawRunes(CanvasItem canvas, Rect2 card)
    {
        const float side = 30;
        float centerX = card.Position.X + card.Size.X / 2;
        PixelFont.DrawCentered(canvas, TutorialTexts.RunesTitle, centerX, card.Position.Y + 16, 3, UiColors.Gold, true);
        float left = card.Position.X + side;
        float right = card.End.X - 24;
        float y = TutorialWriting.Bullets(canvas, TutorialTexts.RunesLines, left, right,
            card.Position.Y + 56);
        // The pause line sits 12 pixels below the bullets, and the How to Play line starts 30
        // pixels below that, leaving room for the key caps.
        KeyCapText.DrawCentered(canvas, TutorialTexts.PauseLine, centerX, y + 12, 2, Colors.White);
        TutorialWriting.Centered(canvas, TutorialTexts.HowToPlayLine, centerX, y + 42, card.Size.X - 40);
    }
}
