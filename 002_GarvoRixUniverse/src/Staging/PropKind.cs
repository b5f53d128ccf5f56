namespace GarvoRix.Universe.Staging;

/// <summary>
/// What a staged prop is — where it sits and how it's layered.
/// </summary>
public enum PropKind
{
    /// <summary>
    /// Drawn behind the scene — a monument, the field stones.
    /// </summary>
    Cover,

    /// <summary>
    /// On the ground, over the terrain, clear of everything else — a statue, a column, a well, a shrine.
    /// </summary>
    Standing,

    /// <summary>A larger structure on the ground — a flanking tower, a camp, a caravan.</summary>
    Structure,

    /// <summary>On or beside a pond — a lone tree, a jetty, a boat.</summary>
    Water,

    /// <summary>
    /// Over a stream or crossing it — a bridge, a ruin midstream.
    /// </summary>
    Crossing,

    /// <summary>On the path, drawn later than the ground it covers — a toppled pillar, a grave
    /// slab, a henge, a maze.</summary>
    Path,

    /// <summary>In the sky — a balloon, a cloud structure, a visitor, a nebula.</summary>
    Effect,
}
