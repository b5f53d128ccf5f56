namespace GarvoRix.Universe;

/// <summary>The seasonal colouring of a world.</summary>
public enum Season
{
    /// <summary>Lush green with brighter flowers, no snow.</summary>
    Summer,

    /// <summary>Fresh green, some buds.</summary>
    Spring,

    /// <summary>Full autumn — tan straw grass, red and amber flowers with leaves in between.</summary>
    Autumn,

    /// <summary>Snow over the ground, dry sparse flowers and seed heads.</summary>
    Winter,
}
