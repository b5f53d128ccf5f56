/*
 * Records which canvas cells the current shape covers, and its owner, one index at a time. A
 * running bounding box lets End cut the silhouette from that box alone instead of the whole
 * canvas. Calls go Begin, any number of Cover, then End. End resets the owner to 0, so each new
 * shape needs its own Begin.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// Collects the cells a shape occupied as it is composed - cheaply, one canvas index at a time -
/// so deriving a silhouette never rescans a whole image. Each covered index also remembers the
/// owner that covered it last.
/// </summary>
public sealed class CoverageRecorder
{
    private readonly int _width;
    /// <summary>
    /// Owners are not cleared by End, so each index keeps the last shape that covered it.
    /// </summary>
    private readonly int[] _owners;
    private readonly bool[] _covered;

    private int _owner;
    private int _left;
    private int _top;
    private int _right;
    private int _bottom;

    public CoverageRecorder(int width, int height)
    {
        _width = width;
        _owners = new int[width * height];
        _covered = new bool[width * height];
        Begin(0);
    }

    /// <summary>The owner that last covered a canvas index.</summary>
    public int OwnerAt(int i) => _owners[i];

    public void Begin(int owner)
    {
        _owner = owner;
        // These are empty-box markers: the first Cover replaces all four values, and End reads
        // _right < 0 as nothing covered.
        _left = int.MaxValue;
        _top = int.MaxValue;
        _right = -1;
        _bottom = -1;
    }

    /// <summary>Record a canvas index as covered by this shape.</summary>
    public void Cover(int i)
    {
        _owners[i] = _owner;
        _covered[i] = true;

        // Example: with width 100, index 250 is x 50, y 2.
        int x = i % _width;
        int y = i / _width;
        _left = int.Min(_left, x);
        _right = int.Max(_right, x);
        _top = int.Min(_top, y);
        _bottom = int.Max(_bottom, y);
    }

    /// <summary>Finish the shape, returning its silhouette and clearing its covered cells.</summary>
    public Silhouette? End()
    {
        if (_right < 0)
        {
            return null;
        }

        int width = _right - _left + 1;
        int height = _bottom - _top + 1;
        bool[] mask = new bool[width * height];

        for (int r = 0; r < height; r++)
        {
            int source = (_top + r) * _width + _left;
            for (int c = 0; c < width; c++)
            {
                mask[r * width + c] = _covered[source + c];
                _covered[source + c] = false;
            }
        }

        var silhouette = new Silhouette(_left, _top, width, height, mask);
        Begin(0);
        return silhouette;
    }
}
