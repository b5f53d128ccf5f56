using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>Small helpers the tutorial cards and the How to Play page share for laying text out.</summary>
public static class TutorialWriting
{
    public const float TextPixel = 2;
    public const float LineStep = 18;
    public const float ItemGap = 8;

    public static float Centered(CanvasItem canvas, string text, float centerX, float top, float width)
    {
        float y = top;
        foreach (string line in PixelFont.Wrap(text, TextPixel, width))
        {
            PixelFont.DrawCentered(canvas, line, centerX, y, TextPixel, Colors.White, true);
            y += LineStep;
        }

        // This returns top plus 18 for each wrapped line, or top unchanged when wrapping yields no
        // lines.
        return y;
    }

    public static float Left(CanvasItem canvas, string text, Vector2 position, float width)
    {
        float y = position.Y;
        foreach (string line in PixelFont.Wrap(text, TextPixel, width))
        {
            PixelFont.Draw(canvas, line, new Vector2(position.X, y), TextPixel, Colors.White, true, false);
            y += LineStep;
        }

        return y;
    }

    /// <summary>Bulleted list inside one column; returns the bottom edge.</summary>
    public static float Bullets(CanvasItem canvas, string[] items, float left, float right, float top)
    {
        // The bullet dot is centred 6 pixels in, and the text hangs 22 pixels in, so wrapped lines
        // stay clear of the dot.
        const float hang = 22;
        float textX = left + hang;
        float y = top;
        foreach (string item in items)
        {
            // The dot is centred 6 pixels below the item's top, level with its first line.
            canvas.DrawCircle(new Vector2(left + 6, y + 6), 3, UiColors.Gold);
            // The next item starts 8 pixels below the last wrapped line of this one.
            y = Left(canvas, item, new Vector2(textX, y), right - textX) + ItemGap;
        }

        return y;
    }
}
