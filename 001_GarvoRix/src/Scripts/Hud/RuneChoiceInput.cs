/*
 * Turns input events into choices on the rune-choice screen, moving between two modes: browsing
 * the offers, and, after accepting a Banish offer, browsing the run's curses. Handle returns
 * Ignored, Handled, Reroll or a Choose intent, and any Choose goes through Picked, which resets
 * both cursors and the mode. Update advances a timer and steers the wand toward the selected
 * curse, and Draw shows whichever mode is active. The _curse index is used against the curse list
 * passed to Handle and against the run's CursesWorstFirst in Update and Draw, so those lists must
 * have the same order.
 */
using System.Collections.Generic;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// The rune-choice screen's own input and selection: which offer is selected, and which curse
/// while one is being chosen to banish.
/// </summary>
public sealed class RuneChoiceInput
{
    private readonly MagicWand _wand = new();

    private int _offer;

    private int _curse;

    /// <summary>Whether the curse to banish is being chosen.</summary>
    /// <remarks>True from the Banish press until a curse is chosen or the list is cancelled.</remarks>
    private bool _choosingCurse;

    /// <summary>
    /// Running time passed to DrawOffers, accumulated in every frame whichever mode is active.
    /// </summary>
    private double _seconds;

    /// <summary>Clears what a finished offer was choosing in, so that the next carries none of it.</summary>
    public void Reset()
    {
        _offer = 0;
        _curse = 0;
        _choosingCurse = false;
    }

    /// <summary>What the event asks for while the screen is on view: the offer, or its curse list.</summary>
    /// <remarks>
    /// <para>
    /// Accepting a Banish offer opens the curse list in place; accepting any other offer
    /// chooses it.
    /// </para>
    /// <para>
    /// Reroll is only taken from the offers, and only while one is allowed.
    /// </para>
    /// </remarks>
    public RuneChoiceIntent Handle(InputEvent @event, IReadOnlyList<RuneOffer> offers,
        IReadOnlyList<Rune> curses, bool canReroll)
    {
        // With no offers the event is ignored and the selection is left untouched.
        if (offers.Count == 0)
            return RuneChoiceIntent.Ignored;

        // While the curse list is open, the offers' keys have no effect.
        if (_choosingCurse)
            return HandleCurseList(@event, curses);

        // Moving wraps around; with 3 offers, Left from index 0 gives (0 + 3 - 1) % 3 = 2.
        if (@event.IsActionPressed(UiActions.Left))
            _offer = (_offer + offers.Count - 1) % offers.Count;
        else if (@event.IsActionPressed(UiActions.Right))
            _offer = (_offer + 1) % offers.Count;
        else if (@event.IsActionPressed(GameActions.RerollRunes) && canReroll)
        {
            // The rerolled offers start from the first.
            _offer = 0;
            // When rerolling is not allowed the press falls through the remaining checks and is
            // ignored.
            return RuneChoiceIntent.Reroll;
        }
        else if (@event.IsActionPressed(UiActions.Accept))
        {
            if (offers[_offer].IsBanish)
            {
                // Accepting a Banish offer opens the list with its first curse selected, returns
                // Handled, and keeps _offer so that the final choice names this offer.
                _choosingCurse = true;
                _curse = 0;
            }
            else
                return Picked(RuneChoiceIntent.Choose(_offer, null));
        }
        else
            return RuneChoiceIntent.Ignored;

        return RuneChoiceIntent.Handled;
    }

    /// <summary>The curse list's own input, while the selected offer's curse is being chosen.</summary>
    /// <remarks>
    /// Cancel goes back to the offers, with the same offer still selected.
    /// </remarks>
    private RuneChoiceIntent HandleCurseList(InputEvent @event, IReadOnlyList<Rune> curses)
    {
        // An empty curse list closes itself and ignores the event, returning the screen to the
        // offers.
        if (curses.Count == 0)
        {
            _choosingCurse = false;
            return RuneChoiceIntent.Ignored;
        }

        if (@event.IsActionPressed(UiActions.Up))
            _curse = (_curse + curses.Count - 1) % curses.Count;
        else if (@event.IsActionPressed(UiActions.Down))
            _curse = (_curse + 1) % curses.Count;
        else if (@event.IsActionPressed(UiActions.Cancel))
            _choosingCurse = false;
        else if (@event.IsActionPressed(UiActions.Accept))
            return Picked(RuneChoiceIntent.Choose(_offer, curses[_curse]));
        else
            return RuneChoiceIntent.Ignored;

        return RuneChoiceIntent.Handled;
    }

    /// <summary>Clears what was being chosen and passes the intent on.</summary>
    private RuneChoiceIntent Picked(RuneChoiceIntent intent)
    {
        // Resetting puts the next set of offers back at its first card with the curse list closed.
        Reset();
        return intent;
    }

    public void Update(double delta, GarvoRix.Core.Run.ExplorationRun run)
    {
        _seconds += delta;
        var curses = run.Runes.CursesWorstFirst();
        // The bounds check keeps the wand still when the run's curse list is shorter than the
        // stored index.
        if (_choosingCurse && _curse < curses.Count)
            _wand.Update(delta, _wand.TipFor(BanishList.WandAnchor(curses, _curse)));
    }

    /// <summary>Draws the curse list while a curse is being chosen, and the offers otherwise.</summary>
    public void Draw(CanvasItem canvas, GarvoRix.Core.Run.ExplorationRun run)
    {
        if (_choosingCurse)
        {
            RuneChoicePanel.DrawBanishList(canvas, run.Runes.CursesWorstFirst(), _curse, _wand);
            return;
        }

        // The running time feeds the selected card's glow.
        RuneChoicePanel.DrawOffers(canvas, run.RuneOffers, _offer, _seconds,
            run.EarnedBoon, run.RerollsLeft);
    }
}
