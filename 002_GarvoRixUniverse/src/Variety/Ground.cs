namespace GarvoRix.Universe.Variety;

/// <summary>
/// The kind of ground a scene stands on.
/// </summary>
public enum Ground
{
    /// <summary>Grass — the default.</summary>
    Grass,

    /// <summary>Grass with flowers — a field in bloom.</summary>
    Flowers,

    /// <summary>Sand, with the occasional wind-carried grain on the dunes.</summary>
    Sand,

    /// <summary>Snow, with the occasional drift.</summary>
    Snow,

    /// <summary>Paved stone.</summary>
    Paving,

    /// <summary>Bare rock.</summary>
    Rock,

    /// <summary>Sea or lake, with ripples.</summary>
    Water,

    /// <summary>Open sky — no ground.</summary>
    None,
}
