namespace GarvoRix.Universe.Themes;

/// <summary>
/// What a theme's near-foreground row is made of.
/// </summary>
public enum ForegroundKind
{
    /// <summary>No foreground.</summary>
    None,

    /// <summary>Up-thrust rock clusters.</summary>
    Rocks,

    /// <summary>Bushes, vines on stems, and topiaries.</summary>
    Plants,
}
