/*
 * Lays out and draws one line in which spans wrapped in braces become drawn key caps and the rest
 * stays plain pixel-font text. Split breaks the line into (text, key) spans. Measure and
 * DrawCentered walk the same spans with the same spacing, so the measured width is exactly what
 * gets drawn and centring holds. Every size is a multiple of the pixel argument, which keeps the
 * caps on the pixel grid.
 */
using Godot;
using GarvoRix.Scripts.Rendering;

namespace GarvoRix.Scripts.Hud;

/// <summary>A hotkey drawn as a small pixel key — a face between a one-pixel highlight and a thicker
/// shadow — set in the pixel font, the words around it unchanged. Braces in a line mark which words
/// are keys; the text inside them is the key's label.</summary>
public static class KeyCapText
{
    private static readonly Color CapFace = UiColors.KeyCap.Face;
    private static readonly Color CapLight = UiColors.KeyCap.Light;
    private static readonly Color CapShadow = UiColors.KeyCap.Dark;
    private static readonly Color CapText = UiColors.KeyCap.Text;

    /// <summary>
    /// Public because MessagePanel reserves this much height above and below any line holding caps.
    /// </summary>
    public static float CapPaddingY(float pixel) => pixel * 2;
    private static float CapPaddingX(float pixel) => pixel * 4;
    private static float Spacing(float pixel) => pixel * 3;

    /// <summary>
    /// True only when a '}' follows the first '{': "{Enter}" is true, while "a } {" is false
    /// because no '}' comes after the '{'.
    /// </summary>
    public static bool HasKeys(string line) => line.IndexOf('{') is int open && open >= 0 && line.IndexOf('}', open) > open;

    public static float Measure(string line, float pixel)
    {
        float width = 0;
        // A key span counts its cap plus Spacing on both sides, and a text span counts its text
        // plus Gap; DrawCentered advances by exactly these amounts.
        foreach ((string text, bool key) in Split(line))
            width += key ? CapWidth(text, pixel) + Spacing(pixel) * 2 : PixelFont.Measure(text, pixel) + Gap(text, pixel);
        return width;
    }

    public static void DrawCentered(CanvasItem canvas, string line, float centerX, float top, float pixel, Color color)
    {
        // The left edge is snapped to a multiple of pixel: with centerX 320, width 101 and pixel
        // 2, (320 − 50.5) / 2 = 134.75 rounds to 135, so left = 270.
        float left = Mathf.Round((centerX - Measure(line, pixel) / 2) / pixel) * pixel;
        foreach ((string text, bool key) in Split(line))
            if (key)
            {
                left += Spacing(pixel);
                DrawCap(canvas, text, new Vector2(left, top), pixel);
                left += CapWidth(text, pixel) + Spacing(pixel);
            }
            else
            {
                PixelFont.Draw(canvas, text, new Vector2(left, top), pixel, color, true);
                left += PixelFont.Measure(text, pixel) + Gap(text, pixel);
            }
    }

    /// <summary>The key itself, to scale: the face with a highlight along its top and left edges, a
    /// shadow along its bottom and right, and the label inset on it.</summary>
    private static void DrawCap(CanvasItem canvas, string label, Vector2 textTopLeft, float pixel)
    {
        // The cap reaches CapPaddingY above and below the text, so with pixel 2 it starts 4 above
        // textTop and is LineHeight + 8 tall.
        Rect2 cap = new Rect2(textTopLeft.X, textTopLeft.Y - CapPaddingY(pixel), CapWidth(label, pixel), PixelFont.LineHeight(pixel) + CapPaddingY(pixel) * 2);
        canvas.DrawRect(cap, CapFace);
        canvas.DrawRect(new Rect2(cap.Position, new Vector2(cap.Size.X, pixel)), CapLight);
        canvas.DrawRect(new Rect2(cap.Position, new Vector2(pixel, cap.Size.Y)), CapLight);
        // The shadow is two pixels at the bottom and one at the right, and it is drawn after the
        // highlight, so it wins where they overlap at the corners.
        canvas.DrawRect(new Rect2(cap.Position.X, cap.End.Y - pixel * 2, cap.Size.X, pixel * 2), CapShadow);
        canvas.DrawRect(new Rect2(cap.End.X - pixel, cap.Position.Y, pixel, cap.Size.Y), CapShadow);
        // The label is inset CapPaddingX from the cap's left and raised one pixel.
        PixelFont.Draw(canvas, label, new Vector2(textTopLeft.X + CapPaddingX(pixel), textTopLeft.Y - pixel), pixel, CapText, false);
    }

    private static float CapWidth(string label, float pixel) =>
        PixelFont.Measure(label, pixel) + CapPaddingX(pixel) * 2;

    /// <summary>
    /// Text ending in a space gets three pixels before the next span; any other text gets one.
    /// </summary>
    private static float Gap(string text, float pixel) => text.Length > 0 && text[^1] == ' ' ? pixel * 3 : pixel;

    /// <summary>
    /// Text before a brace loses trailing spaces and spaces after a '}' are skipped, so Spacing
    /// alone sets the gap around a cap: "Press {Enter} to go" gives ("Press", false), ("Enter",
    /// true), ("to go", false). An unclosed '{' is returned with the rest of the line as plain
    /// text.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<(string Text, bool Key)> Split(string line)
    {
        int index = 0;
        while (index < line.Length)
        {
            int open = line.IndexOf('{', index);
            if (open < 0) { yield return (line[index..], false); yield break; }
            if (open > index) yield return (line[index..open].TrimEnd(), false);
            int close = line.IndexOf('}', open);
            if (close < 0) { yield return (line[open..], false); yield break; }
            yield return (line[(open + 1)..close], true);
            index = close + 1;
            while (index < line.Length && line[index] == ' ') index++;
        }
    }
}
