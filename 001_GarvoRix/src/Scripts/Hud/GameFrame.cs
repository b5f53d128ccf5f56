/*
 * Paints the fixed 640×400 screen frame. Wood fills the four strips around the playfield, leaving
 * the playfield itself unpainted. A raised 2 px bevel runs around the whole screen, and a sunken
 * bevel runs around the playfield. InsetBox and WoodPanel reuse the same bevel helper for smaller
 * parts. Raised and sunken differ only in which colour takes the top and left edges.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The 640×400 workshop frame: 2 px bevels on pixel boundaries.</summary>
public static class GameFrame
{
    public static readonly Color Wood = UiColors.Board.Wood;
    public static readonly Color Light = UiColors.Board.Light;
    public static readonly Color Dark = UiColors.Board.Dark;
    public static readonly Color Inset = UiColors.Board.Inset;

    public const float Bevel = 2;
    public const float RimOverlap = 1;

    /// <summary>Draws the frame: a raised rim around the 640×400 chrome and a sunken rim around the playfield.</summary>
    public static void Draw(CanvasItem canvas, Rect2 playfield)
    {
        // The top and bottom strips span the full width, while the side strips cover only the
        // playfield's height, so no two strips overlap.
        canvas.DrawRect(new Rect2(0, 0, PlayfieldLayout.BaseWidth, playfield.Position.Y), Wood);
        canvas.DrawRect(new Rect2(0, playfield.End.Y, PlayfieldLayout.BaseWidth, PlayfieldLayout.BaseHeight - playfield.End.Y), Wood);
        canvas.DrawRect(new Rect2(0, playfield.Position.Y, playfield.Position.X, playfield.Size.Y), Wood);
        canvas.DrawRect(new Rect2(playfield.End.X, playfield.Position.Y,
            PlayfieldLayout.BaseWidth - playfield.End.X, playfield.Size.Y), Wood);
        Raised(canvas, PlayfieldLayout.BaseRect);
        // Growing by 1 makes the 2 px sunken rim straddle the playfield edge, with one pixel
        // outside and one inside.
        Sunken(canvas, playfield.Grow(RimOverlap));
    }

    public static void InsetBox(CanvasItem canvas, Rect2 box)
    {
        canvas.DrawRect(box, Inset);
        // Growing by the bevel width puts the rim wholly outside the box, so the fill stays
        // uncovered.
        Sunken(canvas, box.Grow(Bevel));
    }

    public static void WoodPanel(CanvasItem canvas, Rect2 panel)
    {
        canvas.DrawRect(panel, Wood);
        Raised(canvas, panel);
    }

    static void Raised(CanvasItem canvas, Rect2 r) => Bevelled(canvas, r, Light, Dark);
    static void Sunken(CanvasItem canvas, Rect2 r) => Bevelled(canvas, r, Dark, Light);

    static void Bevelled(CanvasItem canvas, Rect2 r, Color topLeft, Color bottomRight)
    {
        // The bottom and right strips are drawn last, so they take the top-right and bottom-left
        // corner pixels.
        canvas.DrawRect(new Rect2(r.Position.X, r.Position.Y, r.Size.X, Bevel), topLeft);
        canvas.DrawRect(new Rect2(r.Position.X, r.Position.Y, Bevel, r.Size.Y), topLeft);
        canvas.DrawRect(new Rect2(r.Position.X, r.End.Y - Bevel, r.Size.X, Bevel), bottomRight);
        canvas.DrawRect(new Rect2(r.End.X - Bevel, r.Position.Y, Bevel, r.Size.Y), bottomRight);
    }
}
