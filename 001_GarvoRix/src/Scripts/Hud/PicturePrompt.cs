/*
 * Draws a fixed "press a key to continue" line centred over a translucent black band along the
 * bottom of the screen, sized from the font's line height and the key caps' padding.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The line at the foot of a full-screen picture: the keys to carry on, over a band of black.
/// </summary>
public static class PicturePrompt
{
    /// <summary>The line itself.</summary>
    public const string Text = "Press {Enter} or {Space} to continue";

    private const float Pixel = 2f;
    private const float BandPadding = 3f;

    /// <summary>The band's fill: dark enough that both the line and the picture behind it are read.</summary>
    private static readonly Color Band = new(Colors.Black, 0.6f);

    /// <summary>Draws the line and its band at the foot of the screen.</summary>
    public static void Draw(CanvasItem canvas)
    {
        // The block is one line at pixel size 2, plus key-cap padding above and below, plus band
        // padding above and below.
        var blockHeight = PixelFont.LineHeight(Pixel) + 2f * KeyCapText.CapPaddingY(Pixel) + 2f * BandPadding;
        // The band's bottom edge is at y 384, and it spans x 12 to 628.
        canvas.DrawRect(new Rect2(12f, 384f - blockHeight,
            616f, blockHeight), Band);

        // The line sits inside the band, below its padding and the key caps' own.
        var lineTop = 384f - blockHeight + BandPadding + KeyCapText.CapPaddingY(Pixel);
        // The text is centred on x 320, which is the band's midpoint (12 + 616 / 2).
        KeyCapText.DrawCentered(canvas, Text, 320f, lineTop, Pixel, Colors.White);
    }
}
