/*
 * Precomputes the covered run of each silhouette row and answers how far a covered cell's shadow
 * reaches around its ground point. With a box, the whole reach goes upward and the deepest cap is
 * not applied. Without a box, the reach follows an elliptical profile split evenly up and down.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// How far a shadow falls up and down from its ground point. Each row's extent follows that
/// row's own covered run, foreshortened; a fixed depth box, when given, bounds it instead, and
/// an optional deepest reach caps it.
/// </summary>
public sealed class ShadowDepth
{
    private readonly double? _box;
    private readonly double _deepest;
    private readonly double[] _middle;
    private readonly double[] _half;

    public ShadowDepth(Silhouette shape, ShadowCast cast, int canvasHeight)
    {
        // A null fraction stays null through the multiplication, meaning no box; a null Deepest
        // means no cap.
        _box = cast.Depth * canvasHeight;
        _deepest = cast.Deepest * canvasHeight ?? double.MaxValue;
        _middle = new double[shape.Height];
        _half = new double[shape.Height];
        for (int r = 0; r < shape.Height; r++)
        {
            int first = -1, last = -1;
            for (int c = 0; c < shape.Width; c++)
            {
                if (shape.Covers(shape.Left + c, shape.Top + r))
                {
                    first = first < 0 ? c : first;
                    last = c;
                }
            }

            // Centre and half length are measured in cell edges: columns 2 to 7 give centre 5 and
            // half 3. A row with no covered cell gets -0.5 and 0.5, but ShadowCaster only asks
            // about covered cells.
            _middle[r] = (first + last + 1) / 2.0;
            _half[r] = (last - first + 1) / 2.0;
        }
    }

    /// <summary>How far a cell's shadow may lie up and down of its ground point.</summary>
    public (double Up, double Down) At(int c, int r)
    {
        double extent = _half[r] * 2 * Footprint.Foreshortening;
        if (_box is { } box)
        {
            return (Math.Min(box, extent), 0);
        }

        // Heading runs from about -1 to 1 across the run. With centre 5 and half 3, the full
        // extent is 2.1. Column 5 gives a heading of 0.17 and reaches 0.99 of that extent, while
        // column 2 gives -0.83 and 0.55.
        double heading = (c + 0.5 - _middle[r]) / Math.Max(_half[r], 0.5);
        double reach = Math.Min(extent, _deepest) * Math.Sqrt(Math.Max(0, 1 - heading * heading));
        return (reach / 2, reach / 2);
    }
}
