/*
 * The software raster surface every layer paints on, addressed in 0..1 coordinates: u across the
 * width and v down the height, with pixel centres at (x + 0.5) / Width. Lengths given to circles,
 * glows and lines are in height units, so shapes stay round whatever the aspect. A shape blends
 * its colour into each pixel by its alpha times its per-pixel alpha times how much of the pixel
 * its edge covers, so edges are smooth and lines thinner than a pixel still show; each shape only
 * visits the pixels of its own bounding box. Pixels a shape covers at least half are marked in
 * every open mask and in the recorder, except while OnFloor paints. Shade runs a function over
 * every pixel, row by row in parallel into a second buffer, so every pixel reads the canvas as it
 * was before the pass and the result does not depend on the threads. Blur softens the finished
 * picture and ToRgb8 encodes it.
 */
using GarvoRix.Universe.Pixels;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe;

/// <summary>
/// A picture being painted: a grid of unclamped colours with shape fills, lines, glows and
/// whole-canvas passes over it, in coordinates that run 0..1 across and down.
/// </summary>
public sealed class Canvas
{
    /// <summary>
    /// The share of a pixel a shape must cover before the pixel counts as drawn by it, so faint
    /// anti-aliased rims and thin veils neither carry snow caps nor cast shadows.
    /// </summary>
    private const double MarkFrom = 0.5;

    private readonly List<bool[]> _masks = [];
    private Rgb[] _pixels;
    /// <summary>The second buffer Shade writes into; it swaps with the pixels after each pass.</summary>
    private Rgb[]? _spare;
    /// <summary>Scratch for the polygon coverage, kept between fills so it is not reallocated.</summary>
    private double[] _cover = [];
    private bool _onFloor;

