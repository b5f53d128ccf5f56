/*
 * Draws the end-of-level score receipt as a framed panel whose bottom sits at a given Y and which
 * grows upward. DrawAbove first turns the receipt into rows of label, calculation and amount:
 * LineRows makes the itemised points and TotalRows makes the multiplier chain. It then measures
 * the whole stack against each Spacing preset and keeps the first one that leaves the top at or
 * below MinTop. Finally it paints the title, item rows, a rule, total rows, a double rule, the
 * final score and the footer lines, advancing one running Y. The height sum and this drawing walk
 * must add the same terms, or the text overflows the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Scoring;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>Paints a<c>ScoreReceipt</c> as a panel that grows upward from the
/// given bottom edge.</summary>
public static class ScoreReceiptPanel
{
    /// <summary>
    /// The title is fitted to 532, which is this width minus both side paddings, and the centre
    /// line sits 280 in, half of it.
    /// </summary>
    private const float Width = 560.0f;

    private const float SidePadding = 14.0f;

    private const float Pixel = 2.0f;

    /// <summary>
    /// Lowest Y the panel's top may reach. Presets are tested against it, and the top is clamped to
    /// it when even the tightest preset is too tall.
    /// </summary>
    private const float MinTop = 34.0f;

    private const float FooterStep = 18.0f;

    /// <summary>
    /// Indent of every label, which leaves room for the rune mark drawn on bonus and curse rows.
    /// </summary>
    private const float MarkColumn = 18.0f;

    /// <summary>
    /// Gap from the right edge to where the calculation text ends, keeping it clear of the
    /// right-aligned amount.
    /// </summary>
    private const float AmountColumn = 130.0f;

    private static readonly Color Fill = new Color(UiColors.Panel, 0.94f);

    private static readonly Color Border = UiColors.Frame;

    private static readonly Color TitleColor = UiColors.Gold;

    private static readonly Color Text = Colors.White;

    private static readonly Color CalculationColor = UiColors.Receipt.Calculation;

    private static readonly Color Rule = new Color(UiColors.Frame, 0.55f);

    private static readonly Color BonusText = UiColors.Receipt.BonusText;

    private static readonly Color BonusBand = UiColors.Receipt.BonusBand;

    private static readonly Color CurseText = UiColors.Receipt.CurseText;

    private static readonly Color CurseBand = UiColors.Receipt.CurseBand;

    private static readonly Color TotalBand = UiColors.Receipt.TotalBand;

    /// <summary>
    /// Comma as the decimal separator for percentages and multipliers.
    /// </summary>
    private static readonly System.Globalization.NumberFormatInfo Decimals =
        new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ",", };

    /// <summary>
    /// Layouts ordered from roomiest to tightest, so a tall receipt near the screen top falls back
    /// to smaller gaps and row steps.
    /// </summary>
    private static readonly Spacing[] Spacings =
    [
        new Spacing(14.0f, 10.0f, 8.0f, 8.0f, 18.0f),
        new Spacing(10.0f, 6.0f, 6.0f, 6.0f, 18.0f),
        new Spacing(10.0f, 6.0f, 6.0f, 6.0f, 17.0f),
        new Spacing(8.0f, 4.0f, 6.0f, 4.0f, 16.0f),
    ];

    public static void DrawAbove(CanvasItem canvas, float bottomY, string title, ScoreReceipt receipt, IReadOnlyList<string> footer)
    {
        List<Row> lines = LineRows(receipt);
        List<Row> totals = TotalRows(receipt);
        float titlePixel = PixelFont.FitPixel(title, 532.0f, Pixel);
        // Adds every vertical piece in drawing order. The rule gap after the totals carries an
        // extra 2 for the double rule. With the first preset, three items, two totals and no
        // footer, the sum is 172 plus the title's line height.
        float Height(Spacing s) =>
            (2.0f * s.Padding) + PixelFont.LineHeight(titlePixel) + s.TitleGap
            + (lines.Count * s.Step) + s.RuleGap
            + (totals.Count * s.Step) + s.RuleGap + 2.0f + s.Step + s.FooterGap
            + FooterHeight(footer);

        // If no preset keeps the top at or below MinTop, the last preset is used anyway. The step
        // and spacing below repeat this same choice.
        float contentHeight = Height(Spacings.FirstOrDefault(s => bottomY - Height(s) >= MinTop, Spacings[^1]));
        float step = Spacings.FirstOrDefault(s => bottomY - Height(s) >= MinTop, Spacings[^1]).Step;
        // When even the chosen height doesn't fit, the panel's top clamps to MinTop and the panel
        // reaches below bottomY.
        float panelTop = Mathf.Max(Mathf.Round(bottomY - contentHeight), MinTop);
        Rect2 rect = new Rect2(40.0f, panelTop, Width, contentHeight);
        canvas.DrawRect(rect, Fill);
        canvas.DrawRect(rect, Border, false, 2.0f);

        float left = rect.Position.X + SidePadding;
        float right = rect.End.X - SidePadding;
        float centerX = rect.Position.X + 280.0f;
        Spacing spacing = Spacings.FirstOrDefault(s => bottomY - Height(s) >= MinTop, Spacings[^1]);
        float top = rect.Position.Y + spacing.Padding;
        PixelFont.DrawCentered(canvas, title, centerX, top, titlePixel, TitleColor, shadow: true);
        top += PixelFont.LineHeight(titlePixel) + spacing.TitleGap;
        foreach (Row row in lines)
        {
            DrawRow(canvas, row, left, right, top, step);
            top += step;
        }

        DrawRule(canvas, left, right, top + (spacing.RuleGap / 2.0f) - 3.0f);
        top += spacing.RuleGap;
        foreach (Row row in totals)
        {
            DrawRow(canvas, row, left, right, top, step);
            top += step;
        }

        // Two rules two pixels apart form the double line over the final score.
        DrawRule(canvas, left, right, top + (spacing.RuleGap / 2.0f) - 3.0f);

        DrawRule(canvas, left, right, top + (spacing.RuleGap / 2.0f) - 1.0f);
        top += spacing.RuleGap + 2;
        // The final row is built here rather than in TotalRows so that it follows the double rule
        // and gets the Total band.
        DrawRow(canvas, new Row("Universe score", string.Empty, ScoreText.Of(receipt.Total), Style.Total), left, right, top, step);
        top += step + spacing.FooterGap;
        for (int index = 0; index < footer.Count; index++)
        {
            string line = footer[index];
            // This exact marker string draws the extra-life label and heart instead of text.
            if (line == RunPanels.GainedLifeLine)
            {
                DrawGainedLife(canvas, centerX, top);
                top += FooterLineHeight(index, line);
            }
            else
            {
                // Key-cap lines start lower by their gap and cap padding, so the caps stay inside
                // the height FooterLineHeight reserves. Key lines are drawn white and all others
                // in the bonus colour.
                float capTop = top + (KeyCapText.HasKeys(line) ? KeyGapAbove(index, line) + KeyCapText.CapPaddingY(Pixel) : 0.0f);
                KeyCapText.DrawCentered(canvas, line, centerX, capTop, Pixel, KeyCapText.HasKeys(line) ? Text : BonusText);
                top += FooterLineHeight(index, line);
            }
        }
    }

    /// <summary>
    /// Quantities print rounded to whole numbers, and exactly 1 picks the singular word. Precision
    /// at exactly 1 becomes In One Stroke!. An unknown kind throws, so every ScoreLineKind needs a
    /// case here.
    /// </summary>
    private static List<Row> LineRows(ScoreReceipt receipt)
    {
        List<Row> rows = new List<Row>();
        foreach (ScoreLine line in receipt.Lines)
        {
            string points = ScoreText.Of(line.Points);
            Style style = line.IsBonus ? Style.Bonus : Style.Plain;
            rows.Add(line.Kind switch
            {
                ScoreLineKind.Revealed => new Row(
                    "Universe revealed",
                    Percent(line.Quantity),
                    points,
                    style),
                ScoreLineKind.TimeLeft => new Row(
                    "Time left",
                    $"{line.Quantity:0}" + " s",
                    points,
                    style),
                ScoreLineKind.Lives => new Row("Lives", $"{line.Quantity:0}", points, style),
                ScoreLineKind.AboveTarget => new Row(
                    "Over the target",
                    Percent(line.Quantity),
                    points,
                    style),
                ScoreLineKind.Precision => new Row(
                    line.Quantity == 1.0 ? "In One Stroke!" : "Precision",
                    $"{line.Quantity:0}" + (line.Quantity == 1.0 ? " line" : " lines"),
                    points,
                    style),
                ScoreLineKind.GrandSweep => new Row(
                    "Grand Sweep",
                    $"{line.Quantity:0}" + (line.Quantity == 1.0 ? " sweep" : " sweeps"),
                    points,
                    style),
                ScoreLineKind.JustInTime => new Row(
                    "Just in Time",
                    $"{line.Quantity:0}" + " s left",
                    points,
                    style),
                ScoreLineKind.CurseBroken => new Row(
                    "Curses broken",
                    $"{line.Quantity:0}" + (line.Quantity == 1.0 ? " orb" : " orbs"),
                    points,
                    style),
                _ => throw new ArgumentOutOfRangeException(nameof(receipt), line.Kind, "Unknown score line."),
            });
        }

        return rows;
    }

    /// <summary>
    /// Subtotal and universe rows always appear, while the streak and glory rows appear only when
    /// the receipt has them. Each row shows the running amount after its multiplier.
    /// </summary>
    private static List<Row> TotalRows(ScoreReceipt receipt)
    {
        List<Row> rows = new List<Row>
        {
            new Row("Subtotal", string.Empty, ScoreText.Of(receipt.Subtotal), Style.Plain),
            new Row(
                $"Universe {receipt.UniverseNumber}",
                "× " + Multiplier(receipt.UniverseMultiplier),
                ScoreText.Of(receipt.AfterUniverse),
                Style.Plain),
        };
        if (receipt.HasStreak)
        {
            rows.Add(new Row(
                $"Unbroken streak ({receipt.Streak})",
                "× " + Multiplier(receipt.StreakMultiplier),
                ScoreText.Of(receipt.AfterStreak),
                Style.Bonus));
        }

        if (receipt.HasGlory)
        {
            // A glory multiplier below 1 is shown in curse style, and the row's amount is the
            // receipt total.
            bool curse = receipt.GloryMultiplier < 1.0;
            rows.Add(new Row(
                curse ? "Glory curse" : "Glory",
                "× " + Multiplier(receipt.GloryMultiplier),
                ScoreText.Of(receipt.Total),
                curse ? Style.Curse : Style.Bonus));
        }

        return rows;
    }

    /// <summary>
    /// Draws the label after MarkColumn, the calculation right-aligned AmountColumn short of the
    /// right edge, and the bold amount right-aligned at the edge.
    /// </summary>
    private static void DrawRow(CanvasItem canvas, Row row, float left, float right, float top, float step)
    {
        float lineHeight = PixelFont.LineHeight(Pixel);
        Color? band = row.Style switch
        {
            Style.Bonus => BonusBand,
            Style.Curse => CurseBand,
            Style.Total => TotalBand,
            Style.Plain => null,
            _ => throw new ArgumentOutOfRangeException(nameof(row), row.Style, "Unknown style."),
        };

        if (band is Color color)
        {
            // The band is 4 taller than the text but at most one less than step, so neighbouring
            // bands never touch. With a line height of 14 and a step of 17, bh is 16 and by is 1.
            float bh = Mathf.Min(lineHeight + 4, step - 1);
            float by = Mathf.Floor((bh - lineHeight) / 2.0f);
            canvas.DrawRect(new Rect2(left - 6.0f, top - by, right - left + 12.0f, bh), color);
        }

        if (row.Style is Style.Bonus or Style.Curse)
        {
            RuneMarks.DrawOne(canvas, row.Style == Style.Curse, new Vector2(left, top), 1);
        }

        Color textColor = row.Style switch
        {
            Style.Bonus or Style.Total => BonusText,
            Style.Curse => CurseText,
            Style.Plain => Text,
            _ => throw new ArgumentOutOfRangeException(nameof(row), row.Style, "Unknown style."),
        };
        PixelFont.Draw(canvas, row.Label, new Vector2(left + MarkColumn, top), Pixel, textColor);
        if (row.Calculation.Length > 0)
        {
            float calculationRight = right - AmountColumn;
            PixelFont.Draw(
                canvas,
                row.Calculation,
                new Vector2(calculationRight - PixelFont.Measure(row.Calculation, Pixel), top),
                Pixel,
                row.Style == Style.Plain ? CalculationColor : textColor);
        }

        float width = PixelFont.Measure(row.Amount, Pixel, bold: true);
        PixelFont.Draw(canvas, row.Amount, new Vector2(right - width, top), Pixel, textColor, bold: true);
    }

    private static void DrawRule(CanvasItem canvas, float left, float right, float y) => canvas.DrawRect(
            new Rect2(left, Mathf.Round(y), right - left, 1.0f),
            Rule);

    /// <summary>
    /// Must sum the same per-line heights as the footer loop in DrawAbove, or the frame and the
    /// footer drift apart.
    /// </summary>
    private static float FooterHeight(IReadOnlyList<string> footer)
    {
        float height = 0;
        for (int index = 0; index < footer.Count; index++)
        {
            height += FooterLineHeight(index, footer[index]);
        }

        return height;
    }

    /// <summary>
    /// A plain line takes just FooterStep. A key-cap line also gets cap padding above and below
    /// plus its KeyGapAbove.
    /// </summary>
    private static float FooterLineHeight(int index, string line)
        => FooterStep + (KeyCapText.HasKeys(line) ? KeyGapAbove(index, line) + (2.0f * KeyCapText.CapPaddingY(Pixel)) : 0);

    /// <summary>
    /// The content width adds an 8-pixel gap and 14 for the heart, and left snaps to an even X.
    /// With centerX 320 and a 95-wide label, 320 - 58.5 = 261.5, which halves and rounds to 131,
    /// giving 262.
    /// </summary>
    private static void DrawGainedLife(CanvasItem canvas, float centerX, float top)
    {
        float labelWidth = PixelFont.Measure("Extra life", Pixel);
        float contentWidth = labelWidth + 8.0f + 14.0f;
        float left = Mathf.Round((centerX - (contentWidth / 2.0f)) / 2.0f) * 2.0f;
        PixelFont.Draw(canvas, "Extra life", new Vector2(left, top), Pixel, BonusText);
        HudIcons.DrawHeart(canvas, new Vector2(left + labelWidth + 8.0f, top), Pixel);
    }

    /// <summary>
    /// Only key-cap lines after the first footer line get the 5-pixel gap.
    /// </summary>
    private static float KeyGapAbove(int index, string line)
        => index > 0 && KeyCapText.HasKeys(line) ? 5 : 0;

    /// <summary>
    /// For example, 12.34 becomes 12,3%.
    /// </summary>
    private static string Percent(double percent) => percent.ToString("0.0", Decimals) + "%";

    /// <summary>
    /// Shows one to three decimals, so 2 becomes 2,0 and 1.125 becomes 1,125.
    /// </summary>
    private static string Multiplier(double multiplier) => multiplier.ToString("0.0##", Decimals);

    private readonly record struct Spacing(float Padding, float TitleGap, float RuleGap, float FooterGap, float Step);

    private readonly record struct Row(string Label, string Calculation, string Amount, Style Style);

    /// <summary>
    /// Chooses a row's band, text colour and rune mark. DrawRow throws on any other value.
    /// </summary>
    private enum Style
    {
        Plain,
        Bonus,
        Curse,
        Total,
    }
}
