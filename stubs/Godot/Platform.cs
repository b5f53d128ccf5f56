/*
 * A stand-in for the Godot engine's C# API: the engine-wide services. GD prints through the host's
 * output and loads resources; OS reports the machine and the feature tags the host set (a build is a
 * debug build when "debug" is among them) and prints alerts; Engine keeps MaxFps and hands out the
 * scene tree; DisplayServer keeps the window's mode, size and position against a 1920x1080, 60 Hz
 * screen, sizing the root window with them; RenderingServer names a renderer that draws nothing.
 */
using System;
using System.IO;
using System.Linq;

namespace Godot;

/// <summary>The engine's global functions.</summary>
public static class GD
{
    /// <summary>Loads a resource; see ResourceLoader.Load.</summary>
    public static T? Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);

    /// <summary>Prints a line.</summary>
    public static void Print(string what) => EngineHost.Print(what);

    /// <summary>Prints an error line.</summary>
    public static void PushError(string message) => EngineHost.Error(message);

    /// <summary>Prints a warning line.</summary>
    public static void PushWarning(string message) => EngineHost.Print("WARNING: " + message);
}

/// <summary>The operating system and the build.</summary>
public static class OS
{
    /// <summary>Whether the build has the feature tag.</summary>
    public static bool HasFeature(string tagName) => EngineHost.Features.Contains(tagName);

    /// <summary>Whether this is a debug build: it has the "debug" feature tag.</summary>
    public static bool IsDebugBuild() => HasFeature("debug");

    /// <summary>The system's name, as the engine gives it.</summary>
    public static string GetName()
        => OperatingSystem.IsWindows() ? "Windows"
            : OperatingSystem.IsMacOS() ? "macOS"
            : OperatingSystem.IsLinux() ? "Linux"
            : "Unknown";

    /// <summary>The system's version.</summary>
    public static string GetVersion() => Environment.OSVersion.Version.ToString();

    /// <summary>The number of logical processors.</summary>
    public static int GetProcessorCount() => Environment.ProcessorCount;

    /// <summary>The processor's model name, where the system tells it; otherwise empty.</summary>
    public static string GetProcessorName()
    {
        const string cpuInfo = "/proc/cpuinfo";
        string? line = File.Exists(cpuInfo)
            ? File.ReadLines(cpuInfo).FirstOrDefault(l => l.StartsWith("model name", StringComparison.Ordinal))
            : null;
        return line is null ? "" : line[(line.IndexOf(':') + 1)..].Trim();
    }

    /// <summary>Memory in bytes: "physical" as the runtime sees it; "free", "available" and "stack" are -1 (unknown).</summary>
    public static Collections.Dictionary GetMemoryInfo()
    {
        var info = new Collections.Dictionary();
        info["physical"] = new Variant(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes);
        info["free"] = new Variant(-1L);
        info["available"] = new Variant(-1L);
        info["stack"] = new Variant(-1L);
        return info;
    }

    /// <summary>Shows an alert; here it is printed.</summary>
    public static void Alert(string text, string title = "Alert!") => EngineHost.Print($"ALERT: {title}: {text}");
}

/// <summary>The engine itself.</summary>
public static class Engine
{
    /// <summary>The frame-rate cap, 0 for none; kept for the host to read.</summary>
    public static int MaxFps { get; set; }

    /// <summary>The scene tree the host runs.</summary>
    public static MainLoop GetMainLoop() => EngineHost.Tree!;

    /// <summary>The engine's version: "major", "minor", "patch", "status", "build" and "string".</summary>
    public static Collections.Dictionary GetVersionInfo()
    {
        var info = new Collections.Dictionary();
        info["major"] = new Variant(4L);
        info["minor"] = new Variant(7L);
        info["patch"] = new Variant(2L);
        info["status"] = "stable";
        info["build"] = "stand-in";
        info["string"] = "4.7.2.stable.stand-in";
        return info;
    }
}

/// <summary>The display: screens and the main window.</summary>
public static class DisplayServer
{
    /// <summary>The screen the main window is on.</summary>
    public const long ScreenOfMainWindow = -1;

