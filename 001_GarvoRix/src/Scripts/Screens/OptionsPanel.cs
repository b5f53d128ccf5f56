/*
 * Shows a modal options panel whose Tick, Handle and Draw the host calls while IsOpen is true.
 * Display mode and window size are edited as pending values and reach the settings only when
 * applied. Once applied, a keep-or-revert prompt takes over all input and drawing until it is
 * resolved by a choice, by Cancel, or by its own Tick. Scaling, frame rate and the two mute rows
 * write through AppServices at once. Pending values are re-read from the live settings on Open and
 * after every resolution.
 */
using System.Collections.Generic;
using GarvoRix.Core.Settings;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;
using GarvoRix.Scripts.App;

namespace GarvoRix.Scripts.Screens;

/// <summary>The options panel: display mode, window size, scaling, frame rate, both mutes.
/// Display and size changes are conditional — they ask before keeping (<see cref="DisplayChangeConfirmation"/>).</summary>
public sealed class OptionsPanel
{
    /// <summary>
    /// Row indices double as positions in the rows array built in Draw, so their order must match
    /// that array's order.
    /// </summary>
    private const int RowDisplay = 0, RowSize = 1, RowScaling = 2, RowFrameRate = 3, RowMusic = 4, RowSounds = 5, RowBack = 6;
    /// <summary>
    /// Up and Down wrap modulo this count; for example, Up from row 0 gives (0 + 7 - 1) % 7 = 6,
    /// the Back row.
    /// </summary>
    private const int RowCount = 7;
    private const float DimAlpha = 0.45f;
    private static readonly Color Pending = UiColors.Options.Pending;
    private static readonly Color Hint = UiColors.Options.Hint;

    /// <summary>
    /// Sizes offered for the current screen, fixed at construction; the size row cycles through
    /// this list by index modulo its count.
    /// </summary>
    private readonly IReadOnlyList<Core.Settings.Resolution> _sizes;
    private int _row;
    /// <summary>
    /// Edited by the Display and Window size rows and compared with the live settings to mark those
    /// rows as pending; they reach the settings only through ApplyPending.
    /// </summary>
    private bool _pendingFullscreen;
    private Core.Settings.Resolution _pendingSize;
    /// <summary>
    /// Non-null while the keep-or-revert prompt is showing; in that state Tick, Handle and Draw all
    /// defer to the prompt.
    /// </summary>
    private DisplayChangeConfirmation? _confirmation;
    /// <summary>
    /// Which prompt button is highlighted; set back to Keep each time a new prompt opens.
    /// </summary>
    private bool _keepSelected;
    private readonly AppServices _services;

    public OptionsPanel(AppServices services)
    {
        _services = services;
        _sizes = ResolutionCatalog.AvailableFor(DisplayApplier.ScreenSize());
        _keepSelected = true;
    }

    public bool IsOpen { get; private set; }

    public void Open()
    {
        IsOpen = true;
        _row = RowDisplay;
        ResetPending();
    }

    public void Tick(double delta)
    {
        // With no prompt this does nothing; a true result from the prompt's Tick resolves it as a
        // revert, the same path as choosing Revert.
        if (_confirmation?.Tick(delta) == true) Resolve(keep: false);
    }

    /// <summary>Routes input while the panel is open. Returns true when it was consumed.</summary>
    public bool Handle(InputEvent @event)
    {
        if (!IsOpen) return false;
        // While the prompt is up every event is swallowed, so the rows underneath can't move or
        // change.
        if (_confirmation is not null)
        {
            HandleConfirmation(@event);
            return true;
        }

        if (@event.IsActionPressed(UiActions.Up)) _row = (_row + RowCount - 1) % RowCount;
        else if (@event.IsActionPressed(UiActions.Down)) _row = (_row + 1) % RowCount;
        else if (@event.IsActionPressed(UiActions.Left)) Change(-1);
        else if (@event.IsActionPressed(UiActions.Right)) Change(1);
        else if (@event.IsActionPressed(UiActions.Accept)) Accept();
        else if (@event.IsActionPressed(UiActions.Cancel)) Close();
        // Any event counts as consumed while the panel is open, even an unrecognised one, so
        // nothing behind the panel reacts to it.
        return true;
    }

