/*
 * Turns a playfield cell state into the colour written to that cell's texel. InPlay holds the
 * colours used during play, while RevealMask gives each state one of pure black, red or green. Any
 * other state value throws instead of falling back to a colour.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Scripts.Hud;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>Maps each <see cref="CellState"/> to a colour.</summary>
public sealed record CellPalette(Color Empty, Color Revealed, Color Line)
{
    public static CellPalette InPlay { get; } = new(UiColors.Void, UiColors.Playfield.Revealed, UiColors.Playfield.Line);

    public static CellPalette RevealMask { get; } = new(Colors.Black, Colors.Red, Colors.Green);

    public Color ColorFor(CellState state) => state switch
    {
        CellState.Empty => Empty,
        CellState.Revealed => Revealed,
        CellState.Line => Line,
        _ => throw new System.ArgumentOutOfRangeException(nameof(state), state, "Unknown cell state."),
    };
}
