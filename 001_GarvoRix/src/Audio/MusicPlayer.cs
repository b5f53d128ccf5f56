/*
 * Drives the music through two AudioStreamPlayer children: one plays playlist tracks and the other
 * plays the looping spell track. When a track finishes, a one-shot timer waits GapSeconds, and
 * then PlayAfterGap loads the next path from the playlist. Nothing plays until Start sets
 * _started, and SetMuted and SetSwiftness both check that flag and _muted before touching either
 * player. Crossfade and Duck animate the same VolumeDb property, so each one kills the other's
 * tween before building its own.
 */
using System.Linq;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Randomness;
using Godot;

namespace GarvoRix.Audio;

/// <summary>Plays the in-game music, one random track after another.</summary>
public partial class MusicPlayer : Node
{
    public const string MusicFolder = "res://Assets/Music";
    public const string SwiftnessTrack = "res://Assets/Music/Spells/Swiftness.mp3";
    /// <summary>
    /// Decibel levels: normal playback is -4 dB, a duck lowers it by 10 to -14 dB, and -40 dB
    /// counts as silence for fades.
    /// </summary>
    private const float VolumeDb = -4f;
    private const float DuckDb = -10f;
    private const float SilentDb = -40f;
    private const double CrossfadeSeconds = 0.4;
    public const double GapSeconds = 0.5;

    private readonly AudioStreamPlayer _player = new() { VolumeDb = VolumeDb };
    /// <summary>
    /// Idle processing together with ProcessMode Always, set in _Ready, lets the gap count down
    /// even while the tree is paused.
    /// </summary>
    private readonly Timer _gap = new()
    {
        OneShot = true,
        WaitTime = GapSeconds,
        ProcessCallback = Timer.TimerProcessCallback.Idle,
    };
    private readonly AudioStreamPlayer _spellPlayer = new() { VolumeDb = VolumeDb };

    private MusicPlaylist _playlist;
    private bool _started;
    private bool _muted;
    private Tween _duck;
    private Tween _crossfade;
    private bool _swiftness;

    public override void _Ready()
    {
        // Always on the node and each child keeps playback, the gap timer and its tweens running
        // while the game is paused.
        ProcessMode = ProcessModeEnum.Always;
        _player.ProcessMode = ProcessModeEnum.Always;
        AddChild(_player);
        _spellPlayer.ProcessMode = ProcessModeEnum.Always;
        AddChild(_spellPlayer);
        _gap.ProcessMode = ProcessModeEnum.Always;
        AddChild(_gap);
        _gap.Timeout += PlayAfterGap;
        _player.Finished += WaitBeforeNext;

        _playlist = new MusicPlaylist(FindTracks(), new SeededRandomSource(System.Environment.TickCount));
        if (_playlist.IsEmpty)
        {
            // An empty folder only logs a warning, and the signal handlers stay connected.
            GD.PushWarning($"No music found in {MusicFolder}.");
            return;
        }
        GD.Print($"Music: {_playlist.Tracks.Count} tracks");
    }

    public override void _ExitTree()
    {
        // Handlers are removed before the players and tweens are stopped and cleared, so no
        // callback reacts while the node leaves the tree.
        _player.Finished -= WaitBeforeNext;
        _gap.Timeout -= PlayAfterGap;
        _gap.Stop();
        _player.Stop();
        _player.Stream = null;
        _spellPlayer.Stop();
        _spellPlayer.Stream = null;
        _duck?.Kill();
        _duck = null;
        _crossfade?.Kill();
        _crossfade = null;
    }

    public void Start(bool muted)
    {
        // _started must be set before SetMuted runs, because SetMuted's early return would
        // otherwise skip starting playback.
        _started = true;
        SetMuted(muted);
    }

    public void SetMuted(bool muted)
    {
        _muted = muted;
        if (!_started)
        {
            return;
        }

        // Muting stops both players but leaves _swiftness unchanged, so unmuting resumes the spell
        // track if the effect is still on.
        if (muted)
        {
            _gap.Stop();
            _crossfade?.Kill();
            _player.Stop();
            _spellPlayer.Stop();
        }
        else if (_swiftness)
        {
            StartSwiftness();
        }
        else if (!_player.Playing)
        {
            PlayNext();
        }
    }

    public void SetSwiftness(bool on)
    {
        // The flag is stored even while muted or not started, so a later Start or unmute picks the
        // right player.
        _swiftness = on;
        if (_muted || !_started)
        {
            return;
        }

        if (on)
        {
            StartSwiftness();
        }
        else
        {
            StopSwiftness();
        }
    }

