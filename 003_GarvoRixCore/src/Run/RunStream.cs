namespace GarvoRix.Core.Run;

/// <summary>
/// Which independent randomness stream ExplorationRun draws from. Universe puzzle data and
/// rune choice use separate streams, so different rune choices that reach the same
/// universe produce the same puzzle layout.
/// </summary>
public enum RunStream
{
    /// <summary>The universe's own data.</summary>
    Universe,

    /// <summary>Rune/boon roll choices only.</summary>
    Runes,

    /// <summary>An image on the menu; never affects gameplay or the universe data.</summary>
    Image,

    /// <summary>Rerolls of a rune offer, kept apart so the other streams are unchanged.</summary>
    RuneReroll,
}
