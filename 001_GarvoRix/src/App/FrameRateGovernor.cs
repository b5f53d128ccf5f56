/*
 * Sets Engine.MaxFps through FrameRateCap.EngineMaxFps, given the phase, the chosen rate and the
 * main window's screen refresh rate. _Process polls the phase every frame and applies only on
 * change, while SetChosen applies at once.
 */
using System;
using GarvoRix.Core.Settings;
using Godot;
using GodotDisplayServer = Godot.DisplayServer;

namespace GarvoRix.App;

/// <summary>
/// Applies the frame-rate policy as events occur (Godot code is untestable —
/// the <c>FrameRateCap</c> decision is tested in Core): Engine.MaxFps per phase. The one
/// math decision it uses is proven in Core (<c>FrameRateCap.EngineMaxFps</c>).
/// </summary>
public sealed partial class FrameRateGovernor : Node
{
    private readonly Func<bool> _inPlay;
    /// <summary>
    /// Null until the first apply, so the first _Process always applies because a bool never equals
    /// null.
    /// </summary>
    private bool? _applied;
    private int _chosenFps = GameSettings.DefaultFrameRate;

    /// <summary>For the editor/engine to instantiate; play is always considered active.</summary>
    public FrameRateGovernor() : this(() => true)
    {
    }

    public FrameRateGovernor(Func<bool> inPlay)
    {
        _inPlay = inPlay;
        // Game-level, survives pause.
        ProcessMode = ProcessModeEnum.Always;
    }

    public void SetChosen(int chosenFps)
    {
        _chosenFps = chosenFps;
        // Before any apply, this assumes active play; _Process corrects it on the next frame if
        // that is wrong.
        Apply(_applied ?? true);
    }

    public override void _Process(double delta)
    {
        // Paused counts as not-in-play (pause yields battery too).
        var inPlay = _inPlay() && !GetTree().Paused;
        if (inPlay != _applied) Apply(inPlay);
    }

    private void Apply(bool inPlay)
    {
        _applied = inPlay;
        // The refresh rate is read only here, once per apply.
        Engine.MaxFps = FrameRateCap.EngineMaxFps(
            inPlay,
            _chosenFps,
            GodotDisplayServer.ScreenGetRefreshRate((int)GodotDisplayServer.ScreenOfMainWindow));
    }
}
