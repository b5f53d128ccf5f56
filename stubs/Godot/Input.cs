/*
 * A stand-in for the Godot engine's C# API: keys, input events, the input map and the input state.
 * It works as the engine does: the input map starts with the built-in ui_* actions and their default
 * keys, and actions and bindings can be added at run time; a binding matches a key event by keycode
 * when it has one, otherwise by physical keycode, and only events from its device (or any device for
 * -1); InputEvent.IsActionPressed wants a pressed, matching, non-echo event (unless echoes are
 * allowed); Input.IsActionPressed is true while any held key matches the action. A key pressed again
 * while held arrives as an echo.
 */
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>Keyboard keys, with the engine's codes (printable keys are their upper-case character).</summary>
public enum Key : long
{
    /// <summary>No key.</summary>
    None = 0,
    /// <summary>Escape.</summary>
    Escape = 4194305,
    /// <summary>Backspace.</summary>
    Backspace = 4194308,
    /// <summary>Enter on the main keyboard.</summary>
    Enter = 4194309,
    /// <summary>Enter on the keypad.</summary>
    KpEnter = 4194310,
    /// <summary>Delete.</summary>
    Delete = 4194312,
    /// <summary>Left arrow.</summary>
    Left = 4194319,
    /// <summary>Up arrow.</summary>
    Up = 4194320,
    /// <summary>Right arrow.</summary>
    Right = 4194321,
    /// <summary>Down arrow.</summary>
    Down = 4194322,
    /// <summary>Keypad 2.</summary>
    Kp2 = 4194440,
    /// <summary>Keypad 4.</summary>
    Kp4 = 4194442,
    /// <summary>Keypad 6.</summary>
    Kp6 = 4194444,
    /// <summary>Keypad 8.</summary>
    Kp8 = 4194446,
    /// <summary>Space.</summary>
    Space = 32,
    // The letters, each its upper-case character code.
    A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
}

/// <summary>Gamepad buttons, with the engine's codes.</summary>
public enum JoyButton : long
{
    /// <summary>The left face button.</summary>
    X = 2,
    /// <summary>The top face button.</summary>
    Y = 3,
}

/// <summary>An input event.</summary>
public class InputEvent : Resource
{
    internal InputEvent()
    {
    }

    /// <summary>The device the event came from; -1 in a binding means any device.</summary>
    public int Device { get; set; }

    /// <summary>Whether this is a press (not an echo, unless allowed) of a key bound to <paramref name="action"/>.</summary>
    public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false)
        => InputMap.Matches(action, this) && IsDown && (allowEcho || !IsRepeat);

    /// <summary>Whether the event is a press.</summary>
    internal virtual bool IsDown => false;

    /// <summary>Whether the event repeats a press already held.</summary>
    internal virtual bool IsRepeat => false;

    /// <summary>Whether this event, as a binding, matches <paramref name="event"/>.</summary>
    internal virtual bool Matches(InputEvent @event) => false;
}

/// <summary>An event that came through a window.</summary>
public class InputEventFromWindow : InputEvent
{
    internal InputEventFromWindow()
    {
    }
}

/// <summary>An event that carries the modifier keys' state.</summary>
public class InputEventWithModifiers : InputEventFromWindow
{
    internal InputEventWithModifiers()
    {
    }
}

/// <summary>A key press or release.</summary>
public class InputEventKey : InputEventWithModifiers
{
    /// <summary>Whether the key went down (false: up).</summary>
    public bool Pressed { get; set; }

    /// <summary>The key as the keyboard layout names it.</summary>
    public Key Keycode { get; set; }

    /// <summary>The key by its place on a US keyboard.</summary>
    public Key PhysicalKeycode { get; set; }

    /// <summary>The character typed, or 0.</summary>
    public long Unicode { get; set; }

    /// <summary>Whether this press repeats a key already held.</summary>
    public bool Echo { get; set; }

    internal override bool IsDown => Pressed;

    internal override bool IsRepeat => Echo;

    internal override bool Matches(InputEvent @event) => @event is InputEventKey key
        && (Keycode != Key.None ? Keycode == key.Keycode : PhysicalKeycode != Key.None && PhysicalKeycode == key.PhysicalKeycode);
}

/// <summary>A gamepad button press or release.</summary>
public class InputEventJoypadButton : InputEvent
{
    /// <summary>The button.</summary>
    public JoyButton ButtonIndex { get; set; }

