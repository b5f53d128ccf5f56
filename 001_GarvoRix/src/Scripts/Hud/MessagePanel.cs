/*
 * Draws a bordered, fixed-width panel at x = 40 that holds a title and a list of MessageLine rows,
 * each either text with optional key caps or a labelled input box. Drawing takes two passes.
 * Measure fits each row's pixel size to the 532-wide interior (560 minus two paddings of 14) and
 * sums the height. DrawMeasured then lays the rows out top to bottom using the same LineHeight, so
 * the computed height and the drawn rows agree. The public entry points differ only in how a y
 * coordinate becomes the panel's centre.
 */
using Godot;
using GarvoRix.Core.HighScores;
using GarvoRix.Scripts.Rendering;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// Field is the text shown inside an input box, Warning switches that box to the alert colour,
/// ShakeX shifts the box sideways, and GlowSeconds is the time handed to GlowFrame.Draw; the
/// implicit conversion lets plain rows be written as strings.
/// </summary>
public readonly record struct MessageLine(string Text, MessageStyle Style = MessageStyle.Normal, string Field = "", bool Warning = false,
    float ShakeX = 0f, double GlowSeconds = 0d)
{
    public static implicit operator MessageLine(string text) => new(text);
}

/// <summary>A centered message panel with a pixel border: a title and the lines beneath it. A line may
/// instead be a labelled input box (a high-score name, say).</summary>
public static class MessagePanel
{
    private const float Width = 560;
    private const float Padding = 14;
    private const float TitleGap = 10;
    private const float LineGap = 8;
    private const float HighlightPixel = 3;
    private const float InputPixel = 2;
    private const float InputPaddingX = 6;
    private const float InputPaddingY = 5;
    private const float InputLabelGap = 8;
    private static readonly Color Fill = new(UiColors.Panel, 0.92f);
    private static readonly Color Border = UiColors.Frame;
    private static readonly Color TitleColor = UiColors.Gold;
    private static readonly Color AlertColor = UiColors.Alert;
    private static readonly Color InputFill = UiColors.Message.InputFill;
    private static readonly Color InputText = UiColors.Message.InputText;

    /// <summary>Draws the panel centered at y=200.</summary>
    public static void Draw(CanvasItem canvas, string title, params MessageLine[] lines) =>
        DrawAt(canvas, 200, title, lines);

    /// <summary>Draws the panel with its bottom edge at <paramref name="bottomY"/>, so a taller panel
    /// reaches further up.</summary>
    public static void DrawAbove(CanvasItem canvas, float bottomY, string title, params MessageLine[] lines)
    {
        float height = Measure(title, lines, out float titlePixel, out float[] linePixels);
        // Converts the bottom edge to a centre: height 120 with bottomY 400 gives centre 340, so
        // the panel spans 280–400.
        DrawMeasured(canvas, bottomY - height / 2, title, lines, height, titlePixel, linePixels);
    }

    /// <summary>Draws the panel centered on <paramref name="centerY"/>.</summary>
    public static void DrawAt(CanvasItem canvas, float centerY, string title, params MessageLine[] lines)
    {
        float height = Measure(title, lines, out float titlePixel, out float[] linePixels);
        DrawMeasured(canvas, centerY, title, lines, height, titlePixel, linePixels);
    }

    private static void DrawMeasured(CanvasItem canvas, float centerY, string title, MessageLine[] lines, float height, float titlePixel, float[] linePixels)
    {
        // The top is rounded to a whole unit so the pixel-font text inside lands on whole
        // coordinates.
        Rect2 panel = new(40, Mathf.Round(centerY - height / 2), Width, height);
        canvas.DrawRect(panel, Fill);
        canvas.DrawRect(panel, Border, false, 2);

        float center = panel.Position.X + Width / 2;
        float y = panel.Position.Y + Padding;
        PixelFont.DrawCentered(canvas, title, center, y, titlePixel, TitleColor, true);
        y += TextHeight(titlePixel) + TitleGap;
        for (int index = 0; index < lines.Length; index++)
        {
            MessageLine line = lines[index];
            float pixel = linePixels[index];
            if (line.Style == MessageStyle.Input)
            {
                DrawInput(canvas, line, center, y);
            }
            else
            {
                // A line with keys is pushed down by the cap's padding, so the caps fit above the text.
                float textTop = y + (KeyCapText.HasKeys(line.Text) ? KeyCapText.CapPaddingY(pixel) : 0);
                KeyCapText.DrawCentered(canvas, line.Text, center, textTop, pixel, ColorOf(line.Style));
            }
            // This advance must match Measure's per-line sum, or the rows overrun or fall short of
            // the panel's height.
            y += LineHeight(line, pixel) + LineGap;
        }
    }

    /// <summary>
    /// Every MessageStyle must appear here; an unmapped value throws while the panel is being
    /// drawn.
    /// </summary>
    private static Color ColorOf(MessageStyle style) => style switch
    {
        MessageStyle.Highlight => TitleColor,
        MessageStyle.Alert or MessageStyle.Warning => AlertColor,
        MessageStyle.Normal or MessageStyle.Input => Colors.White,
        _ => throw new System.ArgumentOutOfRangeException(nameof(style), style, "Unknown style.")
    };

