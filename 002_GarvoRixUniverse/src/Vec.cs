/*
 * A point on the canvas in its own 0..1 coordinates.
 */
namespace GarvoRix.Universe;

/// <summary>
/// A point on the canvas: <see cref="U"/> across as a share of the width, <see cref="V"/> down
/// as a share of the height, both 0..1 from the top-left corner.
/// </summary>
public readonly record struct Vec(double U, double V);
