/*
 * Answers whether the Swiftness track should play, from the round's state and the set of active
 * spells.
 */
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Audio;

/// <summary>
/// Decides when the Swiftness music should play: while Swiftness is active in a round
/// still in play.
/// </summary>
public static class SpellMusic
{
    /// <summary>
    /// A null set of active spells counts as no Swiftness, so no track plays.
    /// </summary>
    public static bool SwiftnessTrackWanted(UniverseState state, ActiveSpells? active) =>
        InPlay(state) && (active?.IsActive(SpellKind.Swiftness) ?? false);

    /// <summary>A round still being played (or waiting for its first move) — any other state has ended.</summary>
    private static bool InPlay(UniverseState state) =>
        state is UniverseState.WaitingForFirstMove or UniverseState.Playing;
}
