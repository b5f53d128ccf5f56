/*
 * Pauses the scene tree and draws a menu box over a dimmed field, with a separate rune panel to
 * its right. Open selects Resume, clears any tutorial and pauses. IsOpen is just whether the tree
 * is paused, so input, drawing and frame updates all stop once Close unpauses it. While the
 * how-to-play cards are open they take every input and frame update and the wand is hidden;
 * otherwise keys move the selection or reach Activate. Each handled event and each open frame
 * queues a redraw, and every position is recomputed from MenuBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Explorers;
using GarvoRix.Core.Menus;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Screens;

/// <summary>
/// Pausing dims the playfield under a small bordered box, and the wand sits beside the chosen row
/// as it is worked with the keyboard.
/// </summary>
public partial class PauseOverlay : Node2D
{
    /// <summary>
    /// These ids are matched in LabelOf, Activate and the Left/Right guard in _UnhandledInput, so
    /// each must stay unique and consistent across all three.
    /// </summary>
    private const string Resume = "resume";
    private const string HowToPlay = "howtoplay";
    private const string Abandon = "abandon";
    private const string Music = "music";
    private const string Sounds = "sounds";

    /// <summary>Top of the first option, measured from the top of the box.</summary>
    private const float ItemsTop = 82f;

    private const float NameTop = 48f;
    private const float RuleTop = 70f;
    private const float ItemStep = 24f;
    /// <summary>
    /// Also the "Paused" title's offset from the box top, so changing it moves the title as well as
    /// the bottom margin.
    /// </summary>
    private const float ItemsBottomPadding = 18f;
    /// <summary>
    /// Also reused by DrawRunes as the rune panel's title offset and left inset.
    /// </summary>
    private const float BoxLeft = 12f;
    private const float BoxWidth = 276f;
    private const float PanelGap = 8f;
    private static readonly Color Good = UiColors.Pause.Good;
    private static readonly Color Bad = UiColors.Alert;
    private static readonly Color Dim = UiColors.Dim;

    /// <summary>The rune panel, standing free to the right of the pause menu.</summary>
    private static readonly Rect2 RunePanel = new(296f, 14f, 332f, 372f);

    private readonly AppServices _services;
    private readonly Func<RuneSet> _runes;
    private readonly Func<int> _winPercent;
    /// <summary>
    /// True only when the parameterless constructor ran, which leaves the services and delegates
    /// null; _Ready passes it to CodeBuiltNode.RequireRealConstructor.
    /// </summary>
    private readonly bool _builtByGodot;
    /// <summary>
    /// Null while the menu is in use; when set, the cards own input and updates and are drawn over
    /// everything.
    /// </summary>
    private TutorialCards _howToPlay;
    private readonly MagicWand _wand = new();

    /// <summary>
    /// List order is row order, and Resume is first so the default selection is the top row.
    /// </summary>
    private readonly MenuModel _menu = new([
        new MenuItem(Resume, "Resume exploration", true),
        new MenuItem(Abandon, "Return to main menu", true),
        new MenuItem(HowToPlay, "How to play", true),
        new MenuItem(Music, "Music", true),
        new MenuItem(Sounds, "Sounds", true),
    ]);

    public PauseOverlay(AppServices services, Func<RuneSet> runes, Func<int> winPercent)
    {
        // The runes delegate is read on every draw and winPercent only when the guide opens, so
        // both reflect the run as it stands then.
        _services = services;
        _runes = runes;
        _winPercent = winPercent;
        // Without Always this node would stop getting input and process callbacks once it paused
        // the tree, and could never be closed.
        ProcessMode = ProcessModeEnum.Always;
        ZIndex = 10;
    }

    public PauseOverlay() => _builtByGodot = true;

    public event Action AbandonChosen;

    public override void _Ready() => CodeBuiltNode.RequireRealConstructor(this, _builtByGodot);

    public bool IsOpen => GetTree().Paused;

    public void Open()
    {
        // Resets whatever row was left selected on the previous pause.
        _menu.Select(Resume);
        _howToPlay = null;
        GetTree().Paused = true;
        QueueRedraw();
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (!IsOpen)
        {
            return;
        }

        if (_howToPlay is not null)
        {
            // The cards consume the event; once they report inactive they are dropped so the next
            // event reaches the menu again.
            _howToPlay.Handle(@event);
            if (!_howToPlay.IsActive)
            {
                _howToPlay = null;
            }
        }
        else if (@event.IsActionPressed(UiActions.Cancel))
        {
            Close();
        }
        else if (@event.IsActionPressed(UiActions.Up))
        {
            _menu.MoveUp();
        }
        else if (@event.IsActionPressed(UiActions.Down))
        {
            _menu.MoveDown();
        }
        else if (@event.IsActionPressed(UiActions.Accept)
                 || ((@event.IsActionPressed(UiActions.Left) || @event.IsActionPressed(UiActions.Right))
                     && _menu.Selected.Id is Music or Sounds))
        {
            Activate(_menu.Selected.Id);
        }
        else
        {
            // Unrecognised events are not marked handled, so other nodes still receive them.
            return;
        }

        GetViewport().SetInputAsHandled();
        QueueRedraw();
    }

    public override void _Draw()
    {
        if (!IsOpen)
        {
            return;
        }

        PanelChrome.Dim(this, 0.6f);
        Rect2 box = MenuBox();
        PanelChrome.Box(this, box);
        float center = box.Position.X + box.Size.X / 2f;

        PixelFont.DrawCentered(this, "Paused", center, box.Position.Y + ItemsBottomPadding, 3f, UiColors.Gold);
        DrawExplorerName(box, center);
        TitleRule.Draw(this, box, box.Position.Y + RuleTop);
        for (int i = 0; i < _menu.Items.Count; i++)
        {
            Color colour = i == _menu.SelectedIndex ? UiColors.Gold : Colors.White;
            PixelFont.DrawCentered(this, LabelOf(_menu.Items[i]), center, ItemTop(i), 2f, colour);
        }

        // A null rune set is treated as empty, so the panel is always drawn.
        DrawRunes(this, RuneSummary.Of(_runes() ?? new RuneSet()));
        if (_howToPlay is null)
        {
            _wand.Draw(this, WandAnchor());
        }

        _howToPlay?.Draw(this);
    }

    /// <summary>
    /// Box height grows with the item count: for five rows the last row sits at 82 + 4 × 24 = 178
    /// below the box top, and the height is 178 plus one line plus 18.
    /// </summary>
    private Rect2 MenuBox()
    {
        float lastRowTop = ItemsTop + ((_menu.Items.Count - 1) * ItemStep);
        float bottom = lastRowTop + PixelFont.LineHeight();
        return new Rect2(BoxLeft, 14f, BoxWidth, bottom + ItemsBottomPadding);
    }

    /// <summary>
    /// Adds the box's top of 14, so row 2 sits at 14 + 82 + 48 = 144.
    /// </summary>
    private float ItemTop(int index) => MenuBox().Position.Y + ItemsTop + (index * ItemStep);

    private string LabelOf(MenuItem item) => item.Id switch
    {
        Music => "Music: [" + (_services.Settings.MusicMuted ? " " : "x") + "] on",
        Sounds => "Sounds: [" + (_services.Settings.SfxMuted ? " " : "x") + "] on",
        _ => item.Label,
    };

    private Vector2 WandAnchor()
    {
        Rect2 box = MenuBox();
        // Measured at scale 2 to match how the rows are drawn, so the wand sits 22 left of the
        // centred label's left edge and 10 below its row top.
        float textWidth = PixelFont.Measure(LabelOf(_menu.Selected), 2f);
        return new Vector2(
            box.Position.X + ((box.Size.X / 2f) - (textWidth / 2f)) - 22f,
            ItemTop(_menu.SelectedIndex) + 10f);
    }

    private static string Tick(bool on) => on ? "x" : " ";

    private void DrawExplorerName(Rect2 box, float center)
    {
        Explorer explorer = _services.Explorers.Selected;
        if (explorer is null)
        {
            return;
        }

        // The name is the page's measure, so a longer one goes small.
        float pixel = PixelFont.Measure(explorer.Name) <= box.Size.X - ItemStep ? 2 : 1;
        // The small name is shifted down half a small line so it sits in the middle of the room
        // the large one would fill.
        float top = box.Position.Y + NameTop + (pixel == 1 ? PixelFont.LineHeight(1f) / 2f : 0f);
        PixelFont.DrawCentered(this, explorer.Name, center, top, pixel, Dim);
    }

    public override void _Process(double delta)
    {
        if (!IsOpen)
        {
            return;
        }

        if (_howToPlay is not null)
        {
            _howToPlay.Update(delta);
        }
        else
        {
            // The wand's target tip is recomputed from the current row each frame, so it follows
            // selection changes.
            _wand.Update(delta, _wand.TipFor(WandAnchor()));
        }

        QueueRedraw();
    }

    /// <summary>
    /// The run's runes: each rune's name on the left and its effect in words beside it, green when
    /// favourable, red when not and plain when neutral, with its boons and curses and their count
    /// beneath once it has any.
    /// </summary>
    internal static void DrawRunes(CanvasItem canvas, IReadOnlyList<RuneSummary> summaries)
    {
        PanelChrome.Box(canvas, RunePanel);
        float center = RunePanel.Position.X + (RunePanel.Size.X / 2f);

        PixelFont.DrawCentered(canvas, "Your runes", center, RunePanel.Position.Y + BoxLeft, 2f, UiColors.Gold);
        float x = RunePanel.Position.X + BoxLeft;
        // The effects share one column after the widest rune name, and all go small if any would not fit.
        float nameWidth = RuneSummary.OwnableKinds.Max(kind => PixelFont.Measure(RuneTexts.KindName(kind)));
        float effectX = x + nameWidth + 10f;
        float effectWidth = RunePanel.End.X - 10f - effectX;
        // One scale is chosen for the whole panel, so a single long effect shrinks every row.
        float pixel = summaries.All(s => PixelFont.Measure(RuneTexts.CombinedEffect(s)) <= effectWidth)
            ? 2
            : 1;
        float y = RunePanel.Position.Y + 36f;
        foreach (RuneSummary summary in summaries)
        {
            string effect = RuneTexts.CombinedEffect(summary);
            Color sign = summary.IsFavourable ? Good : Bad;
            // Neutral overrides the favourable test, so a neutral rune is always dim.
            Color effectColour = summary.IsNeutral ? Dim : sign;
            // Runes with no stacks have their name dimmed.
            PixelFont.Draw(canvas, RuneTexts.KindName(summary.Kind), new Vector2(x, y), 2f, summary.Stacks == 0 ? Dim : Colors.White);
            List<string> lines = EffectLines(effect, pixel, effectWidth);
            float gap = PixelFont.LineHeight(pixel) + 2f;
            float total = (lines.Count * gap) - 2f;
            // A single line is centred against the name's line height; wrapped effects instead
            // start 4 above the row so the extra line fits.
            float firstTop = lines.Count == 1
                ? y + Mathf.Floor((PixelFont.LineHeight() - total) / 2f)
                : y - 4f;
            for (int i = 0; i < lines.Count; i++)
            {
                PixelFont.Draw(canvas, lines[i], new Vector2(effectX, firstTop + (i * gap)), pixel, effectColour);
            }

            if (summary.Stacks > 0)
            {
                float stacksTop = y + PixelFont.LineHeight() + 3f;
                DrawStacks(canvas, summary, effectX, stacksTop);
                PixelFont.Draw(canvas, RuneTexts.StackCount(summary), new Vector2(x, stacksTop + 3f), 1f, Dim);
            }

            // Rows keep a fixed 36-unit pitch whatever their line count.
            y += 36f;
        }
    }

    /// <summary>
    /// An effect too long for its column is broken after its first item, or wrapped when it has
    /// no list of items.
    /// </summary>
    private static List<string> EffectLines(string effect, float pixel, float width)
    {
        if (PixelFont.Measure(effect, pixel) <= width)
        {
            return [effect];
        }

        // Splits after the first ", ", keeping the comma on line one and dropping the space: "a,
        // b, c" becomes "a," and "b, c". A separator at index 0 falls back to wrapping.
        int firstItem = effect.IndexOf(", ", StringComparison.Ordinal);
        return firstItem > 0
            ? [effect[..(firstItem + 1)], effect[(firstItem + 2)..]]
            : PixelFont.Wrap(effect, pixel, width);
    }

    /// <summary>
    /// The rune's boons and curses side by side, each behind its own mark and written in its own
    /// colour; a kind with nothing to show is left out.
    /// </summary>
    private static void DrawStacks(CanvasItem canvas, RuneSummary summary, float x, float top)
    {
        float width = RuneMarks.Width(1f);
        // Labels sit 3 below the marks' top.
        float y = top + 3f;
        foreach ((bool curse, string label) part in new[]
                 {
                     (false, RuneTexts.Boons(summary)),
                     (true, RuneTexts.Curses(summary)),
                 })
        {
            // An empty label is skipped without advancing x, so a lone curse starts at the
            // column's left edge.
            if (part.label.Length == 0)
            {
                continue;
            }

            RuneMarks.DrawOne(canvas, part.curse, new Vector2(x, top), 1f);
            x += width + 4f;
            PixelFont.Draw(canvas, part.label, new Vector2(x, y), 1f, part.curse ? Bad : Good);
            // The cursor advances by mark width plus 4 and then label width plus 14, putting the
            // curses after the boons.
            x += PixelFont.Measure(part.label, 1f) + 14f;
        }
    }

    private void Activate(string id)
    {
        switch (id)
        {
            case Resume:
                Close();
                break;
            case HowToPlay:
                // A new card set is built each time, so the guide always restarts from the
                // beginning.
                _howToPlay = new TutorialCards(_winPercent(), howToPlay: true);
                break;
            case Abandon:
                // Unpauses before raising the event, so handlers run with the tree already
                // resumed.
                Close();
                AbandonChosen?.Invoke();
                break;
            case Music:
                _services.ToggleMusicMuted();
                break;
            case Sounds:
                _services.ToggleSfxMuted();
                break;
        }
    }

    private void Close()
    {
        GetTree().Paused = false;
        // With the tree unpaused, IsOpen is false and _Draw returns early, so this redraw clears
        // the overlay.
        QueueRedraw();
    }
}
