/*
 * Spells: an orb appears on the field, the wand reaching it takes its spell (or dispels its curse),
 * the list of cast spells shows it, and Swiftness brings its own music while it lasts.
 */
using System.Linq;
using System.Reflection;
using GarvoRix.Audio;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Presentation;
using GarvoRix.Core.Spells;
using Godot;
using Xunit;

namespace GarvoRix.Tests;

public class SpellTests
{
    [Fact]
    public void The_wand_takes_an_orb_and_swiftness_changes_the_music()
    {
        using var game = new Game();
        game.ToMenu().Press(Key.Enter).Wait(0.3).Type("Zoë").Press(Key.Enter).Wait(0.1).Press(Key.Escape);
        var spells = game.WaitForPicture().Run!.Universe.Spells!;
        SpellKind? cast = null;
        spells.SpellCast += kind => cast = kind;

        // From the middle of the top edge every orb is in reach before it runs out, and a ward
        // keeps the wisps from cutting the way short.
        game.ToCorner().Go(new GridPosition(77, 0), true).Until(() => spells.Orb is not null);
        var orb = spells.Orb!;
        spells.Active.Activate(SpellKind.Ward);
        game.Go(new GridPosition(orb.Position.X, 0), true)
            .Go(orb.Position, false, () => spells.Orb != orb);
        if (orb.IsCurse)
        {
            Assert.Equal(1, spells.CursesBroken);
        }
        else
        {
            var list = (CastSpellList)typeof(PlayfieldView)
                .GetField("_castSpells", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(game.Screen)!;
            Assert.Contains(list.Spells, spell => spell.Kind == cast);
        }

        // Swiftness fades the music into its own theme for as long as it lasts.
        var players = game.Root.Children.OfType<MusicPlayer>().Single().Children.OfType<AudioStreamPlayer>().ToArray();
        spells.Active.Activate(SpellKind.Swiftness);
        game.Wait(0.5);
        Assert.True(players[1].Playing && players[0].StreamPaused);
        game.Wait(SpellRules.DurationSeconds(SpellKind.Swiftness));
        Assert.True(!players[0].StreamPaused && !players[1].Playing);
    }
}
