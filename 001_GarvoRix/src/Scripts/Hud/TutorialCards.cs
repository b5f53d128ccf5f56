/*
 * Tracks which of the four walk-through cards is showing and draws two of their animated demos: a
 * line that grows, closes and reveals an enclosed half, and the goal readouts counting up and
 * down. Handle moves the card index on or ends the cards, and resets the per-card clock that
 * Update advances, so each card's demo starts from the beginning of its loop. The line demo draws
 * DemoPath at 9 cells per second inside a 6-second loop. The wisp's route is replayed against a
 * reveal test built from the same grid size, path length and rate, so it only bounces off the
 * enclosed half once the drawing shows it closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>Walk-through cards shown on the first visit to a new game and on <c>How To Play</c>.</summary>
public sealed partial class TutorialCards
{
    /// <summary>
    /// Handle ends the cards when the index reaches this value, and Footer treats index 3 as the
    /// last card.
    /// </summary>
    private const int CardCount = 4;

    /// <summary>
    /// The goal demo's revealed bar fills up to this percentage.
    /// </summary>
    private readonly int _winPercent;
    /// <summary>
    /// Picks the footer wording: next and close for How To Play, next and skip or start for a first
    /// visit.
    /// </summary>
    private readonly bool _howToPlay;
    private readonly OrbGasImage _goldOrb = new();
    private readonly OrbGasImage _violetOrb = new();
    /// <summary>
    /// Zero-based index of the shown card; it only equals CardCount once the player has accepted
    /// past the last card.
    /// </summary>
    private int _card;
    /// <summary>
    /// Seconds since the current card appeared; each demo takes it modulo its own loop length.
    /// </summary>
    private double _time;

    public TutorialCards(int winPercent, bool howToPlay = false)
    {
        _winPercent = winPercent;
        _howToPlay = howToPlay;
        IsActive = true;
    }

    /// <summary>False once the player steps past the last card.</summary>
    public bool IsActive { get; private set; }

    /// <summary>True when the player skipped instead of reading through all four cards.</summary>
    public bool WasSkipped { get; private set; }

    public void Update(double delta)
    {
        _time += delta;
    }

    /// <summary>Consumes confirm and cancel presses while the cards are shown.</summary>
    public bool Handle(InputEvent @event)
    {
        // Once the cards are finished the event is reported as not consumed, so the caller can
        // pass it on.
        if (!IsActive)
        {
            return false;
        }

        // Accepting on card 3 makes the index 4, which ends the cards and leaves WasSkipped false.
        if (@event.IsActionPressed(UiActions.Accept))
        {
            _card++;
            // Restarts the demo loops so the next card's animation begins at its first frame.
            _time = 0;
            IsActive = _card < CardCount;
        }
        else if (@event.IsActionPressed(UiActions.Cancel))
        {
            IsActive = false;
            WasSkipped = true;
        }

        // Any event that arrives while the cards are active counts as consumed, including keys
        // that are neither accept nor cancel.
        return true;
    }

    /// <summary>
    /// Draws the card now showing over everything beneath: the move card with its line demo, the
    /// goal card with its readouts and orbs, then the lives and runes cards, each with the footer
    /// and the card's number.
    /// </summary>
    public void Draw(CanvasItem canvas)
    {
        if (!IsActive)
        {
            return;
        }

        canvas.DrawRect(Card, Fill);
        canvas.DrawRect(Card, Border, false, 2);
        float center = Card.Position.X + Card.Size.X / 2;
        switch (_card)
        {
            case 0:
                DrawMoveCard(canvas, center);
                break;
            case 1:
                DrawGoalCard(canvas, center);
                break;
            case 2:
                TutorialRuleCards.DrawLives(canvas, Card);
                break;
            default:
                TutorialRuleCards.DrawRunes(canvas, Card);
                break;
        }

        string counter = $"{_card + 1} / {CardCount}";
        PixelFont.Draw(canvas, counter, new Vector2(Card.End.X - 12 - PixelFont.Measure(counter, 1), Card.Position.Y + 10),
            1, UiColors.Tutorial.Counter);
        KeyCapText.DrawCentered(canvas, Footer(), center, Card.End.Y - 26, 2, Colors.White);
    }

    /// <summary>The keys, the line demo under them and the three rules of drawing a line.</summary>
    private void DrawMoveCard(CanvasItem canvas, float center)
    {
        PixelFont.DrawCentered(canvas, TutorialTexts.MoveTitle, center, Card.Position.Y + 16, 3, UiColors.Gold, true);
        KeyCapText.DrawCentered(canvas, TutorialTexts.MoveKeys, center, Card.Position.Y + 56, 2, Colors.White);
        float y = TutorialWriting.Centered(canvas, TutorialTexts.MoveOtherKeys, center, Card.Position.Y + 82, Card.Size.X - 40);
        // The demo's frame is 200 by 104 pixels, centred under the keys.
        DrawLineDemo(canvas, new Vector2(center - 100, y + 6));
        TutorialWriting.Bullets(canvas, TutorialTexts.MoveLines, Card.Position.X + 30, Card.End.X - 24, y + 124);
    }

    /// <summary>The goal, the two readouts it is read from, the clock, and what wisps and orbs do.</summary>
    private void DrawGoalCard(CanvasItem canvas, float center)
    {
        PixelFont.DrawCentered(canvas, TutorialTexts.GoalTitle, center, Card.Position.Y + 16, 3, UiColors.Gold, true);
        float y = TutorialWriting.Centered(canvas, TutorialTexts.GoalLine(_winPercent), center, Card.Position.Y + 56, Card.Size.X - 40);
        // The readouts' wood panel reaches 7 pixels above and below their 14-pixel row.
        DrawGoalBoxes(canvas, center, y + 8);
        y = TutorialWriting.Centered(canvas, TutorialTexts.ClockLine, center, y + 40, Card.Size.X - 40) + 8;
        float left = Card.Position.X + 30, textX = left + 34, right = Card.End.X - 24;
        // Each line hangs beside its picture: a wisp's dot, then the two orbs, painted live.
        DrawDot(canvas, new Vector2(left + 12, y + 6), Colors.White);
        y = TutorialWriting.Left(canvas, TutorialTexts.WispLine, new Vector2(textX, y), right - textX) + TutorialWriting.ItemGap;
        foreach ((OrbGasImage orb, string line, Color[] gas, Color glow) in new[]
                 {
                     (_goldOrb, TutorialTexts.GoldOrbLine, UiColors.Orb.GoldGas.ToArray(), UiColors.Orb.GoldGlow),
                     (_violetOrb, TutorialTexts.VioletOrbLine, UiColors.Orb.VioletGas.ToArray(), UiColors.Orb.VioletGlow),
                 })
        {
            orb.Paint(gas, glow, (float)_time);
            canvas.DrawTexture(orb.Texture, new Vector2(left, y + 6 - OrbGasImage.Size / 2));
            y = TutorialWriting.Left(canvas, line, new Vector2(textX, y), right - textX) + TutorialWriting.ItemGap;
        }
    }

    /// <summary>
    /// The revealed colour over part of the demo field: a sunset graded from the frame's top to its
    /// bottom, one cell-high band at a time, so any part shows the slice of the sunset the whole
    /// field would there. A ring of 4 draws only the area's one-cell border; 0 fills it.
    /// </summary>
    private static void DrawRevealed(CanvasItem canvas, Rect2 frame, Rect2 area, float ring)
    {
        for (float y = area.Position.Y; y < area.End.Y; y += 4)
        {
            Color color = RevealedTop.Lerp(RevealedBottom, (y + 2 - frame.Position.Y) / frame.Size.Y);
            if (ring == 0 || y < area.Position.Y + ring || y >= area.End.Y - ring)
            {
                canvas.DrawRect(new Rect2(area.Position.X, y, area.Size.X, 4), color);
            }
            else
            {
                canvas.DrawRect(new Rect2(area.Position.X, y, ring, 4), color);
                canvas.DrawRect(new Rect2(area.End.X - ring, y, ring, 4), color);
            }
        }
    }

    private string Footer()
    {
        if (_card < CardCount - 1)
        {
            return _howToPlay ? TutorialTexts.HowToPlayNextFooter : TutorialTexts.NextFooter;
        }

        return _howToPlay ? TutorialTexts.HowToPlayLastFooter : TutorialTexts.StartFooter;
    }

    /// <summary>
    /// The drawn field, where the playfield's own renderer cannot go. A line is grown
    /// in, a wisp glides along it, and once it is closed the enclosed half floods with
    /// the revealed colour. The path is recorded once, so the wisp always has ground.
    /// </summary>
    private void DrawLineDemo(CanvasItem canvas, Vector2 origin)
    {
        Vector2I[] path = DemoPath;
        // DemoPath has 32 cells, so at 9 cells per second the line closes at about 3.56 s and the
        // revealed half shows for the remaining 2.44 s of the loop.
        double loopTime = _time % 6;
        int drawn = Math.Min(path.Length, (int)(loopTime * 9));
        bool closed = drawn >= path.Length;
        // The demo grid is 50 by 26 cells at 4 pixels per cell, a 200 by 104 pixel frame.
        Rect2 frame = new(origin, new Vector2(50, 26) * 4);
        canvas.DrawRect(frame, Empty);
        DrawRevealed(canvas, frame, frame, 4);
        if (closed)
        {
            // Cells 25 to 37 across and 15 to 25 down must match the block that IsDemoRevealed
            // treats as revealed after closing; otherwise the wisp would bounce off ground that is
            // not drawn.
            Rect2 enclosed = new(origin + new Vector2(25, 15) * 4, new Vector2(13, 11) * 4);
            DrawRevealed(canvas, frame, enclosed, 0);
        }
        else
        {
            // The loop stops one cell short because the newest cell is drawn as the player dot
            // further down.
            for (int index = 0; index < drawn - 1; index++)
            {
                canvas.DrawRect(new Rect2(origin + new Vector2(path[index].X, path[index].Y) * 4,
                    new Vector2(4, 4)), Line);
            }
        }

        // The grid size, path length and rate of 9 here must match the line drawing above, or the
        // wisp would bounce at moments that differ from what is shown.
        Vector2 wispCell = DemoWispAt(loopTime, IsDemoRevealed(50, 26, path.Length, 9));
        DrawDot(canvas, origin + (wispCell + new Vector2(0.5f, 0.5f)) * 4, Colors.White);

        // Before the first cell is drawn, the dot sits on the start cell passed to BuildDemoPath.
        Vector2I tip = drawn == 0 ? new Vector2I(25, 25) : path[drawn - 1];
        DrawDot(canvas, origin + new Vector2(tip.X + 0.5f, tip.Y + 0.5f) * 4, Player);
        // The border is drawn last, 2 pixels outside the frame, so nothing drawn inside covers it.
        canvas.DrawRect(frame.Grow(2), Border, false, 1);
    }

    /// <summary>A safe learner's line out from the player, used only by the drawn demo.</summary>
    private static Vector2I[] BuildDemoPath(Vector2I start)
    {
        // The start cell is not included. From (25,25) the line goes up 10 to (25,15), right 12 to
        // (37,15) and down 10 to (37,25), which is the bottom border row: 32 cells in all.
        List<Vector2I> cells = [];
        Vector2I current = start;
        foreach ((Vector2I step, int count) in new[]
        {
            (Vector2I.Up, 10), (Vector2I.Right, 12), (Vector2I.Down, 10),
        })
        {
            for (int index = 0; index < count; index++)
            {
                current += step;
                cells.Add(current);
            }
        }

        return [.. cells];
    }

    /// <summary>
    /// Bounces the wisp diagonally off revealed cells, replaying every step from the
    /// start so its route follows what was revealed at each moment of the loop.
    /// </summary>
    private static Vector2 DemoWispAt(double loopTime, Func<double, Func<Vector2I, bool>> revealedAt)
    {
        // The wisp always starts at (37,10) heading up and to the left, moving 12 cells per
        // second.
        Vector2I cell = new(37, 10);
        Vector2I direction = new(-1, -1);
        double steps = loopTime * 12;
        // Each whole step is checked against the reveal state at the moment that step began,
        // completed / 12 seconds, so the work grows with loop time, up to about 72 steps near the
        // end of the 6-second loop.
        for (int leg = (int)steps, completed = 0; completed <= leg; completed++)
        {
            Func<Vector2I, bool> revealed = revealedAt(completed / 12.0);
            // The horizontal and vertical neighbours are tested separately, so only the axis that
            // would enter revealed ground is reflected.
            if (revealed(new Vector2I(cell.X + direction.X, cell.Y)))
            {
                direction.X = -direction.X;
            }

            if (revealed(new Vector2I(cell.X, cell.Y + direction.Y)))
            {
                direction.Y = -direction.Y;
            }

            // The last step returns a position between cells: at 1.05 s, steps is 12.6, so the
            // wisp is 0.6 of the way from its twelfth cell to the next.
            if (completed == leg)
            {
                return new Vector2(cell.X, cell.Y) + new Vector2(direction.X, direction.Y) * (float)(steps - leg);
            }

            cell += direction;
        }

        return new Vector2(cell.X, cell.Y);
    }

    /// <summary>
    /// The outer ring of the grid always counts as revealed; the enclosed block counts only from
    /// the time the line has closed. &amp;&amp; binds tighter than ||, so the block test is one
    /// whole alternative.
    /// </summary>
    private static Func<double, Func<Vector2I, bool>> IsDemoRevealed(int cols, int rows, int pathLength, double lineStepsPerSecond)
    {
        return time =>
        {
            // This is the same closing test DrawLineDemo uses, floor(time × rate) ≥ path length.
            bool closed = (int)(time * lineStepsPerSecond) >= pathLength;
            return cell => cell.X <= 0 || cell.Y <= 0 || cell.X >= cols - 1 || cell.Y >= rows - 1
                    || closed && cell.X >= 25 && cell.X <= 37 && cell.Y >= rows - 11;
        };
    }

    /// <summary>The two HUD readouts the card reproduces: the revealed bar and the time box.</summary>
    private void DrawGoalBoxes(CanvasItem canvas, float center, float top)
    {
        // On a 5-second loop the bar fills over 3.5 s and then holds: with a win percentage of 75,
        // it shows 37.5 at 1.75 s.
        double loopTime = _time % 5;
        float percent = (float)Math.Min(loopTime / 3.5, 1) * _winPercent;
        // The clock counts down from 100 at 4 per second; at 4.9 s it shows 100 − 19 = 81.
        int secondsLeft = 100 - (int)(loopTime * 4);

        const float gap = 8;
        float total = HudBar.RevealedBoxWidth + gap + HudBar.TimeBoxWidth;
        // Both boxes and the gap are centred as one row, floored to a whole pixel.
        float left = Mathf.Floor(center - total / 2);
        // The wood panel wraps the 14-pixel-tall row with 7 pixels on every side.
        GameFrame.WoodPanel(canvas, new Rect2(left, top, total, HudBar.BoxHeight).Grow(7));
        HudBar.DrawRevealedBox(canvas, new Vector2(left, top), percent, _winPercent);
        HudBar.DrawTimeBox(canvas, new Vector2(left + HudBar.RevealedBoxWidth + gap, top), secondsLeft);
    }

    private static void DrawDot(CanvasItem canvas, Vector2 center, Color color)
    {
        // The radius-2 colour over the radius-3 ink leaves a 1-pixel outline.
        canvas.DrawCircle(center, 3, UiColors.Ink);
        canvas.DrawCircle(center, 2, color);
    }

    private static readonly Rect2 Card = new(70, 24, 500, 352);
    private static readonly Color Fill = UiColors.Panel with { A = 0.96f };
    private static readonly Color Border = UiColors.Frame;
    private static readonly Color Empty = UiColors.Void;
    private static readonly Color Line = UiColors.Playfield.Line;
    private static readonly Color Player = MagicWand.TipColor;
    private static readonly Color RevealedTop = UiColors.Tutorial.SunsetTop;
    private static readonly Color RevealedBottom = UiColors.Tutorial.SunsetBottom;
    /// <summary>
    /// The learner's line: up, across and back down from the player's cell, so the
    /// closing stroke makes an enclosed half appear.
    /// </summary>
    private static readonly Vector2I[] DemoPath = BuildDemoPath(new Vector2I(25, 25));
}
