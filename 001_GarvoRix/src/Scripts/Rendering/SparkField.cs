/*
 * Keeps a capped list of sparks that the owner adds with Trickle or Emit and steps with Update.
 * Each spark carries a position, a velocity and its remaining life in seconds. Update ages each
 * spark, removes the expired ones, pulls the rest down by Gravity and moves them.
 */
using System.Collections.Generic;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Small sparks thrown from a spot that fall back under gravity, up to a fixed number at once.
/// Stepped and drawn by whoever owns the field.
/// </summary>
public sealed class SparkField
{
    /// <summary>
    /// Once 160 sparks are live, Emit silently drops new ones.
    /// </summary>
    private const int MaxSparks = 160;

    /// <summary>Rate of <see cref="Trickle"/>'s sparks, per second.</summary>
    public const double TrickleSparksPerSecond = 16;

    /// <summary>How long a spark takes to fade out at the end of its life.</summary>
    private const float FadeSeconds = 0.3f;

    public RandomNumberGenerator Random { get; } = new();
    public float Gravity { get; set; } = 40f;

    private readonly List<Spark> _sparks = [];
    private double _trickle;

    /// <summary>
    /// Emits sparks from <paramref name="source"/> at <see cref="TrickleSparksPerSecond"/>,
    /// carrying fractions of a spark over from one call to the next.
    /// </summary>
    public void Trickle(Vector2 source, double delta)
    {
        // Fractions accumulate across calls. At 60 frames a second each frame adds 16/60 ≈ 0.27,
        // so a spark comes out about every fourth frame; a 0.25 s frame adds 4 and emits four
        // sparks at once.
        _trickle += delta * TrickleSparksPerSecond;
        while (_trickle >= 1)
        {
            _trickle -= 1;
            // Horizontal speed is -16 to 16 and vertical speed is -28 to 4, mostly upward since
            // screen y grows downward. Life is 0.4 to 0.9 seconds.
            Emit(source, new Vector2(Random.RandfRange(-16, 16), Random.RandfRange(-28, 4)),
                Random.RandfRange(0.4f, 0.9f));
        }
    }

    public void Clear()
    {
        _sparks.Clear();
        // The pending fraction is reset too, so no part-spark carries over after a clear.
        _trickle = 0;
    }

    public void Emit(Vector2 position, Vector2 velocity, float life)
    {
        if (_sparks.Count < MaxSparks)
            _sparks.Add(new Spark(position, velocity, life));
    }

    public void Update(double delta)
    {
        // The loop runs backwards so that RemoveAt does not shift the next spark to be visited.
        for (var i = _sparks.Count - 1; i >= 0; i--)
        {
            var spark = _sparks[i];
            spark.Life -= (float)delta;
            if (spark.Life <= 0)
            {
                _sparks.RemoveAt(i);
                continue;
            }

            // Velocity is updated before position, so this frame's gravity already affects this
            // frame's move.
            spark.Velocity += new Vector2(0, Gravity) * (float)delta;
            spark.Position += spark.Velocity * (float)delta;
            // Spark is a struct, so the changed copy must be written back into the list.
            _sparks[i] = spark;
        }
    }

    /// <summary>
    /// Draws every live spark as a square <paramref name="size"/> across in the wand tip's colour,
    /// fading out over its last <see cref="FadeSeconds"/>.
    /// </summary>
    public void Draw(CanvasItem canvas, float size)
    {
        foreach (var spark in _sparks)
            canvas.DrawRect(new Rect2((spark.Position - new Vector2(size, size) / 2).Round(), size, size),
                new Color(MagicWand.TipColor, Mathf.Min(spark.Life / FadeSeconds, 1f)));
    }

    private struct Spark
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Life;

        public Spark(Vector2 position, Vector2 velocity, float life)
        {
            Position = position;
            Velocity = velocity;
            Life = life;
        }
    }
}
