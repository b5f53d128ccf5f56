/*
 * Carries out a resolved spell: Apply switches on the kind, acting on the board through the given
 * ISpellWorld or, for timed kinds, starting them in the given ActiveSpells. The same random source
 * picks the wisp Dispel removes and backs the spawner Rift uses.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Spells;

/// <summary>
/// What each spell kind actually <em>does</em> when it resolves - the one-shot effects, and for
/// the timed ones, starting their countdown.
/// </summary>
public sealed class SpellEffects
{
    private readonly IRandomSource _random;
    private readonly WispSpawner _spawner;

    public SpellEffects(IRandomSource random)
    {
        _random = random ?? throw new ArgumentNullException(nameof(random));
        _spawner = new WispSpawner(random);
    }

    public void Apply(SpellKind kind, ISpellWorld world, ActiveSpells active)
    {
        ArgumentNullException.ThrowIfNull(world);
        ArgumentNullException.ThrowIfNull(active);
        var swarm = world.Wisps;
        switch (kind)
        {
            case SpellKind.Dispel:
                // Otherwise a random wisp goes and the wisp-free areas are revealed, which can win
                // the round.
                if (swarm.Count > 1) // never leaves the board wispless
                {
                    swarm.Remove(swarm.Wisps[_random.Next(swarm.Count)]);
                    world.RevealWispFreeAreas(); // fewer wisps hem the field in now - reveal what's left
                }                 // if there's only one, this resolves as a no-op
                break;
            case SpellKind.TimeWeave:
                // AddTime ends the round if the clock reaches zero; for Drain the clock clamps at
                // zero first.
                world.AddTime(SpellRules.TimeWeaveSeconds);
                break;
            case SpellKind.Drain:
                world.AddTime(SpellRules.DrainSeconds);
                break;
            case SpellKind.Revelation:
                // Lowers the target by 5 but not below the floor, and never raises one already
                // under it: a target of 52 with a floor of 50 gives max(50, 47) = 50, and a target
                // of 40 stays 40.
                var floor = Math.Min(world.WinPercent, SpellRules.RevelationFloorPercent);
                world.SetWinPercent(Math.Max(floor, world.WinPercent + SpellRules.RevelationPercent));
                break;
            case SpellKind.Veil:
                // Raises the target by 2, capped at 90.
                world.SetWinPercent(Math.Min(SpellRules.VeilCapPercent,
                    world.WinPercent + SpellRules.VeilPercent));
                break;
            case SpellKind.Rift:
                var interloper = _spawner.SpawnAwayFrom(world.Grid, world.PlayerPosition,
                    world.WispCellsPerSecond, SpellRules.RiftMinDistanceFromPlayer, SpellRules.RiftDormantSeconds);
                // The spawner may return null; the swarm is then left unchanged.
                if (interloper is not null)
                {
                    swarm.Add(interloper);
                }
                break;
            // A value outside the enum matches no case and does nothing.
            case SpellKind.Swiftness:
            case SpellKind.Frost:
            case SpellKind.Ward:
            case SpellKind.Petrify:
            case SpellKind.Blight:
                active.Activate(kind);
                break;
        }
    }
}
