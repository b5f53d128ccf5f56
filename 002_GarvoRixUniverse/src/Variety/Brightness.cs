namespace GarvoRix.Universe.Variety;

/// <summary>
/// How bright a world is overall.
/// </summary>
public enum Brightness
{
    /// <summary>The dark end — night skies, deep water, shadowed caverns.</summary>
    Dark,

    /// <summary>The usual, in‑between brightness.</summary>
    Middle,

    /// <summary>The light end — daytime skies, sunlit water, bright stone.</summary>
    Bright,
}
