/*
 * Draws a pulsing glow and an outward-growing, fading ring on the player's cell, with everything
 * derived from the clock.
 */
using GarvoRix.Core.Playfield;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// The beacon on the explorer's cell until he has first moved: a soft glow that pulses, with a
/// ring growing out from it and fading, once every <see cref="PulsePeriod"/> seconds.
/// </summary>
public static class StartBeacon
{
    private const float PulsePeriod = 1f;
    private const float MaxRingRadius = 18f;

    public static void Draw(CanvasItem canvas, GridPosition player, double timeSeconds)
    {
        var center = PlayfieldLayout.CellRect(player).GetCenter();
        // The phase runs from 0 to 1 within each one-second period.
        var phase = (float)(timeSeconds % PulsePeriod) / PulsePeriod;
        // The glow's alpha swings between 0.05 and 0.45 around 0.25.
        var glow = 0.25f + 0.2f * Mathf.Sin(phase * Mathf.Tau);
        canvas.DrawCircle(center, 6, new Color(Colors.White, glow));

        var ringColor = new Color(Colors.White, 1 - phase);
        // The ring grows from 4 to 18 pixels while its alpha falls from 1 to 0. For example, phase
        // 0.5 gives radius 11 at alpha 0.5.
        var ringRadius = 4 + phase * (MaxRingRadius - 4);
        canvas.DrawArc(center, ringRadius, 0, Mathf.Tau, 32, ringColor, 1, antialiased: false);
    }
}
