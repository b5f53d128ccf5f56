namespace GarvoRix.Universe.Detail;

/// <summary>
/// The flower kinds a meadow's scatter draws from.
/// </summary>
public enum Wildflower
{
    /// <summary>
    /// No flower at all — just the blade of grass.
    /// </summary>
    Grass,

    /// <summary>
    /// No blossom — a bare leafy stem.
    /// </summary>
    Blade,

    /// <summary>
    /// White petals around a yellow centre.
    /// </summary>
    Daisy,

    /// <summary>
    /// A stalk of small blue bells.
    /// </summary>
    Spike,

    /// <summary>
    /// Tiny clover.
    /// </summary>
    Clover,

    /// <summary>
    /// A buttercup — yellow petals around a darker centre.
    /// </summary>
    Buttercup,

    /// <summary>
    /// A dandelion-like downy seed head.
    /// </summary>
    SeedHead,
}
