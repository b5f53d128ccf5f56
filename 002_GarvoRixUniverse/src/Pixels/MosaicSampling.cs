namespace GarvoRix.Universe.Pixels;

/// <summary>
/// How a mosaic tile takes its colour from the region it covers.
/// </summary>
public enum MosaicSampling
{
    /// <summary>
    /// The average of every pixel the tile covers — the calmer mosaic.
    /// </summary>
    Average,

    /// <summary>
    /// One pixel at the tile's middle — much noisier, for a coarser or more restless look.
    /// </summary>
    Centre,
}
