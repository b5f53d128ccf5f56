/*
 * Draws a one-pixel, semi-transparent gold line across a box at a given height, inset 24 pixels
 * from each side, with Y rounded to a whole pixel.
 */
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The gold rule that closes a Loot-Card's title band.</summary>
public static class TitleRule
{
    private static readonly Color Gold = new Color(UiColors.Frame, 0.6f);

    private const float Inset = 24.0f;

    public static void Draw(CanvasItem canvas, Rect2 box, float y)
    {
        canvas.DrawRect(
            new Rect2(box.Position.X + Inset, Mathf.Round(y), box.Size.X - (Inset * 2.0f), 1.0f),
            Gold);
    }
}
