/*
 * The tutorial: a new explorer's first run opens on the walk-through cards and then gives hints;
 * How to play shows the cards again from the pause menu; a later run starts straight away.
 */
using System;
using System.Reflection;
using GarvoRix.Core.Tutorial;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class TutorialTests
{
    [Fact]
    public void A_first_run_shows_the_cards_and_hints_and_how_to_play_is_in_the_pause_menu()
    {
        using var game = new Game();
        game.ToMenu().Press(Key.Enter).Wait(0.3).Type("Zoë").Press(Key.Enter).Wait(0.1);
        var view = (PlayfieldView)game.Screen!;
        // The four cards hold the run until the last one is read.
        Assert.False(view.InPlay);
        game.Press(Key.Enter).Press(Key.Enter).Press(Key.Enter);
        Assert.False(view.InPlay);
        game.Press(Key.Enter);
        Assert.True(view.InPlay);

        // The first step off the border brings the hint about the line.
        var player = game.WaitForPicture().Run!.Universe.Simulation.Player;
        var coach = (TutorialCoach)typeof(PlayfieldView)
            .GetField("_coach", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!;
        // One step in from the start, once the wisp is too far off to bring the warning about it
        // instead; the round, and so the spells, start only with that step.
        var wisp = game.Run!.Universe.Simulation.Wisps.Wisps[0];
        var start = player.Position;
        var grid = game.Run.Universe.Simulation.Grid;
        game.Until(() => Math.Max(Math.Abs(wisp.Position.X - start.X), Math.Abs(wisp.Position.Y - start.Y)) > 30)
            .Press(start.Y == 0 ? Key.Down : start.Y == grid.Height - 1 ? Key.Up : start.X == 0 ? Key.Right : Key.Left);
        Assert.Equal(TutorialHint.LineStarted, coach.Current);

        // Paused, How to play (third) opens the cards: Esc leaves them for the pause menu, a
        // second Esc leaves the pause menu.
        game.Press(Key.Escape).Press(Key.Down).Press(Key.Down).Press(Key.Enter).Press(Key.Escape);
        Assert.True(game.Root.GetTree().Paused);
        game.Press(Key.Escape);
        Assert.False(game.Root.GetTree().Paused);

        // Back to the menu and into a new run: the cards are not shown again.
        game.Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Press(Key.Up).Press(Key.Enter).Press(Key.Enter);
        Assert.True(((PlayfieldView)game.Screen!).InPlay);
    }
}
