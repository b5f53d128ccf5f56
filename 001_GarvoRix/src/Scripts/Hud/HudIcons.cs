/*
 * Draws the HUD's small bitmap icons by turning rows of characters into filled squares on a Godot
 * CanvasItem. In each icon, '.' is skipped and every other character becomes one square, with a
 * per-icon lambda choosing its colour, so '+' can mark a highlight or sand. DrawHearts, DrawHeart
 * and DrawHourglass all route through DrawBitmap. Only DrawHeart passes a pixel size; the others
 * draw one unit per character. The width properties let callers lay out around the icons before
 * drawing them.
 */
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The HUD's pixel icons — hearts for the player's lives, plus the timer's hourglass. Each is
/// a small bitmap drawn one pixel at a time, so the art and the playing field share a scale.</summary>
public static class HudIcons
{
    /// <summary>A heart's width in pixels — five icons and four gaps of two make the 43-pixel width
    /// <see cref="HeartsWidth"/> reports, to the pixel.</summary>
    public const int HeartWidth = 7;
    private const int HeartGap = 2;

    /// <summary>The width a row of five hearts occupies, for the caller placing one.</summary>
    public static float HeartsWidth => 5 * HeartWidth + 4 * HeartGap;
    /// <summary>
    /// Taken from the first row alone (five characters), so every row of the hourglass must keep
    /// that width.
    /// </summary>
    public static float HourglassWidth => Hourglass[0].Length;

    /// <summary>
    /// '#' is fill, '+' is the highlight pixel and '.' is left transparent; the rows must stay
    /// seven wide to match HeartWidth.
    /// </summary>
    private static readonly string[] Heart =
    [
        ".##.##.",
        "#+#####",
        "#######",
        "#######",
        ".#####.",
        "..###..",
        "...#..."
    ];

    // The heart's outline alone, for a life that has been lost.
    private static readonly string[] HollowHeart =
    [
        ".##.##.",
        "#..#..#",
        "#.....#",
        "#.....#",
        ".#...#.",
        "..#.#..",
        "...#..."
    ];

    /// <summary>
    /// '#' takes the glass colour passed to DrawHourglass and '+' is sand.
    /// </summary>
    private static readonly string[] Hourglass =
    [
        "#####",
        "#+++#",
        ".#+#.",
        "..#..",
        ".#.#.",
        "#+++#",
        "#####"
    ];

    private static readonly Color HeartFill = UiColors.Hud.HeartFill;
    private static readonly Color HeartLight = UiColors.Hud.HeartLight;
    private static readonly Color HeartHollow = UiColors.Hud.HeartHollow;
    private static readonly Color Sand = UiColors.Hud.Sand;

    /// <summary>Draws five hearts from <paramref name="topLeft"/> left to right — a full heart for each
    /// life the player still has, a hollow one for each lost, five in all.</summary>
    public static void DrawHearts(CanvasItem canvas, int lives, Vector2 topLeft)
    {
        // Always five icons: lives of five or more gives five full hearts, and zero or less gives
        // five hollow ones; with lives = 3, indices 0–2 are full and 3–4 hollow.
        for (int index = 0; index < 5; index++)
        {
            // The step of 9 is HeartWidth plus HeartGap, so the fifth heart starts at x+36 and
            // ends at x+43, matching HeartsWidth.
            Vector2 cell = topLeft + new Vector2(index * 9, 0);
            if (index < lives)
                DrawBitmap(canvas, Heart, cell, c => c == '+' ? HeartLight : HeartFill);
            else
                DrawBitmap(canvas, HollowHeart, cell, _ => HeartHollow);
        }
    }
    /// <summary>
    /// The silhouette is drawn first, one scaled pixel down and right, so the coloured heart covers
    /// all of it but a drop shadow on those edges.
    /// </summary>
    public static void DrawHeart(CanvasItem canvas, Vector2 topLeft, float pixel)
    {
        DrawBitmap(canvas, Heart, topLeft + new Vector2(pixel, pixel), _ => UiColors.Shadow, pixel);
        DrawBitmap(canvas, Heart, topLeft, c => c == '+' ? HeartLight : HeartFill, pixel);
    }
    public static void DrawHourglass(CanvasItem canvas, Vector2 topLeft, Color glass) =>
        DrawBitmap(canvas, Hourglass, topLeft, c => c == '+' ? Sand : glass);

    /// <summary>
    /// Each character becomes a pixel-by-pixel square at (col, row) times pixel, so pixel = 3 makes
    /// a heart 21 units wide.
    /// </summary>
    private static void DrawBitmap(CanvasItem canvas, string[] rows, Vector2 topLeft, System.Func<char, Color> colorOf, float pixel = 1f)
    {
        for (int row = 0; row < rows.Length; row++)
        for (int col = 0; col < rows[row].Length; col++)
        {
            if (rows[row][col] == '.') continue;
            canvas.DrawRect(new Rect2(topLeft.X + col * pixel, topLeft.Y + row * pixel,
                pixel, pixel), colorOf(rows[row][col]));
        }
    }
}
