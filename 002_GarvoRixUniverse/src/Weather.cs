namespace GarvoRix.Universe;

/// <summary>
/// What's falling from the sky, for a day.
/// </summary>
public enum Weather
{
    /// <summary>A clear day.</summary>
    Clear,

    /// <summary>Mist drifting low over the ground.</summary>
    Mist,

    /// <summary>Rain slanting down, dark overhead.</summary>
    Rain,

    /// <summary>Snow, soft under a grey sky.</summary>
    Snow,

    /// <summary>A storm — thick cloud, veiled sun, rain and lightning.</summary>
    Storm,
}
