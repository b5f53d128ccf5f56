/*
 * A stand-in for the Godot engine's C# API: video streams and the player. Video is the renderer's and
 * the device's, so nothing is shown, but playback keeps its state: IsPlaying is true from Play until
 * the stream's length has gone by in frames (counted from the frame after Play, while the player can
 * process and is not paused), when it turns false and Finished is raised once; GetStreamPosition
 * advances with the frames meanwhile. The stand-in decodes no video file, so a stream's length is 0
 * and it finishes on the frame after Play.
 */
using System;

namespace Godot;

/// <summary>A video that can be played.</summary>
public class VideoStream : Resource
{
    /// <summary>The path of the video file.</summary>
    public string File { get; set; } = "";

    /// <summary>The length in seconds; 0, since no file is decoded here.</summary>
    internal virtual double Length => 0;
}

/// <summary>An Ogg Theora video.</summary>
public class VideoStreamTheora : VideoStream
{
}

/// <summary>Plays a video stream in a control's rectangle.</summary>
public class VideoStreamPlayer : Control
{
    private readonly Playback _playback = new();
    private VideoStream? _stream;

    /// <summary>The video to play; setting it stops the playback.</summary>
    public VideoStream? Stream
    {
        get => _stream;
        set
        {
            Stop();
            _stream = value;
        }
    }

    /// <summary>Whether playback is held where it is.</summary>
    public bool Paused { get; set; }

    /// <summary>The sound's volume in decibels.</summary>
    public float VolumeDb { get; set; }

    /// <summary>The linear volume, kept as set: no sound is played.</summary>
    public float Volume { get; set; } = 1f;

    /// <summary>Whether the video is stretched to the control's size.</summary>
    public bool Expand { get; set; }

    /// <summary>Raised when the video has played to its end.</summary>
    public event Action? Finished;

    /// <summary>Plays the video from its start; without a stream nothing happens.</summary>
    public void Play()
    {
        if (_stream is not null)
        {
            _playback.Start(this, 0);
        }
    }

    /// <summary>Stops playback and rewinds, without raising Finished.</summary>
    public void Stop()
    {
        _playback.Stop();
        _playback.Position = 0;
    }

    /// <summary>Whether the video is playing.</summary>
    public bool IsPlaying() => _playback.Playing;

    /// <summary>The seconds played.</summary>
    public double GetStreamPosition() => _playback.Position;

    /// <summary>The video's length in seconds.</summary>
    public double GetStreamLength() => _stream?.Length ?? 0;

    internal override void InternalProcess(double delta)
    {
        if (!Paused && _stream is not null && _playback.Advance(GetTree(), delta, _stream.Length, loops: false))
        {
            // The position stops at the end, as the last frame is held.
            _playback.Position = _stream.Length;
            EngineHost.Raise(Finished);
        }
    }
}
