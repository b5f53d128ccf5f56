/*
 * Adds two helpers over IRandomSource: Range scales one NextDouble draw into min..max, and Chance
 * compares one draw with probability.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe;

internal static class RandomExtensions
{
    public static double Range(this IRandomSource random, double min, double max) => min + (max - min) * random.NextDouble();

    public static bool Chance(this IRandomSource random, double probability) => random.NextDouble() < probability;
}
