namespace GarvoRix.Universe;

/// <summary>
/// How a world's sky body is drawn — a plain disc, or one of the rarer skies where the body
/// is part of the world.
/// </summary>
public enum SkyStyle
{
    /// <summary>
    /// The plain flat disc and haze.
    /// </summary>
    Disc,

    /// <summary>A vast solid disc filling the horizon, with dark land silhouetted against it — an
    /// alien world hanging there.</summary>
    Giant,

    /// <summary>A planet hanging in the sky instead of the usual disc.</summary>
    Planet,

    /// <summary>A large soft nebula cloud across the sky.</summary>
    Nebula,
}
