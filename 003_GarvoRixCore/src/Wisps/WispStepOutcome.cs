namespace GarvoRix.Core.Wisps;

/// <summary>What one wisp's step against the player's line resolved to.</summary>
public enum WispStepOutcome
{
    /// <summary>Moved onto empty playfield; the old cell is now free.</summary>
    Moved,

    /// <summary>Blocked — stays put.</summary>
    Stayed,

    /// <summary>Moved onto a line cell — a life was lost.</summary>
    TouchedLine,
}
