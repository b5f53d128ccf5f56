/*
 * Stamps pixel ornaments from fixed dot tables, one 1×1 rectangle per dot. The corner table is
 * written for the top-left corner and mirrored on both axes into the other three corners. The
 * diamond table is centred on the box's middle column, drawn along the top edge and flipped
 * vertically onto the bottom edge. The large flag swaps both tables together. Every position is
 * offset by inset from the box edges.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The filigree corners and diamonds the card frames and headings share,
/// drawn dot by dot on the pixel grid.
/// </summary>
public static class CardOrnaments
{
    /// <summary>
    /// Offsets from the top-left inset corner, x to the right and y down; mirroring negates x, y or
    /// both for the other corners.
    /// </summary>
    static readonly Vector2I[] SmallCorner =
    [
        new(0, 0), new(1, 0), new(2, 0), new(3, 0), new(4, 0), new(5, 0),
        new(0, 1), new(0, 2), new(0, 3), new(0, 4), new(0, 5),
        new(4, 1), new(1, 4),
        new(2, 2),
    ];
    /// <summary>
    /// Offsets from the centre column on the edge row, including two lone side dots 4 px out.
    /// </summary>
    static readonly Vector2I[] SmallDiamond =
    [
        new(0, -1), new(-1, 0), new(0, 0), new(1, 0), new(0, 1),
        new(-4, 0), new(4, 0),
    ];
    static readonly Vector2I[] LargeCorner =
    [
        new(0, 0), new(1, 0), new(2, 0), new(3, 0), new(4, 0), new(5, 0),
        new(6, 0), new(7, 0), new(8, 0),
        new(0, 1), new(0, 2), new(0, 3), new(0, 4), new(0, 5),
        new(0, 6), new(0, 7), new(0, 8),
        new(7, 1), new(6, 2), new(1, 7), new(2, 6),
        new(2, 2), new(3, 3), new(5, 5),
    ];
    static readonly Vector2I[] LargeDiamond =
    [
        new(0, -1), new(-1, 0), new(0, 0), new(1, 0),
        new(-2, 1), new(-1, 1), new(0, 1), new(1, 1), new(2, 1),
        new(-1, 2), new(0, 2), new(1, 2),
        new(0, 3),
        new(-5, 1), new(5, 1), new(-7, 1), new(7, 1),
    ];

    /// <summary>
    /// The four inset corners and the centred top and bottom, in one
    /// colour.
    /// </summary>
    public static void Draw(CanvasItem canvas, Rect2 box, float inset, Color color, bool large = false)
    {
        var corner = large ? LargeCorner : SmallCorner;
        var diamond = large ? LargeDiamond : SmallDiamond;
        var left = box.Position.X + inset;
        // Subtracting 1 makes offset 0 land on the last pixel inside the inset. For a box at x 0
        // and width 100 with inset 4, left is 4 and right is 95, leaving 4 bare pixels on each
        // side.
        var right = box.End.X - inset - 1;
        var top = box.Position.Y + inset;
        var bottom = box.End.Y - inset - 1;
        foreach (var point in corner)
        {
            Dot(canvas, left + point.X, top + point.Y, color);
            Dot(canvas, right - point.X, top + point.Y, color);
            Dot(canvas, left + point.X, bottom - point.Y, color);
            Dot(canvas, right - point.X, bottom - point.Y, color);
        }
        // Flooring keeps the centre on a whole pixel; a box at x 0 that is 101 wide centres on 50.
        var midX = Mathf.Floor(box.Position.X + box.Size.X / 2);
        foreach (var point in diamond)
        {
            Dot(canvas, midX + point.X, top + point.Y, color);
            // Negating y turns the bottom diamond inward, mirroring the top one.
            Dot(canvas, midX + point.X, bottom - point.Y, color);
        }
    }

    static void Dot(CanvasItem canvas, float x, float y, Color color) =>
        canvas.DrawRect(new Rect2(x, y, 1, 1), color);
}
