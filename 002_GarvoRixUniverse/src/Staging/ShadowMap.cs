/*
 * Holds a rectangle of a cast shadow at an offset in the frame, as darkness and surface height per
 * pixel in two row-major arrays. DarknessAt reads it in frame coordinates and fades the darkness
 * where the receiving surface stands as high as the recorded height.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// One prop's shadow on the world: how dark each pixel is and how high the surface
/// under it is, measured in units of the canvas height.
///
/// The height is what lets a shadow meet the surface it is drawn over rather than
/// stopping on the floor. A darkness buffer alone cannot tell a wall from the
/// ground.
/// </summary>
public sealed class ShadowMap
{
    /// <summary>
    /// How many units of canvas height a shadow's only edge grows over.
    /// </summary>
    private const double HeightSoftness = 0.01;

    private readonly float[] _darkness;
    private readonly float[] _heights;

    public ShadowMap(int owner, int left, int top, int width, int height, float[] darkness, float[] heights)
    {
        // Both arrays must hold exactly width × height entries, because DarknessAt indexes them
        // with one row-major index.
        ArgumentOutOfRangeException.ThrowIfNotEqual(darkness.Length, width * height);
        ArgumentOutOfRangeException.ThrowIfNotEqual(heights.Length, width * height);
        Owner = owner;
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        _darkness = darkness;
        _heights = heights;
    }

    /// <summary>Which prop in the frame this is, so one does not darken itself.</summary>
    public int Owner { get; }
    public int Left { get; }
    public int Top { get; }
    public int Width { get; }
    public int Height { get; }

    /// <summary>The darkness at a pixel of the world, given the height of the surface
    /// under it. Zero outside the shadow; full darkness on the floor.
    /// </summary>
    public double DarknessAt(int x, int y, double height)
    {
        if (x < Left || x >= Left + Width || y < Top || y >= Top + Height)
        {
            return 0;
        }

        // Row-major index into the map's own rectangle; the bounds check above keeps it inside
        // both arrays.
        var index = (y - Top) * Width + (x - Left);
        var darkness = (double)_darkness[index];
        // A height of zero or less is the floor, so the stored darkness comes back whole. Above
        // the floor the darkness fades over HeightSoftness: a stored height of 0.05 at a surface
        // height of 0.045 gives (0.005 / 0.01) = 0.5 of the darkness, and any surface at or above
        // 0.05 gives none.
        return darkness <= 0 || height <= 0
            ? darkness
            : darkness * Math.Clamp((_heights[index] - height) / HeightSoftness, 0, 1);
    }
}