    public void Draw(CanvasItem canvas)
    {
        if (!IsOpen) return;
        if (_confirmation is not null)
        {
            DrawConfirmation(canvas, _confirmation);
            return;
        }

        var settings = _services.Settings;
        // A row whose pending value differs from the live setting draws in the Pending colour
        // instead of the selection colour, even when it is highlighted.
        bool displayChanged = _pendingFullscreen != settings.Fullscreen;
        bool sizeChanged = _pendingSize != settings.WindowSize;
        (string Text, bool Pending)[] rows =
        [
            ($"Display: < {(_pendingFullscreen ? "Fullscreen" : "Windowed")} >", displayChanged),
            ($"Window size: < {_pendingSize.Width} x {_pendingSize.Height} >", sizeChanged),
            ($"Scaling: < {settings.Scaling} >", false),
            ($"Frame rate: < {settings.FrameRate} fps >", false),
            ($"Music: < {(settings.MusicMuted ? "Muted" : "On")} >", false),
            ($"Sounds: < {(settings.SfxMuted ? "Muted" : "On")} >", false),
            ("Back", false),
        ];

        PanelChrome.Dim(canvas, DimAlpha);
        const float boxWidth = 400f, boxHeight = 294f;
        // Centres the box horizontally in the game width; the rows then step down 28 pixels each,
        // starting 62 below the box top.
        const float boxX = (PixelFont.GameWidth - boxWidth) / 2f, boxY = 54f;
        var box = new Rect2(boxX, boxY, boxWidth, boxHeight);
        PanelChrome.Box(canvas, box);
        PixelFont.DrawCentered(canvas, "Options", PixelFont.GameWidth / 2f, boxY + 18f, 3f, UiColors.Gold);
        TitleRule.Draw(canvas, box, boxY + 50f);
        for (int i = 0; i < rows.Length; i++)
        {
            Color color = i == _row ? UiColors.Gold : Colors.White;
            Color text = rows[i].Pending ? Pending : color;
            PixelFont.DrawCentered(canvas, rows[i].Text, PixelFont.GameWidth / 2f, boxY + 62f + i * 28, 2f, text);
        }

        // The apply hint appears only while a display or size change is waiting.
        if (displayChanged || sizeChanged)
            PixelFont.DrawCentered(canvas, "Press Enter or Space to apply", PixelFont.GameWidth / 2f, box.End.Y - 36f, 1f, Pending);
        PixelFont.DrawCentered(canvas, "Up/Down: choose    Left/Right: change    Enter/Space: apply    Esc: back",
            PixelFont.GameWidth / 2f, box.End.Y - 20f, 1f, Hint);
    }

    private void HandleConfirmation(InputEvent @event)
    {
        // Left and Right both just toggle between the two buttons.
        if (@event.IsActionPressed(UiActions.Left) || @event.IsActionPressed(UiActions.Right)) { _keepSelected = !_keepSelected; return; }
        if (@event.IsActionPressed(UiActions.Accept)) { Resolve(keep: _keepSelected); return; }
        // Backing out of a revert prompt means revert, not keep.
        if (@event.IsActionPressed(UiActions.Cancel)) Resolve(keep: false);
    }

    private void DrawConfirmation(CanvasItem canvas, DisplayChangeConfirmation confirmation)
    {
        PanelChrome.Dim(canvas, DimAlpha);
        const float boxWidth = 400f, boxHeight = 150f;
        const float boxX = (PixelFont.GameWidth - boxWidth) / 2f, boxY = 125f;
        var box = new Rect2(boxX, boxY, boxWidth, boxHeight);
        PanelChrome.Box(canvas, box);
        PixelFont.DrawCentered(canvas, "Keep these display settings?", PixelFont.GameWidth / 2f, boxY + 16f, 2f, UiColors.Gold);
        // Seconds are rounded up, so 0.2 s left still reads "1 s" until the time has run out.
        PixelFont.DrawCentered(canvas, $"Reverting in {System.Math.Ceiling(confirmation.SecondsLeft):0} s",
            PixelFont.GameWidth / 2f, boxY + 46f, 2f, Colors.White);
        DrawButton(canvas, "Keep", new Rect2(210f, boxY + 80f, 100f, 26f), _keepSelected);
        DrawButton(canvas, "Revert", new Rect2(330f, boxY + 80f, 100f, 26f), !_keepSelected);
        PixelFont.DrawCentered(canvas, "Left/Right: choose    Enter/Space: confirm    Esc: revert", PixelFont.GameWidth / 2f, box.End.Y - 20f, 1f, Hint);
    }

