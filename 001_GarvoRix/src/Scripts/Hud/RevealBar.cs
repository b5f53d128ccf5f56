/*
 * Draws a horizontal progress bar: a track, a fill for the revealed percentage, a target mark
 * taller than the bar, and optionally the numbers such as "45% / 70%". The fill is clamped so that
 * it never touches the mark before the target is reached and always passes the mark once it is
 * reached. The numbers use a fixed-width slot so that the target halves line up across stacked
 * bars. NumbersWidth gives the narrowest bar on which that text stays clear of the mark for the
 * lowest target.
 */
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The bar over the playfield: how much is revealed, and the target it must reach to pass.
/// </summary>
public static class RevealBar
{
    private static readonly Color Track = new(0.16f, 0.13f, 0.09f);
    private static readonly Color Revealed = new(Colors.White, 0.32f);
    /// <summary>
    /// Once the target is reached, this green tint replaces the plain white fill.
    /// </summary>
    private static readonly Color Reached = new(0.22f, 0.7f, 0.32f, 0.45f);
    private static readonly Color TargetColor = new(0.78f, 0.62f, 0.30f);
    private static readonly Color Border = new(0f, 0f, 0f, 0.8f);

    /// <summary>The colour of text that lies over the track rather than over the fill.</summary>
    private static readonly Color TextOnTrack = new(0.02f, 0.01f, 0.03f);

    /// <summary>The pixels left between the fill and the target mark, so the two are never one mark.</summary>
    private const float TickClearance = 2f;

    /// <summary>Where the numbers start, within the track.</summary>
    private const float TextLeft = 3f;

    /// <summary>The lowest target a bar's mark must stay clear of its numbers for.</summary>
    private const int LowestTarget = 70;

    /// <summary>The width of the number column, so that the target halves line up down a stack of bars.</summary>
    private static float NumberSlot => Measure("00%");

    /// <summary>
    /// The narrowest a bar can be with its numbers shown: wide enough for a hundred percent of
    /// a hundred, with the mark of the lowest target still clear of the text.
    /// </summary>
    public static float NumbersWidth()
    {
        // The loop widens the bar one pixel at a time until the mark's left edge, at TargetX - 1,
        // lies at or past the end of the widest text plus clearance.
        var needed = TextLeft + TextWidth(Number(100), Target(100)) + TickClearance;
        var width = needed;
        while (TargetX(new Rect2(0, 0, width, 1), LowestTarget) - 1f < needed)
            width += 1f;
        return width;
    }

    /// <summary>The width a label takes.</summary>
    private static float Measure(string text) =>
        PixelFont.Measure(text, 1f, true);

    /// <summary>The revealed number.</summary>
    private static string Number(int revealedPercent) => $"{revealedPercent}%";

    /// <summary>The target with its slash.</summary>
    private static string Target(int targetPercent) => $" / {targetPercent}%";

    /// <summary>Where the target half starts, far enough in for the widest number before it.</summary>
    private static float TargetOffset(string number) => Mathf.Max(NumberSlot, Measure(number)) + 1f;

    /// <summary>How far a bar's text extends, measured the way the drawing lands it.</summary>
    private static float TextWidth(string number, string target) =>
        TargetOffset(number) + Measure(target);

    /// <summary>Draws a bar, its fill, its target mark and, if asked, its numbers.</summary>
    public static void Draw(CanvasItem canvas, Rect2 bar, float revealedPercent, int targetPercent,
        float tickReach, bool numbers = false)
    {
        var targetX = TargetX(bar, targetPercent);
        var fill = Mathf.Round(bar.Size.X * Mathf.Clamp(revealedPercent, 0, 100) / 100f);
        // Fill example on a bar at x 0 and width 200 with a target of 70, so targetX is 140: at
        // 69.6 the fill rounds to 139 and is cut to 138; at 70 the fill is 140 and is raised to
        // 141, past the mark.
        var reached = revealedPercent >= targetPercent;
        // reached is compared in the unrounded percentages: the rounding is for where the
        // fill lies, not for beating the mark.
        fill = reached ? Mathf.Max(fill, targetX + 1 - bar.Position.X)
                       : Mathf.Min(fill, targetX - TickClearance - bar.Position.X);

        // Layers are drawn track, fill, border, mark, so each one covers the one before it.
        canvas.DrawRect(bar, Track);
        // The fill can come out negative when a low target's mark sits near the bar's left end, so
        // it is floored at zero.
        canvas.DrawRect(new Rect2(bar.Position, new Vector2(Mathf.Max(fill, 0), bar.Size.Y)),
            reached ? Reached : Revealed);
        // Shrinking by half a pixel keeps the 1-pixel outline on whole pixels inside the bar.
        canvas.DrawRect(bar.Grow(-0.5f), Border, false, 1f);
        // The mark taller than the bar, so the threshold reads past the end of the fill.
        canvas.DrawRect(new Rect2(targetX - 1, bar.Position.Y - tickReach,
            TickClearance, bar.Size.Y + 2 * tickReach), TargetColor);

        // The shown number is floored, so 69.9 reads 69% even though the bar already compares it
        // unrounded.
        if (numbers)
            DrawNumbers(canvas, bar, Mathf.FloorToInt(revealedPercent), targetPercent, bar.Position.X + fill);
    }

    /// <summary>
    /// The numbers, each part coloured by whether it lies over the fill or over the track.
    /// </summary>
    /// <remarks>
    /// The revealed number is right-aligned in its slot, so the target half starts at the same
    /// place on every bar.
    /// </remarks>
    private static void DrawNumbers(CanvasItem canvas, Rect2 bar, int revealedPercent, int targetPercent,
        float fillEnd)
    {
        var number = Number(revealedPercent);
        var left = bar.Position + new Vector2(TextLeft, 1f);

        // Text to the left of the fill's end takes the dark track colour and text over the bare
        // track takes a near-black colour, so each part contrasts with what lies behind it.
        var lit = new System.Func<float, Color>(x => x < fillEnd ? Track : TextOnTrack);
        // Right-aligned inside the "00%" slot; a wider number such as "100%" gets a zero offset
        // and pushes the target half right instead.
        PixelFont.Draw(canvas, number, left + new Vector2(Mathf.Max(NumberSlot - Measure(number), 0f), 0f), 1f, lit, true, monospace: true);
        PixelFont.Draw(canvas, Target(targetPercent), left + new Vector2(TargetOffset(number), 0f), 1f, lit, true, monospace: true);
    }

    /// <summary>Where a target's mark falls across this bar, rounded the way it is drawn.</summary>
    private static float TargetX(Rect2 bar, int targetPercent) =>
        bar.Position.X + Mathf.Round(bar.Size.X * targetPercent / 100f);
}
