/*
 * Fades the timer while something the player must see lies beneath it. Avoided collects screen
 * centres for the player, its line cells and an optional orb, and AddWisps appends the wisps.
 * Clearance turns those points into the shortest distance to the timer's box. Strength, called
 * once per draw, eases a stored opacity toward that distance's target.
 */
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// How the timer reads while it covers the player and the orbs.
/// The gauge eases toward its target on its own.
/// </summary>
public sealed class SeeThroughFade
{
    /// <summary>How close a cell is to the box before the gauge counts it covered.</summary>
    public const float CoverDistance = 24.0f;

    public const float SeeThrough = 0.3f;

    /// <summary>Seconds the gauge takes to settle in either direction.</summary>
    public const float Seconds = 0.6f;

    private float _strength = 1.0f;

    /// <summary>
    /// Stays null until the first Strength call, so that call doesn't move the opacity.
    /// </summary>
    private double? _lastDrawSeconds;

    public float Strength(float clearance, double now)
    {
        float target = clearance < CoverDistance ? SeeThrough : 1.0f;
        /* Draws stop while the game is paused; do not count that gap as time. */
        float delta = _lastDrawSeconds is double last ? Mathf.Min((float)(now - last), 0.1f) : 0.0f;
        _lastDrawSeconds = now;
        // A rate of 0.7 / 0.6 per second covers the full swing between 1 and 0.3 in 0.6 s, so a
        // 1/60 s frame moves about 0.019.
        _strength = Mathf.MoveToward(_strength, target, delta * 0.7f / Seconds);
        return _strength;
    }

    /// <summary>Where the player's line, plus the orb, is on the screen.</summary>
    public static List<Vector2> Avoided(UniverseSession universe, SpellOrb? orb)
    {
        var player = universe.Simulation.Player;
        List<Vector2> points = new(player.LineCells.Count + 2)
        {
            PlayfieldLayout.CellCenter(player.Position),
        };
        points.AddRange(player.LineCells.Select(cell => PlayfieldLayout.CellCenter(cell)));
        if (orb != null)
        {
            points.Add(PlayfieldLayout.CellCenter(orb.Position));
        }

        return points;
    }

    public static void AddWisps(List<Vector2> points, UniverseSession universe)
        => points.AddRange(universe.Simulation.Wisps.Positions.Select(cell => PlayfieldLayout.CellCenter(cell)));

    public static float Clearance(Rect2 box, List<Vector2> points)
    {
        float nearest = float.MaxValue;
        foreach (Vector2 point in points)
        {
            // Clamping a point into the box gives the box's nearest point, so a point inside
            // scores 0. An empty list returns float.MaxValue, which targets full opacity.
            nearest = Mathf.Min(nearest, point.DistanceTo(point.Clamp(box.Position, box.End)));
        }

        return nearest;
    }
}
