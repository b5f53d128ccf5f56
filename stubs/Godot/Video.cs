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
    private VideoStream? _stream;
    private bool _playing;
    private double _position;
    private long _startFrame;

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
        if (_stream is null)
        {
            return;
        }

        if (!IsInsideTree())
        {
            EngineHost.Error("Playback can only happen when a node is inside the scene tree.");
            return;
        }

        _playing = true;
        _position = 0;
        _startFrame = GetTree().Frames;
    }

    /// <summary>Stops playback and rewinds, without raising Finished.</summary>
    public void Stop()
    {
        _playing = false;
        _position = 0;
    }

    /// <summary>Whether the video is playing.</summary>
    public bool IsPlaying() => _playing;

    /// <summary>The seconds played.</summary>
    public double GetStreamPosition() => _position;

    /// <summary>The video's length in seconds.</summary>
    public double GetStreamLength() => _stream?.Length ?? 0;

    internal override void InternalProcess(double delta)
    {
        if (!_playing || Paused || _stream is null || GetTree().Frames == _startFrame)
        {
            return;
        }

        _position = Math.Min(_position + delta, _stream.Length);
        if (_position >= _stream.Length)
        {
            _playing = false;
            EngineHost.Raise(Finished);
        }
    }
}
