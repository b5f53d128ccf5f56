/*
 * Draws the spell orb on its cell as a gas texture, gold or violet for a curse, inside a ring
 * whose lit arc shows the time left. A single OrbGasImage is created on first use and repainted by
 * every call, so all orbs share it.
 */
using System.Linq;
using GarvoRix.Core.Presentation;
using GarvoRix.Core.Spells;
using GarvoRix.Scripts.Hud;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// The orb on its play-field cell: its gold or violet gas with a ring around it.
/// </summary>
public static class SpellOrbRenderer
{
    private const float RingRadius = 8.5f;
    private const float RingWidth = 1.5f;
    private const float RingTrackAlpha = 0.2f;
    private const int RingPoints = 32;

    private static readonly Color[] GoldGas = UiColors.Orb.GoldGas.ToArray();
    private static readonly Color[] VioletGas = UiColors.Orb.VioletGas.ToArray();
    private static readonly Color GoldGlow = UiColors.Orb.GoldGlow;
    private static readonly Color VioletGlow = UiColors.Orb.VioletGlow;

    /// <remarks>
    /// Created on first use and repainted for each orb drawn.
    /// </remarks>
    private static OrbGasImage? _gas;

    /// <summary>
    /// Draws the orb's gas and its remaining-time ring; while it blinks it is left out every other
    /// eighth of a second.
    /// </summary>
    public static void Draw(CanvasItem canvas, SpellOrb orb, double timeSeconds)
    {
        // When timeSeconds * 8 truncates to an odd number the orb is skipped, hiding it every
        // other eighth of a second.
        if (orb.IsBlinking && (int)(timeSeconds * 8) % 2 == 1)
            return;

        var glow = orb.IsCurse ? VioletGlow : GoldGlow;
        // Elapsed time is lifetime minus remaining, so the gas advances with the orb's age rather
        // than the wall clock.
        var phase = OrbGas.Phase(OrbGas.Cycles(orb.LifetimeSeconds - orb.RemainingSeconds,
            orb.LifetimeSeconds, orb.IsCurse));
        _gas ??= new OrbGasImage();
        var center = PlayfieldLayout.CellRect(orb.Position).GetCenter();
        DrawGas(canvas, _gas, center, orb.IsCurse, phase);
        DrawRing(canvas, center, glow, (float)orb.RemainingFraction);
    }

    /// <param name="phase">
    /// <see cref="OrbGas.Phase"/>, given as an argument so other animations can draw the same gas.
    /// </param>
    public static void DrawGas(CanvasItem canvas, OrbGasImage gas, Vector2 center, bool isCurse, float phase)
    {
        gas.Paint(isCurse ? VioletGas : GoldGas, isCurse ? VioletGlow : GoldGlow, phase);
        // The texture's top-left is placed 12 pixels up and left of the centre.
        canvas.DrawTexture(gas.Texture, center - new Vector2(12, 12));
    }

    private static void DrawRing(CanvasItem canvas, Vector2 center, Color glow, float left)
    {
        // A faint full circle at alpha 0.2 forms the track that the lit arc is drawn over.
        canvas.DrawArc(center, RingRadius, 0f, Mathf.Tau, RingPoints,
            new Color(glow, RingTrackAlpha), RingWidth, true);
        // Nothing is lit once the remaining fraction reaches zero or below.
        if (left <= 0)
            return;

        // The remaining time as an arc ending at the top.
        canvas.DrawArc(center, RingRadius, Mathf.Pi + 0.5f * Mathf.Pi - Mathf.Tau * left,
            Mathf.Pi + 0.5f * Mathf.Pi, RingPoints, glow, RingWidth, true);
    }
}
