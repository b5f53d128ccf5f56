/*
 * An integer cell coordinate, with a shifted copy and a readable text form.
 */
namespace GarvoRix.Core.Playfield;

public readonly record struct GridPosition(int X, int Y)
{
    public GridPosition Offset(int dx, int dy) => new(X + dx, Y + dy);

    public override string ToString() => $"({X}, {Y})";
}