    private static void DrawButton(CanvasItem canvas, string label, Rect2 box, bool selected)
    {
        canvas.DrawRect(box, selected ? UiColors.Options.BoxSelected : UiColors.Options.Box);
        canvas.DrawRect(box, selected ? UiColors.Gold : UiColors.Options.BoxBorder, filled: false, selected ? 2 : 1);
        // Centres the label vertically using the scaled line height, rounded to a whole pixel so
        // the text stays on the pixel grid.
        PixelFont.DrawCentered(canvas, label, box.Position.X + box.Size.X / 2f, Mathf.Round(box.Position.Y + (box.Size.Y - PixelFont.LineHeight(2f)) / 2f), 2f,
            selected ? UiColors.Gold : Colors.White);
    }

    private void Change(int step)
    {
        switch (_row)
        {
            case RowDisplay:
                // Either direction flips the display mode.
                _pendingFullscreen = !_pendingFullscreen;
                break;
            case RowSize:
            {
                int index = IndexOfSize(_pendingSize);
                // A size missing from the list (index -1) is treated as the last entry; with 4
                // sizes, Right then gives (3 + 1 + 4) % 4 = 0, the first size, and Left gives 2,
                // the second-to-last.
                int next = ((index < 0 ? _sizes.Count - 1 : index) + step + _sizes.Count) % _sizes.Count;
                _pendingSize = _sizes[next];
                // Choosing a window size implies windowed mode, so the Display row goes back to
                // Windowed.
                _pendingFullscreen = false;
                break;
            }
            // These rows take effect immediately, with no confirmation.
            case RowScaling: _services.UpdateSettings(_services.Settings with { Scaling = ScreenScale.Next(_services.Settings.Scaling, step) }); break;
            case RowFrameRate: _services.UpdateSettings(_services.Settings.WithNextFrameRate(step)); break;
            case RowMusic: _services.ToggleMusicMuted(); break;
            case RowSounds: _services.ToggleSfxMuted(); break;
        }
    }

    private int IndexOfSize(Core.Settings.Resolution size)
    {
        for (int i = 0; i < _sizes.Count; i++)
            if (_sizes[i] == size) return i;
        return -1;
    }

    /// <summary>
    /// Accept on a cycling row advances it once, the same as pressing Right.
    /// </summary>
    private void Accept()
    {
        switch (_row)
        {
            case RowDisplay:
            case RowSize:
                ApplyPending();
                break;
            case RowScaling:
            case RowFrameRate:
            case RowMusic:
            case RowSounds:
                Change(1);
                break;
            case RowBack:
                Close();
                break;
        }
    }

    private void ApplyPending()
    {
        var before = _services.Settings;
        // Only the two pending fields change; every other setting is carried over from before.
        var after = before with { Fullscreen = _pendingFullscreen, WindowSize = _pendingSize };
        // When the pending values already match the settings, nothing is applied and no prompt
        // opens.
        if (after == before) return;

        // The new settings are applied before the prompt opens, while before is kept in the
        // confirmation for a revert.
        _services.UpdateSettings(after);
        _confirmation = new DisplayChangeConfirmation(before, after);
        _keepSelected = true;
    }

    private void Resolve(bool keep)
    {
        // Both Tick and input can reach this method, so a missing prompt is ignored.
        if (_confirmation is null) return;
        if (keep) _confirmation.Confirm();
        else
        {
            // A revert undoes the change through the confirmation, then writes the earlier
            // settings back through AppServices.
            _confirmation.Revert();
            _services.UpdateSettings(_confirmation.Previous);
        }

        _confirmation = null;
        // Re-syncing the pending values means that after a revert the rows show the restored
        // settings with no pending mark.
        ResetPending();
    }

    private void ResetPending()
    {
        _pendingFullscreen = _services.Settings.Fullscreen;
        _pendingSize = _services.Settings.WindowSize;
    }

    /// <summary>
    /// Closing leaves any pending display or size edit unapplied; Open resets those values next
    /// time.
    /// </summary>
    private void Close() => IsOpen = false;
}
