/*
 * Controls what happens after a universe ends. Update advances a reveal clock only while the run's
 * state counts as completed, and keeps resetting it otherwise. Accept turns a player press into
 * one of two things: opening the Continue/Retry panel, or an action on the run. A completed
 * universe therefore takes two presses, and the first one only works once RevealTimeline allows
 * it. Other states go straight to the run. Update must be called every frame, since nothing else
 * moves the reveal clock.
 */
using GarvoRix.Core.Presentation;

namespace GarvoRix.Core.Run;

/// <summary>
/// When a universe's clock has run out and the finished picture is on its own: the short reveal
/// happens first, with no skip and no early input, and only then does the picture appear with the Continue/Retry panels.
/// Applies to the final universe as well. The reveal lives only here and in the viewer, never saved.
/// </summary>
public sealed class RunFlow(ExplorationRun run)
{
    private readonly ExplorationRun _run = run;

    /// <summary>Time since the reveal began; zero while the universe is still being played.</summary>
    public double RevealSeconds { get; private set; }

    /// <summary>Whether the player has already seen the complete picture alone and chosen Continue or Retry.</summary>
    public bool PictureSeen { get; private set; }

    /// <summary>Whether the current universe has been finished, by reaching the percentage or by the clock running out.</summary>
    public bool IsUniverseCompleted => IsCompleted(_run.State, _run.IsRuneChoiceBeforeUniverse);

    /// <summary>Whether the reveal is running and the picture is still on its own.</summary>
    public bool ShowsPictureAlone => IsUniverseCompleted && !PictureSeen;

    /// <summary>Whether the Continue/Retry panels are shown (only once the reveal has finished, where the picture is time-out-completed).</summary>
    public bool ShowsPicturePrompt => ShowsPictureAlone && CanContinue;

    /// <summary>How far into the reveal this universe is: 0 at the start, 1 once every layer has dropped, and nothing at all while the universe is still being played.</summary>
    public double? RevealAmount
    {
        get
        {
            if (!IsUniverseCompleted || RevealHeld)
            {
                return null;
            }
            return RevealTimeline.Progress(RevealSeconds);
        }
    }

    /// <summary>
    /// Whether the player may already press Continue or Retry: right away while the reveal is held,
    /// otherwise only once the grace window has opened.
    /// </summary>
    private bool CanContinue => RevealHeld || RevealTimeline.CanContinue(RevealSeconds);

    /// <summary>Whether the reveal must wait before showing the picture.</summary>
    private static bool RevealHeld => false;

    /// <summary>
    /// A timed-out universe does not count as completed here, so it never gets the reveal.
    /// ChoosingRune counts only when the rune choice follows the universe; a choice made before a
    /// universe starts means nothing has been finished yet.
    /// </summary>
    public static bool IsCompleted(RunState state, bool runeChoiceBeforeUniverse) => state switch
    {
        RunState.UniverseComplete or RunState.Completed => true,
        RunState.ChoosingRune => !runeChoiceBeforeUniverse,
        _ => false,
    };

    public void Update(double deltaSeconds)
    {
        if (RevealHeld)
        {
            return;
        }
        // Staying reset during play means the next finished universe starts its reveal at zero
        // with the picture unseen.
        if (!IsUniverseCompleted)
        {
            Restart();
            return;
        }
        RevealSeconds += deltaSeconds;
    }

    public void Restart()
    {
        RevealSeconds = 0;
        PictureSeen = false;
    }

    public RunFlowStep Accept()
    {
        // Example: after a win, a press before the grace window returns None. A later press sets
        // PictureSeen and returns PanelShown, and the press after that reaches the switch and
        // continues the run.
        if (ShowsPictureAlone)
        {
            if (!CanContinue)
            {
                return RunFlowStep.None;
            }
            PictureSeen = true;
            return RunFlowStep.PanelShown;
        }
        // UniverseTimedOut never shows the picture alone, so a press retries it at once.
        // ChoosingRune falls through to None here.
        switch (_run.State)
        {
            case RunState.UniverseComplete:
                _run.ContinueToNextUniverse();
                return RunFlowStep.Continued;
            case RunState.UniverseTimedOut:
                _run.RetryUniverse();
                return RunFlowStep.Retried;
            case RunState.Completed or RunState.Lost:
                return RunFlowStep.BackToMenu;
            default:
                return RunFlowStep.None;
        }
    }
}
