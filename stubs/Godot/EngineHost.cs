/*
 * A stand-in for the Godot engine's C# API: its host-facing side, internal to the program that plays
 * the engine's part (stubs/GodotHost) and to the app's tests. Start loads the project and makes the
 * scene tree; Step runs one frame; KeyDown, KeyUp and Type queue key events for the next frame;
 * Notify sends a notification to every node; QuitRequested and ExitCode tell whether the game asked
 * to quit; Stop ends the main loop as the engine does at exit, every node leaving the tree. Every
 * printed line (GD.Print, PushWarning, PushError, OS.Alert and the engine's own errors) goes to
 * Output. As in the engine, an exception thrown by the game's callbacks is printed as an error and
 * the frame goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Godot;

/// <summary>Runs the stand-in engine for a host program or a test.</summary>
internal static class EngineHost
{
    private static readonly object PrintGate = new();

    /// <summary>Where printed lines go; standard output unless a host or test sets it.</summary>
    public static Action<string> Output { get; set; } = Console.WriteLine;

    /// <summary>The scene tree since Start.</summary>
    public static SceneTree? Tree { get; private set; }

    /// <summary>Whether the game called SceneTree.Quit.</summary>
    public static bool QuitRequested => Tree?.QuitRequested ?? false;

    /// <summary>The exit code the game gave Quit.</summary>
    public static int ExitCode => Tree?.ExitCode ?? 0;

    /// <summary>The absolute folder res:// stands for.</summary>
    internal static string ResFolder { get; private set; } = "";

    /// <summary>The absolute folder user:// stands for.</summary>
    internal static string UserFolder { get; private set; } = "";

    /// <summary>The build's feature tags.</summary>
    internal static HashSet<string> Features { get; private set; } = new();

    /// <summary>
    /// Starts afresh, after stopping any earlier tree: res:// is <paramref name="resFolder"/> (the folder
    /// of project.godot, whose settings are read), user:// is <paramref name="userFolder"/> or, when null,
    /// the engine's own place for the project's user data; OS.HasFeature answers from
    /// <paramref name="features"/>. The input map gets the built-in ui_* actions, held keys are released,
    /// and a new scene tree is made with its root window sized and stretched as the project's display
    /// settings say. Add the main scene under Tree.Root.
    /// </summary>
    public static SceneTree Start(string resFolder, string? userFolder, IEnumerable<string> features)
    {
        Stop();
        ResFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(resFolder));
        ProjectSettings.Load(Path.Combine(ResFolder, "project.godot"));
        UserFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(userFolder ?? DefaultUserFolder()));
        Directory.CreateDirectory(UserFolder);
        Features = new HashSet<string>(features);
        InputMap.Reset();
        Input.Reset();
        Engine.MaxFps = 0;

        Tree = new SceneTree();
        var viewport = new Vector2I(Setting("display/window/size/viewport_width", 1152),
            Setting("display/window/size/viewport_height", 648));
        int width = Setting("display/window/size/window_width_override", 0);
        int height = Setting("display/window/size/window_height_override", 0);
        Tree.Root.StretchMode = (string)ProjectSettings.GetSetting("display/window/stretch/mode", "disabled");
        Tree.Root.StretchAspect = (string)ProjectSettings.GetSetting("display/window/stretch/aspect", "keep");
        Tree.Root.ContentScaleSize = viewport;
        // Window mode 3 and 4 are the engine's fullscreen and exclusive fullscreen.
        DisplayServer.Reset(new Vector2I(width > 0 ? width : viewport.X, height > 0 ? height : viewport.Y),
            Setting("display/window/size/mode", 0) >= 3);
        return Tree;
    }

    /// <summary>
    /// Ends the main loop, as the engine does at exit: every node leaves the tree, children first, and is
    /// freed. Quit's request and code stay readable.
    /// </summary>
    public static void Stop() => Tree?.Finish();

    /// <summary>Runs one frame of <paramref name="delta"/> seconds; the host runs 60 a second.</summary>
    public static void Step(double delta) => Tree?.Step(delta);

    /// <summary>Queues a key press; <paramref name="unicode"/> is the character it types, if any. A held key repeats as an echo.</summary>
    public static void KeyDown(Key key, long unicode = 0)
        => Tree?.PushInput(new InputEventKey { Pressed = true, Keycode = key, PhysicalKeycode = key, Unicode = unicode });

    /// <summary>Queues a key release.</summary>
    public static void KeyUp(Key key)
        => Tree?.PushInput(new InputEventKey { Pressed = false, Keycode = key, PhysicalKeycode = key });

    /// <summary>Queues a press and release for each character of <paramref name="text"/>, carrying its Unicode.</summary>
    public static void Type(string text)
    {
        foreach (var rune in text.EnumerateRunes())
        {
            var key = KeyOf(rune);
            KeyDown(key, rune.Value);
            KeyUp(key);
        }
    }

    /// <summary>The key that types <paramref name="rune"/> on a US keyboard: a letter's key, Space, or None for anything else.</summary>
    public static Key KeyOf(Rune rune) => rune.Value switch
    {
        >= 'a' and <= 'z' => (Key)(rune.Value - 'a' + 'A'),
        >= 'A' and <= 'Z' => (Key)rune.Value,
        ' ' => Key.Space,
        _ => Key.None,
    };

    /// <summary>Sends <paramref name="what"/> (such as NotificationWMCloseRequest) to every node, parents first.</summary>
    public static void Notify(int what)
    {
        foreach (var node in Tree?.Nodes(true) ?? [])
        {
            Guard(() => node._Notification(what));
        }
    }

    /// <summary>Prints a line to Output.</summary>
    internal static void Print(string line)
    {
        lock (PrintGate)
        {
            Output(line);
        }
    }

    /// <summary>Prints an error line, as the engine reports errors.</summary>
    internal static void Error(string message) => Print("ERROR: " + message);

    /// <summary>Runs a callback of the game; an exception is printed as an error, as the engine does.</summary>
    internal static void Guard(Action call)
    {
        try
        {
            call();
        }
        catch (Exception exception)
        {
            Error(exception.ToString());
        }
    }

    /// <summary>Raises an event, each handler guarded on its own, as the engine calls each connection.</summary>
    internal static void Raise(Action? handlers)
    {
        foreach (var handler in handlers?.GetInvocationList() ?? [])
        {
            Guard((Action)handler);
        }
    }

    private static int Setting(string name, int fallback) => (int)(long)ProjectSettings.GetSetting(name, new Variant((long)fallback));

    /// <summary>The engine's user-data place: the data folder's godot/app_userdata/NAME (Godot/... outside Linux).</summary>
    private static string DefaultUserFolder()
    {
        string name = ProjectSettings.GetSetting("application/config/name", "Unnamed Project").AsString();
        if (OperatingSystem.IsLinux())
        {
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME") is { Length: > 0 } xdg
                ? xdg
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            return Path.Combine(data, "godot", "app_userdata", name);
        }

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Godot", "app_userdata", name);
    }
}
