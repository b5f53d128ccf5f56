/*
 * Adds two input actions to the InputMap at run time, each bound to one key and one gamepad
 * button.
 */
using Godot;

namespace GarvoRix.Scripts.Input;

/// <summary>
/// Declares the actions this game adds beyond the engine's "ui_*" set, since Godot keys actions by
/// StringName rather than enum values and would let a typo through unnoticed.
/// </summary>
public static class GameActions
{
    /// <summary>The action that rerolls the runes.</summary>
    public static readonly StringName RerollRunes = "reroll_runes";

    /// <summary>The action that removes an explorer.</summary>
    public static readonly StringName RemoveExplorer = "remove_explorer";

    public static void Register()
    {
        Add(RerollRunes, Key.R, JoyButton.Y);
        Add(RemoveExplorer, Key.Delete, JoyButton.X);
    }

    private static void Add(StringName action, Key key, JoyButton button)
    {
        // An action that already exists is left untouched, so calling Register again adds no
        // duplicate events.
        if (InputMap.HasAction(action))
            return;

        InputMap.AddAction(action);
        // This binds by Keycode, so it depends on the keyboard layout, unlike MovementInput's
        // physical keys.
        InputMap.ActionAddEvent(action, new InputEventKey { Keycode = key });
        // Device -1 matches a press from any gamepad.
        InputMap.ActionAddEvent(action, new InputEventJoypadButton { ButtonIndex = button, Device = -1 });
    }
}
