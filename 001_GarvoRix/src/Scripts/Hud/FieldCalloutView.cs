/*
 * Keeps the live callouts in a list: the Show methods create them, Tick advances and prunes them,
 * and Draw renders the visible ones. Callouts created between two Ticks form one sequence. Each is
 * numbered by its position, which sets its heading, and is delayed until after the one before it.
 * The first Show after a Tick discards everything still on screen. Drawing pushes each callout out
 * from its start cell along its heading by half its projected size plus a drift that grows with
 * travel. It then clamps the text inside the playfield and tilts it toward the side it heads.
 */
using System.Collections.Generic;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Presentation;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>Translucent callouts that drift across the playfield and fade.</summary>
public sealed class FieldCalloutView
{
    const float DriftDistance = 28;
    const float Tilt = 0.17f;
    static readonly Color TextColor = UiColors.Gold;
    static readonly Color CurseColor = UiColors.Alert;
    readonly List<FieldCallout> _callouts = [];
    /// <summary>
    /// True from the first Show call after a Tick until the next Tick.
    /// </summary>
    bool _sameLine;

    public void ShowSweep(double percent, CellPoint player, PlayfieldGrid grid) =>
        Add(FieldCallout.Sweep(percent, player, grid.Width, grid.Height, NextDirection()));

    public void ShowEcho(double seconds, CellPoint player, PlayfieldGrid grid) =>
        Add(FieldCallout.Echo(seconds, player, grid.Width, grid.Height, NextDirection()));

    public void ShowSpell(string text, bool isCurse, CellPoint at, PlayfieldGrid grid) =>
        Add(FieldCallout.Spell(text, isCurse, at, grid.Width, grid.Height, NextDirection()));

    /// <summary>A fresh screen discards whatever the last one left showing.</summary>
    public void Clear() => _callouts.Clear();

    public void Tick(double deltaSeconds)
    {
        // Resetting here makes the first Show of the next frame start a new sequence.
        _sameLine = false;
        foreach (var callout in _callouts) callout.Tick(deltaSeconds);
        // Pruning after ticking removes callouts the moment they stop showing.
        _callouts.RemoveAll(callout => !callout.IsShowing);
    }

    public void Draw(CanvasItem canvas, Rect2 playfield)
    {
        foreach (var callout in _callouts)
            if (callout.IsVisible)
                DrawCallout(canvas, callout, playfield);
    }

    /// <summary>
    /// One callout drawn on the pixel grid, then nudged back inside the
    /// playfield if its slide or its lean would carry glyphs across the wood.
    /// </summary>
    public static void DrawCallout(CanvasItem canvas, FieldCallout callout, Rect2 playfield)
    {
        var pixel = PixelOf(callout.Size) * (float)callout.Scale;
        var size = new Vector2(PixelFont.Measure(callout.Text, pixel), PixelFont.LineHeight(pixel));
        var heading = new Vector2((float)callout.HeadingX, (float)callout.HeadingY);
        // Projects half the text box onto the heading, so the text's near edge starts at the cell
        // centre. For heading (1, 0) and 60 px of text, reach is 30, and at travel 0.5 the centre
        // sits 44 px right of the cell.
        var reach = Mathf.Abs(heading.X) * size.X / 2 + Mathf.Abs(heading.Y) * size.Y / 2;
        var centre = KeepInside(PlayfieldLayout.CellCenter(callout.Start)
            + heading * (reach + DriftDistance * (float)callout.Travel), size, playfield)
            .Round();
        // The tilt is in radians; leftward headings lean the opposite way.
        var rotation = heading.X < 0 ? -Tilt : Tilt;
        canvas.DrawSetTransform(centre, rotation);
        PixelFont.Draw(canvas, callout.Text, (-size / 2).Round(), pixel,
            new Color(callout.IsCurse ? CurseColor : TextColor, (float)callout.Opacity), shadow: true);
        // Restores the canvas transform so later drawing is neither shifted nor rotated.
        canvas.DrawSetTransform(Vector2.Zero, 0);
    }

    /// <summary>
    /// Callouts added within the same frame share one heading line, numbered
    /// in order; a later one clears the rest and starts the line anew.
    /// </summary>
    int NextDirection()
    {
        // Add appends and keeps the flag set, so successive calls in one frame return 0, 1, 2 and
        // so on.
        if (_sameLine && _callouts.Count > 0) return _callouts.Count;
        // Clearing happens before the new callout is added, so a fresh sequence replaces anything
        // still fading.
        _callouts.Clear();
        _sameLine = true;
        return 0;
    }

    void Add(FieldCallout callout)
    {
        if (_callouts.Count > 0)
            callout.Delay(_callouts[^1].Waiting + 0.5);
        _callouts.Add(callout);
        _sameLine = true;
    }

    /// <summary>
    /// Every size other than Medium and Large uses the 3 px scale.
    /// </summary>
    static float PixelOf(CalloutSize size) => size switch
    {
        CalloutSize.Medium => 4,
        CalloutSize.Large => 5,
        _ => 3,
    };

    /// <summary>
    /// Clamps the centre so the tilted text stays inside the playfield
    /// with a 4 px margin.
    /// </summary>
    static Vector2 KeepInside(Vector2 centre, Vector2 size, Rect2 playfield)
    {
        // Rotating by Tilt lifts the text's ends by about Tilt times half the width, so the
        // vertical margin grows by that much. A 100 px line gains 8.5 px on top of the 4 px
        // margin.
        var half = size / 2 + new Vector2(4, size.X * Tilt / 2 + 4);
        return new Vector2(
            Mathf.Clamp(centre.X, playfield.Position.X + half.X, playfield.End.X - half.X),
            Mathf.Clamp(centre.Y, playfield.Position.Y + half.Y, playfield.End.Y - half.Y));
    }
}
