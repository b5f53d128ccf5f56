/*
 * Wraps another source and counts every draw through it, so a replay can wrap a fresh source with
 * the same seed and call SkipTo to catch up.
 */
namespace GarvoRix.Core.Randomness;

/// <summary>
/// Counts the draws made through it, so a replay can bring a fresh source to the same point.
///
/// Every call to <see cref="Next"/> or <see cref="NextDouble"/> counts as one draw.
/// </summary>
public sealed class CountingRandomSource : IRandomSource
{
    private readonly IRandomSource _inner;

    public CountingRandomSource(IRandomSource inner) =>
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));

    /// <summary>How many draws have been made. Only ever increases.</summary>
    public int Draws { get; private set; }

    public int Next(int maxExclusive)
    {
        // The draw is counted before the inner call, so a draw that throws inside the inner source
        // still counts.
        Draws++;
        return _inner.Next(maxExclusive);
    }

    public double NextDouble()
    {
        Draws++;
        return _inner.NextDouble();
    }

    /// <summary>
    /// Draws through <see cref="NextDouble"/> until <see cref="Draws"/> reaches
    /// <paramref name="draws"/>. Throws if more draws than that have already been made.
    /// </summary>
    public void SkipTo(int draws)
    {
        // A target equal to Draws is allowed and skips nothing.
        ArgumentOutOfRangeException.ThrowIfLessThan(draws, Draws);
        while (Draws < draws)
            NextDouble();
    }
}
