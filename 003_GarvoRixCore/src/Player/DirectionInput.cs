/*
 * Keeps the held direction keys in press order, newest last, and reports the newest as the
 * heading. Press moves a key to the end, Release removes a key wherever it sits, and ReleaseAll
 * empties the list.
 */
namespace GarvoRix.Core.Player;

/// <summary>
/// The bolt's heading, resolved from however many keys are being held at once.
/// The rule is newest key wins: letting go of that one drops back to the key
/// still held, so the bolt never stops just because overlapping keys changed
/// hands. No fixed key-priority order exists.
/// </summary>
public sealed class DirectionInput
{
    // At most four keys exist, so this never grows past that.
    private readonly List<Direction> _held = new(4);

    /// <summary>
    /// Holding Up and then Right gives Right. Letting go of Right gives Up again.
    /// </summary>
    public Direction Current => _held.Count == 0 ? Direction.None : _held[^1];

    /// <summary>Re-pressing a held key refreshes it to newest rather than adding a duplicate.</summary>
    public void Press(Direction direction)
    {
        if (direction == Direction.None)
        {
            return;
        }

        // Removing the key first means it appears at most once. Remove does nothing when the key
        // was not held.
        _held.Remove(direction);
        _held.Add(direction);
    }

    public void Release(Direction direction)
    {
        // Releasing a key that is not held does nothing.
        _held.Remove(direction);
    }

    public void ReleaseAll()
    {
        _held.Clear();
    }
}