    /// <summary>The line's label, then a sunken box holding the typed name and a trailing cursor,
    /// centered together.</summary>
    private static void DrawInput(CanvasItem canvas, MessageLine line, float center, float top)
    {
        float labelWidth = PixelFont.Measure(line.Text, InputPixel);
        float boxWidth = InputBoxWidth;
        // The label, the gap and the box are centred as one group: a label 100 wide with a box 300
        // wide makes 408, so around centre 320 the group starts at 116.
        float left = Mathf.Round(center - (labelWidth + InputLabelGap + boxWidth) / 2);
        PixelFont.Draw(canvas, line.Text, new Vector2(left, top + InputPaddingY), InputPixel, Colors.White, true);

        // ShakeX moves only the box, so the label stays still while it shakes.
        Rect2 box = new(left + labelWidth + InputLabelGap + line.ShakeX, top, boxWidth, InputHeight);
        Color border = line.Warning ? AlertColor : Border;
        // The glow is drawn first around the grown rectangle, so the box fill and edges paint over
        // its inner part.
        GlowFrame.Draw(canvas, box.Grow(1), line.Warning ? AlertColor : TitleColor, line.GlowSeconds, 4, 1);
        canvas.DrawRect(box, InputFill);
        // Dark two-unit strips along the top and left, with one-unit darkened border lines on the
        // bottom and right, make the box look sunken.
        canvas.DrawRect(new Rect2(box.Position, new Vector2(box.Size.X, 2)), new Color(Colors.Black, 0.9f));
        canvas.DrawRect(new Rect2(box.Position, new Vector2(2, box.Size.Y)), new Color(Colors.Black, 0.9f));
        canvas.DrawRect(new Rect2(box.Position.X, box.End.Y - 1, box.Size.X, 1), border.Darkened(0.3f));
        canvas.DrawRect(new Rect2(box.End.X - 1, box.Position.Y, 1, box.Size.Y), border.Darkened(0.3f));
        canvas.DrawRect(box.Grow(1), border, false);
        PixelFont.Draw(canvas, line.Field, box.Position + new Vector2(InputPaddingX, InputPaddingY), InputPixel, InputText, true);
    }

    /// <summary>Wide enough for the name entry's twenty characters and cursor both.</summary>
    private static float InputBoxWidth =>
        PixelFont.Measure(new string('W', NameEntry.MaxLength) + "_", InputPixel) + InputPaddingX * 2;

    /// <summary>
    /// TitleGap doubles as the box's vertical padding: ten extra units, which with InputPaddingY of
    /// 5 centres the text vertically.
    /// </summary>
    private static float InputHeight => PixelFont.LineHeight(InputPixel) + TitleGap;

    /// <summary>The title's pixel size, each line's, and the panel's height. The title and each line are
    /// fitted to the panel's inner width, at most their style's pixel size; an input line always uses
    /// the input's size.</summary>
    private static float Measure(string title, MessageLine[] lines, out float titlePixel, out float[] linePixels)
    {
        // The title is fitted to the 532-unit interior at no more than pixel size 2.
        titlePixel = PixelFont.FitPixel(title, 532, 2, null);
        linePixels = new float[lines.Length];
        float height = Padding * 2 + TextHeight(titlePixel) + TitleGap;
        for (int index = 0; index < lines.Length; index++)
        {
            MessageLine line = lines[index];
            // Highlight and Alert rows may grow to 3; Normal and Warning rows stay at most 2.
            float maximum = line.Style is MessageStyle.Highlight or MessageStyle.Alert ? HighlightPixel : InputPixel;
            linePixels[index] = line.Style == MessageStyle.Input
                ? InputPixel
                : PixelFont.FitPixel(line.Text, 532, maximum, KeyCapText.Measure);
            height += LineHeight(line, linePixels[index]) + LineGap;
        }
        // No gap after the last line.
        return lines.Length > 0 ? height - LineGap : height;
    }

    // An input line is the box's height; any other line is its text's, plus room for keycaps if it has any.
    private static float LineHeight(MessageLine line, float pixel) =>
        line.Style == MessageStyle.Input ? InputHeight : TextHeight(pixel) + KeyCapPadding(line.Text, pixel);

    /// <summary>Extra height for a line with keycaps in it — the cap's padding above and below the
    /// text. A plain line's is zero — its height is unchanged.</summary>
    private static float KeyCapPadding(string text, float pixel) =>
        KeyCapText.HasKeys(text) ? KeyCapText.CapPaddingY(pixel) * 2 : 0;
    /// <summary>
    /// Two pixels are added to the font's line height; at pixel 2 a row is LineHeight(2) + 4 tall.
    /// </summary>
    private static float TextHeight(float pixel) => PixelFont.LineHeight(pixel) + pixel * 2;
}
