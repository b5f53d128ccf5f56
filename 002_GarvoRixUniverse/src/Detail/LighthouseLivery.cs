namespace GarvoRix.Universe.Detail;

/// <summary>
/// The painted stripes on a lighthouse tower.
/// </summary>
public enum LighthouseLivery
{
    /// <summary>
    /// Plain white.
    /// </summary>
    White,

    /// <summary>
    /// Red bands over the white.
    /// </summary>
    RedBands,

    /// <summary>
    /// Black bands over the white.
    /// </summary>
    BlackBands,
}