    /// <summary>A black canvas of the given size in pixels.</summary>
    public Canvas(int width, int height)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(height, 1);
        Width = width;
        Height = height;
        _pixels = new Rgb[width * height];
    }

    /// <summary>The width in pixels.</summary>
    public int Width { get; }

    /// <summary>The height in pixels.</summary>
    public int Height { get; }

    /// <summary>Width over height: a horizontal length in height units divided by it gives u.</summary>
    public double Aspect => (double)Width / Height;

    /// <summary>While set, every pixel a shape covers is reported to it by its index.</summary>
    public CoverageRecorder? Recorder { get; set; }

    /// <summary>The stored colour of a pixel, unclamped.</summary>
    public Rgb Get(int x, int y) => _pixels[(y * Width) + x];

    /// <summary>
    /// Moves one pixel a share <paramref name="alpha"/> of the way to a colour. It marks no mask
    /// and no recorder, so rows may call it in parallel.
    /// </summary>
    public void BlendPixel(int x, int y, Rgb colour, double alpha)
    {
        var i = (y * Width) + x;
        _pixels[i] = _pixels[i].Lerp(colour, alpha);
    }

    /// <summary>Fills the rectangle between two corners with one colour.</summary>
    public void FillRect(double u0, double v0, double u1, double v1, Rgb colour, double alpha = 1) =>
        Rect(u0, v0, u1, v1, Solid(colour), alpha);

    /// <summary>Fills a rectangle with a colour per pixel centre; null leaves the pixel as it is.</summary>
    public void FillRect(double u0, double v0, double u1, double v1, Func<double, double, Rgb?> shader, double alpha = 1) =>
        Rect(u0, v0, u1, v1, Opaque(shader), alpha);

    /// <summary>Fills a rectangle with a colour and an alpha per pixel centre.</summary>
    public void FillRect(double u0, double v0, double u1, double v1, Func<double, double, (Rgb? Colour, double Alpha)> shader, double alpha = 1) =>
        Rect(u0, v0, u1, v1, shader, alpha);

    /// <summary>Fills a polygon with one colour.</summary>
    public void FillPolygon(IReadOnlyList<Vec> points, Rgb colour, double alpha = 1) =>
        Polygon(points, Solid(colour), alpha);

    /// <summary>Fills a polygon with a colour per pixel centre; null leaves the pixel as it is.</summary>
    public void FillPolygon(IReadOnlyList<Vec> points, Func<double, double, Rgb?> shader, double alpha = 1) =>
        Polygon(points, Opaque(shader), alpha);

    /// <summary>Fills a polygon with a colour and an alpha per pixel centre.</summary>
    public void FillPolygon(IReadOnlyList<Vec> points, Func<double, double, (Rgb? Colour, double Alpha)> shader, double alpha = 1) =>
        Polygon(points, shader, alpha);

    /// <summary>
    /// Fills a circle whose radius is in height units. Softness 0 gives a crisp edge; above it the
    /// disc fades out over that share of the radius, so 1 fades all the way from the centre.
    /// </summary>
    public void FillCircle(Vec centre, double radius, Rgb colour, double alpha = 1, double softness = 0) =>
        Ellipse(centre, radius / Aspect, radius, softness, Solid(colour), alpha);

    /// <summary>Fills a circle with a colour per pixel centre; null leaves the pixel as it is.</summary>
    public void FillCircle(Vec centre, double radius, Func<double, double, Rgb?> shader, double alpha = 1) =>
        Ellipse(centre, radius / Aspect, radius, 0, Opaque(shader), alpha);

    /// <summary>Fills an ellipse whose radii are in u and in v; softness works as for a circle.</summary>
    public void FillEllipse(Vec centre, double radiusU, double radiusV, Rgb colour, double alpha = 1, double softness = 0) =>
        Ellipse(centre, radiusU, radiusV, softness, Solid(colour), alpha);

    /// <summary>A straight stroke with round ends; the width is the whole stroke, in height units.</summary>
    public void DrawLine(Vec from, Vec to, double width, Rgb colour, double alpha = 1)
    {
        double x0 = from.U * Width, y0 = from.V * Height, x1 = to.U * Width, y1 = to.V * Height;
        var half = width * Height / 2;
        double dx = x1 - x0, dy = y1 - y0;
        var length2 = (dx * dx) + (dy * dy);
        var shader = Solid(colour);
        var reach = half + 1;
        var (left, right) = Span(Math.Min(x0, x1) - reach, Math.Max(x0, x1) + reach, Width);
        var (top, bottom) = Span(Math.Min(y0, y1) - reach, Math.Max(y0, y1) + reach, Height);
        for (var y = top; y < bottom; y++)
        {
            for (var x = left; x < right; x++)
            {
                double px = x + 0.5, py = y + 0.5;
                var t = length2 > 0 ? Math.Clamp((((px - x0) * dx) + ((py - y0) * dy)) / length2, 0, 1) : 0;
                var distance = Math.Sqrt(Math.Pow(px - (x0 + (t * dx)), 2) + Math.Pow(py - (y0 + (t * dy)), 2));
                // The share of a one-pixel span across the stroke that the stroke covers: a
                // 0.7-pixel line over a pixel centre covers 0.7 of it.
                var cover = Math.Min(distance + 0.5, half) - Math.Max(distance - 0.5, -half);
                Put(x, y, cover * alpha, shader);
            }
        }
    }

    /// <summary>
    /// Adds light: <paramref name="colour"/> times <paramref name="strength"/> at the centre,
    /// falling smoothly to nothing at the radius, in height units. Being added, it may push a
    /// pixel past the sky's brightness.
    /// </summary>
    public void AddGlow(Vec centre, double radius, Rgb colour, double strength)
    {
        var (left, right) = Span(((centre.U - (radius / Aspect)) * Width) - 1, ((centre.U + (radius / Aspect)) * Width) + 1, Width);
        var (top, bottom) = Span(((centre.V - radius) * Height) - 1, ((centre.V + radius) * Height) + 1, Height);
        for (var y = top; y < bottom; y++)
        {
            var dv = ((y + 0.5) / Height) - centre.V;
            for (var x = left; x < right; x++)
            {
                var du = (((x + 0.5) / Width) - centre.U) * Aspect;
                var t = ((du * du) + (dv * dv)) / (radius * radius);
                if (t < 1)
                {
                    var i = (y * Width) + x;
                    var k = strength * (1 - t) * (1 - t);
                    var p = _pixels[i];
                    _pixels[i] = new Rgb((float)(p.R + (colour.R * k)), (float)(p.G + (colour.G * k)), (float)(p.B + (colour.B * k)));
                }
            }
        }
    }

    /// <summary>
    /// Runs a function over every pixel centre with the pixel's colour; what it returns replaces
    /// the pixel, and null leaves it. It marks no mask and no recorder, being no shape.
    /// </summary>
    public void Shade(Func<double, double, Rgb, Rgb?> shader)
    {
        var source = _pixels;
        var target = _spare ?? new Rgb[source.Length];
        var width = Width;
        var height = Height;
        // Each row writes only its own pixels of the other buffer and reads the untouched one, so
        // the rows need no locking and the order they run in cannot change a pixel.
        Parallel.For(0, height, PaintThreads.Options, y =>
        {
            var v = (y + 0.5) / height;
            for (var x = 0; x < width; x++)
            {
                var i = (y * width) + x;
                target[i] = shader((x + 0.5) / width, v, source[i]) ?? source[i];
            }
        });
        _pixels = target;
        _spare = source;
    }

    /// <summary>
    /// Paints on the floor under a prop, such as its contact shadow: what it paints marks no mask
    /// and no recorder, so it is neither capped with snow, nor reflected, nor part of the prop's
    /// silhouette.
    /// </summary>
    public void OnFloor(Action paint)
    {
        var outer = _onFloor;
        _onFloor = true;
        try
        {
            paint();
        }
        finally
        {
            _onFloor = outer;
        }
    }

    /// <summary>Opens a mask that records the pixels shapes cover until <see cref="EndMask"/>.</summary>
    public void BeginMask() => _masks.Add(new bool[_pixels.Length]);

    /// <summary>
    /// Closes the latest open mask and returns it, one flag a pixel, row-major. A mask opened
    /// inside another also marks the outer one.
    /// </summary>
    public bool[] EndMask()
    {
        var mask = _masks[^1];
        _masks.RemoveAt(_masks.Count - 1);
        return mask;
    }

    /// <summary>
    /// A Gaussian blur over the whole canvas; sigma is in height units like every other length.
    /// The edges are padded with their own colours, so the border does not darken.
    /// </summary>
    public void Blur(double sigma)
    {
        var pixelSigma = sigma * Height;
        var pad = (int)Math.Ceiling(pixelSigma * 3);
        int width = Width + (2 * pad), height = Height + (2 * pad);
        var channels = new float[3][];
        for (var c = 0; c < 3; c++)
        {
            var grid = new float[width * height];
            for (var y = 0; y < height; y++)
            {
                var row = Math.Clamp(y - pad, 0, Height - 1) * Width;
                for (var x = 0; x < width; x++)
                {
                    var p = _pixels[row + Math.Clamp(x - pad, 0, Width - 1)];
                    grid[(y * width) + x] = c == 0 ? p.R : c == 1 ? p.G : p.B;
                }
            }

            ShadowFilters.Blur(grid, width, pixelSigma);
            channels[c] = grid;
        }

        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                var j = ((y + pad) * width) + x + pad;
                _pixels[(y * Width) + x] = new Rgb(channels[0][j], channels[1][j], channels[2][j]);
            }
        }
    }

    /// <summary>The picture as 8-bit RGB bytes, row-major from the top-left, rounded and clamped.</summary>
    public byte[] ToRgb8() => new PixelImage(Width, Height, _pixels).ToRgb8();

    private static Func<double, double, (Rgb? Colour, double Alpha)> Solid(Rgb colour) => (_, _) => (colour, 1);

    private static Func<double, double, (Rgb? Colour, double Alpha)> Opaque(Func<double, double, Rgb?> shader) =>
        (u, v) => (shader(u, v), 1);

    /// <summary>The pixel range a span of pixel coordinates touches, held to the canvas.</summary>
    private static (int Low, int High) Span(double low, double high, int size) =>
        ((int)Math.Clamp(Math.Floor(low), 0, size), (int)Math.Clamp(Math.Ceiling(high), 0, size));

    private void Rect(double u0, double v0, double u1, double v1, Func<double, double, (Rgb? Colour, double Alpha)> shader, double alpha)
    {
        double x0 = Math.Min(u0, u1) * Width, x1 = Math.Max(u0, u1) * Width;
        double y0 = Math.Min(v0, v1) * Height, y1 = Math.Max(v0, v1) * Height;
        var (left, right) = Span(x0, x1, Width);
        var (top, bottom) = Span(y0, y1, Height);
        for (var y = top; y < bottom; y++)
        {
            var coverY = Math.Min(y1, y + 1) - Math.Max(y0, y);
            for (var x = left; x < right; x++)
            {
                Put(x, y, (Math.Min(x1, x + 1) - Math.Max(x0, x)) * coverY * alpha, shader);
            }
        }
    }

    private void Ellipse(Vec centre, double radiusU, double radiusV, double softness, Func<double, double, (Rgb? Colour, double Alpha)> shader, double alpha)
    {
        // Radii in pixels; the box reaches half a pixel past the rim, where the edge ramp ends.
        double rx = radiusU * Width, ry = radiusV * Height;
        double cx = centre.U * Width, cy = centre.V * Height;
        var (left, right) = Span(cx - rx - 0.5, cx + rx + 0.5, Width);
        var (top, bottom) = Span(cy - ry - 0.5, cy + ry + 0.5, Height);
        for (var y = top; y < bottom; y++)
        {
            var ny = (y + 0.5 - cy) / ry;
            for (var x = left; x < right; x++)
            {
                var nx = (x + 0.5 - cx) / rx;
                var d = Math.Sqrt((nx * nx) + (ny * ny));
                // The distance to the rim in pixels is (1 - d) over the slope of d, which makes a
                // one-pixel ramp: 0.5 exactly on the rim, 1 inside and 0 outside.
                var slope = Math.Sqrt(Math.Pow(nx / rx, 2) + Math.Pow(ny / ry, 2)) / d;
                var cover = d < 1e-12 ? 1 : Math.Clamp(0.5 + ((1 - d) / slope), 0, 1);
                if (softness > 0)
                {
                    var fade = Math.Clamp((1 - d) / softness, 0, 1);
                    cover *= fade * fade * (3 - (2 * fade));
                }

                Put(x, y, cover * alpha, shader);
            }
        }
    }

    /// <summary>
    /// Fills a polygon by exact area coverage: each edge adds its signed area to the cells it
    /// crosses, and a running sum along each row gives how much of every pixel lies inside. Where
    /// the outline crosses itself the coverage is capped at 1, so overlaps are filled once.
    /// </summary>
    private void Polygon(IReadOnlyList<Vec> points, Func<double, double, (Rgb? Colour, double Alpha)> shader, double alpha)
    {
        var ring = new List<(double X, double Y)>(points.Count);
        foreach (var point in points)
        {
            ring.Add((point.U * Width, point.V * Height));
        }

        // Clipping to the canvas keeps the coverage grid inside it however far a polygon reaches.
        ring = Clip(Clip(Clip(Clip(ring, 0, true, false), Width, false, false), 0, true, true), Height, false, true);
        if (ring.Count < 3)
        {
            return;
        }

        double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
        for (var i = 0; i < ring.Count; i++)
        {
            var (px, py) = (Math.Clamp(ring[i].X, 0, Width), Math.Clamp(ring[i].Y, 0, Height));
            ring[i] = (px, py);
            (minX, maxX, minY, maxY) = (Math.Min(minX, px), Math.Max(maxX, px), Math.Min(minY, py), Math.Max(maxY, py));
        }

        var (left, right) = Span(minX, maxX, Width);
        var (top, bottom) = Span(minY, maxY, Height);
        var stride = right - left + 2;
        var rows = bottom - top;
        if (rows <= 0 || right <= left)
        {
            return;
        }

        if (_cover.Length < stride * rows)
        {
            _cover = new double[stride * rows];
        }

        Array.Clear(_cover, 0, stride * rows);
        for (var i = 0; i < ring.Count; i++)
        {
            var (a, b) = (ring[i], ring[(i + 1) % ring.Count]);
            Edge(_cover, stride, right - left, a.X - left, a.Y - top, b.X - left, b.Y - top);
        }

        for (var r = 0; r < rows; r++)
        {
            double sum = 0;
            for (var c = 0; c < right - left; c++)
            {
                sum += _cover[(r * stride) + c];
                // Rounding leaves crumbs of coverage right of the outline; they are skipped.
                var cover = Math.Min(1, Math.Abs(sum));
                if (cover > 1e-6)
                {
                    Put(left + c, top + r, cover * alpha, shader);
                }
            }
        }
    }

    /// <summary>Keeps the part of a closed outline on one side of a vertical or horizontal line.</summary>
    private static List<(double X, double Y)> Clip(List<(double X, double Y)> ring, double bound, bool keepAbove, bool vertical)
    {
        var kept = new List<(double X, double Y)>(ring.Count + 4);
        for (var i = 0; i < ring.Count; i++)
        {
            var (a, b) = (ring[i], ring[(i + 1) % ring.Count]);
            double sa = vertical ? a.Y : a.X, sb = vertical ? b.Y : b.X;
            bool inA = keepAbove ? sa >= bound : sa <= bound, inB = keepAbove ? sb >= bound : sb <= bound;
            if (inA)
            {
                kept.Add(a);
            }

            if (inA != inB)
            {
                var t = (bound - sa) / (sb - sa);
                kept.Add(vertical ? (a.X + ((b.X - a.X) * t), bound) : (bound, a.Y + ((b.Y - a.Y) * t)));
            }
        }

        return kept;
    }

    /// <summary>
    /// Adds one edge's signed area to the coverage grid, row by row: the cells the edge passes
    /// through take their share of the row's height, split by where the edge crosses them.
    /// </summary>
    private static void Edge(double[] cover, int stride, int width, double x0, double y0, double x1, double y1)
    {
        if (y0 == y1)
        {
            return;
        }

        double direction = 1;
        if (y0 > y1)
        {
            (x0, y0, x1, y1, direction) = (x1, y1, x0, y0, -1);
        }

        var slope = (x1 - x0) / (y1 - y0);
        var x = x0;
        for (var y = (int)y0; y < Math.Ceiling(y1); y++)
        {
            var line = y * stride;
            var dy = Math.Min(y + 1, y1) - Math.Max(y, y0);
            var next = Math.Clamp(x + (slope * dy), 0, width);
            var d = dy * direction;
            double low = Math.Min(x, next), high = Math.Max(x, next);
            var lowFloor = Math.Floor(low);
            var lowCell = (int)lowFloor;
            var highCeil = Math.Ceiling(high);
            var highCell = (int)highCeil;
            if (highCell <= lowCell + 1)
            {
                // Within one cell: the area right of the edge's middle stays in it, the rest
                // carries to the next cell.
                var middle = (0.5 * (x + next)) - lowFloor;
                cover[line + lowCell] += d - (d * middle);
                cover[line + lowCell + 1] += d * middle;
            }
            else
            {
                var run = 1 / (high - low);
                var lowPart = low - lowFloor;
                var first = 0.5 * run * (1 - lowPart) * (1 - lowPart);
                var highPart = high - highCeil + 1;
                var last = 0.5 * run * highPart * highPart;
                cover[line + lowCell] += d * first;
                if (highCell == lowCell + 2)
                {
                    cover[line + lowCell + 1] += d * (1 - first - last);
                }
                else
                {
                    var second = run * (1.5 - lowPart);
                    cover[line + lowCell + 1] += d * (second - first);
                    for (var cell = lowCell + 2; cell < highCell - 1; cell++)
                    {
                        cover[line + cell] += d * run;
                    }

                    var before = second + ((highCell - lowCell - 3) * run);
                    cover[line + highCell - 1] += d * (1 - before - last);
                }

                cover[line + highCell] += d * last;
            }

            x = next;
        }
    }

    /// <summary>
    /// Blends one pixel by the shape's coverage there times the shader's own alpha, and marks it
    /// as drawn where that reaches <see cref="MarkFrom"/>.
    /// </summary>
    private void Put(int x, int y, double cover, Func<double, double, (Rgb? Colour, double Alpha)> shader)
    {
        if (!(cover > 0))
        {
            return;
        }

        var (colour, alpha) = shader((x + 0.5) / Width, (y + 0.5) / Height);
        var weight = Math.Min(1, cover * alpha);
        if (colour is not Rgb c || !(weight > 0))
        {
            return;
        }

        var i = (y * Width) + x;
        _pixels[i] = _pixels[i].Lerp(c, weight);
        if (weight >= MarkFrom && !_onFloor)
        {
            foreach (var mask in _masks)
            {
                mask[i] = true;
            }

            Recorder?.Cover(i);
        }
    }
}
