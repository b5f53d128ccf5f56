namespace GarvoRix.Core.Playfield;

/// <summary>
/// What a single grid cell currently holds: unrevealed playfield, the player's own line,
/// or a revealed area.
/// </summary>
public enum CellState : byte
{
    /// <summary>Unrevealed — where the wisps float and the player can still claim ground.</summary>
    Empty = 0,

    /// <summary>Behind the line: passed over, or securely contained inside a reveal.</summary>
    Revealed = 1,

    /// <summary>Part of an active player line currently being drawn.</summary>
    Line = 2,
}
