/*
 * Draws a high-score view over the menu art with one tab per score list, and it raises Closed when
 * the player accepts or cancels. The constructor picks the lists and the starting tab from the
 * edition and the optional highlight. _Process asks for a redraw every frame, so a change to
 * _shown by _UnhandledInput shows up on the next draw. The drawing helpers all read _shown through
 * Shown, so the active tab and the personal-best line always refer to the same list.
 */
using System;
using System.Linq;
using GarvoRix.Core.Explorers;
using GarvoRix.Core.HighScores;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Screens;

/// <summary>The High Scores screen: score lists, switched left/right, over the
/// menu art.</summary>
public partial class HighScoresScreen : Node2D
{
    /// <summary>
    /// Raised at most once per screen, because _closed guards it.
    /// </summary>
    public event Action? Closed;

    /// <summary>
    /// Layout positions in screen pixels; the score column's right edge at 572 stays inside Panel,
    /// which spans x 40 to 600.
    /// </summary>
    private const float RowHeight = 20f;
    private const float FirstRowY = 128f;
    private const float RowPixel = 2f;
    private const float HeaderPixel = 2f;
    private const float RankRight = 100f;
    private const float NameLeft = 116f;
    private const float UniverseCenter = 390f;
    private const float ScoreRight = 572f;

    private static readonly Rect2 Panel = new(40f, 20f, 560f, 360f);
    private static readonly Color Background = GarvoRix.Scripts.Hud.UiColors.Night;
    private static readonly Color Dimmer = GarvoRix.Scripts.Hud.UiColors.HighScores.Dimmer;
    private static readonly Color PanelBorder = new(GarvoRix.Scripts.Hud.UiColors.Frame, 0.8f);
    private static readonly Color Faded = GarvoRix.Scripts.Hud.UiColors.HighScores.Faded;
    private static readonly Color Text = GarvoRix.Scripts.Hud.UiColors.HighScores.Text;

    private readonly AppServices _services;
    private readonly ScoreList? _highlightList;
    private readonly int? _highlightPlace;
    private readonly ScoreList[] _lists;
    private int _shown;
    private Texture2D? _background;
    private double _time;
    private bool _closed;
    private readonly bool _builtByGodot;

    /// <summary>
    /// Without ranks in the edition only a single list is shown.
    /// Code-only; the highlight values are not serialized.
    /// </summary>
    public HighScoresScreen(AppServices services, ScoreList? highlightList = null, int? highlightPlace = null)
    {
        _services = services;
        _highlightList = highlightList;
        _highlightPlace = highlightPlace;
        // Editions without ranks get a one-element array holding the default ScoreList, so
        // indexing by _shown still works.
        _lists = services.Edition.HasRanks ? ScoreListExtensions.All.ToArray() : new ScoreList[1];
        // IndexOf returns -1 when the highlight is not among the lists, and Math.Max clamps that
        // to the first tab.
        _shown = Math.Max(0, Array.IndexOf(_lists, highlightList ?? default));
    }

    /// <summary>Godot instantiates registered scenes through this.</summary>
    public HighScoresScreen() => _builtByGodot = true;

    public override void _Ready()
    {
        // Receives the flag that only the parameterless constructor sets.
        CodeBuiltNode.RequireRealConstructor(this, _builtByGodot);
        TextureFilter = TextureFilterEnum.LinearWithMipmaps;
        _background = SmoothTexture.Load(SmoothTexture.MenuBackgroundPath);
    }

    public override void _Process(double delta)
    {
        _time += delta;
        QueueRedraw();
    }

    /// <summary>Left/right switch lists; Accept or Cancel closes the screen
    /// once.</summary>
    public override void _UnhandledInput(InputEvent @event)
    {
        // Adding Length before the modulo keeps the index non-negative: with three lists at index
        // 0, Left gives (0 + 3 - 1) % 3 = 2.
        if (_lists.Length > 1 && @event.IsActionPressed(UiActions.Left))
            _shown = (_shown + _lists.Length - 1) % _lists.Length;
        else if (_lists.Length > 1 && @event.IsActionPressed(UiActions.Right))
            _shown = (_shown + 1) % _lists.Length;
        else if (@event.IsActionPressed(UiActions.Accept) || @event.IsActionPressed(UiActions.Cancel))
        {
            // Repeated Accept or Cancel presses before the screen is removed do not raise Closed
            // again.
            if (!_closed)
            {
                _closed = true;
                Closed?.Invoke();
            }
        }
        else return;
        // Only reached for the actions handled above, because every other event returns without
        // consuming input.
        GetViewport().SetInputAsHandled();
    }

