/*
 * The playfield: a new run's universe and picture, the wand's lines and reveals, a wisp on the
 * open line, the clock and the end of a universe.
 */
using System;
using System.Text.RegularExpressions;
using GarvoRix.Core.Presentation;
using GarvoRix.Core.Run;
using GarvoRix.Core.Spells;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class PlayfieldTests
{
    [Fact]
    public void A_new_run_is_played_on_its_picture_until_the_target_is_reached()
    {
        using var game = new Game();
        // A new explorer's first run, its walk-through cards skipped.
        game.ToMenu().Press(Key.Enter).Wait(0.3).Type("Zoë").Press(Key.Enter).Wait(0.1).Press(Key.Escape);
        var run = game.Run!;
        var universe = run.Universe;

        // The picture reaches the reveal layer, and the shader declares every parameter it is given.
        game.WaitForPicture();
        Assert.Equal(new Vector2(77, 44), Wand.Texture(game, "in_play").GetSize());
        Assert.Equal(new Vector2(616, 352), Wand.Texture(game, "void_sky").GetSize());
        var material = Wand.Material(game);
        Assert.All(material.Parameters.Keys, name =>
            Assert.Matches(new Regex($@"uniform \w+ {name}\b"), material.Shader!.Code));

        // Out from the border and back, once the wisp is too far to get in while the box is drawn
        // (and again if it cut the line short): the wisp-free corner is revealed, and the clock runs.
        var wisp = universe.Simulation.Wisps.Wisps[0];
        for (var tries = 0; universe.ShownRevealedPercent == 0 && tries < 2; tries++)
        {
            game.ToCorner().Until(() => wisp.Position.X > 100)
                .Go(new(21, 0), true).Go(new(21, 21), false).Go(new(0, 21), true);
        }
        Assert.Equal(3, universe.ShownRevealedPercent);
        Assert.True(universe.Timer.DisplaySeconds < universe.Settings.TimeLimitSeconds);

        // WASD move the wand too.
        game.Hold(Key.S, 0.5);
        Assert.True(universe.Simulation.Player.Position.Y > 21);

        // A line left open across the field: the wisp touches it, which costs a life and the line.
        var lives = run.Lives;
        game.Go(new(0, 44), false).Go(new(140, 44), true, () => run.Lives < lives).Until(() => run.Lives < lives);
        Assert.Equal(lives - 1, run.Lives);
        Assert.Empty(universe.Simulation.Player.LineCells);

        // Reaching the target, brought down to what is revealed as a spell can, completes the universe.
        ((ISpellWorld)universe).SetWinPercent(universe.ShownRevealedPercent);
        game.Wait(RevealTimeline.Seconds + 0.1);
        Assert.Equal(RunState.UniverseComplete, run.State);
        Assert.True(run.Score > 0);
        Assert.Equal(1f, (float)material.Parameters["reveal"].Value!);
        Assert.DoesNotContain(game.Lines, line => line.StartsWith("ERROR"));
    }
}
