namespace GarvoRix.Universe;

/// <summary>
/// The shape of the far ridges — the profile of everything behind the ground, lining the
/// horizon.
/// </summary>
public enum RidgeStyle
{
    /// <summary>The mixed range — a peak beside lowlands.</summary>
    Classic,

    /// <summary>Bristling high peaks marching close together.</summary>
    Alpine,

    /// <summary>Low rolling hills.</summary>
    Rolling,

    /// <summary>One great central peak over rolling foothills.</summary>
    LonePeak,

    /// <summary>Just far haze — the view opens over a broad plain.</summary>
    Open,
}
