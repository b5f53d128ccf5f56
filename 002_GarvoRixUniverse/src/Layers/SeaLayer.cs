/*
 * Paints the water and shoreline below the horizon of a coast picture, one pixel at a time. For
 * each pixel, the layout's shore curve and SeaOnLeft give a signed distance from the waterline.
 * Pixels on the land side get a thin strip of damp sand. Pixels on the sea side get water shaded
 * from a hazy far colour to a dark near one, broken by noise stripes, crossed by a sun glitter
 * path and edged with foam. Strange and lava water change the base tint and the final tint.
 */
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// The shore scenery from the Free Lines' mountain coast illustration:
/// pebble (or black) sand and dark water with bright slanted glitter paths.
/// </summary>
public static class SeaLayer
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        // Every other terrain gets no sea, so the layer does nothing there.
        if (scene.Terrain != Terrain.Coast)
        {
            return;
        }

        UniversePalette pal = scene.Palette;
        UniverseLayout layout = scene.Layout;
        double aspect = canvas.Aspect;
        double horizon = scene.HorizonV;
        bool strangeWater = scene.Recipe.Profile.Water == WaterKind.Strange;
        bool lava = scene.Recipe.Profile.Water == WaterKind.Lava;
        Rgb far = pal.SkyHorizon.Lerp(pal.Haze, 0.4);
        Rgb near = (strangeWater
            ? pal.Accent.Lerp(pal.SkyTop, 0.5)
            : pal.SkyTop.Lerp(Swatches.DeepWater, 0.5)).Darken(0.25);
        Rgb glitter = pal.Celestial.Lerp(Rgb.White, 0.3);
        Rgb sand = (lava ? Swatches.Sea.BlackSand : Swatches.Sea.Sand)
            .Lerp(pal.GroundTop, scene.IsWinter ? 0.7 : 0.25);
        Rgb foam = Rgb.White.Lerp(pal.SkyHorizon, scene.IsNight ? 0.5 : 0.15);
        bool glitterPath = scene.Recipe.HasSky && !scene.IsOvercast && scene.SunInView;

        canvas.Shade((u, v, _) =>
        {
            if (v < horizon)
            {
                return null;
            }

            // Depth runs from 0 at the horizon to 1 at the bottom edge, so the horizon must stay
            // below 1. For example, with the horizon at 0.5, v = 0.75 gives depth 0.5.
            double depth = (v - horizon) / (1 - horizon);
            double shore = layout.ShoreAt(v);
            // Positive distance means sea, negative means land.
            double offset = (layout.SeaOnLeft ? shore - u : u - shore);
            // The damp strip widens from 0.006 at the horizon to 0.056 at the bottom, which fakes
            // perspective.
            double band = 0.006 + (depth * 0.05);
            if (offset < 0)
            {
                // Just behind the waterline the damp hints at the wave edge.
                if (-offset > band || v < scene.GroundV(u) - 0.04)
                {
                    return null;
                }

                double shimmer = (scene.Noise.Fbm(u * aspect * 120, v * 120, 2) - 0.5) * 0.15;
                // Wetness is 1 at the waterline and falls to 0 at 35% of the band. For example,
                // with band 0.02, offset -0.0035 gives 1 - 0.5 = 0.5.
                double wet = Math.Clamp(1 + (offset / (band * 0.35)), 0, 1);
                return scene.Shade(sand, shimmer - (wet * 0.35));
            }

            // The noise frequency grows from 8 near the horizon to 48 at the bottom, so nearer
            // water shows larger ripple detail.
            double stripes = 8 + (depth * 40);
            double warp = scene.Noise.Fbm((u * aspect * stripes * 0.35) + 40, v * stripes * 6, 3);
            Rgb water = far.Lerp(near, Math.Pow(depth, 0.6));
            // Noise above 0.5 lightens the water and noise below darkens it, by up to 80% of the
            // 0.2 step at the extremes.
            water = water.Lerp(warp > 0.5 ? water.Lighten(0.2) : water.Darken(0.2), Math.Abs(warp - 0.5) * 1.6);

            if (glitterPath)
            {
                // A bright streak beneath the sun - the dashes and slants of
                // the illustration.
                double distance = (u - scene.Light.U) * aspect;
                double streak = Math.Exp(-Math.Pow(distance / (0.03 + (depth * 0.1)), 2));
                // Glitter only shows where the noise is high enough. The threshold drops by up to
                // 0.15 at the streak's centre, which breaks the path into dashes.
                if (warp > 0.6 - (streak * 0.15))
                {
                    water = water.Lerp(glitter, streak * 0.75);
                }
            }

            double foamBand = 0.004 + (depth * 0.025);
            // The foam threshold rises from 0.35 at the waterline to 0.75 at the band's far edge,
            // so the foam thins out towards the sea.
            if (offset < foamBand && scene.Noise.Fbm(u * aspect * 60, v * 200, 2) > 0.35 + (offset / foamBand * 0.4))
            {
                water = water.Lerp(foam, 0.75);
            }

            return lava ? water.Lerp(Swatches.Sea.LavaTint, 0.5) : water;
        });
    }
}
