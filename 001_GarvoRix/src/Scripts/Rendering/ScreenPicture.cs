/*
 * Letterboxes a picture into the base picture, centred at its own proportions, over a fill colour,
 * and fades both by one alpha.
 */
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using GarvoRix.Scripts.Hud;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Drawing a whole picture across the full picture area, keeping its own proportions rather than
/// stretching.
/// </summary>
public static class ScreenPicture
{
    /// <summary>
    /// Draws <paramref name="picture"/> across the whole base picture, keeping its proportions, with
    /// <paramref name="fill"/> around it if the picture does not cover all of it; no picture draws
    /// the fill alone. An <paramref name="alpha"/> below 1 fades it in over whatever is already
    /// there.
    /// </summary>
    public static void DrawFitted(CanvasItem canvas, Texture2D? picture, Color fill, float alpha = 1f)
    {
        var baseSize = PlayfieldLayout.BaseRect.Size;
        // The fill is drawn first with its own alpha scaled by the fade, so a fade-in fades the
        // border as well as the picture.
        canvas.DrawRect(PlayfieldLayout.BaseRect, new Color(fill, fill.A * alpha));
        if (picture == null)
            return;
        var size = picture.GetSize();
        // The smaller ratio makes the whole picture fit. For example, 1280x1000 gives min(0.5,
        // 0.4) = 0.4, so it is shown at 512x400 with an offset of (64, 0).
        var scale = Mathf.Min(baseSize.X / size.X, baseSize.Y / size.Y);
        var shown = size * scale;
        canvas.DrawTextureRect(picture, new Rect2((baseSize - shown) / 2, shown), tile: false,
            modulate: new Color(Colors.White, alpha));
    }
}
