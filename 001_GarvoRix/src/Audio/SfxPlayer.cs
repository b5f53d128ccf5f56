/*
 * Renders every sound effect once into a 16-bit mono PCM stream when the node becomes ready, then
 * plays them through a fixed pool of players taken in turn. Play does nothing while muted, and
 * muting also stops every voice. On leaving the tree, players are stopped and detached before the
 * streams are disposed. LengthOf returns 0 for an effect without a stream.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Audio;
using Godot;

namespace GarvoRix.Audio;

public partial class SfxPlayer : Node
{
    private const float VolumeDb = -8f;
    /// <summary>
    /// A fifth overlapping Play reuses the first voice and cuts off whatever it is still playing.
    /// </summary>
    private const int Voices = 4;

    private readonly Dictionary<SoundEffect, AudioStreamWav> _streams = new();
    private readonly List<AudioStreamPlayer> _players = new();

    // Round-robin voice pool: overlapping effects stay polyphonic.
    private int _nextPlayer;
    private bool _muted;

    public override void _Ready()
    {
        // Keep sound alive while the tree is paused — the pause-menu UI
        // click has to be audible there.
        ProcessMode = ProcessModeEnum.Always;

        // Synthesized buffers are created once and re-played.
        foreach (var effect in Enum.GetValues<SoundEffect>())
            _streams[effect] = ToStream(SfxSynth.Render(SoundEffectLibrary.Recipe(effect)));

        for (var i = 0; i < Voices; i++)
        {
            var player = new AudioStreamPlayer { VolumeDb = VolumeDb, ProcessMode = ProcessModeEnum.Always };
            _players.Add(player);
            AddChild(player);
        }
    }

    public override void _ExitTree()
    {
        // AudioStreamWav is a Godot resource — left to its finalizer it is
        // released outside the tree while it can still back a live
        // AudioStreamPlayer, which crashes the engine at shutdown.
        foreach (var player in _players)
        {
            player.Stop();
            player.Stream = null;
        }

        // Runs only after the loop above has cleared every player's Stream.
        foreach (var stream in _streams.Values)
            stream.Dispose();

        _streams.Clear();
    }

    public void SetMuted(bool muted)
    {
        _muted = muted;
        // Unmuting only clears the flag, and stopped sounds are not resumed.
        if (!muted)
            return;

        foreach (var player in _players)
            player.Stop();
    }

    public double LengthOf(SoundEffect effect)
        => _streams.TryGetValue(effect, out var stream) ? stream.GetLength() : 0;

    public bool IsMuted => _muted;

    public void Play(SoundEffect effect)
    {
        if (_muted || !_streams.TryGetValue(effect, out var stream)) return;

        var player = _players[_nextPlayer];
        // Wraps over the pool, so with four voices the index goes 0, 1, 2, 3, 0.
        _nextPlayer = (_nextPlayer + 1) % _players.Count;

        player.Stream = stream;
        player.Play();
    }

    private static AudioStreamWav ToStream(float[] samples)
    {
        var pcm = new byte[samples.Length * 2];
        for (var i = 0; i < samples.Length; i++)
        {
            // Scales a float sample to signed 16-bit, so 0.5 becomes Math.Round(16383.5) = 16384.
            var value = (short)Math.Round(samples[i] * short.MaxValue);
            // Low byte first, giving the little-endian layout that Format16Bits reads.
            pcm[i * 2] = (byte)(value & 0xFF);
            pcm[i * 2 + 1] = (byte)((value >> 8) & 0xFF);
        }

        return new AudioStreamWav
        {
            Format = AudioStreamWav.FormatEnum.Format16Bits,
            MixRate = SfxSynth.SampleRate,
            Stereo = false,
            Data = pcm,
        };
    }
}