    private ScoreList Shown => _lists[_shown];

    /// <summary>
    /// The menu art under a dimmed panel, the tabs, one row a place of the shown list (the place
    /// just won pulsing in gold), and the selected explorer's best beneath.
    /// </summary>
    public override void _Draw()
    {
        ScreenPicture.DrawFitted(this, _background, Background);
        DrawRect(Panel, Dimmer);
        DrawRect(Panel, PanelBorder, false, 2);
        float center = Panel.Position.X + Panel.Size.X / 2;
        DrawTabs(center, Panel.Position.Y + 18);
        var entries = _services.HighScores.For(Shown).Entries;
        for (int place = 0; place < HighScoreTable.Capacity; place++)
        {
            float top = FirstRowY + place * RowHeight;
            var color = place >= entries.Count ? Faded
                : Shown == _highlightList && place == _highlightPlace
                    ? new Color(UiColors.Gold, 0.7f + 0.3f * Mathf.Sin((float)_time * 6))
                    : Text;
            DrawRight($"{place + 1}.", RankRight, top, RowPixel, color);
            if (place >= entries.Count)
                continue;
            PixelFont.Draw(this, entries[place].Name, new Vector2(NameLeft, top), RowPixel, color, true);
            PixelFont.DrawCentered(this, entries[place].Universe.ToString(), UniverseCenter, top, RowPixel, color, true);
            DrawRight(ScoreText.Of(entries[place].Score), ScoreRight, top, RowPixel, color);
        }
        DrawPersonalBest(center, Panel.End.Y - 24);
    }

    private void DrawPersonalBest(float center, float top)
    {
        // When no explorer is selected, no personal-best line is drawn.
        if (_services.Explorers.Selected is not { } explorer) return;
        // A null result from BestFor selects the fallback sentence.
        var line = _services.Progress.BestFor(Shown) is { } best
            ? $"Best of {explorer.Name}: {ScoreText.Of(best.Score)} (Universe {best.Universe})"
            : explorer.Name + " has no finished exploration here yet.";
        PixelFont.DrawCentered(this, line, center, top, 1f, Text, true);
    }

    private void DrawTabs(float center, float top)
    {
        // The single default list is labelled Exploration rather than with its own name.
        var labels = _lists.Length == 1
            ? new[] { "Exploration" }
            : _lists.Select(list => list.ToString()).ToArray();
        var widths = labels.Select(label => PixelFont.Measure(label, HeaderPixel, false)).ToArray();
        const float gap = 32f;
        // Centres the whole row of tabs: with widths 100 and 80, total = 100 + 80 + 32 = 212, so
        // left = center - 106.
        float left = center - (widths.Sum() + gap * (labels.Length - 1)) / 2f;
        for (int index = 0; index < labels.Length; index++)
        {
            DrawTab(labels[index], left, top, widths[index], index == _shown);
            left += widths[index] + gap;
        }
    }

    private void DrawTab(string label, float left, float top, float width, bool active)
    {
        PixelFont.Draw(this, label, new Vector2(left, top), HeaderPixel,
            active ? UiColors.Gold : Faded, true, false);
        // Underlines the active tab 4 pixels below the text line, 2 pixels high and as wide as the
        // label.
        if (active)
            DrawRect(new Rect2(left, top + PixelFont.LineHeight(HeaderPixel) + 4f, width, 2f),
                UiColors.Gold);
    }

    /// <summary>
    /// Right-aligns by subtracting the measured width, and it measures with the same final flag it
    /// passes to Draw so the two widths agree.
    /// </summary>
    private void DrawRight(string text, float right, float top, float pixel, Color color) =>
        PixelFont.Draw(this, text, new Vector2(right - PixelFont.Measure(text, pixel, true), top),
            pixel, color, true, true);
}
