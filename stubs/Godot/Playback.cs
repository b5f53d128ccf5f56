/*
 * A stand-in for the Godot engine's C# API: the clock shared by its audio and video players. Playback
 * starts only inside the tree, counts frame time from the frame after it began, and ends once a
 * stream that does not loop has played its length.
 */
namespace Godot;

/// <summary>Where a player stands in its stream, and whether it is playing.</summary>
internal sealed class Playback
{
    private long _startFrame;

    public bool Playing { get; private set; }

    /// <summary>The seconds played.</summary>
    public double Position { get; set; }

    /// <summary>Plays from <paramref name="from"/> seconds; outside the tree it reports the engine's error instead.</summary>
    public void Start(Node player, double from)
    {
        if (!player.IsInsideTree())
        {
            EngineHost.Error("Playback can only happen when a node is inside the scene tree.");
            return;
        }

        Playing = true;
        Position = from;
        _startFrame = player.GetTree().Frames;
    }

    public void Stop() => Playing = false;

    /// <summary>
    /// Adds a frame's time, except on the frame playback began. Returns true when a stream of
    /// <paramref name="length"/> seconds that does not loop has played to its end, which stops it.
    /// </summary>
    public bool Advance(SceneTree tree, double delta, double length, bool loops)
    {
        if (!Playing || tree.Frames == _startFrame)
        {
            return false;
        }

        Position += delta;
        if (loops || Position < length)
        {
            return false;
        }

        Playing = false;
        return true;
    }
}
