/*
 * Gives continuous playfield coordinates for smooth motion and drawing between the centres of
 * whole GridPosition cells.
 */
namespace GarvoRix.Core.Playfield;

/// <summary>
/// A position on the playfield, measured in cell widths rather than snapped to a cell. Whole
/// numbers are the middles of cells; anything in between lies between them.
/// </summary>
public readonly record struct CellPoint(double X, double Y)
{
    // The middle of a cell.
    public static CellPoint At(GridPosition cell)
    {
        return new CellPoint(cell.X, cell.Y);
    }

    // The point a fraction of the way from one cell's middle to another's, the fraction clamped
    // to 0..1.
    public static CellPoint Between(GridPosition from, GridPosition to, double t)
    {
        // Clamping keeps the point on the segment. From (2,3) to (4,3), t = 0.25 gives (2.5,3) and
        // t = 1.7 gives (4,3).
        double u = Math.Clamp(t, 0.0, 1.0);
        return new CellPoint(from.X + (to.X - from.X) * u, from.Y + (to.Y - from.Y) * u);
    }
}
