/*
 * Crash and hang reports through the handlers GameRoot installs: an unhandled exception leaves a
 * report and the crash-pending marker, and the next start holds the menu on the crash notice until
 * it is dismissed; a frame loop that stalls past the hang monitor's limit leaves a hang report.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using GarvoRix.Scripts.App;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class CrashTests
{
    /// <summary>The reports in the logs folder CrashReporter.Install chose for this process.</summary>
    private static string[] Reports() => Directory.Exists(CrashReporter.LogsDirectory)
        ? Directory.GetFiles(CrashReporter.LogsDirectory).Where(path => !path.EndsWith("crash-pending.txt")).ToArray()
        : [];

    [Fact]
    public void An_unhandled_exception_is_reported_and_the_next_start_shows_the_notice_until_dismissed()
    {
        string user;
        using (var game = new Game())
        {
            user = game.User;
            // The runtime's own way to raise AppDomain.UnhandledException without ending the process.
            ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(new InvalidOperationException("test crash"));
        }

        var marker = Path.Combine(CrashReporter.LogsDirectory, "crash-pending.txt");
        var report = Path.Combine(CrashReporter.LogsDirectory, File.ReadAllText(marker));
        Assert.Contains("test crash", File.ReadAllText(report));

        using var next = new Game(user);
        Assert.False(File.Exists(marker));
        // Up then Enter would be Exit: the notice takes both, Enter dismissing it.
        next.ToMenu().Press(Key.Up).Press(Key.Enter);
        Assert.False(next.Quit);
        next.Press(Key.Up).Press(Key.Enter);
        Assert.True(next.Quit);
        Assert.DoesNotContain(next.Lines, line => line.StartsWith("ERROR"));
    }

    [Fact]
    public void A_stalled_frame_loop_leaves_a_hang_report()
    {
        var before = Reports();
        using (var game = new Game())
        {
            game.Wait(0.1);
            // No frame runs while the monitor's thread checks once a second, until its limit is past.
            var clock = Stopwatch.StartNew();
            while (Reports().Length == before.Length && clock.Elapsed.TotalSeconds < 15)
            {
                Thread.Sleep(100);
            }
        }

        // Leaving the tree beats once more, so the report also tells of the recovery.
        var report = File.ReadAllText(Reports().Except(before).Single());
        Assert.Contains("hang watchdog", report);
        Assert.Contains("Recovered: the game responded again", report);
        Assert.False(File.Exists(Path.Combine(CrashReporter.LogsDirectory, "crash-pending.txt")));
    }
}
