/*
 * Draws the status bar as five inset boxes in a fixed order: revealed, score, lives, universe and
 * timer. Each box is as wide as its caption or icon plus its widest expected value, measured once
 * and cached. Draw builds this frame's table of value text, colour and flash flag, then spreads
 * the boxes so the leftover width is shared evenly between the gaps. It then dispatches by index:
 * a reveal bar, hearts, an hourglass with the seconds, or a caption with a right-aligned value.
 * The index constants, Fields, the value table and the switch all rely on the same order.
 */
using GarvoRix.Core.Run;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The universe HUD: revealed, score, lives, universe, time.</summary>
public static partial class HudBar
{
    const float Pixel = 1;
    const float BoxTop = 9;
    const float Padding = 6;
    const float LabelGap = 6;
    const float BarInset = 2;   // the bar's gap from the box's top and bottom
    static readonly Color Label = UiColors.Hud.Label;
    static readonly Color Value = UiColors.Value;
    static readonly Color Warning = UiColors.Alert;
    static readonly Color Held = UiColors.Hud.Held;

    public const float BoxHeight = 14;

    // Captions and widest values of the five boxes: revealed, score, lives,
    // universe, timer. Each box is measured to fit its caption or icon and
    // its widest value.
    const int RevealedField = 0;
    const int LivesField = 2;
    const int UniverseField = 3;
    const int TimeField = 4;
    /// <summary>
    /// Labels and widest values are used for measuring. The lives and timer captions are empty
    /// because icons replace them, and revealed's widest is empty because RevealBar supplies that
    /// width. The universe caption reserves room for a long ranked label.
    /// </summary>
    static readonly (string Label, string Widest)[] Fields =
    [
        ("Revealed", ""),
        ("Score", "999.999.999"),
        ("", ""),
        ("Apprentice Universe", "100 of 100"),
        ("", "999"),
    ];
    /// <summary>
    /// Stays null until Widths is first read.
    /// </summary>
    static float[]? _boxWidths;
    static readonly Color DangerBright = UiColors.Hud.DangerBright;
    static readonly Color DangerDim = UiColors.Hud.DangerDim;

    /// <summary>
    /// The universe caption: plain "Universe" until the rank is shown, then
    /// prefixed with the run's rank.
    /// </summary>
    static string UniverseLabel(ExplorationRun run, bool showRank)
    {
        // With showRank the caption becomes, for example, "Apprentice Universe" when Rank gives
        // that text.
        if (!showRank) return "Universe";
        return $"{run.Rank} Universe";
    }

    /// <summary>
    /// A held timer takes the held colour even while it is running out.
    /// </summary>
    static Color TimerColor(bool held, bool runningOut)
    {
        if (held) return Held;
        return runningOut ? Warning : Value;
    }

    public static void Draw(CanvasItem canvas, ExplorationRun run, bool showRank,
        double clockSeconds)
    {
        var universe = run.Universe;
        var seconds = universe.Timer.DisplaySeconds;
        // Danger is off while the timer is held, which removes both the alert colour and the
        // flashing border. In the table below, lives flashes on the last life, and the universe
        // reads "N of M" only when a final universe is set.
        var danger = !universe.Timer.IsHeld && universe.Timer.IsRunningOut;
        (string text, Color color, bool flash)[] values =
        [
            ("", Value, false),
            (ScoreText.Of(run.Score), Value, false),
            ("", Value, run.IsLastLife),
            (run.FinalUniverse is { } final
                ? $"{universe.UniverseNumber} of {final}"
                : $"{universe.UniverseNumber}", Value, false),
            (seconds.ToString(), TimerColor(universe.Timer.IsHeld, danger), danger),
        ];
        var widths = Widths;
        var total = 0f;
        foreach (var width in widths) total += width;
        const float left = 13;
        // 614 is the span from x 13 to x 627; spare is whatever the boxes leave unused.
        var spare = 614 - total;

        // The five boxes spread from x 13 to x 627 —
        // 13 px set back from each side of the 640-wide chrome.
        var cursor = left;
        for (var index = 0; index < Fields.Length; index++)
        {
            // Box i shifts by a rounded share, spare × i / 4, on top of the summed widths before
            // it. With a spare of 100 the shifts are 0, 25, 50, 75 and 100, so the last box ends
            // exactly at 627.
            var box = new Rect2(cursor + Mathf.Round(spare * index / (Fields.Length - 1)), BoxTop,
                widths[index], BoxHeight);
            cursor += widths[index];
            GameFrame.InsetBox(canvas, box);
            // The flashing border is drawn over the inset frame and before the contents.
            if (values[index].flash) DangerBorder(canvas, box, clockSeconds);
            switch (index)
            {
                case RevealedField:
                    DrawRevealed(canvas, box, universe.ShownRevealedPercent, universe.WinPercent);
                    break;
                case LivesField:
                    HudIcons.DrawHearts(canvas, run.Lives, new Vector2(box.Position.X + Padding, TextTop(box)));
                    break;
                case TimeField:
                    DrawTime(canvas, box, values[index].text, values[index].color,
                        universe.Timer.IsHeld);
                    break;
                default:
                    DrawLabel(canvas, box,
                        index == UniverseField ? UniverseLabel(run, showRank) : Fields[index].Label);
                    DrawValue(canvas, box, values[index].text, values[index].color);
                    break;
            }
        }
    }

