/*
 * Gives each move of the game's input one shared StringName, bound to Godot's built-in ui_accept,
 * ui_cancel and arrow actions, so input code compares against these fields rather than spelling
 * the action names out.
 */
using Godot;

namespace GarvoRix.Scripts.Input;

/// <summary>
/// The moves of the game's move grammar as Godot input action names. The
/// mapping itself is Godot's — configured once in the project file; this
/// holds no key codes.
/// </summary>
public static class UiActions
{
    public static readonly StringName Accept = "ui_accept";
    public static readonly StringName Cancel = "ui_cancel";
    public static readonly StringName Up = "ui_up";
    public static readonly StringName Down = "ui_down";
    public static readonly StringName Left = "ui_left";
    public static readonly StringName Right = "ui_right";
}