    /// <summary>The window's modes.</summary>
    public enum WindowMode : long
    {
        /// <summary>A window with a frame.</summary>
        Windowed = 0,
        /// <summary>The whole screen.</summary>
        Fullscreen = 3,
    }

    /// <summary>The one screen there is.</summary>
    private static readonly Vector2I Screen = new(1920, 1080);

    private static WindowMode _mode;
    private static Vector2I _windowedSize;

    /// <summary>The window's position on the screen.</summary>
    internal static Vector2I WindowPosition { get; private set; }

    /// <summary>The window's mode.</summary>
    public static WindowMode WindowGetMode(int windowId = 0) => _mode;

    /// <summary>Changes the mode: fullscreen covers the screen, windowed brings back the windowed size.</summary>
    public static void WindowSetMode(WindowMode mode, int windowId = 0)
    {
        if (mode == _mode)
        {
            return;
        }

        if (_mode == WindowMode.Windowed)
        {
            _windowedSize = Root.Size;
        }

        _mode = mode;
        Root.Size = mode == WindowMode.Windowed ? _windowedSize : Screen;
    }

    /// <summary>Sizes the window; in fullscreen the size is kept for when it is windowed again.</summary>
    public static void WindowSetSize(Vector2I size, int windowId = 0)
    {
        if (_mode == WindowMode.Windowed)
        {
            Root.Size = size;
        }
        else
        {
            _windowedSize = size;
        }
    }

    /// <summary>Moves the window.</summary>
    public static void WindowSetPosition(Vector2I position, int windowId = 0) => WindowPosition = position;

    /// <summary>The screen's top-left corner.</summary>
    public static Vector2I ScreenGetPosition(int screen = -1) => new(0, 0);

    /// <summary>The screen's size.</summary>
    public static Vector2I ScreenGetSize(int screen = -1) => Screen;

    /// <summary>The screen's refresh rate in hertz.</summary>
    public static float ScreenGetRefreshRate(int screen = -1) => 60f;

    /// <summary>Starts windowed at <paramref name="size"/> (fullscreen when asked), centred on the screen.</summary>
    internal static void Reset(Vector2I size, bool fullscreen)
    {
        _mode = WindowMode.Windowed;
        Root.Size = _windowedSize = size;
        WindowPosition = new Vector2I((Screen.X - size.X) / 2, (Screen.Y - size.Y) / 2);
        if (fullscreen)
        {
            WindowSetMode(WindowMode.Fullscreen);
        }
    }

    private static Window Root => EngineHost.Tree!.Root;
}

/// <summary>The renderer; here one that draws nothing.</summary>
public static class RenderingServer
{
    /// <summary>The colour the screen is cleared to, kept for the host to read.</summary>
    internal static Color ClearColor { get; private set; }

    /// <summary>The graphics adapter's name.</summary>
    public static string GetVideoAdapterName() => "none (stand-in)";

    /// <summary>The graphics adapter's vendor.</summary>
    public static string GetVideoAdapterVendor() => "none";

    /// <summary>The rendering driver, the engine's name for rendering nothing.</summary>
    public static string GetCurrentRenderingDriverName() => "dummy";

    /// <summary>Sets the colour the screen is cleared to.</summary>
    public static void SetDefaultClearColor(Color color) => ClearColor = color;
}

/// <summary>A random number generator, seeded at random.</summary>
public class RandomNumberGenerator : RefCounted
{
    private readonly Random _random = new();

    /// <summary>A random float from <paramref name="from"/> to <paramref name="to"/>.</summary>
    public float RandfRange(float from, float to) => from + _random.NextSingle() * (to - from);
}

/// <summary>The engine's string helpers.</summary>
public static class StringExtensions
{
    /// <summary>The file name: the part after the last slash or backslash.</summary>
    public static string GetFile(this string instance)
        => instance[(Math.Max(instance.LastIndexOf('/'), instance.LastIndexOf('\\')) + 1)..];
}
