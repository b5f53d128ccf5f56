/*
 * Turns a canvas position into a shade delta for patterns that callers add to a base tone. Bricks
 * and Tiles measure rows in v and widths in u divided by aspect, so blocks keep their pixel
 * proportions on any canvas. Bricks shades each block through Hash, so the same block always gets
 * the same shade.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Procedural surface textures (stonework, tiles, grain), each returning a shade delta.
/// </summary>
public static class Texture
{
    /// <summary>
    /// Running-bond stonework in pixel space, so the mortar keeps a constant
    /// <paramref name="brickHeight"/>. Returns a shade delta: -0.6 in the mortar.
    /// </summary>
    public static double Bricks(double u, double v, double aspect, double brickHeight)
    {
        double rowPos = v / brickHeight;
        int row = (int)Math.Floor(rowPos);
        double brickWidth = brickHeight * 2.0 / aspect;          // bricks twice as wide as tall, pixel space
        // Odd rows shift by half a brick for running bond; negative odd rows give -1 from %, which
        // still takes the offset, so the alternation holds below zero.
        double colPos = u / brickWidth + (row % 2 == 0 ? 0 : 0.5);
        int col = (int)Math.Floor(colPos);
        double inRow = rowPos - row, inCol = colPos - col;
        // Mortar is the first 12% of each row and the first 6% of each brick's width.
        if (inRow < 0.12 || inCol < 0.06) return -0.6;           // mortar joint
        return (Hash(col, row) - 0.5) * 0.3;                     // per-brick pigment spread
    }

    /// <summary>Staggered tiles with grout and a pillow bevel.</summary>
    public static double Tiles(double u, double v, double aspect, double rowHeight)
    {
        double rowPos = v / rowHeight;
        int row = (int)Math.Floor(rowPos);
        double colPos = u / (rowHeight * 1.4 / aspect) + (row % 2 == 0 ? 0 : 0.5);
        double inRow = rowPos - row, inCol = colPos - Math.Floor(colPos);
        if (inCol < 0.08) return -0.5;                           // grout
        // The bevel goes from 0.1 at inRow 0 to -0.35 as inRow nears 1, e.g. -0.0125 halfway.
        return 0.1 - inRow * inRow * 0.45;                       // pillow bevel
    }

    /// <summary>Wood or foliage grain: flattened noise, non-repeating.</summary>
    public static double Grain(ValueNoise noise, double u, double v, double aspect)
        => (noise.Fbm(u * aspect * 160.0, v * 14.0, 2) - 0.5) * 0.5;

    /// <summary>Deterministic per-cell pigment in 0..1 (no frame-to-frame shimmer).</summary>
    public static double Hash(int x, int y)
    {
        int h = x * 668265261 ^ y * 374761393 ^ unchecked((int)0x9E3779B9);
        h = (h ^ (h >>> 15)) * unchecked((int)0x2C1B3C6D);
        // The low 16 bits are scaled to 0..1 inclusive.
        return ((h ^ (h >>> 12)) & 0xFFFF) / 65535.0;
    }
}
