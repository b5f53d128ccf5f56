/*
 * Wraps a System.Random built from one seed, so two sources given the same seed return the same
 * sequence of draws.
 */
namespace GarvoRix.Core.Randomness;

/// <summary>
/// A source built from a seed: same seed, same draws. The seed is its only entry point.
/// </summary>
public sealed class SeededRandomSource : IRandomSource
{
    private readonly Random _random;

    public SeededRandomSource(int seed) => _random = new Random(seed);

    public int Next(int maxExclusive) => _random.Next(maxExclusive);

    public double NextDouble() => _random.NextDouble();
}
