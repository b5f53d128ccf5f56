/*
 * Describes a prop's rectangle on the floor, with edges derived from the centre, half width and
 * back and front reach. It can test two rectangles for overlap or list probe points across one.
 * For Round, half width 10 and aspect 1 give a back reach of 10 * 1 * 2 * 0.35 = 7.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// A prop's standing footprint on the floor: a centre column, the horizontal its feet stand on,
/// its half width, and how far that shape runs back toward the horizon and forward from the base.
/// </summary>
public readonly record struct Footprint(double U, double BaseV, double HalfWidth, double Back, double Front = 0)
{
    /// <summary>How much depth along the floor is shortened relative to width.</summary>
    public const double Foreshortening = 0.35;

    public double Left => U - HalfWidth;
    public double Right => U + HalfWidth;
    public double Top => BaseV - Back;
    public double Bottom => BaseV + Front;

    /// <summary>A footprint whose depth follows its width, its aspect and the foreshortening.</summary>
    public static Footprint Round(double u, double baseV, double halfWidth, double aspect) =>
        new(u, baseV, halfWidth, halfWidth * aspect * 2 * Foreshortening);

    public static Footprint Point(double u, double baseV) => new(u, baseV, 0, 0);

    /// <summary>
    /// The comparisons are strict, so footprints that only share an edge do not overlap. A
    /// zero-size Point counts only when it lies strictly inside the other footprint.
    /// </summary>
    public bool Overlaps(Footprint other) =>
        Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;

    /// <summary>The points worth probing: left, centre and right at the base, midway, top and bottom.</summary>
    public IEnumerable<(double cu, double cv)> Samples()
    {
        // When Front is 0, Bottom equals BaseV, so the last three probes repeat the base row.
        double[] heights = [BaseV, (Top + BaseV) / 2, Top, Bottom];
        foreach (double v in heights)
        {
            foreach (double u in (double[])[Left, U, Right])
            {
                yield return (u, v);
            }
        }
    }
}
