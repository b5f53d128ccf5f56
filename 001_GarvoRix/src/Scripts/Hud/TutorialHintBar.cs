/*
 * Places the coach's current hint either near the bottom or near the top of the playfield,
 * whichever has more clearance from the points to avoid, and fades it in and out. A new hint picks
 * the clearer side at once. A hint already shown only switches when its side comes within
 * MoveAwayDistance and the other side is clearer, so it does not flicker between the two. The
 * drawn opacity is the timed fade multiplied by a strength from SeeThroughFade, based on the
 * chosen box's clearance. DrawAlone paints a hint with only the timed fade and no avoidance.
 */
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Tutorial;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Spells;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The optional guidance line that appears when the rules are about to matter.</summary>
public sealed class TutorialHintBar
{
    /// <summary>
    /// Fade-in and fade-out each take 0.3 s.
    /// </summary>
    private const float FadeSeconds = 0.3f;
    private const float Pixel = 2;
    private const float LineStep = 18;
    private const float Margin = 10;
    private const float MoveAwayDistance = 40f;
    /// <summary>
    /// When placed at the top, the panel stays at least this far right of the playfield's left
    /// edge.
    /// </summary>
    private const float OverlayClearWidth = 110f;

    private readonly SeeThroughFade _fade = new();
    /// <summary>
    /// The hint the current side was chosen for; a different hint triggers a fresh choice.
    /// </summary>
    private TutorialHint? _hint;
    private bool _atTop;

    public void Draw(
        CanvasItem canvas,
        TutorialCoach coach,
        UniverseSession universe,
        Core.Spells.SpellOrb orb,
        Rect2 playfield,
        double seconds)
    {
        if (coach.Current is not { } hint)
        {
            // Clearing this makes the next hint count as new, so it is placed from scratch.
            _hint = null;
            return;
        }

        HintBox below = Layout(TutorialTexts.Hint(hint, universe.WinPercent), playfield, false);
        HintBox above = Layout(TutorialTexts.Hint(hint, universe.WinPercent), playfield, true);
        List<Vector2> avoided = SeeThroughFade.Avoided(universe, orb);
        float clearBelow = SeeThroughFade.Clearance(below.Box, avoided);
        float clearAbove = SeeThroughFade.Clearance(above.Box, avoided);
        // On a new hint a tie in clearance keeps the panel at the bottom.
        if (hint != _hint)
        {
            _hint = hint;
            _atTop = clearAbove > clearBelow;
        }
        else
        {
            float staying = _atTop ? clearAbove : clearBelow;
            float wanted = _atTop ? clearBelow : clearAbove;
            // The panel moves only when its own side is closer than 40 pixels and the other side
            // is strictly clearer.
            if (staying < MoveAwayDistance && wanted > staying)
            {
                _atTop = !_atTop;
            }
        }

        HintBox shown = _atTop ? above : below;
        // This runs after the side is chosen, so only the fade strength below uses the list as it
        // stands after this call.
        SeeThroughFade.AddWisps(avoided, universe);
        float strength = _fade.Strength(SeeThroughFade.Clearance(shown.Box, avoided), seconds);
        Paint(canvas, hint, shown, FadeAlpha(coach.CurrentSecondsLeft) * strength);
    }

    /// <summary>
    /// The hint on its own panel, drawn without moving away from wisps or orbs.
    /// </summary>
    public static void DrawAlone(
        CanvasItem canvas,
        TutorialHint hint,
        double secondsLeft,
        Rect2 playfield,
        int winPercent,
        bool atTop = false)
    {
        Paint(canvas, hint, Layout(TutorialTexts.Hint(hint, winPercent), playfield, atTop), FadeAlpha(secondsLeft));
    }

    private static float FadeAlpha(double secondsLeft)
    {
        // A hint lasts TutorialCoach.HintSeconds (5 s). With 4.85 s left, min(0.15, 4.85) / 0.3
        // gives 0.5 while fading in; anything from 0.3 s in to 0.3 s before the end clamps to 1,
        // and a negative time left gives 0.
        return Mathf.Clamp(
            Mathf.Min((float)(TutorialCoach.HintSeconds - secondsLeft), (float)secondsLeft) / FadeSeconds,
            0,
            1);
    }

    private static HintBox Layout(string text, Rect2 playfield, bool atTop)
    {
        // At the bottom the text area is inset 30 pixels on each side; at the top it starts 110
        // pixels in and ends 10 pixels from the right.
        float left = playfield.Position.X + (atTop ? OverlayClearWidth : 30);
        float right = playfield.End.X - (atTop ? Margin : 30);
        // The top layout wraps 36 pixels narrower than its text area.
        List<string> lines = PixelFont.Wrap(text, Pixel, right - left - 2 * (atTop ? 18 : 0));
        float widest = lines.Max(line => PixelFont.Measure(line, Pixel)) + 36;
        // Height is 18 pixels per line, minus the unused space below the last glyph, plus 9 pixels
        // of padding above and below; Paint's +9 offset depends on that padding.
        float height = lines.Count * LineStep - (LineStep - PixelFont.LineHeight(Pixel)) + 2 * (LineStep / 2);
        // The panel is centred on the playfield. At the top, if that would overlap the reserved
        // left area, it is centred within the text area instead.
        float panelLeft = playfield.Position.X + (playfield.Size.X - widest) / 2;
        if (atTop && panelLeft < left)
        {
            panelLeft = left + (right - left - widest) / 2;
        }

        // The panel sits 10 pixels inside the playfield's top or bottom edge.
        float panelTop = atTop ? playfield.Position.Y + Margin : playfield.End.Y - height - Margin;
        return new HintBox(
            new Rect2(Mathf.Round(panelLeft), panelTop, Mathf.Round(widest), height),
            lines);
    }

    private static void Paint(CanvasItem canvas, TutorialHint hint, HintBox shown, float alpha)
    {
        Rect2 panel = shown.Box;
        // Hints about a wisp touching the line and a lost life get the alert border.
        Color border = hint is TutorialHint.WispNearLine or TutorialHint.LifeLost
            ? UiColors.Alert
            : UiColors.Frame;
        // The backing stays slightly see-through even at full opacity.
        canvas.DrawRect(panel, UiColors.Void with { A = 0.85f * alpha });
        canvas.DrawRect(panel, border with { A = alpha }, false, 2);
        for (int index = 0; index < shown.Lines.Count; index++)
        {
            PixelFont.DrawCentered(
                canvas,
                shown.Lines[index],
                panel.Position.X + panel.Size.X / 2,
                panel.Position.Y + 9 + index * LineStep,
                Pixel,
                Colors.White with { A = alpha },
                true);
        }
    }

    /// <summary>
    /// Keeps the wrapped lines with the box measured from them, so Paint draws exactly the text
    /// Layout sized.
    /// </summary>
    private readonly record struct HintBox(Rect2 Box, List<string> Lines);
}
