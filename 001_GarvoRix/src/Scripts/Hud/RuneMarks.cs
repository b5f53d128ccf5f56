/*
 * Draws rune marks as pixel art from 13-by-13 character bitmaps and a computed disc, filling each
 * cell as a square of the given pixel size. DrawCentered lays out one mark per rarity step in a
 * row and snaps its start to the pixel grid. DrawOne draws a single mark, shadow first and art
 * over it, so later rectangles cover earlier ones. Characters map to colours through a per-call
 * function, and cells mapped to null are left untouched.
 */
using System;
using GarvoRix.Core.Runes;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// A rune's mark as pixel art: a star for a boon, a pentagram in a disc for
/// a curse. Positions are rounded to whole pixels so the art stays crisp.
/// </summary>
public static class RuneMarks
{
    private static readonly Color StarFill = UiColors.Runes.StarFill;
    private static readonly Color StarLight = UiColors.Runes.StarLight;
    private static readonly Color StarShadow = UiColors.Runes.StarShadow;
    private static readonly Color CurseLine = UiColors.Runes.CurseLine;
    private static readonly Color CurseDisc = UiColors.Runes.CurseDisc;
    private static readonly Color CurseShadow = new Godot.Color(Godot.Colors.Black, 0.6f);

    /// <summary>Every mark is thirteen pixels across.</summary>
    public const int Cells = 13;

    /// <summary>The pixel size of a rune's mark on its card.</summary>
    public const float CardPixel = 2f;

    private const float Spacing = 6f;

    /// <summary>
    /// '#' cells take the fill colour and '+' cells the highlight; '.' cells stay empty, and every
    /// non-'.' cell is also drawn in the shadow pass.
    /// </summary>
    private static readonly string[] Star =
    {
        "......#......",
        "......#......",
        ".....###.....",
        ".....#+#.....",
        "....##+##....",
        "#############",
        ".###+#######.",
        "..#########..",
        "...#######...",
        "...###.###...",
        "..###...###..",
        "..##.....##..",
        ".##.......##.",
    };

    /// <summary>
    /// Only '#' cells are drawn, in the curse line colour, on top of the disc.
    /// </summary>
    private static readonly string[] Pentagram =
    {
        ".............",
        "..#.......#..",
        "..###...###..",
        "...#.#.#.#...",
        "...#..#..#...",
        "...###.###...",
        "...##...##...",
        ".##.#...#.##.",
        "#############",
        ".....#.#.....",
        ".....#.#.....",
        "......#......",
        "......#......",
    };

    /// <summary>
    /// Relies on the rarity enum's numeric order: value 0 gives one mark, value 1 gives two, and so
    /// on.
    /// </summary>
    public static int Count(RuneRarity rarity) => (int)rarity + 1;

    public static float Width(float pixel) => Cells * pixel;

    /// <summary>One rune's mark, with a shadow one pixel down and to the right.</summary>
    public static void DrawOne(CanvasItem canvas, bool curse, Vector2 topLeft, float pixel)
    {
        // Together with the snap in DrawCentered, this rounding keeps every cell rectangle on
        // whole screen pixels when pixel is a whole number.
        topLeft = topLeft.Round();
        if (curse)
        {
            DrawDisc(canvas, topLeft + new Vector2(pixel, pixel), pixel, CurseShadow);
            DrawDisc(canvas, topLeft, pixel, CurseDisc);
            DrawBitmap(canvas, Pentagram, topLeft, pixel, c => c == '#' ? CurseLine : null);
            return;
        }

        // The shadow offset is one art cell in pixel units, not one screen pixel.
        DrawBitmap(canvas, Star, topLeft + new Vector2(pixel, pixel), pixel, c => c == '.' ? null : StarShadow);
        DrawBitmap(canvas, Star, topLeft, pixel, c => c switch
        {
            '#' => StarFill,
            '+' => StarLight,
            _ => null,
        });
    }

    /// <summary>
    /// A rune's marks in one row, one per rarity step, centred on centerX.
    /// </summary>
    public static void DrawCentered(CanvasItem canvas, Rune rune, float centerX, float top)
    {
        int count = Count(rune.Rarity);
        float width = Width(CardPixel);
        float total = count * width + (count - 1) * Spacing;
        // Snaps the row's start to a multiple of CardPixel: one mark (width 26) centred on 100.6
        // starts at 87.6, and 87.6 / 2 = 43.8 rounds to 44, giving x = 88.
        float x = Mathf.Round((centerX - total / 2f) / CardPixel) * CardPixel;
        for (int i = 0; i < count; i++, x += width + Spacing)
            DrawOne(canvas, rune.IsCurse, new Vector2(x, top), CardPixel);
    }

    /// <summary>Whether a cell lies within the disc, whose centre sits half a cell low.</summary>
    private static bool InDisc(int x, int y)
    {
        float dx = x - 6f;
        float dy = y - 6f - 0.5f;
        // Compares squared distance to skip a square root: cell (0, 6) gives 36 + 0.25 = 36.25 and
        // is inside, while corner (0, 0) gives 36 + 42.25 = 78.25 and is outside.
        return dx * dx + dy * dy <= 46.24f;
    }

    private static void DrawDisc(CanvasItem canvas, Vector2 topLeft, float pixel, Color color)
    {
        for (int y = 0; y < Cells; y++)
            for (int x = 0; x < Cells; x++)
                if (InDisc(x, y))
                    canvas.DrawRect(new Rect2(topLeft.X + x * pixel, topLeft.Y + y * pixel, pixel, pixel), color);
    }

    private static void DrawBitmap(CanvasItem canvas, string[] rows, Vector2 topLeft, float pixel, Func<char, Color?> colorOf)
    {
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
                if (colorOf(rows[y][x]) is { } color)
                    canvas.DrawRect(new Rect2(topLeft.X + x * pixel, topLeft.Y + y * pixel, pixel, pixel), color);
    }
}
