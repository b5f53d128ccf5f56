/*
 * Derives a reproducible seed for each run, universe and stream, and wraps it in a
 * SeededRandomSource.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Run;

/// <summary>
/// Derives the seed of one much-used stream from a run seed, a universe number and the stream's own number. Folding them
/// through a strong mixer is what keeps two adjacent universes from replaying the same spawns and painting.
/// </summary>
public static class RunRandom
{
    public static IRandomSource For(int runSeed, int universe, RunStream stream) =>
        new SeededRandomSource(Mix(runSeed, universe, (int)stream));

    public static int Mix(int runSeed, int universe, int stream)
    {
        // The run seed takes the upper 32 bits and the universe starts at bit 8. The fields
        // therefore overlap once the stream reaches 256 or the universe reaches 2^24.
        var x = unchecked(((ulong)(uint)runSeed << 32) ^ ((ulong)(uint)universe << 8) ^ (uint)stream);
        x = unchecked(x + 0x9E3779B97F4A7C15UL);
        x = unchecked((x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL);
        x = unchecked((x ^ (x >> 27)) * 0x94D049BB133111EBUL);
        // The mask keeps the seed non-negative.
        return (int)((x ^ (x >> 31)) & int.MaxValue);
    }
}
