/*
 * Defines the player's step directions, the same four directions as combinable join flags, and the
 * outcomes a single step can have.
 */
namespace GarvoRix.Core.Player;

/// <summary>
/// The four directions the player can step in, plus <see cref="None"/> for a facing
/// with no step yet taken (the opening moment of a line).
/// </summary>
public enum Direction
{
    None,
    Up,
    Down,
    Left,
    Right,
}

/// <summary>
/// Directions as bit flags, so several can be combined.
/// </summary>
[Flags]
public enum LineJoin
{
    /// <summary>
    /// Each direction holds its own bit, so joins combine: Left | Up is 10.
    /// </summary>
    None  = 0,
    Right = 1,
    Left  = 2,
    Down  = 4,
    Up    = 8,
}

/// <summary>What one step of the player's movement produced.</summary>
public enum StepOutcome
{
    Blocked,
    Moved,
    LineExtended,
    LineClosed,
    HitOwnLine,
}
