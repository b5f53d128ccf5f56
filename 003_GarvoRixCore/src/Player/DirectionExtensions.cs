/*
 * Maps a Direction to a one-cell step that GridPosition.Offset can take. None means no movement.
 */
namespace GarvoRix.Core.Player;

public static class DirectionExtensions
{
    /// <summary>
    /// Up is a step of −1 in y, so smaller y lies higher on the field.
    /// </summary>
    public static (int Dx, int Dy) ToOffset(this Direction direction)
    {
        return direction switch
        {
            Direction.None => (0, 0),
            Direction.Up => (0, -1),
            Direction.Down => (0, 1),
            Direction.Left => (-1, 0),
            Direction.Right => (1, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, "Unknown direction."),
        };
    }
}
