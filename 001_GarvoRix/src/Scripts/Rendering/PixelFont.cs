/*
 * The game's one typeface, drawn in code: every glyph is a small bitmap of rows, and each lit cell
 * becomes a square of the given pixel size drawn with CanvasItem.DrawRect. A line is seven cells
 * tall: capitals, digits and ascenders fill rows 0 to 4, the lowercase body rows 1 to 4 and
 * descenders rows 5 and 6. Glyphs are parsed once, on first use. An accented letter of a name is
 * built from its plain letter and its accent, as NameAlphabet splits it, so only the accents need
 * bitmaps of their own. Measure walks the same advances Draw does, so measured text is exactly
 * what gets drawn.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.HighScores;
using GarvoRix.Scripts.Hud;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// The bitmap font every screen writes in: printable ASCII, the multiplication sign, the arrows of
/// the key caps and the letters a name may hold, at any whole pixel size.
/// </summary>
public static class PixelFont
{
    /// <summary>The width of the game's screen, in the pixels text is laid out in.</summary>
    public const float GameWidth = 640;

    /// <summary>Cells in a line, from the top of a capital to the foot of a descender.</summary>
    private const int Rows = 7;

    /// <summary>The cell a monospaced glyph takes at the least: a digit's width.</summary>
    private const int DigitWidth = 3;

    /// <summary>
    /// Each glyph's rows from the top, split by spaces; '#' is lit and any other character is not,
    /// and the widest row sets the glyph's width. Lowercase bodies start with a blank row.
    /// </summary>
    private static readonly Dictionary<char, string> Bitmaps = new()
    {
        [' '] = "..", ['!'] = "# # # . #", ['"'] = "#.# #.#", ['#'] = ".#.#. ##### .#.#. ##### .#.#.",
        ['$'] = ".### ##.. .##. ..## ###.", ['%'] = "#.# ..# .#. #.. #.#", ['&'] = ".#.. #.#. .#.. #.#. .#.#",
        ['\''] = "# #", ['('] = ".# #. #. #. .#", [')'] = "#. .# .# .# #.", ['*'] = ". #.# .#. #.#",
        ['+'] = ". .#. ### .#.", [','] = ". . . . .# #.", ['-'] = ". . ###", ['.'] = ". . . . #",
        ['/'] = "..# ..# .#. #.. #..", [':'] = ". # . #", [';'] = ". .# . .# #.", ['<'] = "..# .#. #.. .#. ..#",
        ['='] = ". ### . ###", ['>'] = "#.. .#. ..# .#. #..", ['?'] = "##. ..# .#. ... .#.",
        ['@'] = ".##. #..# #.## #... .###", ['['] = "## #. #. #. ##", ['\\'] = "#.. #.. .#. ..# ..#",
        [']'] = "## .# .# .# ##", ['^'] = ".#. #.#", ['_'] = ". . . . . ###", ['`'] = "#. .#",
        ['{'] = ".## .#. #.. .#. .##", ['|'] = "# # # # # # #", ['}'] = "##. .#. ..# .#. ##.", ['~'] = ". .#.# #.#.",

        ['0'] = "### #.# #.# #.# ###", ['1'] = ".#. ##. .#. .#. ###", ['2'] = "##. ..# .#. #.. ###",
        ['3'] = "##. ..# .#. ..# ##.", ['4'] = "#.# #.# ### ..# ..#", ['5'] = "### #.. ##. ..# ##.",
        ['6'] = ".## #.. ### #.# ###", ['7'] = "### ..# .#. .#. .#.", ['8'] = "### #.# ### #.# ###",
        ['9'] = "### #.# ### ..# ##.",

        ['A'] = ".##. #..# #### #..# #..#", ['B'] = "###. #..# ###. #..# ###.", ['C'] = ".### #... #... #... .###",
        ['D'] = "###. #..# #..# #..# ###.", ['E'] = "#### #... ###. #... ####", ['F'] = "#### #... ###. #... #...",
        ['G'] = ".### #... #.## #..# .###", ['H'] = "#..# #..# #### #..# #..#", ['I'] = "### .#. .#. .#. ###",
        ['J'] = "..## ...# ...# #..# .##.", ['K'] = "#..# #.#. ##.. #.#. #..#", ['L'] = "#... #... #... #... ####",
        ['M'] = "#...# ##.## #.#.# #...# #...#", ['N'] = "#..# ##.# #.## #..# #..#", ['O'] = ".##. #..# #..# #..# .##.",
        ['P'] = "###. #..# ###. #... #...", ['Q'] = ".##. #..# #..# #.#. .#.#", ['R'] = "###. #..# ###. #.#. #..#",
        ['S'] = ".### #... .##. ...# ###.", ['T'] = "### .#. .#. .#. .#.", ['U'] = "#..# #..# #..# #..# .##.",
        ['V'] = "#...# #...# .#.#. .#.#. ..#..", ['W'] = "#...# #...# #.#.# ##.## #...#", ['X'] = "#..# #..# .##. #..# #..#",
        ['Y'] = "#.# #.# .#. .#. .#.", ['Z'] = "#### ...# .##. #... ####",

        ['a'] = ". .### #..# #..# .###", ['b'] = "#... ###. #..# #..# ###.", ['c'] = ". .## #.. #.. .##",
        ['d'] = "...# .### #..# #..# .###", ['e'] = ". .##. #### #... .###", ['f'] = "..# .#. ### .#. .#.",
        ['g'] = ". .### #..# #..# .### ...# .##.", ['h'] = "#... ###. #..# #..# #..#", ['i'] = "# . # # #",
        ['j'] = ".# .. .# .# .# .# #.", ['k'] = "#... #..# #.#. ###. #..#", ['l'] = "#. #. #. #. .#",
        ['m'] = ". ####. #.#.# #.#.# #.#.#", ['n'] = ". ###. #..# #..# #..#", ['o'] = ". .##. #..# #..# .##.",
        ['p'] = ". ###. #..# #..# ###. #... #...", ['q'] = ". .### #..# #..# .### ...# ...#", ['r'] = ". #.## ##.. #... #...",
        ['s'] = ". .### ##.. ..## ###.", ['t'] = ".#. ### .#. .#. ..#", ['u'] = ". #..# #..# #..# .###",
        ['v'] = ". #.# #.# #.# .#.", ['w'] = ". #...# #.#.# #.#.# .#.#.", ['x'] = ". #..# .##. .##. #..#",
        ['y'] = ". #..# #..# #..# .### ...# .##.", ['z'] = ". #### ..#. .#.. ####",

        // The receipt's multiplication sign and the arrows on the movement key caps.
        ['×'] = ". #.# .#. #.#", ['↑'] = "..#.. .###. #.#.# ..#.. ..#..", ['↓'] = "..#.. ..#.. #.#.# .###. ..#..",
        ['←'] = "..#.. .#... ##### .#... ..#..", ['→'] = "..#.. ...#. ##### ...#. ..#..",

        // NameAlphabet.ExtraLetters, which have no plain letter to be built on, and the dotless
        // letters an accent replaces the dot of.
        ['Æ'] = ".#### #.#.. ##### #.#.. #.###", ['æ'] = ". .###. #.### #.#.. .####",
        ['Ð'] = ".###. .#..# ###.# .#..# .###.", ['Đ'] = ".###. .#..# ###.# .#..# .###.", ['ð'] = ".#.# ..#. .### #..# .##.",
        ['Ø'] = ".### #.## ##.# #..# ###.", ['ø'] = ". .### #.## ##.# ###.", ['Þ'] = "#... ###. #..# ###. #...",
        ['þ'] = "#... ###. #..# #..# ###. #... #...", ['ß'] = ".##. #..# #.#. #..# #.#.", ['đ'] = "..### .###. #..#. #..#. .###.",
        ['Ħ'] = "#..# #### #..# #### #..#", ['ħ'] = "##.. ###. #..# #..# #..#", ['ı'] = ". . # # #", ['ȷ'] = ".. .. .# .# .# .# #.",
        ['Ł'] = ".#.. .#.. .##. ##.. .###", ['ł'] = ".#. .#. .## ##. .#.", ['Œ'] = ".#### #.#.. #.### #.#.. .####",
        ['œ'] = ". .#.#. #.### #.#.. .#.##", ['Ŧ'] = "### .#. ### .#. .#.", ['ŧ'] = ".#. ### .#. ### ..#",
        ['Ŋ'] = "#..# ##.# #.## #..# #..# ..#.", ['ŋ'] = ". ###. #..# #..# #..# ...# ..#.",
    };

    /// <summary>
    /// Each accent's bitmap, and whether it hangs below its letter; one above sits just over the
    /// letter's top row, one below just under its foot.
    /// </summary>
    private static readonly Dictionary<Diacritic, (string Rows, bool Below)> Accents = new()
    {
        [Diacritic.Grave] = ("#. .#", false), [Diacritic.Acute] = (".# #.", false),
        [Diacritic.Circumflex] = (".#. #.#", false), [Diacritic.Tilde] = (".#.# #.#.", false),
        [Diacritic.Macron] = ("###", false), [Diacritic.Breve] = ("#..# .##.", false),
        [Diacritic.DotAbove] = ("#", false), [Diacritic.Diaeresis] = ("#.#", false),
        [Diacritic.Ring] = (".#. #.# .#.", false), [Diacritic.DoubleAcute] = (".#..# #..#.", false),
        [Diacritic.Caron] = ("#.# .#.", false), [Diacritic.Cedilla] = (".# ##", true),
        [Diacritic.CommaBelow] = (".# #.", true), [Diacritic.Ogonek] = ("#. .#", true),
    };

    /// <summary>Glyphs parsed so far, accented letters included once they are built.</summary>
    private static readonly Dictionary<char, Glyph> Parsed = [];

    /// <summary>A glyph's width in cells and its lit cells; rows may reach above 0 for an accent.</summary>
    private sealed record Glyph(int Width, List<Vector2I> Cells);

    /// <summary>How tall a line is at <paramref name="pixel"/>: seven cells, 7 at pixel 1.</summary>
    public static float LineHeight(float pixel = 2) => Rows * pixel;

    /// <summary>
    /// How wide <paramref name="text"/> is drawn: every glyph and the one-cell gap after it, but
    /// for the last gap. Monospaced text gives every glyph at least a digit's cell, and bold text
    /// is one cell wider a glyph.
    /// </summary>
    public static float Measure(string text, float pixel = 2, bool monospace = false, bool bold = false)
    {
        int cells = 0;
        foreach (char c in text)
            cells += Advance(GlyphFor(c), monospace, bold);
        return Math.Max(cells - 1, 0) * pixel;
    }

    /// <summary>Draws <paramref name="text"/> with its top left at <paramref name="position"/>.</summary>
    public static void Draw(CanvasItem canvas, string text, Vector2 position, float pixel, Color color,
        bool shadow = false, bool monospace = false, bool bold = false)
        => Draw(canvas, text, position, pixel, _ => color, shadow, monospace, bold);

    /// <summary>
    /// Draws <paramref name="text"/> with each cell coloured by <paramref name="colorAt"/> from its
    /// left edge's x, so one line can change colour part way along.
    /// </summary>
    public static void Draw(CanvasItem canvas, string text, Vector2 position, float pixel,
        Func<float, Color> colorAt, bool shadow = false, bool monospace = false, bool bold = false)
    {
        float left = position.X;
        foreach (char c in text)
        {
            Glyph glyph = GlyphFor(c);
            // A monospaced cell wider than its glyph centres the glyph in it.
            float x = left + (monospace ? Math.Max(DigitWidth - glyph.Width, 0) / 2 : 0) * pixel;
            foreach (Vector2I cell in glyph.Cells)
            {
                var square = new Rect2(x + cell.X * pixel, position.Y + cell.Y * pixel,
                    (bold ? 2 : 1) * pixel, pixel);
                Color color = colorAt(square.Position.X);
                // Cells run top row first, so a shadow, one cell down and right, never covers a
                // cell drawn before it.
                if (shadow)
                    canvas.DrawRect(new Rect2(square.Position + new Vector2(pixel, pixel), square.Size),
                        new Color(UiColors.Shadow, UiColors.Shadow.A * color.A));
                canvas.DrawRect(square, color);
            }

            left += Advance(glyph, monospace, bold) * pixel;
        }
    }

    /// <summary>
    /// Draws one line centred on <paramref name="centerX"/>, its left edge snapped to a multiple
    /// of the pixel so the cells stay on the pixel grid.
    /// </summary>
    public static void DrawCentered(CanvasItem canvas, string text, float centerX, float top, float pixel,
        Color color, bool shadow = false)
    {
        float left = Mathf.Round((centerX - Measure(text, pixel) / 2) / pixel) * pixel;
        Draw(canvas, text, new Vector2(left, top), pixel, color, shadow);
    }

    /// <summary>
    /// Breaks <paramref name="text"/> at spaces into lines no wider than <paramref name="width"/>;
    /// a word wider than that keeps a line to itself, and empty text gives no lines.
    /// </summary>
    public static List<string> Wrap(string text, float pixel, float width)
    {
        List<string> lines = [];
        string line = string.Empty;
        foreach (string word in text.Split(' '))
        {
            string longer = line.Length == 0 ? word : line + " " + word;
            if (line.Length > 0 && Measure(longer, pixel) > width)
            {
                lines.Add(line);
                line = word;
            }
            else
            {
                line = longer;
            }
        }

        if (line.Length > 0)
            lines.Add(line);
        return lines;
    }

    /// <summary>
    /// The largest whole pixel size, at most <paramref name="maxPixel"/>, at which
    /// <paramref name="text"/> fits <paramref name="width"/> as <paramref name="measure"/> (plain
    /// Measure by default) finds it; 1 when none does.
    /// </summary>
    public static float FitPixel(string text, float width, float maxPixel, Func<string, float, float>? measure = null)
    {
        measure ??= (line, pixel) => Measure(line, pixel);
        for (float pixel = maxPixel; pixel > 1; pixel--)
        {
            if (measure(text, pixel) <= width)
                return pixel;
        }

        return 1;
    }

    /// <summary>The cells a glyph moves the pen on by, its gap included.</summary>
    private static int Advance(Glyph glyph, bool monospace, bool bold) =>
        (monospace ? Math.Max(glyph.Width, DigitWidth) : glyph.Width) + (bold ? 1 : 0) + 1;

    /// <summary>
    /// The glyph for a character, parsed or built on first use; a character the font lacks is
    /// drawn as '?'.
    /// </summary>
    private static Glyph GlyphFor(char c)
    {
        if (Parsed.TryGetValue(c, out Glyph? glyph))
            return glyph;

        if (Bitmaps.TryGetValue(c, out string? rows))
            glyph = Parse(rows, 0, 0);
        else if (NameAlphabet.TryDecompose(c, out char letter, out Diacritic mark))
            glyph = Accented(letter, mark);
        else
            return GlyphFor('?');

        Parsed[c] = glyph;
        return glyph;
    }

    /// <summary>A plain letter with its accent over or under it, centred but for the ogonek, which hangs at the right.</summary>
    private static Glyph Accented(char letter, Diacritic mark)
    {
        // The accent takes the place of the dot on i and j.
        Glyph plain = GlyphFor(letter switch { 'i' => 'ı', 'j' => 'ȷ', _ => letter });
        (string rows, bool below) = Accents[mark];
        Glyph accent = Parse(rows, 0, 0);
        int top = int.MaxValue, bottom = int.MinValue, height = rows.Split(' ').Length;
        foreach (Vector2I cell in plain.Cells)
        {
            top = Math.Min(top, cell.Y);
            bottom = Math.Max(bottom, cell.Y);
        }

        int x = mark == Diacritic.Ogonek ? plain.Width - accent.Width : (plain.Width - accent.Width) / 2;
        Glyph placed = Parse(rows, x, below ? bottom + 1 : top - height);
        return new Glyph(plain.Width, [.. plain.Cells, .. placed.Cells]);
    }

    /// <summary>Reads a bitmap's lit cells, shifted by the given cells.</summary>
    private static Glyph Parse(string bitmap, int dx, int dy)
    {
        string[] rows = bitmap.Split(' ');
        int width = 0;
        List<Vector2I> cells = [];
        for (int y = 0; y < rows.Length; y++)
        {
            width = Math.Max(width, rows[y].Length);
            for (int x = 0; x < rows[y].Length; x++)
            {
                if (rows[y][x] == '#')
                    cells.Add(new Vector2I(x + dx, y + dy));
            }
        }

        return new Glyph(width, cells);
    }
}
