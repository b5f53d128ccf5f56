/*
 * Lays thin lighting effects over a finished landscape. Some run per pixel through canvas.Shade,
 * returning null to leave a pixel as it is and otherwise blending toward a light colour. Others
 * draw translucent polygons, circles and glows at points drawn from the scene's random source.
 * Each reads the scene's palette, light side, horizon and weather, and several return early at
 * night, in winter, outside dusk or under cloud.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// The softer effects on top of a landscape — mist, cloud, light shafts and beams, motes, fireflies, embers and the
/// last of the sun at dusk. These are colour laid thinly, so they read as light.
/// </summary>
public static class Ambience
{
    /// <summary>Mist lying in a band about a line, thickened and thinned by noise.</summary>
    public static void Mist(Canvas canvas, UniverseScene scene, double v, double strength)
    {
        var haze = scene.Palette.Haze;
        // At night the mist is barely lighter than the haze.
        var mist = haze.Lighten(scene.IsNight ? 0.05 : 0.3);
        var aspect = canvas.Aspect;
        canvas.Shade((u, pv, current) =>
        {
            // The band is measured in units of 0.035. Anything beyond two units (±0.07) is
            // skipped, and the Gaussian gives 0.37 at one unit.
            var band = (pv - v) / 0.035;
            if (Math.Abs(band) > 2.0)
                return null;
            // Adding v × 40 gives mists at different lines their own patterns; the wind remap
            // leaves noise under 0.3 clear and is full strength from 0.8.
            var wind = scene.Noise.Fbm((u * aspect * 3.0) + (v * 40.0), pv * 18.0, 4);
            return current.Lerp(mist, Math.Exp(-band * band) * strength * Math.Clamp((wind - 0.3) * 2.0, 0.0, 1.0));
        });
    }

    /// <summary>The colour a higher sea of cloud is — air where it has thickened.</summary>
    public static Rgb CloudColour(UniverseScene scene)
    {
        return scene.Palette.Haze.Lighten(scene.IsNight ? 0.1 : 0.4);
    }

    /// <summary>
    /// A sea of cloud below a ragged top line, grained by noise and darkening with depth.
    /// </summary>
    public static void CloudSea(Canvas canvas, UniverseScene scene, double topV)
    {
        var cloud = CloudColour(scene);
        var aspect = canvas.Aspect;
        canvas.Shade((pu, pv, current) =>
        {
            // Noise raises the top edge by up to 0.03, making it ragged.
            var top = topV - scene.Noise.Fbm(pu * aspect * 3.0, 5.5, 3) * 0.03;
            if (pv < top)
                return null;
            var grain = scene.Noise.Fbm(pu * aspect * 7.0, pv * 18.0, 4);
            // The blend runs from 0.6 at the top edge to 1.0 within 0.02 below it, and depth
            // darkens the cloud by up to 0.2 over 0.4.
            var soft = Math.Clamp((pv - top) / 0.02, 0.0, 1.0);
            var colour = scene.Shade(cloud, (grain - 0.5) * 0.7 - (Math.Clamp((pv - top) / 0.4, 0.0, 1.0) * 0.2));
            return current.Lerp(colour, 0.6 + (0.4 * soft));
        });
    }

    /// <summary>Slanted beams of light from the horizon down the scene, skipped at night or under cloud.</summary>
    public static void LightShafts(Canvas canvas, UniverseScene scene)
    {
        if (scene.IsNight || scene.IsOvercast)
            return;
        var rng = scene.Random;
        var light = scene.Palette.Celestial.Lerp(Rgb.White, 0.4);
        var slant = scene.LightSide * -0.35;                                          // the lean flips with the light
        var count = 3 + rng.Next(3);
        for (var i = 0; i < count; i++)
        {
            var x = rng.Range(0.1, 0.9);
            var width = rng.Range(0.015, 0.04);
            var top = scene.HorizonV - 0.02;
            var bottom = rng.Range(0.85, 1.0);
            // Each shaft leans by slant times its length and widens by 0.02 each side at the
            // bottom; with slant −0.35 and a 0.4 drop, its foot shifts 0.14 left.
            var drift = slant * (bottom - top);
            canvas.FillPolygon(new[]
            {
                new Vec(x - width, top), new Vec(x + width, top),
                new Vec(x + width + drift + 0.02, bottom),
                new Vec(x - width + drift - 0.02, bottom)
            }, light, 0.08);
        }
    }

    /// <summary>Dust motes drifting — more and brighter when the lights are on, none in winter or under cloud.</summary>
    public static void Motes(Canvas canvas, UniverseScene scene)
    {
        if (scene.IsWinter || scene.IsOvercast)
            return;
        var rng = scene.Random;
        // With lights on there are 55 brighter motes in their own glow colour; otherwise there are
        // 18 dimmer ones tinted from the accent.
        var count = scene.LightsOn ? 55 : 18;
        var colour = scene.LightsOn ? Swatches.Ambience.MoteGlow : scene.Palette.Accent.Lighten(0.5);
        for (var i = 0; i < count; i++)
        {
            // Placed from 0.1 above the horizon down to 0.95.
            var at = new Vec(rng.NextDouble(), rng.Range(scene.HorizonV - 0.1, 0.95));
            canvas.AddGlow(at, 0.014, colour, scene.LightsOn ? 0.5 : 0.25);
            canvas.FillCircle(at, 0.0025, colour);
        }
    }

    /// <summary>Fireflies scattered over the ground, glowing larger toward the front.</summary>
    public static void Fireflies(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        var colour = Swatches.Ambience.FireflyGlow;
        for (var i = 0; i < 40; i++)
        {
            var u = rng.NextDouble();
            var v = rng.Range(scene.GroundV(u) - 0.03, 0.95);
            var at = new Vec(u, v);
            canvas.FillCircle(at, 0.0025, colour);
            // The glow radius grows with v, so flies lower in the frame look nearer: 0.021 at v =
            // 0.9.
            canvas.AddGlow(at, 0.012 + (v * 0.01), colour, 0.4);
        }
    }

    /// <summary>The last of the sun at dusk — a glow with rays fanning out from it.</summary>
    public static void SunRays(Canvas canvas, UniverseScene scene)
    {
        if (scene.Recipe.Time != TimeOfDay.Dusk || scene.IsOvercast)
            return;
        var rng = scene.Random;
        var sun = scene.Light;
        var colour = scene.Palette.Celestial;
        canvas.AddGlow(sun, 0.45, colour, 0.25);
        var rays = 7 + rng.Next(5);
        for (var i = 0; i < rays; i++)
        {
            // Angles between 0.15 and π − 0.15 keep every ray's sine positive, so rays fan
            // downward from the sun; horizontal reach is divided by the aspect to keep the fan
            // circular on screen.
            var angle = rng.Range(0.15, Math.PI - 0.15);
            var spread = rng.Range(0.008, 0.02);
            var reach = rng.Range(0.6, 1.1);
            var from = new Vec(sun.U + (Math.Cos(angle - spread) * reach / canvas.Aspect), sun.V + (Math.Sin(angle - spread) * reach));
            var to = new Vec(sun.U + (Math.Cos(angle + spread) * reach / canvas.Aspect), sun.V + (Math.Sin(angle + spread) * reach));
            // Each ray is a thin triangle from the sun, twice the spread wide in angle.
            canvas.FillPolygon(new[] { sun, from, to }, colour, rng.Range(0.04, 0.08));
        }
    }

    /// <summary>Embers scattered across the scene, the larger ones glowing.</summary>
    public static void Embers(Canvas canvas, UniverseScene scene)
    {
        var rng = scene.Random;
        for (var i = 0; i < 80; i++)
        {
            var at = new Vec(rng.NextDouble(), rng.Range(0.05, 0.9));
            var r = rng.Range(0.0015, 0.004);
            canvas.FillCircle(at, r, Swatches.HotLava, rng.Range(0.5, 1.0));
            // Only embers wider than 0.003 get a glow.
            if (r > 0.003)
                canvas.AddGlow(at, 0.012, Swatches.Lava, 0.3);
        }
    }

    /// <summary>Crepuscular beams between two lines, slanted with the light and widening as they fall.</summary>
    public static void Beams(Canvas canvas, UniverseScene scene, int count, double topV, double bottomV)
    {
        if (scene.IsNight || scene.IsOvercast)
            return;
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var light = scene.Palette.Celestial.Lerp(Rgb.White, 0.5);
        var slant = scene.LightSide * -0.45;
        // The beams are drawn up front, so every pixel of the Shade pass sees the same set.
        var beams = new (double U, double Width, double Strength)[count];
        for (var i = 0; i < count; i++)
            beams[i] = (rng.Range(0.05, 0.95), rng.Range(0.012, 0.035), rng.Range(0.1, 0.2));
        canvas.Shade((u, v, current) =>
        {
            if (v < topV || v > bottomV)
                return null;
            var depth = (v - topV) / (bottomV - topV);
            var strength = 0.0;
            foreach (var (center, width, alpha) in beams)
            {
                // Distance from a beam's slanted centre, in beam widths. The width grows to 1.8
                // times at the bottom, and only pixels within 1.5 widths count.
                var along = (u - (center + (slant * (v - topV)))) / (width * (1.0 + (depth * 0.8)));
                if (Math.Abs(along) < 1.5)
                    strength += alpha * Math.Exp(-along * along * 2.0);
            }

            // Tiny sums leave the pixel untouched.
            if (strength <= 0.003)
                return null;
            var dust = 0.75 + (scene.Noise.Fbm(u * aspect * 8.0, v * 3.0, 2) * 0.5);
            // The fade rises over the first quarter of the band, then falls to 0.4 at the bottom;
            // the final mix is capped at 0.45.
            var fade = Math.Sin(Math.Min(1.0, depth * 4.0) * Math.PI / 2.0) * (1.0 - (depth * 0.6));
            return current.Lerp(light, Math.Min(0.45, strength * dust * fade));
        });
    }
}
