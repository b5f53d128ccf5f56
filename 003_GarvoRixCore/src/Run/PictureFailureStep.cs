namespace GarvoRix.Core.Run;

/// <summary>
/// What happens when an image file exists but paints nothing this round.
/// </summary>
public enum PictureFailureStep
{
    /// <summary>The replacement image painted instead — the round continues.</summary>
    PaintReplacement,

    /// <summary>The replacement could not paint either — the player sees "can't fix".</summary>
    GiveUp,
}
