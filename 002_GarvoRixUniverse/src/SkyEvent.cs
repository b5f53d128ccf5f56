namespace GarvoRix.Universe;

/// <summary>
/// An event painted into the world's own sky.
/// </summary>
public enum SkyEvent
{
    /// <summary>
    /// Nothing extra overhead.
    /// </summary>
    None,

    /// <summary>
    /// Streaks of light crossing the dark sky.
    /// </summary>
    ShootingStars,

    /// <summary>Curtains of cool green light high in the dark sky.</summary>
    Aurora,

    /// <summary>A comet across an otherwise-clear sky.</summary>
    Comet,

    /// <summary>A rainbow over a rainy day.</summary>
    Rainbow,

    /// <summary>A flock of birds crossing the sky.</summary>
    Birds,

    /// <summary>
    /// A great wyrm wheeling low in a stormy sky.
    /// </summary>
    Dragon,
}
