/*
 * What the Core tests share: a random source that plays given draws before falling back to a
 * seeded one, a difficulty with settings of the test's choosing, an in-memory save store, and ways
 * to build a universe as the run's factory does and to play it frame by frame.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Tests;

/// <summary>Plays the given draws first, then draws from a seeded source.</summary>
internal sealed class ScriptedRandom(int[] draws, int seed = 7) : IRandomSource
{
    private readonly Queue<int> _draws = new(draws);
    private readonly SeededRandomSource _rest = new(seed);

    public int Next(int maxExclusive) => _draws.Count > 0 ? _draws.Dequeue() : _rest.Next(maxExclusive);

    public double NextDouble() => _rest.NextDouble();
}

/// <summary>The same settings for every universe, up to a final one.</summary>
internal sealed class TestCurve(UniverseSettings settings, int finalUniverse = 10) : IUniverseDifficulty
{
    public int? FinalUniverse => finalUniverse;

    public UniverseSettings ForUniverse(int universe) => settings;
}

internal sealed class MemoryStore : ISaveStore
{
    public Dictionary<string, string> Slots { get; } = [];

    public string? Read(string slot) => Slots.GetValueOrDefault(slot);

    public void Write(string slot, string content) => Slots[slot] = content;

    public void Delete(string slot) => Slots.Remove(slot);

    IReadOnlyList<string> ISaveStore.Slots() => [.. Slots.Keys];
}

internal static class Play
{
    /// <summary>One slow wisp, a target of 5% and a 100 s clock.</summary>
    public static readonly UniverseSettings Easy = new(
        WispCount: 1, WispCellsPerSecond: 1, WinPercent: 5, TimeLimitSeconds: 100);

    /// <summary>
    /// The draws that put the single wisp at <paramref name="wisp"/> heading down and right, and the
    /// player on the top border at column <paramref name="playerX"/>, on the 154 by 88 field.
    /// </summary>
    public static int[] Draws(GridPosition wisp, int playerX) =>
        [(wisp.Y - 1) * 152 + (wisp.X - 1), 0, playerX - 1];

    /// <summary>Builds universe 1 the way a run does.</summary>
    public static UniverseSession Universe(UniverseSettings settings, int[] draws, int seed = 7) =>
        new UniverseFactory(new TestCurve(settings), new RevealResolver(), (_, _) => new ScriptedRandom(draws, seed),
            new Lives(3), new Runes.RuneSet()).Start(1).Session;

    /// <summary>A run whose every universe uses <paramref name="draws"/>; the runes draw from a seed.</summary>
    public static ExplorationRun Run(UniverseSettings settings, int[] draws) =>
        new(new TestCurve(settings), new RevealResolver(), (universe, stream) =>
            stream == RunStream.Universe ? new ScriptedRandom(draws) : new SeededRandomSource(universe));

    /// <summary>Runs frames of a sixtieth of a second with one direction held.</summary>
    public static void Hold(Action<double, Direction> update, Direction direction, double seconds)
    {
        for (var frame = 0; frame < (int)Math.Round(seconds * 60); frame++)
        {
            update(1 / 60.0, direction);
        }
    }

    /// <summary>Holds Down from the top border until the line reaches the bottom and closes.</summary>
    public static void CrossTheField(Action<double, Direction> update) => Hold(update, Direction.Down, 6.5);
}
