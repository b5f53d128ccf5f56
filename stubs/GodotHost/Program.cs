/*
 * A stand-in for the Godot engine's part of running the game: it loads the project (res:// is the
 * folder of 001_GarvoRix/project.godot), runs as the demo export, adds GameRoot as the scene tree's
 * root child and runs frames at 60 a second in real time, feeding key commands read from standard
 * input between them:
 *   wait S       S seconds of frames
 *   press KEY    key down, one frame, key up (KEY is a Godot Key name: Enter, Escape, Up, R, ...)
 *   hold KEY S   key down, S seconds of frames, key up
 *   type TEXT    one key press a character, carrying its Unicode
 *   close        the window's close request, then quit with 0
 * It prints every printed line of the game, "screen: NAME" when GameRoot's screen changes and
 * "quit: CODE" when the game quits, and exits with that code; at the end of input it exits with 0.
 * Usage: GodotHost [--user DIR]   (user:// is DIR, else the engine's own place)
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GarvoRix.App;
using Godot;

const double FrameSeconds = 1.0 / 60;

string? user = null;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--user" && i + 1 < args.Length)
    {
        user = args[++i];
    }
    else
    {
        Console.Error.WriteLine("usage: GodotHost [--user DIR]");
        return 2;
    }
}

EngineHost.Start(FindProject(), user, ["demo"]);
var root = new GameRoot();
EngineHost.Tree!.Root.AddChild(root);

// Lines are read on their own thread, so frames keep running while the next command is awaited.
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
    {
        commands.Add(line);
    }
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

string? screen = null;
var clock = Stopwatch.StartNew();
long frame = 0;
// What the command under way still has to do: frames to run, a key to release after them, text to type.
var framesLeft = 0;
Key? release = null;
var typing = "";

while (true)
{
    if (framesLeft == 0 && release is { } held)
    {
        EngineHost.KeyUp(held);
        release = null;
    }
    if (typing.Length > 0)
    {
        var rune = typing.EnumerateRunes().First();
        typing = typing[rune.Utf16SequenceLength..];
        EngineHost.KeyDown(EngineHost.KeyOf(rune), rune.Value);
        EngineHost.KeyUp(EngineHost.KeyOf(rune));
    }
    else if (framesLeft == 0 && release is null)
    {
        if (commands.IsCompleted)
        {
            EngineHost.Stop();
            return 0;
        }
        if (commands.TryTake(out var line) && Run(line.Trim()) is { } code)
        {
            return Exit(code);
        }
    }

    EngineHost.Step(FrameSeconds);
    framesLeft = Math.Max(framesLeft - 1, 0);
    var current = root.Children.LastOrDefault()?.GetType().Name;
    if (current != screen)
    {
        screen = current;
        Console.WriteLine($"screen: {screen}");
    }
    if (EngineHost.QuitRequested)
    {
        return Exit(EngineHost.ExitCode);
    }

    // Real time: each frame waits for its own sixtieth of a second.
    frame++;
    var ahead = frame * FrameSeconds - clock.Elapsed.TotalSeconds;
    if (ahead > 0)
    {
        Thread.Sleep(TimeSpan.FromSeconds(ahead));
    }
}

// Starts one command; returns an exit code when the command ends the program.
int? Run(string line)
{
    var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault()?.ToLowerInvariant())
    {
        case null:
            return null;
        case "wait" when words.Length == 2:
            framesLeft = Frames(words[1]);
            return null;
        case "press" when words.Length == 2 && Enum.TryParse<Key>(words[1], true, out var key):
            EngineHost.KeyDown(key);
            framesLeft = 1;
            release = key;
            return null;
        case "hold" when words.Length == 2 && words[1].Split(' ') is [var name, var seconds]
                                            && Enum.TryParse<Key>(name, true, out var heldKey):
            EngineHost.KeyDown(heldKey);
            framesLeft = Frames(seconds);
            release = heldKey;
            return null;
        case "type" when words.Length == 2:
            typing = words[1];
            return null;
        case "close":
            // As the engine does: every node hears the close request, then the game quits with 0.
            EngineHost.Notify((int)Node.NotificationWMCloseRequest);
            return EngineHost.QuitRequested ? EngineHost.ExitCode : 0;
        default:
            Console.Error.WriteLine($"unknown command: {line}");
            return null;
    }
}

static int Frames(string seconds) =>
    (int)Math.Round(double.Parse(seconds, CultureInfo.InvariantCulture) * 60);

static int Exit(int code)
{
    Console.WriteLine($"quit: {code}");
    EngineHost.Stop();
    return code;
}

// The folder of 001_GarvoRix/project.godot: looked for from the working folder up, then from the program's.
static string FindProject()
{
    foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
    {
        for (var folder = new DirectoryInfo(start); folder is not null; folder = folder.Parent)
        {
            var project = Path.Combine(folder.FullName, "001_GarvoRix");
            if (File.Exists(Path.Combine(project, "project.godot")))
            {
                return project;
            }
        }
    }
    throw new FileNotFoundException("001_GarvoRix/project.godot not found above the working folder.");
}
