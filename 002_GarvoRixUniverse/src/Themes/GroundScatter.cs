namespace GarvoRix.Universe.Themes;

/// <summary>
/// The small sprites a theme's ground carries besides any pattern of its own.
/// </summary>
public enum GroundScatter
{
    /// <summary>No scatter.</summary>
    None,

    /// <summary>Near-flat stones resting on the surface.</summary>
    Stones,

    /// <summary>Grass blades and tufts.</summary>
    Grass,

    /// <summary>Flowers of every kind, with stones and grass mixed in.</summary>
    Flowers,
}
