/*
 * Drives GameRoot the way the host does: the stand-in engine started on the project with a user
 * folder of the test's own, GameRoot added under the root, frames of a sixtieth of a second and key
 * presses between them. Printed lines are kept for the test to read. The engine is static, so the
 * tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GarvoRix.App;
using GarvoRix.Audio;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Run;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvoRix.Tests;

/// <summary>One start of the game on the stand-in engine.</summary>
internal sealed class Game : IDisposable
{
    private readonly List<string> _lines = [];

    /// <summary>
    /// Starts the game with <paramref name="user"/> as user:// (a new folder when null) and the
    /// demo export's feature tags unless others are given.
    /// </summary>
    public Game(string? user = null, params string[] features)
    {
        User = user ?? Directory.CreateTempSubdirectory("garvorix-").FullName;
        EngineHost.Output = _lines.Add;
        EngineHost.Start(ProjectFolder, User, features.Length > 0 ? features : ["demo"]);
        Root = new GameRoot();
        EngineHost.Tree!.Root.AddChild(Root);
    }

    /// <summary>The folder of 001_GarvoRix/project.godot, found above the test's own folder.</summary>
    public static string ProjectFolder { get; } = FindProject();

    public string User { get; }

    public GameRoot Root { get; }

    /// <summary>Every line printed so far.</summary>
    public IReadOnlyList<string> Lines => _lines;

    /// <summary>The screen GameRoot shows: its last child.</summary>
    public Node? Screen => Root.Children.LastOrDefault();

    /// <summary>
    /// The run on the playfield, or null on any other screen. The screen keeps it to itself, so it
    /// is read from the screen's field.
    /// </summary>
    public ExplorationRun? Run => Screen is PlayfieldView view
        ? (ExplorationRun?)typeof(PlayfieldView).GetField("_run", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)
        : null;

    public bool Quit => EngineHost.QuitRequested;

    public int ExitCode => EngineHost.ExitCode;

    /// <summary>Whether a voice of the game's sound effects is playing <paramref name="effect"/>, told by its length.</summary>
    public bool Sounds(SoundEffect effect)
    {
        var sfx = Root.Children.OfType<SfxPlayer>().Single();
        return sfx.Children.OfType<AudioStreamPlayer>()
            .Any(voice => voice.Playing && voice.Stream is AudioStreamWav wav && wav.GetLength() == sfx.LengthOf(effect));
    }

    /// <summary>Runs <paramref name="seconds"/> of frames.</summary>
    public Game Wait(double seconds)
    {
        for (var frame = 0; frame < (int)Math.Round(seconds * 60) && !Quit; frame++)
        {
            EngineHost.Step(1.0 / 60);
        }
        return this;
    }

    /// <summary>
    /// Runs frames until <paramref name="done"/> holds, for at most <paramref name="seconds"/> of
    /// wall time: what the thread pool does, such as painting a universe's picture, takes its own
    /// time beside the frames.
    /// </summary>
    public Game Until(Func<bool> done, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds && !Quit)
        {
            EngineHost.Step(1.0 / 60);
        }
        return this;
    }

    /// <summary>Key down, one frame, key up, one frame.</summary>
    public Game Press(Key key)
    {
        EngineHost.KeyDown(key);
        Wait(1.0 / 60);
        EngineHost.KeyUp(key);
        return Wait(1.0 / 60);
    }

    /// <summary>Key down for <paramref name="seconds"/> of frames, then up.</summary>
    public Game Hold(Key key, double seconds)
    {
        EngineHost.KeyDown(key);
        Wait(seconds);
        EngineHost.KeyUp(key);
        return Wait(1.0 / 60);
    }

    /// <summary>One key press a character, carrying its Unicode.</summary>
    public Game Type(string text)
    {
        foreach (var rune in text.EnumerateRunes())
        {
            EngineHost.KeyDown(EngineHost.KeyOf(rune), rune.Value);
            EngineHost.KeyUp(EngineHost.KeyOf(rune));
            Wait(1.0 / 60);
        }
        return this;
    }

    /// <summary>From the intro to the main menu.</summary>
    public Game ToMenu() => Wait(0.5).Press(Key.Enter).Wait(0.5);

    /// <summary>The window's close request, as the engine sends it.</summary>
    public void Close() => EngineHost.Notify((int)Node.NotificationWMCloseRequest);

    /// <summary>Ends the main loop; the user folder stays for a second start.</summary>
    public void Dispose()
    {
        EngineHost.Stop();
        EngineHost.Output = Console.WriteLine;
    }

    private static string FindProject()
    {
        for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder is not null; folder = folder.Parent)
        {
            var project = Path.Combine(folder.FullName, "001_GarvoRix");
            if (File.Exists(Path.Combine(project, "project.godot")))
            {
                return project;
            }
        }
        throw new FileNotFoundException("001_GarvoRix/project.godot not found above the tests.");
    }
}
