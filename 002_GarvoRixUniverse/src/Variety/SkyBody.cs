namespace GarvoRix.Universe.Variety;

/// <summary>
/// Which kind of sky body a day wears.
/// </summary>
public enum SkyBody
{
    /// <summary>The sun.</summary>
    Sun,

    /// <summary>
    /// A sun low in the sky.
    /// </summary>
    LowSun,

    /// <summary>
    /// A pale moon.
    /// </summary>
    Moon,

    /// <summary>
    /// A sun at a giant scale.
    /// </summary>
    GiantSun,

    /// <summary>
    /// A moon at a giant scale.
    /// </summary>
    GiantMoon,

    /// <summary>
    /// A planet hanging in the sky.
    /// </summary>
    Planet,

    /// <summary>
    /// A nebula spread across the sky.
    /// </summary>
    Nebula,

    /// <summary>
    /// A body that is there but hidden from view.
    /// </summary>
    Hidden,

    /// <summary>
    /// Nothing: no body, and nothing to hide.
    /// </summary>
    None,
}
