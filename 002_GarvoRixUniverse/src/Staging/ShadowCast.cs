/*
 * Holds one prop's shadow settings as an immutable record, and Soft is a shared default instance.
 * ShadowDepth multiplies Depth and Deepest by the canvas height to get pixels.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// How one prop casts its shadow: its opacity, an optional ground line, an optional fixed depth
/// box and an optional deepest reach, both as fractions of the canvas height.
/// </summary>
public sealed record ShadowCast(double Alpha = ShadowCast.DefaultAlpha, FootLine? Foot = null, double? Depth = null, double? Deepest = null)
{
    public const double DefaultAlpha = 0.26;

    /// <summary>An ordinary prop's shadow: default opacity, no ground line and no depth box.</summary>
    public static ShadowCast Soft { get; } = new();
}
