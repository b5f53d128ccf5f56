namespace GarvoRix.Universe.Themes;

/// <summary>
/// The medium a theme is drawn against.
/// </summary>
public enum ThemeSetting
{
    /// <summary>
    /// Drawn on land, under an open sky.
    /// </summary>
    Land,

    /// <summary>
    /// Drawn against air, up among the clouds.
    /// </summary>
    Sky,

    /// <summary>
    /// Drawn inside a cave — no sky above at all.
    /// </summary>
    Cavern,

    /// <summary>
    /// Drawn from under the sea.
    /// </summary>
    Underwater,
}
