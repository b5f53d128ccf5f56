/*
 * Stream numbers that the Universe part passes to Core's RunRandom.Mix.
 */
namespace GarvoRix.Universe;

/// <summary>Streams of a run's randomness that belong to the Universe part.</summary>
internal static class RunAspect
{
    /// <summary>
    /// Replacement universes. It follows Core's four RunStream values (0-3) and stays below 256,
    /// where Mix's stream field would overlap the universe number.
    /// </summary>
    public const int ReplacementUniverse = 4;
}
