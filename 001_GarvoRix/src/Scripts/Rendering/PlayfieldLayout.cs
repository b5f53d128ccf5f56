/*
 * Converts grid cells and fractional display positions to pixels in the 640x400 base picture.
 * Every result is offset by Origin, which puts the grid FrameSide pixels in from the left and
 * HudHeight pixels down from the top, and is scaled by CellSize.
 */
using GarvoRix.Core.Playfield;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// The fixed screen layout: the 640x400 base picture, the HUD strip above the play field and the
/// border around it.
/// </summary>
public static class PlayfieldLayout
{
    /// <summary>Size of one cell in pixels.</summary>
    public const int CellSize = 4;

    /// <summary>The band of HUD above the play field.</summary>
    public const int HudHeight = 32;

    /// <summary>The play field's border: picture kept beyond the grid.</summary>
    public const int FrameSide = 12;
    public const int FrameBottom = 16;

    /// <summary>Size of the base picture.</summary>
    public const int BaseWidth = 640;
    public const int BaseHeight = 400;

    /// <summary>
    /// Cell (0, 0) has its top-left at pixel (12, 32).
    /// </summary>
    public static readonly Vector2 Origin = new(FrameSide, HudHeight);

    public static Rect2 BaseRect => new(0, 0, BaseWidth, BaseHeight);

    /// <summary>
    /// 154x88 cells are 616x352 pixels. With the frame, 12 + 616 + 12 = 640 across and 32 + 352 +
    /// 16 = 400 down, exactly the base picture.
    /// </summary>
    public static Rect2 DefaultPlayfieldRect => new(Origin, new Vector2(PlayfieldDefaults.Width, PlayfieldDefaults.Height) * CellSize);

    public static Vector2 CellToPixel(GridPosition cell) =>
        Origin + new Vector2(cell.X, cell.Y) * CellSize;

    /// <summary>Centre of a display position, matching <see cref="CellRect"/>.</summary>
    public static Vector2 CellCenter(CellPoint point) =>
        Origin + (new Vector2((float)point.X, (float)point.Y) + new Vector2(0.5f, 0.5f)) * CellSize;

    /// <summary>Centre of a cell, from its top-left pixel.</summary>
    public static Vector2 CellCenter(GridPosition cell) =>
        CellToPixel(cell) + Vector2.One * CellSize / 2f;

    /// <summary>The pixel rect of a cell.</summary>
    public static Rect2 CellRect(GridPosition cell) => new(CellToPixel(cell), new Vector2(CellSize, CellSize));

    /// <summary>A part of a cell in cell units: <c>(0, 0)</c> top-left, size <c>(1, 1)</c> the whole cell.</summary>
    public static Rect2 CellPieceRect(GridPosition cell, double x, double y, double width, double height) =>
        new(CellToPixel(cell) + new Vector2((float)x, (float)y) * CellSize,
            new Vector2((float)width, (float)height) * CellSize);

    public static Rect2 PlayfieldRect(PlayfieldGrid grid) =>
        new(Origin, new Vector2(grid.Width, grid.Height) * CellSize);
}
