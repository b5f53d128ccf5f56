/*
 * Keeps the root window's content scale size equal to the canvas size that ScreenScale.CanvasSize
 * gives for the current mode and window size. It subscribes to the root's SizeChanged in _Ready,
 * unsubscribes on exit, and also rescales when Mode is set inside the tree; each rescale raises
 * Rescaled.
 */
using System;
using Godot;
using GarvoRix.Core.Settings;

namespace GarvoRix.Rendering;

/// <summary>
/// Applies a screen scaling mode to the window, scaling to its current size.
/// Attach as a node.
/// </summary>
public partial class ScreenScaler : Node
{
    /// <summary>Raised after the canvas has been rescaled.</summary>
    public event Action? Rescaled;

    private ScreenScaling _mode;

    /// <summary>The active scaling mode; changing it rescales immediately.</summary>
    public ScreenScaling Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            if (IsInsideTree()) Rescale();
        }
    }

    public override void _Ready()
    {
        GetTree().Root.SizeChanged += Rescale;
        Rescale();
    }

    public override void _ExitTree() => GetTree().Root.SizeChanged -= Rescale;

    private void Rescale()
    {
        var window = GetTree().Root;
        var size = window.Size;
        // A window size with a zero dimension falls back to Resolution.Base.
        var windowSize = size.X > 0 && size.Y > 0
            ? new Resolution(size.X, size.Y)
            : Resolution.Base;
        var canvas = ScreenScale.CanvasSize(_mode, windowSize);
        var scaled = new Vector2I(canvas.Width, canvas.Height);
        if (window.ContentScaleSize != scaled) window.ContentScaleSize = scaled;
        Rescaled?.Invoke();
    }
}
