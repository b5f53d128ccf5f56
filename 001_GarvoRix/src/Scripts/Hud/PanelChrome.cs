/*
 * Paints the backing shared by body-screen panels: a box in the theme panel colour at 0.95 alpha
 * inside a 2-pixel frame outline, and a translucent black wash over the playfield's base
 * rectangle.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The chrome behind every panel on a body screen: a box of the theme's colours, and the
/// darkening under a panel.
/// </summary>
public static class PanelChrome
{
    /// <summary>Draws a panel's box: the theme's panel colour, nearly opaque, in its frame.</summary>
    public static void Box(CanvasItem canvas, Rect2 box)
    {
        canvas.DrawRect(box, new Color(UiColors.Panel, 0.95f));
        // The outline is drawn after the fill so that it lies on top of the box's edge.
        canvas.DrawRect(box, UiColors.Frame, false, 2f);
    }

    /// <summary>
    /// Darkens the whole playfield under a panel, so that the panel is readable against
    /// whatever is behind it.
    /// </summary>
    public static void Dim(CanvasItem canvas, float alpha) =>
        canvas.DrawRect(PlayfieldLayout.BaseRect, new Color(Colors.Black, alpha));
}
