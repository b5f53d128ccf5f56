namespace GarvoRix.Core.Tutorial;

/// <summary>
/// Which tutorial cue fires; the game shell maps each to its text and sound.
/// </summary>
public enum TutorialHint
{
    /// <summary>The line stepped onto empty ground for the first time.</summary>
    LineStarted,

    /// <summary>The first area was revealed.</summary>
    FirstReveal,

    /// <summary>A wisp came near the line.</summary>
    WispNearLine,

    /// <summary>A spell appeared in the universe.</summary>
    SpellAppeared,

    /// <summary>A life was lost to the wisps.</summary>
    LifeLost,

    /// <summary>The line crossed itself.</summary>
    OwnLineCrossed,

    /// <summary>The revealed share is close to the target.</summary>
    NearTarget,
}
