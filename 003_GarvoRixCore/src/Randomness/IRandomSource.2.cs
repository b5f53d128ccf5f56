namespace GarvoRix.Core.Randomness;

/// <summary>
/// Seedable, substitutable randomness. A test can supply its own scripted source, since
/// the simulation only ever asks through this interface.
/// </summary>
public interface IRandomSource
{
    /// <summary>Random non-negative integer less than maxExclusive (must be > 0).</summary>
    int Next(int maxExclusive);

    /// <summary>Random float in [0.0, 1.0).</summary>
    double NextDouble();
}
