/*
 * Extends the four ui direction actions with WASD and keypad keys and turns those actions into
 * presses and releases on a DirectionInput. HandlePress takes each input event and presses the
 * directions it triggers. SyncReleases polls each action's held state and releases the directions
 * no longer held.
 */
using GarvoRix.Core.Player;
using Godot;

namespace GarvoRix.Scripts.Input;

/// <summary>
/// Extra movement keys beyond the stock ui_* set, the letter keys and the number pad, and the
/// forwarding of the movement actions' presses and releases to the player's direction input.
/// </summary>
public static class MovementInput
{
    /// <summary>Each direction's action and its extra keys.</summary>
    private static readonly
        (StringName Action, Direction Direction, Key Letter, Key Keypad)[] Bindings =
        [
            (UiActions.Up, Direction.Up, Key.W, Key.Kp8),
            (UiActions.Down, Direction.Down, Key.S, Key.Kp2),
            (UiActions.Left, Direction.Left, Key.A, Key.Kp4),
            (UiActions.Right, Direction.Right, Key.D, Key.Kp6),
        ];

    /// <summary>
    /// Adds the letter and keypad keys to each direction's action, by physical key so the
    /// player's keyboard layout does not matter.
    /// </summary>
    public static void RegisterExtraKeys()
    {
        // The direction is not needed for registering, only the action and its two keys.
        foreach (var (action, _, letter, keypad) in Bindings)
        {
            AddKey(action, letter);
            AddKey(action, keypad);
        }
    }

    private static void AddKey(StringName action, Key key)
    {
        var binding = new InputEventKey { PhysicalKeycode = key };
        // The ActionHasEvent check stops repeated registration from binding the same key twice.
        if (!InputMap.ActionHasEvent(action, binding))
            InputMap.ActionAddEvent(action, binding);
    }

    public static void HandlePress(InputEvent @event, DirectionInput input)
    {
        // Every binding is checked, so one event presses each direction whose action it triggers.
        foreach (var (action, direction, _, _) in Bindings)
            if (@event.IsActionPressed(action))
                input.Press(direction);
    }

    /// <summary>Releases the directions whose actions are no longer held.</summary>
    public static void SyncReleases(DirectionInput input)
    {
        // Releases are polled rather than taken from events, so a direction stays pressed while
        // any of its keys is still held. Release is called on every sync for each direction that
        // is not held, not only at the moment of release.
        foreach (var (action, direction, _, _) in Bindings)
            if (!Godot.Input.IsActionPressed(action))
                input.Release(direction);
    }
}
