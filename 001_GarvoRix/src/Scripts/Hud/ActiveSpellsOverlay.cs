/*
 * Draws the currently cast spells as a translucent panel in the playfield's top-left corner. Each
 * spell gets one row: gold for good kinds, the alert colour for the others, and timed spells show
 * their remaining seconds. Each call sizes the box from the widest row and asks SeeThroughFade
 * which regions to keep clear, namely the orb and the wisps. The panel, its frame and the text all
 * scale their opacity by the strength that _fade returns for that clearance at time now.
 */
using System.Linq;
using GarvoRix.Core.Presentation;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>The active-spell list in its corner, faded where the mouse sweeps.</summary>
public sealed class ActiveSpellsOverlay
{
    const float Pixel = 1;
    const float RowHeight = 11;
    const float Inset = 6;
    const float Padding = 6;
    const float PanelOpacity = 0.25f;
    /// <summary>
    /// Holds fade state from one frame to the next, so the same overlay instance must be drawn
    /// every frame.
    /// </summary>
    readonly SeeThroughFade _fade = new();

    public void Draw(CanvasItem canvas, CastSpellList spells, UniverseSession universe,
        SpellOrb orb, Rect2 playfield, double now)
    {
        // An empty list draws nothing, which also keeps Max below from running on an empty
        // sequence.
        if (spells.Spells.Count == 0) return;
        var rows = spells.Spells.Select(spell => (Text(spell), ColorOf(spell))).ToList();
        var width = rows.Max(row => PixelFont.Measure(row.Item1, Pixel)) + 2 * Padding;
        // Takes out the spacing below the last row so the bottom padding matches the top. If a
        // line were 7 px tall, three rows would give 33 - 4 + 12 = 41 px.
        var height = rows.Count * RowHeight
            - (RowHeight - PixelFont.LineHeight(Pixel)) + 2 * Padding;
        var box = new Rect2(playfield.Position + new Vector2(Inset, Inset), new Vector2(width, height));

        var avoided = SeeThroughFade.Avoided(universe, orb);
        SeeThroughFade.AddWisps(avoided, universe);
        var visible = _fade.Strength(SeeThroughFade.Clearance(box, avoided), now);
        canvas.DrawRect(box, new Color(UiColors.Panel, PanelOpacity * visible));
        canvas.DrawRect(box, new Color(UiColors.Frame, PanelOpacity * visible), false, 2);

        var at = box.Position + new Vector2(Padding, Padding);
        foreach (var (text, color) in rows)
        {
            PixelFont.Draw(canvas, text, at, Pixel, new Color(color, visible), shadow: true);
            at.Y += RowHeight;
        }
    }

    static string Text(CastSpell spell)
    {
        var effect = SpellTexts.Effect(spell.Kind);
        // Ceiling rounds part seconds up, so 0.2 s left shows "1s" and 2.0 s shows "2s".
        return spell.IsTimed ? $"{effect} {System.Math.Ceiling(spell.SecondsLeft):0}s" : effect;
    }

    static Color ColorOf(CastSpell spell) => spell.Kind.IsGood() ? UiColors.Gold : UiColors.Alert;
}
