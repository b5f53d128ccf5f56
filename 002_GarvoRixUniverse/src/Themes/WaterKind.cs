namespace GarvoRix.Universe.Themes;

/// <summary>The kind of water a theme's ponds and streams hold.</summary>
public enum WaterKind
{
    /// <summary>Ordinary water.</summary>
    Natural,

    /// <summary>
    /// Strange, otherworldly water.
    /// </summary>
    Strange,

    /// <summary>
    /// Molten rock instead of water.
    /// </summary>
    Lava,
}
