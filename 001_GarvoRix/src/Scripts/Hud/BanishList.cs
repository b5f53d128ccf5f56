/*
 * Draws the curse list as a window of at most five two-line entries, each a centred name with
 * rarity above its effect. The window scrolls to keep the selection on its fourth row where it
 * can, and the selected entry gets a tinted band. Hints appear when curses are hidden above or
 * below. WandAnchor repeats Draw's row maths through FirstShown and EntryTop, so the wand always
 * lands beside the selected row as drawn. The selected index must be valid whenever the list is
 * not empty.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The scrolling banish list of curses and its carried wand.</summary>
public static class BanishList
{
    const float Pixel = 2;
    const float ListTop = 106;
    const float RowGap = 4;
    const float EntryStep = 50;
    /// <summary>
    /// Five entries spaced 50 px apart give a window 250 px tall, starting at y 106.
    /// </summary>
    const int Visible = 5;
    const float Width = 540;
    static float Center => 320;
    static readonly Color Selected = UiColors.Gold;
    static readonly Color CurseColor = UiColors.Alert;
    static readonly Color EffectColor = UiColors.Info;
    static readonly Color Dim = UiColors.Dim;

    public static void Draw(CanvasItem canvas, IReadOnlyList<Rune> curses, int selected,
        MagicWand? wand)
    {
        var first = FirstShown(curses.Count, selected);
        var last = Math.Min(curses.Count, first + Visible);
        for (var index = first; index < last; index++)
        {
            var top = EntryTop(index - first);
            var isSelected = index == selected;
            // The highlight reaches 5 px above and below the entry's two text lines.
            if (isSelected)
                canvas.DrawRect(new Rect2(Center - Width / 2, top - 5, Width, EntryHeight + 10),
                    new Color(Selected, 0.15f));
            PixelFont.DrawCentered(canvas, Name(curses[index]), Center, top, Pixel,
                isSelected ? Selected : CurseColor, shadow: true);
            PixelFont.DrawCentered(canvas, RuneTexts.Effect(curses[index]), Center,
                top + PixelFont.LineHeight(Pixel) + RowGap, Pixel,
                isSelected ? Colors.White : EffectColor, shadow: true);
        }
        if (first > 0) PixelFont.DrawCentered(canvas, "more curses above", Center, 90, 1, Dim, shadow: true);
        if (last < curses.Count)
            PixelFont.DrawCentered(canvas, "more curses below", Center, EntryTop(Visible) - 6, 1, Dim, shadow: true);
        // Requires a non-empty list, because WandAnchor reads curses[selected].
        if (wand != null && curses.Count > 0) wand.Draw(canvas, WandAnchor(curses, selected));
    }

    /// <summary>Where the wand sits: left of the selected entry's name.</summary>
    public static Vector2 WandAnchor(IReadOnlyList<Rune> curses, int selected)
    {
        var top = EntryTop(selected - FirstShown(curses.Count, selected));
        // Places the wand 22 px left of the name's left edge and 10 px below the entry's top.
        return new Vector2(Center - PixelFont.Measure(Name(curses[selected]), Pixel) / 2 - 22, top + 10);
    }

    static float EntryHeight => 2 * PixelFont.LineHeight(Pixel) + RowGap;
    static float EntryTop(int row) => ListTop + row * EntryStep;

    static string Name(Rune curse) => RuneTexts.Title(curse) + " (" + RuneTexts.Rarity(curse) + ")";

    /// <summary>
    /// Aims to put the selection on row index 3, clamped at both ends. With 10 curses and selected
    /// 7, rows 4 to 8 are shown. With selected 9 the start is clamped to 5, so the selection sits
    /// on the last row. With fewer than five curses the start is always 0.
    /// </summary>
    static int FirstShown(int count, int selected) => Math.Clamp(selected - 3, 0, Math.Max(0, count - Visible));
}
