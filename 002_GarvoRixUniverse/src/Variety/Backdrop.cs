namespace GarvoRix.Universe.Variety;

/// <summary>
/// The skyline behind the scene.
/// </summary>
public enum Backdrop
{
    /// <summary>
    /// The cone-shaped mountain range.
    /// </summary>
    Peaks,

    /// <summary>Tall nested ridges with snow caps.</summary>
    Alpine,

    /// <summary>One great peak filling the skyline, with hills around it.</summary>
    LonePeak,

    /// <summary>Hills that fall away to a valley below.</summary>
    Valley,

    /// <summary>Rounded green hills.</summary>
    Hills,

    /// <summary>Carved stone mesas with vertical cliff faces.</summary>
    Mesas,

    /// <summary>Nothing — just far haze.</summary>
    Open,

    /// <summary>A horizon line and nothing else.</summary>
    SeaHorizon,

    /// <summary>
    /// The sky held high over a sea of clouds.
    /// </summary>
    CloudSea,

    /// <summary>Stone walls running up on either side, with parallax.</summary>
    CaveWalls,

    /// <summary>Rocky coral above, weeded coral below.</summary>
    Reef,
}
