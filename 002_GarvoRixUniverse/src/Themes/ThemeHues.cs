namespace GarvoRix.Universe.Themes;

/// <summary>
/// A theme's hues for sky, ground, stone, foliage and accent. Values are HUE 0-1.
/// </summary>
/// <param name="StoneSaturation">Saturation of the stone colour.</param>
public sealed record ThemeHues(double Sky, double Ground, double Stone, double Foliage, double Accent,
    double StoneSaturation = 0.18);