    internal override bool Matches(InputEvent @event) => @event is InputEventJoypadButton button && button.ButtonIndex == ButtonIndex;
}

/// <summary>The actions and the input events bound to them.</summary>
public static class InputMap
{
    private static readonly Dictionary<StringName, List<InputEvent>> Actions = new();

    /// <summary>Whether the action exists.</summary>
    public static bool HasAction(StringName action) => Actions.ContainsKey(action);

    /// <summary>Adds an action with no bindings; an existing action is an error.</summary>
    public static void AddAction(StringName action, float deadzone = 0.2f)
    {
        if (!Actions.TryAdd(action, new List<InputEvent>()))
        {
            EngineHost.Error($"InputMap already has action \"{action}\".");
        }
    }

    /// <summary>Binds <paramref name="event"/> to the action, unless an equal binding is there.</summary>
    public static void ActionAddEvent(StringName action, InputEvent @event)
    {
        if (Bindings(action) is { } bindings && !Bound(bindings, @event))
        {
            bindings.Add(@event);
        }
    }

    /// <summary>Whether a binding of the action matches <paramref name="event"/>.</summary>
    public static bool ActionHasEvent(StringName action, InputEvent @event)
        => Bindings(action) is { } bindings && Bound(bindings, @event);

    /// <summary>Whether <paramref name="event"/> triggers the action; an unknown action is an error.</summary>
    internal static bool Matches(StringName action, InputEvent @event) => ActionHasEvent(action, @event);

    /// <summary>Empties the map and registers the engine's built-in ui_* actions with their default keys.</summary>
    internal static void Reset()
    {
        Actions.Clear();
        Add("ui_accept", Key.Enter, Key.KpEnter, Key.Space);
        Add("ui_cancel", Key.Escape);
        Add("ui_up", Key.Up);
        Add("ui_down", Key.Down);
        Add("ui_left", Key.Left);
        Add("ui_right", Key.Right);
    }

    private static void Add(string action, params Key[] keys)
        => Actions[action] = keys.Select(key => (InputEvent)new InputEventKey { Keycode = key }).ToList();

    /// <summary>The action's bindings; an unknown action is an error and gives null.</summary>
    internal static List<InputEvent>? Bindings(StringName action)
    {
        if (Actions.TryGetValue(action, out var bindings))
        {
            return bindings;
        }

        EngineHost.Error($"The InputMap action \"{action}\" doesn't exist.");
        return null;
    }

    private static bool Bound(List<InputEvent> bindings, InputEvent @event)
        => bindings.Any(binding => (binding.Device == -1 || binding.Device == @event.Device) && binding.Matches(@event));
}

/// <summary>The input state: held keys and the mouse.</summary>
public static class Input
{
    /// <summary>How the mouse cursor shows.</summary>
    public enum MouseModeEnum : long
    {
        /// <summary>Shown, the default.</summary>
        Visible = 0,
        /// <summary>Hidden over the window.</summary>
        Hidden = 1,
    }

    /// <summary>The keys down now, as their press events.</summary>
    private static readonly List<InputEventKey> Held = new();

    /// <summary>How the mouse cursor shows.</summary>
    public static MouseModeEnum MouseMode { get; set; }

    /// <summary>Moves the mouse cursor; there is no cursor here.</summary>
    public static void WarpMouse(Vector2 position)
    {
    }

    /// <summary>Whether a key bound to <paramref name="action"/> is held.</summary>
    public static bool IsActionPressed(StringName action, bool exactMatch = false)
        => InputMap.Bindings(action) is not null && Held.Any(key => InputMap.Matches(action, key));

    /// <summary>Takes in an event as it is dispatched: a press of a held key becomes an echo.</summary>
    internal static void Parse(InputEvent @event)
    {
        if (@event is not InputEventKey key)
        {
            return;
        }

        int held = Held.FindIndex(down => down.Keycode == key.Keycode);
        if (key.Pressed)
        {
            key.Echo = held >= 0;
            if (held < 0)
            {
                Held.Add(key);
            }
        }
        else if (held >= 0)
        {
            Held.RemoveAt(held);
        }
    }

    /// <summary>Releases every key and shows the mouse again, for a fresh start.</summary>
    internal static void Reset()
    {
        Held.Clear();
        MouseMode = MouseModeEnum.Visible;
    }
}
