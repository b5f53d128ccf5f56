namespace GarvoRix.Core.Presentation;

/// <summary>
/// A callout's size band: small for momentary feedback, medium for a result held briefly,
/// large for a decision the player is waiting on.
/// </summary>
public enum CalloutSize
{
    /// <summary>Momentary feedback and short confirmations.</summary>
    Small,

    /// <summary>A result callout held briefly.</summary>
    Medium,

    /// <summary>A decision the player is waiting on.</summary>
    Large,
}
