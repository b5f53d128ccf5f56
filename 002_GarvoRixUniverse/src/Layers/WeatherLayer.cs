/*
 * Paints the weather last, over the whole picture, by switching on the scene's weather to one of
 * three painters. Mist blends a lighter haze into a band below the horizon. Rain draws slanted
 * streaks and then washes every pixel, and storm uses the same painter with more streaks that are
 * more opaque. Snowfall scatters soft circles. Rain and snowfall take their values from the
 * scene's shared random source, so each streak or flake advances it.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// The day's weather painted over the finished picture.
///
/// Hard marks — streaks, flakes — would overpower a picture this small, so they
/// are pale and thin: a band of mist near the horizon, slanted rain streaks with a
/// faint wash over everything, or scattered flakes of falling snow.
/// </summary>
public static class WeatherLayer
{
    const int RainDrops = 450;
    const double RainAlpha = 0.22;
    const int StormDrops = 800;
    const double StormAlpha = 0.32;
    const int SnowFlakes = 380;

    /// <summary>Paints whatever the day's weather calls for.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        // Weather values without a case paint nothing.
        switch (scene.Weather)
        {
            case Weather.Mist:
                Mist(canvas, scene);
                break;
            case Weather.Rain:
                Rain(canvas, scene, RainDrops, RainAlpha);
                break;
            case Weather.Storm:
                Rain(canvas, scene, StormDrops, StormAlpha);
                break;
            case Weather.Snow:
                Snowfall(canvas, scene);
                break;
        }
    }

    static void Mist(Canvas canvas, UniverseScene scene)
    {
        var aspect = canvas.Aspect;
        var haze = scene.Palette.Haze;
        // At night the haze is lightened by only 0.05 instead of 0.30, so the mist stays dim.
        var mist = haze.Lighten(scene.IsNight ? 0.05 : 0.30);
        var center = scene.HorizonV + 0.07;
        canvas.Shade((u, v, current) =>
        {
            // A broad band of mist near the horizon, ragged at its edges.
            var vertical = (v - center) / 0.13;
            // At 0.13 from the band centre the mass is about 0.37. Below 0.03, roughly 0.24 from
            // the centre, pixels are skipped and keep their colour.
            var mass = Math.Exp(-vertical * vertical);
            if (mass < 0.03)
            {
                return null;
            }

            var ragged = scene.Noise.Fbm(u * aspect * 2.5 + 90, v * 12, 4);
            // The blend weight is clamped to 0..0.75: noise at 0.35 gives 0.25, and noise below
            // about 0.14 gives no mist.
            return current.Lerp(mist, mass * Math.Clamp(0.25 + (ragged - 0.35) * 1.2, 0, 0.75));
        });
    }

    static void Rain(Canvas canvas, UniverseScene scene, int drops, double alpha)
    {
        var random = scene.Random;
        // Wind: every drop leans the same way.
        var slope = random.Range(-0.25, 0.25);
        var ink = scene.Palette.SkyHorizon.Lighten(0.45);
        for (var i = 0; i < drops; i++)
        {
            // x reaches 0.05 past each side, so slanted streaks can still enter the frame at its
            // edges.
            var x = random.Range(-0.05, 1.05);
            var y = random.NextDouble();
            // Streaks lower in the frame are longer and thicker: length is 0.6 times the base at
            // the top and 1.6 times at the bottom.
            var length = random.Range(0.025, 0.05) * (0.6 + y);
            var from = new Vec(x, y);
            // The sideways lean is divided by aspect, so the slope is measured against the
            // streak's length in height units.
            var to = new Vec(x + slope * length / canvas.Aspect, y + length);
            canvas.DrawLine(from, to, 0.0012 + y * 0.0008, ink, alpha * random.Range(0.6, 1.0));
        }

        // A thin, even wash over everything, so the picture looks rained on
        // rather than just streaked.
        canvas.Shade((_, _, current) => current.Lerp(scene.Palette.SkyHorizon.Darken(0.2), 0.08));
    }

    static void Snowfall(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var ink = Rgb.White.Lerp(scene.Palette.SkyHorizon, scene.IsNight ? 0.4 : 0.1);
        for (var i = 0; i < SnowFlakes; i++)
        {
            var at = new Vec(random.NextDouble(), random.NextDouble());
            var depth = random.NextDouble();
            // Squaring depth favours small flakes: depth 0.5 gives radius 0.003 and opacity 0.725,
            // and depth 1 gives 0.0075 and 0.95.
            canvas.FillCircle(at, 0.0015 + depth * depth * 0.006, ink, 0.5 + depth * 0.45, 0.6);
        }
    }
}
