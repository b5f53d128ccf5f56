/*
 * Assembles a plain-text crash report: a header asking the player to send it in, then time, source
 * and outcome lines, the Build and Game sections of key-value lines, and the error text. Every
 * date and number is formatted with the invariant culture, so reports read the same on any
 * machine. The hang helpers supply the wording for a frozen-frame report, plus a note to append
 * once the game answers again.
 */
using System.Globalization;
using System.Text;

namespace GarvoRix.Core.Diagnostics;

/// <summary>
/// Builds the text of a crash report file.
/// </summary>
public static class CrashReport
{
    /// <summary>The file a fatal error is written to first.</summary>
    public const string PendingFileName = "crash-pending.txt";

    /// <summary>What a hang's report says it was caught by.</summary>
    public const string HangSource = "hang watchdog";

    /// <summary>What a hang's report says happened.</summary>
    public const string HangOutcome = "the game stopped responding";

    /// <summary>The file name of a crash report made at the given time.</summary>
    public static string FileName(DateTime when, int duplicate = 1) =>
        "crash-" + when.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) +
        (duplicate > 1 ? "-" + duplicate.ToString(CultureInfo.InvariantCulture) : string.Empty) + ".txt";

    public static string Build(
        DateTime when,
        string source,
        bool fatal,
        IEnumerable<KeyValuePair<string, string>> build,
        IEnumerable<KeyValuePair<string, string>> context,
        string error,
        string? outcome = null)
    {
        var text = new StringBuilder();

        text.AppendLine("GarvoRix crash report");
        text.AppendLine("==========================");
        text.AppendLine($"Please send this file to {GameInfo.BugReportEmail}, so we can fix the problem. Thank you!");
        text.AppendLine();
        text.AppendLine($"Time:    {when.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}");
        text.AppendLine($"Caught:  {source}");
        // An explicit outcome wins; otherwise fatal chooses between closing and recovering.
        text.AppendLine($"Outcome: {outcome ?? (fatal ? "the game had to close" : "the game recovered and carried on")}");

        AppendSection(text, "Build", build);
        AppendSection(text, "Game", context);

        text.AppendLine();
        text.AppendLine("Error");
        text.AppendLine("-----");
        // Trailing whitespace is dropped, so the report ends on the last line of the error rather
        // than on blank lines.
        text.AppendLine(error.TrimEnd());

        return text.ToString();
    }

    /// <summary>What the watchdog's report says the player felt, in plain words.</summary>
    public static string HangDescription(double seconds) =>
        "No frame finished for " + Seconds(seconds) + " s: the game's main loop stopped (a graphics driver reset or update, an endless loop, or a call that never returned). The lines under \"Game\" say what it was doing.";

    /// <summary>Added to the open report once the game responds again.</summary>
    public static string HangRecoveredNote(DateTime when, double seconds) =>
        Environment.NewLine +
        "Recovered: the game responded again at " +
        when.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) +
        ", after " + Seconds(seconds) + " s." + Environment.NewLine;

    /// <summary>
    /// Math.Round rounds halves to even here: 2.5 prints as "2" and 3.5 as "4".
    /// </summary>
    private static string Seconds(double seconds) =>
        Math.Round(seconds).ToString("0", CultureInfo.InvariantCulture);

    private static void AppendSection(
        StringBuilder text, string title, IEnumerable<KeyValuePair<string, string>> lines)
    {
        text.AppendLine();
        text.AppendLine(title);
        // The underline matches the title's length, so "Game" gets four dashes.
        text.AppendLine(new string('-', title.Length));

        bool any = false;

        foreach (var (key, value) in lines)
        {
            text.AppendLine($"{key}: {value}");
            any = true;
        }

        // An empty section still prints a line, so it shows as empty instead of running straight
        // into the next heading.
        if (!any) text.AppendLine("(nothing recorded)");
    }
}
