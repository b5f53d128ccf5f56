/*
 * Paints the lake just below the horizon when the scene has one. A blurred copy of the picture
 * above the waterline is built first. Every pixel inside the lake's outline then samples that copy
 * with a noise ripple, is tinted and darkened with depth, and picks up glints, ice cracks or the
 * bright far-edge band. Pixels outside the outline return null and keep their colour. A
 * strange-water profile swaps the sky tint for one based on the accent colour.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// The lake: a blurred reflection of what lies above the waterline, rippled, tinted
/// and darkened with depth, with fixed glints that gather under the sun and a bright
/// band along the far edge. In winter it is ice with dark cracks instead.
/// </summary>
public static class WaterLayer
{
    /// <summary>Paints the lake, where the scene has one.</summary>
    public static void PaintLake(Canvas canvas, UniverseScene scene)
    {
        if (!scene.HasLake)
        {
            return;
        }

        var palette = scene.Palette;
        var aspect = canvas.Aspect;
        var waterV = scene.HorizonV + 0.002;
        var center = scene.LakeCenter;
        var half = scene.LakeHalf;
        var ice = scene.IsWinter;
        var strange = scene.Recipe.Profile.Water == WaterKind.Strange;

        // A blurred copy of the picture above the waterline, sampled as the reflection.
        var tint = strange
            ? palette.Accent.Lerp(palette.SkyHorizon, 0.4)
            : palette.SkyHorizon.Lerp(palette.SkyTop, 0.4);
        var iceColor = Swatches.Ice.Lerp(palette.GroundBottom, 0.3);
        var glitter = palette.Celestial.Lerp(Rgb.White, 0.3);
        var width = canvas.Width;
        var height = canvas.Height;
        // Built before the shading pass starts, so it is taken from the canvas before any lake
        // pixel is changed.
        var mirror = WaterBlur.Build(canvas, waterV);

        canvas.Shade((u, v, _) =>
        {
            var across = Math.Abs(u - center) / half;
            // Across is 0 at the lake centre and 1 at its sides. The top edge dips by across^6 *
            // 0.06, which is about 0.016 at across = 0.8, so the far corners curve down. The
            // ground line bounds the bottom.
            if (across > 1 || v < waterV + Math.Pow(across, 6) * 0.06 || v >= scene.GroundV(u))
            {
                return null;
            }

            var depth = v - waterV;
            var ripple = (scene.Noise.Fbm(u * aspect * 8, v * 160, 2) - 0.5) * 0.012;
            // The pixel-row distance below the waterline, clamped at zero, goes to the sampler
            // together with the ripple offset.
            var row = Math.Max(0, (int)(v * height) - (int)(waterV * height));
            var surface = WaterBlur.Sample(mirror, width, u, row, ripple);
            var color = ice
                ? iceColor.Lerp(surface, 0.3)
                : surface.Lerp(tint, 0.3).Darken(0.12 + depth * 1.5);

            // Fixed glints in the light's colour, stronger beneath the sun.
            var flecks = scene.Noise.Fbm(u * aspect * 30 + 7, v * 300, 2);
            // A Gaussian across the width centred on the light's column, about 0.37 at 0.05 away
            // in aspect-corrected units. It is zero with no sky, when overcast, or when the sun is
            // out of view.
            var sun = scene.Recipe.HasSky && !scene.IsOvercast && scene.SunInView
                ? Math.Exp(-Math.Pow((u - scene.Light.U) * aspect / 0.05, 2))
                : 0;
            // Directly under the sun the threshold drops from 0.62 to 0.50, so more flecks pass,
            // and they blend in up to 0.75 instead of 0.25.
            if (!ice && flecks > 0.62 - sun * 0.12)
            {
                color = color.Lerp(glitter, 0.25 + sun * 0.5);
            }

            if (ice)
            {
                // Cracks run along the surface, not up and down it.
                color = Math.Abs(scene.Noise.Fbm(u * aspect * 12, v * 40, 3) - 0.5) < 0.015 ? color.Darken(0.25) : color;
            }

            // A bright band along the far edge of the water.
            return depth < 0.0025 ? color.Lighten(0.3) : color;
        });
    }
}
