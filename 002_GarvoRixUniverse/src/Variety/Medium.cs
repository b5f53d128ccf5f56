namespace GarvoRix.Universe.Variety;

/// <summary>
/// Where a day's scene takes place.
/// </summary>
public enum Medium
{
    /// <summary>Land, under an open sky.</summary>
    Land,

    /// <summary>Sky — no ground kind at all.</summary>
    Sky,

    /// <summary>Cavern — stone all the way up.</summary>
    Cavern,

    /// <summary>Underwater — water up through most of the height; no horizon.</summary>
    Underwater,
}