    private void StartSwiftness()
    {
        // The spell stream is loaded once and reused, and Loop is forced on for MP3 so the theme
        // repeats for as long as the effect lasts.
        if (_spellPlayer.Stream == null)
        {
            if (!ResourceLoader.Exists(SwiftnessTrack))
            {
                GD.PushWarning($"Missing {SwiftnessTrack}.");
                return;
            }
            using var stream = GD.Load<AudioStream>(SwiftnessTrack);
            if (stream is AudioStreamMP3 mp3)
            {
                mp3.Loop = true;
            }
            _spellPlayer.Stream = stream;
        }
        // The main track is paused, not stopped, once it has faded out, so StopSwiftness can
        // resume it where it left off.
        Crossfade(_player, _spellPlayer, whenSilent: () => _player.StreamPaused = true);
        _spellPlayer.Play();
    }

    private void StopSwiftness()
    {
        _player.StreamPaused = false;
        // If the main player had stopped, PlayNext starts a track at -4 dB, and Crossfade then
        // resets it to -40 dB before fading it in.
        if (!_player.Playing)
        {
            PlayNext();
        }
        Crossfade(_spellPlayer, _player, whenSilent: _spellPlayer.Stop);
    }

    private void Crossfade(AudioStreamPlayer from, AudioStreamPlayer to, System.Action whenSilent)
    {
        // Killing both tweens first keeps an older duck or crossfade from fighting over the same
        // VolumeDb.
        _duck?.Kill();
        _crossfade?.Kill();
        // Both tweens run in parallel over 0.4 s, with from falling to -40 dB while to rises from
        // -40 to -4 dB. Chain makes whenSilent wait until both have finished.
        to.VolumeDb = SilentDb;

        string prop = AudioStreamPlayer.PropertyName.VolumeDb.ToString();
        _crossfade = CreateTween();
        _crossfade.SetPauseMode(Tween.TweenPauseMode.Process);
        _crossfade.SetParallel(true);
        _crossfade.TweenProperty(from, prop, SilentDb, CrossfadeSeconds);
        _crossfade.TweenProperty(to, prop, VolumeDb, CrossfadeSeconds);
        _crossfade.Chain().TweenCallback(Callable.From(whenSilent));
    }

    /// <summary>Drops the volume for <paramref name="holdSeconds"/>, then swells back.</summary>
    public void Duck(double holdSeconds)
    {
        // Killing a crossfade midway could leave both players audible, so the inactive one is
        // forced to rest: paused during swiftness, stopped otherwise.
        AudioStreamPlayer active = _swiftness ? _spellPlayer : _player;
        _duck?.Kill();
        _crossfade?.Kill();
        _player.StreamPaused = _swiftness;
        if (!_swiftness)
        {
            _spellPlayer.Stop();
        }

        _duck = CreateTween();
        _duck.SetPauseMode(Tween.TweenPauseMode.Process);
        // The steps run in sequence: a dip to -14 dB over 0.12 s, a hold for holdSeconds, then a
        // return to -4 dB over 0.8 s.
        _duck.TweenProperty(active, AudioStreamPlayer.PropertyName.VolumeDb.ToString(), VolumeDb + DuckDb, 0.12);
        _duck.TweenInterval(holdSeconds);
        _duck.TweenProperty(active, AudioStreamPlayer.PropertyName.VolumeDb.ToString(), VolumeDb, 0.8);
    }

    private void WaitBeforeNext()
    {
        _gap.Start();
    }

    private void PlayAfterGap()
    {
        // During swiftness the main player stays paused, so the timeout is ignored.
        if (!_swiftness && !_player.Playing)
        {
            PlayNext();
        }
    }

    private void PlayNext()
    {
        // Stopping the gap keeps a pending timeout from firing just after a track started here.
        _gap.Stop();
        if (_muted || !_started)
        {
            return;
        }

        string path = _playlist?.Next();
        if (path == null)
        {
            return;
        }
        using (var stream = GD.Load<AudioStream>(path))
        {
            if (stream is AudioStreamMP3 mp3)
            {
                mp3.Loop = false;
            }
            _player.Stream = stream;
        }
        // These are reset because an earlier duck or crossfade may have left the player quiet or
        // paused.
        _player.StreamPaused = false;
        _player.VolumeDb = VolumeDb;
        _player.Play();

        if (OS.IsDebugBuild())
        {
            GD.Print($"Music: now playing {path.GetFile()}");
        }
    }

    private static System.Collections.Generic.IReadOnlyList<string> FindTracks()
    {
        string[] entries = DirAccess.GetFilesAt(MusicFolder);
        // Suffixes .import and .remap are stripped and duplicates merged, so each entry maps back
        // to its .mp3 name. The list is sorted, and ResourceLoader.Exists drops any path that
        // cannot be loaded.
        return
        [
            .. entries
                .Select(name => name.Replace(".import", string.Empty).Replace(".remap", string.Empty))
                .Where(name => name.EndsWith(".mp3", System.StringComparison.OrdinalIgnoreCase))
                .Distinct()
                .Order()
                .Select(name => $"{MusicFolder}/{name}")
                .Where(path => ResourceLoader.Exists(path)),
        ];
    }
}
