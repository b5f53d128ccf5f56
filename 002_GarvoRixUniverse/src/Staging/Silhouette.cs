/*
 * Records which pixels of a rectangle at an offset in the frame a prop covered, as one row-major
 * flag per pixel, and answers whether a frame pixel is covered.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// Which pixels a prop drew on, found as it paints.
///
/// No rectangle says what a prop's body is, so it is recorded instead, and its
/// silhouette is exact.
/// </summary>
public sealed class Silhouette
{
    private readonly bool[] _covered;

    public Silhouette(int left, int top, int width, int height, bool[] covered)
    {
        // The flag array must match the rectangle, because Covers indexes it row-major.
        ArgumentOutOfRangeException.ThrowIfNotEqual(covered.Length, width * height);
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        _covered = covered;
    }

    public int Left { get; }
    public int Top { get; }
    public int Width { get; }
    public int Height { get; }

    /// <summary>
    /// The bounds test runs first, so a point outside the rectangle is false and never indexes the
    /// array.
    /// </summary>
    public bool Covers(int x, int y)
        => x >= Left && x < Left + Width && y >= Top && y < Top + Height
            && _covered[((y - Top) * Width) + (x - Left)];
}
