/*
 * Splits the frame into 32-pixel squares and lists under each square every shadow map whose
 * rectangle touches it. The shadow pass can then ask At for a pixel and get only those maps.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// The frame's shadows bucketed by where they fall, so that finding the one at a
/// pixel means looking at the shadows over that pixel and no others.
///
/// Built once per frame and only read in the pass, which is done in parallel.
/// Without it every pixel reads every shadow.
/// </summary>
public sealed class ShadowTiles
{
    private const int Size = 32;

    /// <summary>
    /// One shared empty list is returned for empty tiles and off-frame pixels, so lookups never
    /// allocate.
    /// </summary>
    private static readonly List<ShadowMap> None = [];

    private readonly List<ShadowMap>?[] _tiles;
    private readonly int _columns;
    private readonly int _rows;

    public ShadowTiles(int width, int height, IEnumerable<ShadowMap> maps)
    {
        // Rounds up so a partial last tile still exists: a width of 100 gives 4 columns.
        _columns = (width + Size - 1) / Size;
        _rows = (height + Size - 1) / Size;
        _tiles = new List<ShadowMap>?[_columns * _rows];
        foreach (var map in maps)
        {
            // The map's last pixel is clamped to the last tile, and its first one to tile 0 below,
            // so a map that reaches past the frame is filed only in tiles that exist.
            var right = Math.Min(_columns - 1, (map.Left + map.Width - 1) / Size);
            var bottom = Math.Min(_rows - 1, (map.Top + map.Height - 1) / Size);
            for (var row = Math.Max(0, map.Top / Size); row <= bottom; row++)
            {
                for (var column = Math.Max(0, map.Left / Size); column <= right; column++)
                {
                    (_tiles[(row * _columns) + column] ??= []).Add(map);
                }
            }
        }
    }

    /// <summary>The shadows over a pixel; nothing off the frame.</summary>
    public IReadOnlyList<ShadowMap> At(int x, int y)
        => x < 0 || y < 0 || x >= _columns * Size || y >= _rows * Size
            ? None
            : _tiles[((y / Size) * _columns) + (x / Size)] ?? None;
}
