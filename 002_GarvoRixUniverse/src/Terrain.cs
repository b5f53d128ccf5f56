namespace GarvoRix.Universe;

/// <summary>
/// The far ridges' character — what the land on the horizon looks like.
/// </summary>
public enum Terrain
{
    /// <summary>
    /// One, sometimes two, main peaks hulking over the ground.
    /// </summary>
    Mountains,

    /// <summary>A wide rolling ridge running along the skyline, low against the sky.</summary>
    Plains,

    /// <summary>The ground falls away behind the scene like a bowl, and the ridges along the
    /// horizon stand out against that.</summary>
    Valley,

    /// <summary>The ground runs up to a shoreline and drops away to water past the scene, a
    /// cliff or steep bank running across it.</summary>
    Coast,

    /// <summary>Mesas — flat-topped slabs, wider than they are tall, with steep sides,
    /// between the ground and the sky.</summary>
    Mesas,
}
