namespace GarvoRix.Universe.Detail;

/// <summary>Which rig a ship under sail carries.</summary>
public enum ShipRig
{
    /// <summary>
    /// One mast.
    /// </summary>
    Sloop,

    /// <summary>
    /// Two masts.
    /// </summary>
    Brig,

    /// <summary>
    /// Three masts.
    /// </summary>
    Galleon,
}
