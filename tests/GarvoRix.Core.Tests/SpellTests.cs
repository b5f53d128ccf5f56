/*
 * Spells from orbs: walking onto a good orb casts it, a curse left alone strikes, and Dispel's
 * removal of a wisp reveals the ground no wisp can reach any more.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Tests;

public class SpellTests
{
    /// <summary>Starts the clock with one step along the border, then waits for the first orb.</summary>
    private static UniverseSession WithFirstOrb(int seed = 7)
    {
        var session = Play.Universe(Play.Easy with { WinPercent = 90 }, Play.Draws(new(140, 80), 10), seed);
        Play.Hold(session.Update, Direction.Right, 1 / 60.0);
        while (session.Spells!.Orb is null)
        {
            session.Update(1 / 60.0, Direction.None);
        }
        return session;
    }

    [Fact]
    public void Moving_onto_a_good_orb_casts_its_spell()
    {
        var session = WithFirstOrb();
        var orb = session.Spells!.Orb!;
        var cast = new List<SpellKind>();
        session.Spells.SpellCast += cast.Add;

        // Along the top border to the orb's column, then a line down to it.
        var player = session.Simulation.Player;
        for (var frame = 0; frame < 12 * 60 && cast.Count == 0; frame++)
        {
            var direction = player.Position.X < orb.Position.X ? Direction.Right
                : player.Position.X > orb.Position.X ? Direction.Left
                : Direction.Down;
            session.Update(1 / 60.0, direction);
        }

        Assert.False(orb.IsCurse);
        var kind = Assert.Single(cast);
        Assert.True(kind.IsGood());
        Assert.Null(session.Spells.Orb);
    }

    [Fact]
    public void A_curse_left_alone_strikes_with_a_bad_spell()
    {
        var session = WithFirstOrb(seed: 1);
        Assert.True(session.Spells!.Orb!.IsCurse);
        var cast = new List<SpellKind>();
        session.Spells.SpellCast += cast.Add;

        Play.Hold(session.Update, Direction.None, SpellRules.CurseCountdownSeconds);

        var kind = Assert.Single(cast);
        Assert.False(kind.IsGood());
    }

    [Fact]
    public void Dispel_takes_a_wisp_away_and_reveals_the_ground_none_can_reach()
    {
        var session = Play.Universe(Play.Easy with { WinPercent = 90 }, Play.Draws(new(100, 40), 10));
        var simulation = session.Simulation;
        simulation.Wisps.Add(new Wisp(new(3, 40), new(1, 1), 1));
        Play.CrossTheField(session.Update);
        Assert.Equal(CellState.Empty, simulation.Grid.Get(new(5, 40)));
        var revealed = new List<int>();
        simulation.WispFreeAreasRevealed += result => revealed.Add(result.NewlyRevealedCount);

        // The spell picks which wisp goes by a draw; the one in the narrow strip is taken here.
        new SpellEffects(new ScriptedRandom([1])).Apply(SpellKind.Dispel, session, new ActiveSpells());

        Assert.Equal(1, simulation.Wisps.Count);
        Assert.Equal(CellState.Revealed, simulation.Grid.Get(new(5, 40)));
        Assert.Equal([9 * 86], revealed);
    }
}
