/*
 * Chooses and draws the run-level overlay for the current frame from the run's state and the
 * flow's picture flags. Draw checks the picture intermission first and returns early. Otherwise it
 * dispatches on RunState to the rune choice, a score receipt with footer, the demo ending, the
 * timeout message or the lost screen; states not listed draw nothing. The two ending screens share
 * EndingLines, so a new high score changes their final prompt.
 */
using System.Collections.Generic;
using GarvoRix.Core.Run;
using GarvoRix.Core.Scoring;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The run-level screens: the rune choice, a universe's result, and the end screens.
/// </summary>
public static class RunPanels
{
    private const float CompletedPanelBottom = 376f;

    internal const string TimedOutTitle = "The time ran out";
    internal const string PaintingNotice = "Opening portal to an unknown universe...";
    internal const string GainedLifeLine = "+♥";

    public static void Draw(
        CanvasItem canvas,
        ExplorationRun run,
        RunFlow flow,
        string universeTitle,
        RuneChoiceInput runeChoice,
        int? highScorePlace)
    {
        // The intermission owns its whole screen: only the picture, and its
        // prompt when due.
        if (flow.ShowsPictureAlone)
        {
            if (flow.ShowsPicturePrompt)
                PicturePrompt.Draw(canvas);
            return;
        }

        switch (run.State)
        {
            case RunState.ChoosingRune:
                runeChoice.Draw(canvas, run);
                break;
            // Without a receipt this case does not match, and nothing is drawn for a completed
            // universe.
            case RunState.UniverseComplete when run.LastUniverseReceipt != null:
                ScoreReceiptPanel.DrawAbove(canvas, CompletedPanelBottom, universeTitle, run.LastUniverseReceipt,
                    CompletedFooter(run.LastUniverseGainedLife, run.EarnedBoon, run.HasRuneChoiceAhead));
                break;
            case RunState.Completed:
                // Falls back to the current universe's number when no final universe is recorded.
                DrawDemoEnd(canvas, run.FinalUniverse ?? run.Universe.UniverseNumber, run.Score, highScorePlace);
                break;
            case RunState.UniverseTimedOut:
                MessagePanel.Draw(canvas, TimedOutTitle, TimedOutLines(run.Lives));
                break;
            case RunState.Lost:
                // The lost screen says the time ran out only when the current universe itself
                // timed out; otherwise it reports no lives left.
                DrawLost(canvas, run.Universe.State == Core.Universes.UniverseState.LostOutOfTime, run.Score, highScorePlace);
                break;
        }
    }

    /// <summary>
    /// The footer lines for a completed universe: a gained life, a masterful
    /// reveal, and the prompt for what the next key does.
    /// </summary>
    internal static string[] CompletedFooter(bool gainedLife, bool masterful, bool runeChoice)
    {
        // The list always ends with exactly one prompt line, after any optional notices.
        var lines = new List<string>();
        if (gainedLife)
            lines.Add(GainedLifeLine);
        if (masterful)
            lines.Add("Masterful reveal!");
        string next = runeChoice ? "Press {Enter} or {Space} to choose a rune" : "Press {Enter} or {Space} to continue";
        // A masterful reveal overrides the prompt regardless of runeChoice: with gainedLife and
        // masterful both true, the lines are "+♥", "Masterful reveal!", then the boon prompt.
        lines.Add(masterful ? "Press {Enter} or {Space} to choose a boon" : next);
        return lines.ToArray();
    }

    /// <summary>
    /// The string entries convert to MessageLine here, and the empty entry is a spacer line before
    /// the prompt.
    /// </summary>
    internal static MessageLine[] TimedOutLines(int livesLeft) =>
    [
        "The universe slips away and you lose a life.",
        $"Lives left: {livesLeft}.",
        string.Empty,
        "Press {Enter} or {Space} to explore it again.",
    ];

    /// <summary>
    /// The game has no endless mode yet, so completing every universe is the
    /// demo's ending rather than the end of a playable game.
    /// </summary>
    internal static void DrawDemoEnd(
        CanvasItem canvas,
        int finalUniverse,
        long score,
        int? highScorePlace) => MessagePanel.DrawAbove(canvas, CompletedPanelBottom, "The end of the demo", EndingLines(highScorePlace,
        $"All {finalUniverse} demo universes discovered.",
        "Continue your exploration in the full game:",
        "endless universes and three ranks.",
        new MessageLine("Final score " + ScoreText.Of(score), MessageStyle.Highlight)));

    internal static void DrawLost(CanvasItem canvas, bool outOfTime, long score, int? highScorePlace) =>
        MessagePanel.Draw(canvas, "Your concentration faded", EndingLines(
            highScorePlace,
            "and you failed to discover this universe.",
            new MessageLine(outOfTime ? "The time ran out." : "No lives left.", MessageStyle.Alert),
            new MessageLine("Score " + ScoreText.Of(score), MessageStyle.Highlight)));

    private static MessageLine[] EndingLines(int? highScorePlace, params MessageLine[] lines)
    {
        // highScorePlace is zero-based: place 0 prints "place 1!", and the prompt then leads to
        // the high scores instead of the menu.
        if (highScorePlace is not { } place)
            return [.. lines, string.Empty, "Press {Enter} or {Space} to return to the menu."];
        return [.. lines, string.Empty, new MessageLine($"A new high score: place {place + 1}!", MessageStyle.Highlight), string.Empty, "Press {Enter} or {Space} to see the high scores."];
    }
}
