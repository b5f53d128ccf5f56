/*
 * A stand-in for the Godot engine's C# API: audio streams and the player. Sound is the device's, so
 * nothing is heard, but playback keeps the state the app reads: Playing turns true on Play and false
 * on Stop, and once the stream's length has gone by in frames (counted from the frame after Play,
 * while the player can process and is not paused) it turns false and Finished is raised once. A
 * looping stream never finishes. A WAV stream's length comes from its data; an MP3 stream loaded here
 * is not decoded, so its length is 0 and it finishes on the next frame.
 */
using System;

namespace Godot;

/// <summary>A sound that can be played.</summary>
public class AudioStream : Resource
{
    /// <summary>The length in seconds.</summary>
    public double GetLength() => Length;

    /// <summary>The length in seconds.</summary>
    internal virtual double Length => 0;

    /// <summary>Whether playback starts over at the end instead of finishing.</summary>
    internal virtual bool Loops => false;
}

/// <summary>An MP3 sound.</summary>
public class AudioStreamMP3 : AudioStream
{
    /// <summary>Whether the sound loops.</summary>
    public bool Loop { get; set; }

    internal override bool Loops => Loop;
}

/// <summary>A sound from raw samples.</summary>
public class AudioStreamWav : AudioStream
{
    /// <summary>The sample format of the data.</summary>
    public enum FormatEnum : long
    {
        /// <summary>Signed 8-bit samples, the default.</summary>
        Format8Bits = 0,
        /// <summary>Signed 16-bit little-endian samples.</summary>
        Format16Bits = 1,
    }

    /// <summary>The samples.</summary>
    public byte[] Data { get; set; } = [];

    /// <summary>The sample format of the data.</summary>
    public FormatEnum Format { get; set; }

    /// <summary>Samples per second.</summary>
    public int MixRate { get; set; } = 44100;

    /// <summary>Whether the samples alternate left and right.</summary>
    public bool Stereo { get; set; }

    /// <summary>Bytes over the bytes of one sample frame, over the rate.</summary>
    internal override double Length
        => MixRate <= 0 ? 0 : Data.Length / (Format == FormatEnum.Format16Bits ? 2 : 1) / (Stereo ? 2 : 1) / (double)MixRate;
}

/// <summary>Plays a stream, not positioned in space.</summary>
public class AudioStreamPlayer : Node
{
    /// <summary>The property names of the class, as the engine knows them.</summary>
    public new class PropertyName : Node.PropertyName
    {
        /// <summary>The engine name of <see cref="AudioStreamPlayer.VolumeDb"/>.</summary>
        public static readonly StringName VolumeDb = "volume_db";
    }

    private readonly Playback _playback = new();
    private AudioStream? _stream;

    /// <summary>The stream to play; setting it stops the playback.</summary>
    public AudioStream? Stream
    {
        get => _stream;
        set
        {
            Stop();
            _stream = value;
        }
    }

    /// <summary>The volume in decibels.</summary>
    public float VolumeDb { get; set; }

    /// <summary>Whether the stream is playing and not paused; setting it plays or stops.</summary>
    public bool Playing
    {
        get => _playback.Playing && !StreamPaused;
        set
        {
            if (value)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }
    }

    /// <summary>Whether playback is held where it is.</summary>
    public bool StreamPaused { get; set; }

    /// <summary>Raised when a stream that does not loop has played to its end.</summary>
    public event Action? Finished;

    /// <summary>Plays the stream from <paramref name="fromPosition"/> seconds; without a stream nothing happens.</summary>
    public void Play(float fromPosition = 0f)
    {
        if (_stream is not null)
        {
            _playback.Start(this, fromPosition);
        }
    }

    /// <summary>Stops playback without raising Finished.</summary>
    public void Stop() => _playback.Stop();

    internal override void InternalProcess(double delta)
    {
        if (!StreamPaused && _stream is not null && _playback.Advance(GetTree(), delta, _stream.Length, _stream.Loops))
        {
            EngineHost.Raise(Finished);
        }
    }
}
