/*
 * Builds a playable universe. It takes the difficulty settings for the universe number and applies
 * the run's runes to them. It then draws the wisps and the player's starting border cell from one
 * counting random stream seeded for that universe. It returns the session together with that
 * stream.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Runes;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Run;

/// <summary>Builds one universe from its settings and sees to it that the random stream is wired the same way every time.</summary>
internal sealed class UniverseFactory(
    IUniverseDifficulty difficulty,
    RevealResolver revealResolver,
    Func<int, RunStream, IRandomSource> randomFor,
    Lives lives,
    RuneSet runes)
{
    public (UniverseSession Session, CountingRandomSource Random) Start(int universeNumber)
    {
        var settings = difficulty.ForUniverse(universeNumber);
        // The runes bend the universe here, so the support-score readout, the wisps, the clock and the reward all see the
        // same numbers: Wild Arcana's slow, Ancient Sea's insight, Eternal Chronos's patience and
        // Blessing of Mages's head start.
        settings = settings with
        {
            WispCellsPerSecond = settings.WispCellsPerSecond * runes.WispSpeedMultiplier,
            TimeLimitSeconds = runes.ApplyPatience(settings.TimeLimitSeconds),
            WinPercent = runes.ApplyInsight(settings.WinPercent),
        };
        // Wisps are spawned before the start cell is picked, and both draw from this one stream.
        // Reordering the draws would change every universe built from a given seed, including
        // those rebuilt from saves.
        var random = new CountingRandomSource(randomFor(universeNumber, RunStream.Universe));
        // The playfield geometry is fixed across all universes.
        var grid = new PlayfieldGrid(PlayfieldDefaults.Width, PlayfieldDefaults.Height);
        var wisps = new WispSpawner(random)
            .Spawn(grid, settings.WispCount, settings.WispCellsPerSecond);
        var origin = new SpawnLocator(random).RandomBorderCell(grid);
        // Player speed is scaled here rather than in the settings, so the session's settings keep
        // the unscaled player speed.
        var speed = settings.PlayerCellsPerSecond * runes.PlayerSpeedMultiplier;
        var playfield = new PlayfieldSimulation(grid, origin, wisps, revealResolver, speed);

        return (new UniverseSession(
            universeNumber, settings, playfield, lives, random, runes.SpellModifiers,
            runes.HourglassSeconds, runes.EchoSeconds), random);
    }
}
