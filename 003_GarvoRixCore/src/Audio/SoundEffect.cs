/*
 * Names the sound effects; SoundEffectLibrary gives each its tone recipe.
 */
namespace GarvoRix.Core.Audio;

/// <summary>The game's sound effects.</summary>
public enum SoundEffect
{
    AreaRevealed,
    LifeLost,
    SpellCast,
    UniverseComplete,
    UniverseInOneStroke,
    ExplorationLost,
    RunWon,

    /// <summary>The menus' short click, as when a typed name is refused.</summary>
    MenuMove,
}
