/*
 * Turns Godot key events into edits on a NameEntry and returns the result as panel rows for
 * MessagePanel. The owner must call Update every frame with the elapsed time, because the grace
 * period, the shake and the glow all read the accumulated _time. Handle reports confirm or cancel
 * through its out flags and does not act on them itself. Refuse records a message and the moment
 * it came; Lines reads both to show a warning and shake the box until a keystroke the entry
 * accepts clears them.
 */
using Godot;
using GarvoRix.Core.HighScores;

namespace GarvoRix.Scripts.Hud;

/// <summary>The high-score name box's input: typed letters, a backspace, confirm or cancel, and a
/// moment of grace when the box opens so a press held over from before can't act in it.</summary>
public sealed class NameInput
{
    private const double GraceSeconds = 0.25;
    private const double ShakeSeconds = 0.4;
    private const float ShakePixels = 4f;

    private readonly NameEntry _name = new(null);
    private double _time;
    /// <summary>
    /// Null means no refusal; Shake reads it as negative infinity, so elapsed is infinite and the
    /// box stays put.
    /// </summary>
    private double? _refusedAt;
    private string? _refusal;

    public string Text => _name.Text;

    public void Update(double delta) => _time += delta;

    /// <summary>Handles one input event, returning whether the box consumed it — any key event;
    /// returning false would let it reach the game running behind.</summary>
    public bool Handle(InputEvent @event, out bool confirmed, out bool cancelled)
    {
        confirmed = false;
        cancelled = false;
        // A non-key event returns false here, so it reaches the game behind.
        if (@event is not InputEventKey key)
            return false;
        // Releases are consumed as well, so a key let go over the box never reaches the game.
        if (!key.Pressed) return true;
        // A press in the box's first moment is ignored.
        if (_time < GraceSeconds) return true;

        switch (key.Keycode)
        {
            case Key.Enter:
            case Key.KpEnter:
                // Auto-repeat echoes cannot confirm or cancel, while Backspace below repeats as it
                // is held.
                confirmed = !key.Echo;
                break;
            case Key.Escape:
                cancelled = !key.Echo;
                break;
            case Key.Backspace:
                _name.Backspace();
                break;
            default:
                // The range keeps keys with no character (Unicode 0) out and lets the cast fit in
                // one UTF-16 unit; echoes are ignored, so a held letter types only once.
                if (!key.Echo && key.Unicode is > 0 and <= 0xFFFF
                    && _name.Type((char)key.Unicode))
                {
                    // Only a character the entry accepts clears the warning and stops the shake; a
                    // rejected one leaves both in place.
                    _refusedAt = null;
                    _refusal = null;
                }
                break;
        }

        return true;
    }

    /// <summary>Shows <paramref name="reason"/> under the box and shakes it.</summary>
    public void Refuse(string reason)
    {
        _refusedAt = _time;
        _refusal = reason;
    }

    /// <summary>
    /// Three rows: the input box with an underscore cursor after the text, a blank spacer, then the
    /// refusal or the key-cap help line.
    /// </summary>
    public MessageLine[] Lines(string label) =>
    [
        new (label, MessageStyle.Input, _name.Text + "_", Warning: _refusal is not null, ShakeX: Shake(), GlowSeconds: _time),
        "",
        _refusal is not null
            ? new MessageLine(_refusal, MessageStyle.Warning)
            : "Type a name, then press {Enter}. {Esc} goes back."
    ];

    /// <summary>The box's sideways shake after a refusal: a sine that dies away over
    /// <see cref="ShakeSeconds"/>.</summary>
    private float Shake()
    {
        // When _refusedAt is null, elapsed is infinite and the next line returns zero.
        double elapsed = _time - (_refusedAt ?? double.NegativeInfinity);
        if (elapsed >= ShakeSeconds) return 0;
        float decay = 1 - (float)(elapsed / ShakeSeconds);
        // Ten swings a second, fading linearly: at 0.125 s, sin(2.5π) = 1 and decay = 0.6875, so
        // the offset is round(2.75) = 3.
        return Mathf.Round(ShakePixels * decay * Mathf.Sin((float)elapsed * Mathf.Tau * 10));
    }
}
