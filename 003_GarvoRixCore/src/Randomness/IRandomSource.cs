namespace GarvoRix.Core.Randomness;

/// <summary>
/// A source of random draws for a run.
/// </summary>
public interface IRandomSource
{
    /// <summary>An integer in <c>[0, maxExclusive)</c>; maxExclusive must be > 0.</summary>
    int Next(int maxExclusive);

    /// <summary>A double in <c>[0, 1)</c>.</summary>
    double NextDouble();
}
