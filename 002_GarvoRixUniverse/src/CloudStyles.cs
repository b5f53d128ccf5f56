/*
 * Chooses a world's clouds from its seed and weather: a sky that is down is one overcast deck,
 * and a fair sky draws its style from a stream of its own.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe;

/// <summary>The cloud style a scene is painted with.</summary>
internal static class CloudStyles
{
    /// <summary>The fair-weather styles; fleecy cumulus, the default of a fair day, comes twice.</summary>
    private static readonly CloudStyle[] Fair =
        [CloudStyle.Fleecy, CloudStyle.Fleecy, CloudStyle.Streaks, CloudStyle.Towers, CloudStyle.Dappled, CloudStyle.Clear];

    /// <summary>
    /// Rain, snow and storm give the deck; otherwise the style is drawn from the seed salted with
    /// <see cref="Salts.Clouds"/>, so it uses none of the scene's own draws.
    /// </summary>
    public static CloudStyle Choose(int seed, Weather weather) =>
        weather is Weather.Rain or Weather.Snow or Weather.Storm
            ? CloudStyle.Deck
            : Fair[new SeededRandomSource(seed ^ Salts.Clouds).Next(Fair.Length)];
}
