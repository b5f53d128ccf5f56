/*
 * Wraps each prop's painting so that the canvas records which pixels the prop covers, and then
 * turns that silhouette into a ShadowMap through ShadowCaster. Apply runs only after every prop is
 * painted. It buckets the maps into ShadowTiles and, row by row in parallel, blends black into
 * every pixel by the strongest shadow that falls there and does not belong to the prop drawn at
 * that pixel. Owner numbers link the foot lines, the recorder's per-pixel owners and each map's
 * Owner.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// The shadows of a frame's props, collected while they are painted and put down
/// afterwards in one pass.
///
/// Collected rather than drawn as the props go, because a prop's shadow can fall
/// over an earlier prop, and a shadow drawn then would be hidden by what is painted
/// over it next. Settled here, after every prop has been drawn, a shadow falls over
/// whatever stands in the light's way.
///
/// One set for the whole frame, not one per prop: a shadow is darkness over what
/// is there, prop or not.
/// </summary>
public sealed class ShadowPass
{
    private readonly Canvas _canvas;
    private readonly Func<double, double, bool> _floor;
    private readonly ShadowLight _light;
    private readonly CoverageRecorder _recorder;
    /// <summary>
    /// The default entry at index 0 keeps owner 0 free to mean "no prop here", so the first real
    /// prop is owner 1 and _feet[owner] needs no offset.
    /// </summary>
    private readonly List<FootLine> _feet = [default];
    private readonly List<ShadowMap> _maps = [];

    public ShadowPass(Canvas canvas, UniverseScene scene, Func<double, double, bool>? floor = null)
    {
        _canvas = canvas;
        _floor = floor ?? new PerspectiveFloor(scene).IsSolid;
        _light = new ShadowLight(canvas, scene);
        _recorder = new CoverageRecorder(canvas.Width, canvas.Height);
    }

    /// <summary>Whether any prop shadow was cast this frame.</summary>
    public bool HasShadows => _maps.Count > 0;

    /// <summary>
    /// Paint a prop, recording its silhouette as it goes, and queue its shadow.
    /// <paramref name="foot"/> is the prop's hold on the floor, and it is used where
    /// the cast did not say.
    /// </summary>
    public void Paint(FootLine foot, ShadowCast? cast, Action paint)
    {
        // The owner is taken before the Add, so it is exactly the index of this prop's foot in
        // _feet.
        var owner = _feet.Count;
        _feet.Add(cast?.Foot ?? foot);

        // The silhouette is null when End returns nothing. Then no map is made, even if a cast was
        // given.
        var silhouette = Record(owner, paint);
        if (cast is not null && silhouette is not null)
        {
            var map = ShadowCaster.Cast(owner, silhouette, _feet[owner], cast, _light);
            if (map is not null)
            {
                _maps.Add(map);
            }
        }
    }

    /// <summary>Put down every queued shadow. Idempotent: the queue is cleared, so a
    /// second call finds nothing to paint.</summary>
    public void Apply()
    {
        if (_maps.Count == 0)
        {
            return;
        }

        var tiles = new ShadowTiles(_canvas.Width, _canvas.Height, _maps);
        var width = _canvas.Width;
        // Each row only reads the tiles and recorder and writes its own pixels, so the rows need
        // no locking.
        Parallel.For(0, _canvas.Height, PaintThreads.Options, y =>
        {
            for (var x = 0; x < width; x++)
            {
                var darkness = DarknessAt(tiles, x, y);
                if (darkness > 0)
                {
                    _canvas.BlendPixel(x, y, Rgb.Black, darkness);
                }
            }
        });
        // Clearing the maps is what makes a second Apply return early. The foot list and the
        // recorder are left as they are.
        _maps.Clear();
    }

    private Silhouette? Record(int owner, Action paint)
    {
        // The canvas's current recorder is saved and put back in finally, so an exception thrown
        // by paint still leaves the canvas with its own recorder.
        var previous = _canvas.Recorder;
        _recorder.Begin(owner);
        _canvas.Recorder = _recorder;
        try
        {
            paint();
        }
        finally
        {
            _canvas.Recorder = previous;
        }

        return _recorder.End();
    }

    private double DarknessAt(ShadowTiles tiles, int x, int y)
    {
        // The owner of the prop drawn at this pixel, or 0 where no prop covered it.
        var receiver = _recorder.OwnerAt((y * _canvas.Width) + x);
        var sampleX = x + 0.5;
        var sampleY = y + 0.5;
        double heightAboveFoot = 0;

        // Under a prop, the shadow is looked up on the floor below the pixel, along
        // the light's ray from the prop's foot.
        if (receiver != 0)
        {
            // The foot line is read at this pixel's column and scaled to pixels: with a height of
            // 400 and At giving 0.75, footY is 300, so the centre of row 250 is 49.5 pixels above
            // the foot.
            var footY = _feet[receiver].At(sampleX / _canvas.Width) * _canvas.Height;
            var length = footY - sampleY;
            // A pixel at or below its prop's foot is treated as if no prop stood there. It is then
            // sampled in place and held to the floor test like open ground.
            if (length <= 0)
            {
                receiver = 0;
            }
            else
            {
                // The sample point moves along the light's ray from the foot by the pixel's height
                // above it, and heightAboveFoot carries that height into the map's height test.
                var (offsetX, depth) = _light.Stretch(sampleX, footY);
                sampleX += offsetX * length;
                sampleY = footY + (depth * length);
                heightAboveFoot = _light.World(length, footY);
            }
        }

        var pixelX = (int)Math.Floor(sampleX);
        var pixelY = (int)Math.Floor(sampleY);
        double darkness = 0;
        var maps = tiles.At(pixelX, pixelY);
        for (var i = 0; i < maps.Count; i++)
        {
            // A prop is never darkened by its own shadow.
            if (maps[i].Owner != receiver)
            {
                // Overlapping shadows take the darker of the two instead of adding, so where they
                // cross the result is no darker than the strongest.
                darkness = Math.Max(darkness, maps[i].DarknessAt(pixelX, pixelY, heightAboveFoot));
            }
        }

        // Where no prop is drawn, a shadow only lands on solid floor.
        return darkness > 0 && receiver == 0 && !_floor((x + 0.5) / _canvas.Width, (y + 0.5) / _canvas.Height)
            ? 0
            : darkness;
    }
}
