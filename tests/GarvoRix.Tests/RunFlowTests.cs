/*
 * Between universes: the score receipt after a won universe, then the next universe; after every
 * fifth the choice of runes, rerolled with R, whose chosen card the next universe is built with
 * and which chimes (a plain continue does not); and a banish card, which takes the curse chosen
 * from the list it opens.
 */
using System.IO;
using System.Linq;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Editions;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Runes;
using GarvoRix.Core.Saving;
using GarvoRix.Scripts.App;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class RunFlowTests
{
    [Fact]
    public void A_won_universe_shows_its_receipt_then_the_next_and_the_fifth_offers_a_choice_of_runes()
    {
        using var game = new Game();
        // A new explorer, named on the picker, starts a run; Escape skips the tutorial cards.
        game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape);
        var wand = new Autopilot(game);
        var run = game.Run!;
        for (var universe = 1; universe <= 5; universe++)
        {
            wand.Play();
            Assert.Equal((universe, RunState.UniverseComplete), (run.Universe.UniverseNumber, run.State));
            Assert.NotNull(run.LastUniverseReceipt);
            // The picture alone, Enter for the receipt, Enter to go on.
            game.Wait(3).Press(Key.Enter).Press(Key.Enter);
            if (universe < 5)
            {
                Assert.False(game.Sounds(SoundEffect.SpellCast));
                game.Wait(0.5);
                // A boon earned by a masterful reveal is taken as offered.
                if (run.State == RunState.ChoosingRune)
                {
                    game.Press(Key.Enter).Wait(0.5);
                }
                Assert.Equal((universe + 1, RunState.InUniverse), (run.Universe.UniverseNumber, run.State));
            }
        }

        Assert.Equal(RunState.ChoosingRune, run.State);
        var offered = run.RuneOffers.ToList();
        game.Press(Key.R);
        Assert.Equal(0, run.RerollsLeft);
        Assert.NotEqual(offered, run.RuneOffers);
        var second = run.RuneOffers[1];
        game.Press(Key.Right).Press(Key.Enter);
        Assert.True(game.Sounds(SoundEffect.SpellCast));
        Assert.Equal((6, RunState.InUniverse), (run.Universe.UniverseNumber, run.State));
        Assert.Contains(second.Boon, run.Runes.Owned);
    }

    [Fact]
    public void A_banish_card_takes_the_curse_chosen_from_its_list()
    {
        using var game = new Game();
        // An explorer whose run was left in universe 1 by the pause menu.
        game.ToMenu().Press(Key.Enter).Wait(0.5).Type("Ann").Press(Key.Enter).Wait(0.5).Press(Key.Escape)
            .Press(Key.Escape).Press(Key.Down).Press(Key.Enter).Wait(0.5);
        // The save becomes one with two curses, standing before universe 6 with a banish on offer.
        Rune[] curses = [new(RuneKind.Haste, RuneRarity.Rare, true), new(RuneKind.Calm, RuneRarity.Common, true)];
        var save = Enumerable.Range(1, 100)
            .Select(seed => new RunSnapshot(RunSnapshot.CurrentVersion, seed, 6, 3, 1000, curses,
                PendingRuneChoice: PendingRuneChoice.Runes))
            .First(snapshot => ExplorationRun.Resume(snapshot, GameEdition.Demo.Difficulty(), new RevealResolver())
                .RuneOffers.Any(offer => offer.IsBanish));
        File.WriteAllText(Path.Combine(game.User, "saves-demo", "run-e1.json"),
            StampedSaveStore.Stamp(RunSnapshotSerializer.ToJson(save), GameVersion.Number));

        // Continue Exploration and the explorer; Right to the banish card, Enter, Down to the
        // second curse, Enter.
        game.Press(Key.Enter).Wait(0.5).Press(Key.Enter).Wait(0.5);
        var run = game.Run!;
        var banish = run.RuneOffers.ToList().FindIndex(offer => offer.IsBanish);
        for (var card = 0; card < banish; card++)
        {
            game.Press(Key.Right);
        }
        game.Press(Key.Enter).Press(Key.Down).Press(Key.Enter);

        Assert.Equal((6, RunState.InUniverse), (run.Universe.UniverseNumber, run.State));
        Assert.Contains(curses[0], run.Runes.Owned);
        Assert.DoesNotContain(curses[1], run.Runes.Owned);
    }
}
