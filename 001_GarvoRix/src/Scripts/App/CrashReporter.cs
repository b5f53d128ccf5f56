/*
 * Writes crash and hang reports as text files in the user logs folder, once Install has recorded
 * that folder and a fixed list of build and machine facts. Install routes the runtime's
 * unhandled-exception and unobserved-task events into Report; ReportHang and HangEnded serve a
 * hang watchdog. Each report combines those facts, a snapshot of Context and the error text, and
 * writing never throws. A fatal report also leaves a crash-pending marker naming its file, and
 * TakePendingReport consumes that marker once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GarvoRix.Core.Diagnostics;
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>Turns an unhandled exception into a small text file the player can read, in the logs
///  folder, with the game state carried from the run.</summary>
public static class CrashReporter
{
    /// <summary>
    /// Held while a file name is chosen and written, and while hang recovery is recorded, so two
    /// concurrent reports never claim the same name.
    /// </summary>
    private static readonly object WriteGate = new();
    /// <summary>
    /// Null until Install runs, and every method returns early while it is null. It is volatile
    /// because the handlers can read it on other threads.
    /// </summary>
    private static volatile string? _directory;
    private static KeyValuePair<string, string>[] _build = [];
    private const long BytesPerMegabyte = 1024 * 1024;

    /// <summary>Where reports are written, once Install has run.</summary>
    public static string LogsDirectory => _directory!;

    public static CrashContext Context { get; } = new();

    /// <summary>Wires the handlers: one for unhandled exceptions, and one for background tasks that would
    ///  otherwise die quietly.</summary>
    public static void Install(string edition)
    {
        // A second call keeps the first folder and handlers, so the handlers are never attached
        // twice.
        if (_directory is not null)
        {
            return;
        }

        _directory = Path.GetFullPath(ProjectSettings.GlobalizePath("user://logs"));
        var version = GameVersion.Number;
        // Gathered once here and reused by every report. Memory is physical bytes divided down to
        // whole megabytes: 17179869184 bytes becomes 16384 MB.
        _build =
        [
            Pair("Version", string.IsNullOrEmpty(version) ? "(not set)" : version),
            Pair("Edition", edition),
            Pair("Debug build", OS.IsDebugBuild() ? "yes" : "no"),
            Pair("Engine", (string)Engine.GetVersionInfo()["string"]),
            Pair(".NET", System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription),
            Pair("OS", $"{OS.GetName()} {OS.GetVersion()} (" +
                       $"{System.Runtime.InteropServices.RuntimeInformation.OSArchitecture})"),
            Pair("CPU", $"{OS.GetProcessorName()} ({OS.GetProcessorCount()} threads)"),
            Pair("Graphics", $"{RenderingServer.GetVideoAdapterName()} " +
                             $"({RenderingServer.GetVideoAdapterVendor()}), " +
                             $"{RenderingServer.GetCurrentRenderingDriverName()}"),
            Pair("Memory", $"{(long)OS.GetMemoryInfo()["physical"] / BytesPerMegabyte} MB"),
        ];
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // A thrown object that is not an Exception is wrapped in one that carries its text.
            var exception = args.ExceptionObject as Exception
                            ?? new Exception(args.ExceptionObject?.ToString());
            Report(exception, "unhandled exception", fatal: true);
        };
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Report(args.Exception, "unobserved background task", fatal: false);
            // Marks the exception as observed, so the runtime treats it as handled.
            args.SetObserved();
        };
    }

    /// <summary>Writes one report and returns its path, or null when even that fails — the player is
    ///  already dealing with a fatal error, so this must not add a second one.</summary>
    public static string? Report(Exception error, string source, bool fatal) =>
        Write(source, fatal, error.ToString(), null);

    public static string? ReportHang(double seconds) =>
        Write("hang watchdog", fatal: true, CrashReport.HangDescription(seconds), "the game stopped responding");

    /// <summary>The game answered the watchdog again: a recovery note is appended to the hang's report
    ///  and the pending notice for it is cleared.</summary>
    public static void HangEnded(string? reportPath, double seconds)
    {
        try
        {
            lock (WriteGate)
            {
                // A null path makes this throw; the catch absorbs it, and the marker stays in
                // place.
                File.AppendAllText(reportPath!, CrashReport.HangRecoveredNote(DateTime.Now, seconds));
                if (_directory is not null)
                {
                    // Removing the marker stops a later screen from reporting a hang the game has
                    // already recovered from.
                    File.Delete(Path.Combine(_directory, "crash-pending.txt"));
                }
            }

            Console.Error.WriteLine(
                $"GarvoRix: the game responded again after {seconds:0} s ({reportPath})");
        }
        catch
        {
            // Never let reporting throw at the player during the recovery it could not add anything to.
        }
    }

    private static string? Write(string source, bool fatal, string error, string? outcome)
    {
        try
        {
            if (_directory is null)
            {
                return null;
            }

            Directory.CreateDirectory(_directory);
            // The same timestamp feeds both the report body and its file name.
            var now = DateTime.Now;
            var content = CrashReport.Build(now, source, fatal, _build, Context.Snapshot(), error, outcome);
            string path;
            lock (WriteGate)
            {
                // Numbers count up from 1 until a name is free: if the first name for this moment
                // exists, the second is tried, and so on.
                var n = 1;
                do
                {
                    path = Path.Combine(_directory, CrashReport.FileName(now, n++));
                }
                while (File.Exists(path));

                File.WriteAllText(path, content);
            }

            // A fatal error can mean the loop stopped turning before any screen drew — so the first
            // scene that does notices the file on its own, instead of trusting that someone will be
            // looking.
            if (fatal)
            {
                // Holds only the file name, and each fatal report overwrites it, so the marker
                // names the latest one.
                File.WriteAllText(Path.Combine(_directory, "crash-pending.txt"), Path.GetFileName(path));
            }

            Console.Error.WriteLine("GarvoRix: crash report written to " + path);
            return path;
        }
        catch
        {
            // Never let reporting throw at the player while they are dealing with the first error.
            return null;
        }
    }

    /// <summary>The name of a report left by a fatal error, not yet shown — taken here so two places
    ///  cannot both notice it — or null when there is nothing to notice.</summary>
    public static string? TakePendingReport()
    {
        try
        {
            if (_directory is null)
            {
                return null;
            }

            var marker = Path.Combine(_directory, "crash-pending.txt");
            if (!File.Exists(marker))
            {
                return null;
            }

            var name = File.ReadAllText(marker).Trim();
            // Deleted before the report is checked, so the marker is taken only once even when its
            // report has gone.
            File.Delete(marker);
            // GetFileName keeps only the last segment of the stored text, so the path always stays
            // inside the logs folder.
            var path = Path.Combine(_directory, Path.GetFileName(name));
            return File.Exists(path) ? path : null;
        }
        catch
        {
            return null;
        }
    }

    private static KeyValuePair<string, string> Pair(string key, string value) => new(key, value);
}
