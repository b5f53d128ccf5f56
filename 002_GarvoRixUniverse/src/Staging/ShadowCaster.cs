/*
 * Turns a silhouette's covered cells above their ground line into blurred darkness and dilated
 * heights inside a padded pixel window. A Projection first fixes each column's ground point, its
 * stretch and the tallest rise. It then walks every casting cell through one footprint routine
 * twice: Bounds sizes the window and Splat fills it. Nothing is returned when no cell rises above
 * its ground or the window misses the canvas.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// Casts a silhouette's shadow: every covered cell above its ground line is projected along the
/// light's stretch, splatted into a darkness and a height grid, then the darkness is blurred and
/// the heights are spread by a softness that grows with the prop's height.
/// </summary>
public static class ShadowCaster
{
    /// <summary>The highest cells keep 1 - Fade of full darkness; softness grows by
    /// SoftnessPerHeight pixels of blur per pixel of height, within MinSoftness and MaxSoftness.</summary>
    private const double Fade = 0.45;
    private const double SoftnessPerHeight = 0.008;
    private const double MinSoftness = 1.2;
    private const double MaxSoftness = 5.0;

    public static ShadowMap? Cast(int owner, Silhouette shape, FootLine foot, ShadowCast cast, ShadowLight light)
    {
        var projection = new Projection(shape, foot, cast, light);
        if (projection.Tallest <= 0)
        {
            return null;
        }

        // Example: a tallest rise of 300 pixels gives 2.4, 100 gives 0.8 raised to 1.2, and 700
        // gives 5.6 capped at 5.
        double softness = Math.Clamp(projection.Tallest * SoftnessPerHeight, MinSoftness, MaxSoftness);
        // The padding covers the blur radius, Ceiling(3 * softness), plus one, before clamping to
        // the canvas; softness 2.4 gives 9.
        int gutter = (int)Math.Ceiling(softness * 3) + 1;
        var (left, top, right, bottom) = projection.Bounds();
        left = Math.Max(0, left - gutter);
        top = Math.Max(0, top - gutter);
        right = Math.Min(light.Width - 1, right + gutter);
        bottom = Math.Min(light.Height - 1, bottom + gutter);
        if (right < left || bottom < top)
        {
            return null;
        }

        int width = right - left + 1;
        int height = bottom - top + 1;
        var darkness = new float[width * height];
        var heights = new float[width * height];
        projection.Splat(left, top, width, darkness, heights);
        ShadowFilters.Blur(darkness, width, softness);
        // Heights are dilated rather than blurred, so each pixel keeps the greatest nearby height
        // instead of an average; softness 2.4 gives radius 5.
        ShadowFilters.Spread(heights, width, (int)Math.Ceiling(softness * 2));

        float alpha = (float)light.Strength(cast.Alpha);
        for (int i = 0; i < darkness.Length; i++)
        {
            // Darkness is capped at 1, so alpha is the darkest any pixel can get.
            darkness[i] = Math.Min(1, darkness[i]) * alpha;
        }

        return new ShadowMap(owner, left, top, width, height, darkness, heights);
    }

    private sealed class Projection
    {
        private readonly Silhouette _shape;
        private readonly ShadowLight _light;
        private readonly double[] _footY;
        private readonly (double ku, double kv)[] _stretch;
        private readonly ShadowDepth _depth;

        public Projection(Silhouette shape, FootLine foot, ShadowCast cast, ShadowLight light)
        {
            _shape = shape;
            _light = light;
            _footY = new double[shape.Width];
            _stretch = new (double, double)[shape.Width];
            for (int c = 0; c < shape.Width; c++)
            {
                double x = shape.Left + c + 0.5;
                // The ground line works in canvas fractions. A column centre of 300.5 on an
                // 800-wide canvas is looked up at about 0.376, and a level line at 0.75 on a
                // 600-high canvas gives 450.
                _footY[c] = foot.At(x / light.Width) * light.Height;
                _stretch[c] = light.Stretch(x, _footY[c]);
            }

            _depth = new ShadowDepth(shape, cast, light.Height);
            for (int r = 0; r < shape.Height; r++)
            {
                for (int c = 0; c < shape.Width; c++)
                {
                    if (shape.Covers(shape.Left + c, shape.Top + r))
                    {
                        // Cast stops when Tallest is not positive, which also keeps the divisor in
                        // Splat above zero.
                        Tallest = Math.Max(Tallest, Rise(c, r));
                    }
                }
            }
        }

        public double Tallest { get; }

        public (int Left, int Top, int Right, int Bottom) Bounds()
        {
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            ForEachFall((_, _, x0, y0, x1, y1) =>
            {
                left = int.Min(left, x0);
                top = int.Min(top, y0);
                right = int.Max(right, x1);
                bottom = int.Max(bottom, y1);
            });
            return (left, top, right, bottom);
        }

        public void Splat(int left, int top, int width, float[] darkness, float[] heights)
        {
            int height = darkness.Length / width;
            ForEachFall((c, rise, x0, y0, x1, y1) =>
            {
                // Cells at ground level splat near 1 and the tallest cell splats 1 - Fade, 0.55,
                // so the shadow lightens with height.
                float d = (float)(1 - Fade * rise / Tallest);
                float h = (float)_light.World(rise, _footY[c]);
                // Writes are clipped to the window, and Max makes overlapping splats independent
                // of order instead of adding up.
                for (int y = Math.Max(y0, top); y <= Math.Min(y1, top + height - 1); y++)
                {
                    int row = (y - top) * width;
                    for (int x = Math.Max(x0, left); x <= Math.Min(x1, left + width - 1); x++)
                    {
                        int i = row + x - left;
                        darkness[i] = Math.Max(darkness[i], d);
                        heights[i] = Math.Max(heights[i], h);
                    }
                }
            });
        }

        /// <summary>
        /// The result is positive when the cell centre sits above its column's ground point.
        /// Example: ground 450, shape top 400 and row 10 give 450 - 410.5 = 39.5.
        /// </summary>
        private double Rise(int c, int r) => _footY[c] - (_shape.Top + r + 0.5);

        private void ForEachFall(Action<int, double, int, int, int, int> fall)
        {
            for (int r = 0; r < _shape.Height; r++)
            {
                for (int c = 0; c < _shape.Width; c++)
                {
                    double rise = Rise(c, r);
                    if (rise <= 0 || !_shape.Covers(_shape.Left + c, _shape.Top + r))
                    {
                        continue;
                    }

                    var (ku, kv) = _stretch[c];
                    double ex = _shape.Left + c + 0.5 + ku * rise;
                    double ey = _footY[c] + kv * rise;
                    // Widening by half the stretch makes landings from neighbouring rows overlap.
                    // With ex 100.5, ku 0 spans one pixel and ku 2 spans 99 to 101.
                    double wx = 0.5 + Math.Abs(ku) * 0.5;
                    double wy = 0.5 + Math.Abs(kv) * 0.5;
                    var (maxUp, maxDown) = _depth.At(c, r);
                    // The ranges are inclusive, and the vertical range is also widened by the
                    // depth reach up and down.
                    fall(c, rise, (int)Math.Floor(ex - wx), (int)Math.Floor(ey - wy - maxUp), (int)Math.Ceiling(ex + wx) - 1, (int)Math.Ceiling(ey + wy + maxDown) - 1);
                }
            }
        }
    }
}
