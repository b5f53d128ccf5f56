namespace GarvoRix.Universe;

/// <summary>
/// The time of day a world is shown at.
/// </summary>
public enum TimeOfDay
{
    /// <summary>
    /// Ordinary daylight.
    /// </summary>
    Day,

    /// <summary>The sun low, warm, long shadows.</summary>
    Dusk,

    /// <summary>Dark sky, moon and stars.</summary>
    Night,
}
