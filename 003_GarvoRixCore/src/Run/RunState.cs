namespace GarvoRix.Core.Run;

/// <summary>
/// Where the current run now stands.
/// </summary>
public enum RunState
{
    /// <summary>A universe is being played; no result callout is up.</summary>
    InUniverse,

    /// <summary>The universe was just completed.</summary>
    UniverseComplete,

    /// <summary>The rune pick is up.</summary>
    ChoosingRune,

    /// <summary>The result panel is on screen.</summary>
    Completed,

    /// <summary>The round timer ran out.</summary>
    UniverseTimedOut,

    /// <summary>The round's lives ran out.</summary>
    Lost,
}
