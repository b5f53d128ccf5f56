namespace GarvoRix.Universe.Detail;

/// <summary>
/// Which part of an amphora to draw — whole, or its base and top apart.
/// </summary>
public enum AmphoraPiece
{
    /// <summary>
    /// The whole amphora.
    /// </summary>
    Whole,

    /// <summary>
    /// Just its base piece (belly, foot, bung, handles).
    /// </summary>
    Base,

    /// <summary>
    /// Just its top piece (the neck alone).
    /// </summary>
    Top,
}
