/*
 * Paints a snow cap under the top edge of every vertical run of ground in the mask, one column at
 * a time. Each column gets its own cap depth from one-dimensional noise, and colour and opacity
 * fade with distance below the top of the run. The mask is read row by row, so it must hold width
 * times height entries.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// Snow caps along the top edge of every run of ground in the mask: their depth
/// wanders along the width, and they fade from a bright top toward the ground colour.
/// </summary>
public static class SnowLayer
{
    /// <summary>Cap depth at its thickest, as a fraction of the canvas height.</summary>
    public const double Depth = 0.010;

    /// <summary>Paints the snow caps from the scene's ground mask.</summary>
    public static void PaintCaps(Canvas canvas, UniverseScene scene, bool[] mask)
    {
        var width = canvas.Width;
        var height = canvas.Height;
        var top = scene.Palette.GroundTop.Lighten(0.25);
        var bottom = scene.Palette.GroundBottom.Lerp(top, 0.5);
        for (var x = 0; x < width; x++)
        {
            var u = (x + 0.5) / width;
            // A noise value of 0.5 makes the factor 1.0, so on a 1000-pixel-tall canvas the cap
            // reaches 10 pixels; lower or higher noise shrinks or deepens it by up to 45%.
            var reach = Depth * height * (0.55 + scene.Noise.Fbm1D(u * 40 + 500, 2) * 0.9);
            var depth = -1;
            for (var y = 0; y < height; y++)
            {
                if (!mask[y * width + x])
                {
                    // Any gap in the mask restarts the count, so a ledge further down gets its own
                    // cap from its top pixel.
                    depth = -1;
                    continue;
                }

                depth++;
                if (depth >= reach)
                {
                    continue;
                }

                var t = depth / reach;
                // At t = 0.5 the colour is 30% of the way to the lower colour and the alpha is
                // 0.875; at the top pixel it is the full top colour at alpha 1.
                canvas.BlendPixel(x, y, top.Lerp(bottom, t * 0.6), 1 - t * t * 0.5);
            }
        }
    }
}