    /// <summary>The width of the revealed box.</summary>
    public static float RevealedBoxWidth => Widths[RevealedField];
    /// <summary>The width of the timer box.</summary>
    public static float TimeBoxWidth => Widths[TimeField];

    /// <summary>
    /// Draws the revealed box on its own at <paramref name="topLeft"/>.
    /// </summary>
    public static void DrawRevealedBox(CanvasItem canvas, Vector2 topLeft, float revealedPercent, int targetPercent)
    {
        var box = new Rect2(topLeft, RevealedBoxWidth, BoxHeight);
        GameFrame.InsetBox(canvas, box);
        DrawRevealed(canvas, box, revealedPercent, targetPercent);
    }

    /// <summary>
    /// Draws the timer box on its own at <paramref name="topLeft"/>.
    /// </summary>
    public static void DrawTimeBox(CanvasItem canvas, Vector2 topLeft, int seconds)
    {
        var box = new Rect2(topLeft, TimeBoxWidth, BoxHeight);
        GameFrame.InsetBox(canvas, box);
        // A standalone timer never shows the held or warning colour.
        DrawTime(canvas, box, seconds.ToString(), Value, held: false);
    }

    static float[] Widths => _boxWidths ??= MeasureBoxes();

    /// <summary>
    /// Flooring keeps text on whole pixels; a 7 px line in the 14 px box starts 3 px down.
    /// </summary>
    static float TextTop(Rect2 box) =>
        box.Position.Y + Mathf.Floor((BoxHeight - PixelFont.LineHeight(Pixel)) / 2);

    static void DrawLabel(CanvasItem canvas, Rect2 box, string label)
    {
        PixelFont.Draw(canvas, label, new Vector2(box.Position.X + Padding, TextTop(box)),
            Pixel, Label, shadow: false);
    }

    static void DrawValue(CanvasItem canvas, Rect2 box, string value, Color color)
    {
        // Monospaced measuring keeps the digits from shifting as values change, and their right
        // edge stays at the padding.
        var width = PixelFont.Measure(value, Pixel, monospace: true);
        PixelFont.Draw(canvas, value, new Vector2(box.End.X - Padding - width, TextTop(box)),
            Pixel, color, shadow: false, monospace: true);
    }

    /// <summary>
    /// The label at the left, the reveal bar filling the rest of the box.
    /// </summary>
    static void DrawRevealed(CanvasItem canvas, Rect2 box, float revealedPercent, int targetPercent)
    {
        var label = Fields[RevealedField].Label;
        DrawLabel(canvas, box, label);
        // The bar fills from just after the caption and gap to the right padding, 10 px tall with
        // 2 px above and below in the 14 px box.
        var start = box.Position.X + Padding + PixelFont.Measure(label, Pixel) + LabelGap;
        var barRect = new Rect2(start, box.Position.Y + BarInset, box.End.X - Padding - start,
            10);
        RevealBar.Draw(canvas, barRect, revealedPercent, targetPercent, tickReach: BarInset, numbers: true);
    }

    static void DrawTime(CanvasItem canvas, Rect2 box, string seconds, Color color, bool held)
    {
        HudIcons.DrawHourglass(canvas, new Vector2(box.Position.X + Padding, TextTop(box)),
            held ? Held : Label);
        DrawValue(canvas, box, seconds, color);
    }

    /// <summary>
    /// The danger border over a box's sunken rim: two pixels wide, flashing between the bright and
    /// the dim red four times a second.
    /// </summary>
    static void DangerBorder(CanvasItem canvas, Rect2 box, double clock)
    {
        var color = (int)(clock * 8) % 2 == 0 ? DangerBright : DangerDim;
        // The rim lies wholly outside the box, from 0 to 2 pixels out, which a 2-pixel outline
        // around the box grown by 1 covers.
        canvas.DrawRect(box.Grow(1), color, false, 2);
    }

    /// <summary>
    /// Each box wide enough to hold its label or icon, its widest value and
    /// the padding on both sides, rounded up to whole pixels. Measured once
    /// per process.
    /// </summary>
    static float[] MeasureBoxes()
    {
        var widths = new float[Fields.Length];
        for (var index = 0; index < Fields.Length; index++)
        {
            // The revealed box reserves RevealBar's number width in place of a widest string.
            var width = index == RevealedField
                ? RevealBar.NumbersWidth()
                : PixelFont.Measure(Fields[index].Widest, Pixel, monospace: true);
            // For example, a 30.5 px label, 44 px of value and 12 px of padding round up to 87.
            widths[index] = Mathf.Ceil(LabelWidth(index) + width + 2 * Padding);
        }
        return widths;
    }

    /// <summary>
    /// Lives has no gap after the hearts because it shows no value text; the timer adds a gap after
    /// the hourglass, and the others add a gap after the caption.
    /// </summary>
    static float LabelWidth(int field) => field switch
    {
        LivesField => HudIcons.HeartsWidth,
        TimeField => HudIcons.HourglassWidth + LabelGap,
        _ => PixelFont.Measure(Fields[field].Label, Pixel) + LabelGap,
    };
}
