/*
 * Sound: the synthesised effects reach a voice of the effects player unless muted, the music ducks
 * only under the effects that duck it, and the playlist from res://Assets/Music never plays one
 * track twice running.
 */
using System.Linq;
using System.Reflection;
using GarvoRix.App;
using GarvoRix.Audio;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Settings;
using GarvoRix.Scripts.App;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class SoundTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_refused_name_clicks_unless_sounds_are_muted(bool muted)
    {
        var user = System.IO.Directory.CreateTempSubdirectory("garvorix-").FullName;
        StartTests.Save(user, "settings", new GameSettings(true, new Resolution(1920, 1080), false, muted).ToJson());
        using var game = new Game(user);
        // New exploration on an empty roster asks for a name at once; once its grace is over, Enter with none is refused.
        game.ToMenu().Press(Key.Enter).Wait(0.3).Press(Key.Enter);

        var voices = game.Root.Children.OfType<SfxPlayer>().Single().Children.OfType<AudioStreamPlayer>();
        Assert.Equal(!muted, voices.Any(voice => voice.Playing && voice.Stream is AudioStreamWav { Data.Length: > 0 }));
    }

    [Theory]
    [InlineData(SoundEffect.UniverseComplete, -14f)]
    [InlineData(SoundEffect.MenuMove, -4f)]
    public void The_music_ducks_only_under_the_effects_that_duck_it(SoundEffect effect, float musicDb)
    {
        using var game = new Game();
        var services = (AppServices)typeof(GameRoot).GetField("_services", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(game.Root)!;
        var music = game.Root.Children.OfType<MusicPlayer>().Single().Children.OfType<AudioStreamPlayer>().First();

        services.PlaySound(effect);
        game.Wait(0.2);

        Assert.Equal(musicDb, music.VolumeDb, 0.01f);
    }

    [Fact]
    public void The_playlist_plays_the_music_folder_never_one_track_twice_running()
    {
        // A debug build names each track as it starts; the stand-in's tracks end at once.
        using var game = new Game(null, "demo", "debug");
        game.ToMenu().Wait(3);

        var tracks = game.Lines.Where(line => line.StartsWith("Music: now playing ")).ToList();
        Assert.True(tracks.Count >= 4);
        Assert.All(tracks.Zip(tracks.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        Assert.Equal(["Music: now playing Track01.mp3", "Music: now playing Track02.mp3"], tracks.Distinct().Order());
    }
}
