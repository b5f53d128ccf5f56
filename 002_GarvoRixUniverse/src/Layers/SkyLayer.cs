/*
 * Paints the sky, one background layer after another, in a fixed order. The order is: gradient,
 * night star band, nebula, stars, behind-cloud events, sun or moon, planet, the caller's
 * behindClouds callback, the cloud deck, and finally the front sky events. Underwater scenes and
 * enclosed ceilings take early exits with their own shaders and skip everything else. Many steps
 * draw from the shared scene.Random, so reordering or skipping any of them changes every later
 * placement. The nebula and the planet instead seed their own generators from the recipe seed,
 * which keeps them stable.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// The daytime and twilit sky pictures: the horizon gradient and atmospheric
/// perspective from the mountain-coast illustration, stars/moon/sun at night,
/// the nebula band and giant planet, and the fluffy cloud deck.
/// </summary>
public static class SkyLayer
{
    /// <summary>
    /// The behindClouds callback lets the caller slip its own drawing in under the clouds, and it
    /// also runs for underwater scenes. It is skipped entirely when the scene has no sky.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Action? behindClouds = null)
    {
        UniversePalette pal = scene.Palette;
        double horizon = scene.HorizonV;

        if (scene.Recipe.Profile.Setting == ThemeSetting.Underwater)
        {
            // The seafloor's sky view: bright weak-filtered light through the surface.
            PaintWaterAbove(canvas, scene);
            behindClouds?.Invoke();
            return;
        }

        if (!scene.Recipe.HasSky)
        {
            // Enclosed space: a dim, mottled ceiling.
            Rgb deep = pal.SkyTop.Darken(0.7);
            // Unchecked addition lets a seed near int.MaxValue wrap instead of throwing.
            ValueNoise ceilingNoise = new(unchecked(scene.Recipe.Seed + 91));
            double ceilingAspect = canvas.Aspect;
            canvas.Shade((u, v, _) =>
            {
                double mottling = (ceilingNoise.Fbm(u * ceilingAspect * 6, v * 8, 3) - 0.5) * 0.1;
                // The ceiling brightens towards SkyTop at 80% of the way down to the horizon, with
                // ±0.05 of mottling.
                return deep.Lerp(pal.SkyTop, Math.Clamp((v / horizon * 0.8) + mottling, 0, 1));
            });
            return;
        }

        // The exponent 1.4 keeps the top colour longer: halfway to the horizon the blend is only
        // about 0.38.
        canvas.Shade((u, v, _) => pal.SkyTop.Lerp(
            pal.SkyHorizon,
            Math.Pow(Math.Clamp(v / horizon, 0, 1), 1.4)));

        if (scene.IsNight)
        {
            // A glowing band along the Milky Way.
            PaintStarBand(canvas, scene);
        }

        // The nebula only appears at night, even when the layout asks for a nebula sky.
        if (scene.Layout.Sky == SkyStyle.Nebula && scene.IsNight)
        {
            PaintNebula(canvas, scene);
        }

        PaintStars(canvas, scene);

        SkyEventLayer.PaintBehindClouds(canvas, scene);
        PaintCelestial(canvas, scene);

        if (scene.Layout.Sky == SkyStyle.Planet)
        {
            PaintPlanet(canvas, scene);
        }

        behindClouds?.Invoke();
        PaintClouds(canvas, scene);
        SkyEventLayer.PaintInFrontOfClouds(canvas, scene);
    }

    private static void PaintWaterAbove(Canvas canvas, UniverseScene scene)
    {
        UniversePalette pal = scene.Palette;
        ValueNoise caustics = new(unchecked(scene.Recipe.Seed + 77));
        bool night = scene.IsNight;
        Rgb surface = pal.SkyHorizon.Lighten(night ? 0.05 : 0.3);
        Rgb deep = pal.SkyTop.Darken(0.2);
        Rgb far = pal.Haze;
        double horizon = scene.HorizonV;
        double aspect = canvas.Aspect;
        double lightU = scene.Light.U;
        Rgb glowColor = pal.Celestial.Lighten(0.3);
        canvas.Shade((u, v, _) =>
        {
            // Depth is 0 at the top edge, by the surface, and 1 at the horizon. Colour runs from
            // the lit surface to deep water, with haze creeping in only near the horizon through
            // the cubic term.
            double depth = Math.Clamp(v / horizon, 0, 1);
            Rgb color = surface.Lerp(deep, Math.Pow(depth, 0.6))
                .Lerp(far, Math.Pow(depth, 3) * 0.6);
            // The brighter patch where the surface lets the most light through.
            double dx = (u - lightU) * aspect;
            // An elliptical glow under the light's U position sits at the top. It is three times
            // narrower in v than it is wide in aspect-corrected u, and it is weaker at night.
            color = color.Lerp(glowColor, Math.Exp(-((dx * dx * 3) + (v * v * 12)))
                * (night ? 0.15 : 0.5));
            if (v < 0.14)
            {
                // Caustics rippling just below the waterline.
                double ripples = caustics.Fbm(u * aspect * 14, (v * 40) + (caustics.Fbm(u * aspect * 3, v * 6, 2) * 2), 3);
                // Ripples near 0.5 become sharp bright channels, because (1 - |r - 0.5| * 2)^8 is
                // 1 only at 0.5.
                double channel = Math.Pow(1 - (Math.Abs(ripples - 0.5) * 2), 8);
                // Caustics fade linearly to nothing at v = 0.14.
                color = color.Lerp(surface.Lighten(0.5), channel * (1 - (v / 0.14)) * (night ? 0.25 : 0.6));
            }

            return color;
        });
    }

    private static void PaintNebula(Canvas canvas, UniverseScene scene)
    {
        // The generator is derived from the recipe seed rather than scene.Random, so the nebula
        // does not depend on how many earlier draws were made.
        SeededRandomSource random = new(scene.Recipe.Seed ^ Salts.Nebula);
        ValueNoise noise = new(unchecked(scene.Recipe.Seed + 505));
        double hue = random.NextDouble();
        Rgb c1 = Rgb.FromHsv(hue, 0.65, 1);
        // The second colour sits 0.25 to 0.45 round the hue wheel from the first, so the nebula
        // always blends two distinct hues.
        Rgb c2 = Rgb.FromHsv(hue + random.Range(0.25, 0.45), 0.6, 0.95);
        double center = random.Range(0.18, 0.32);
        double slope = random.Range(-0.35, 0.35);
        double width = random.Range(0.1, 0.16);
        double horizon = scene.HorizonV;
        double aspect = canvas.Aspect;
        canvas.Shade((u, v, current) =>
        {
            if (v > horizon)
            {
                return null;
            }

            // The band is the distance from a tilted, noise-wobbled centre line, measured in band
            // widths. A Gaussian of it gives the envelope.
            double band = (v
                - (center + (slope * (u - 0.5)) + ((noise.Fbm1D(u * 3, 2) - 0.5) * 0.12)))
                / width;
            double envelope = Math.Exp(-band * band);
            double wisp = noise.Fbm((u * aspect * 3.5) + 40, v * 7, 4);
            // Wisp noise under 0.38 leaves gaps; at full envelope the density saturates once the
            // noise passes about 0.83.
            double density = envelope * Math.Clamp((wisp - 0.38) * 2.2, 0, 1);
            if (density <= 0.001)
            {
                return null;
            }

            Rgb glow = c1.Lerp(c2, Math.Clamp(
                noise.Fbm((u * aspect * 2) + 90, v * 4, 3) * 1.6 - 0.3, 0, 1));
            // The colour is added rather than blended, so it brightens what is underneath, with
            // each channel capped at 1.
            return new Rgb(
                Math.Min(1, current.R + (float)(glow.R * density * 0.55)),
                Math.Min(1, current.G + (float)(glow.G * density * 0.55)),
                Math.Min(1, current.B + (float)(glow.B * density * 0.55)));
        });
    }

    private static void PaintPlanet(Canvas canvas, UniverseScene scene)
    {
        SeededRandomSource random = new(scene.Recipe.Seed ^ Salts.Planet);
        double size = random.Range(0.06, 0.1);
        // The planet goes on the side away from the light.
        double u = scene.Light.U < 0.5
            ? random.Range(0.62, 0.85)
            : random.Range(0.15, 0.38);
        // The cap keeps the planet 2.5 sizes above the horizon, but the outer Max never places it
        // higher than 0.08. For example, with horizon 0.3 and size 0.1, the cap of 0.05 becomes
        // 0.08.
        double v = Math.Min(random.Range(0.1, 0.24), scene.HorizonV - (size * 2.5));
        Planets.Planet(canvas, scene, random, new Vec(u, Math.Max(0.08, v)), size,
            Rgb.FromHsv(random.NextDouble(), 0.4, 0.88));
    }

    private static void PaintStarBand(Canvas canvas, UniverseScene scene)
    {
        double tilt = scene.Random.Range(-0.5, 0.5);
        double offset = scene.Random.Range(0.15, 0.4);
        Rgb glow = scene.Palette.SkyHorizon.Lighten(0.5).Lerp(scene.Palette.Accent, 0.15);
        double aspect = canvas.Aspect;
        canvas.Shade((u, v, current) =>
        {
            if (v > scene.HorizonV)
            {
                return null;
            }

            double distance = Math.Abs(v - (offset + (tilt * (u - 0.5))));
            // The glow is a Gaussian across a tilted line. At a distance of 0.1 it is exp(-1.8),
            // about 0.17, and pixels beyond about 0.15 are skipped.
            double strength = Math.Exp(-(distance * distance) * 180);
            if (strength < 0.02)
            {
                return null;
            }

            double richness = scene.Noise.Fbm((u * aspect * 6) + 40, v * 6, 4);
            // Only noise above 0.35 adds glow, and the blend is capped at 0.35.
            return current.Lerp(glow, strength * Math.Clamp((richness - 0.35) * 0.9, 0, 0.35));
        });
    }

    private static void PaintStars(Canvas canvas, UniverseScene scene)
    {
        // Only dusk and night have stars, so this loop draws nothing from the random stream at
        // other times.
        int stars = scene.Recipe.Time switch
        {
            TimeOfDay.Dusk => 40,
            TimeOfDay.Night => 260,
            _ => 0
        };
        for (int i = 0; i < stars; i++)
        {
            // Stars stay in the upper 85% of the sky above the horizon.
            Vec at = new(scene.Random.NextDouble(), scene.Random.NextDouble() * scene.HorizonV * 0.85);
            double strength = scene.Random.Range(0.25, 1.0);
            double radius = scene.Random.Range(0.001, 0.0026);
            Rgb starColor = Rgb.White.Lerp(
                scene.Random.Chance(0.5) ? Swatches.Sky.BlueStar : Swatches.Sky.WarmStar,
                0.4);
            canvas.FillCircle(at, radius, starColor, strength, 0.0);
            // Only the brightest stars, those above 0.92, get a glow and cross-shaped spikes, and
            // only at night.
            if (strength > 0.92 && scene.IsNight)
            {
                canvas.AddGlow(at, 0.012, starColor, 0.25);
                canvas.DrawLine(new Vec(at.U - 0.006, at.V), new Vec(at.U + 0.006, at.V), 0.0012, starColor, 0.6);
                canvas.DrawLine(new Vec(at.U, at.V - 0.01), new Vec(at.U, at.V + 0.01), 0.0012, starColor, 0.6);
            }
        }
    }

    private static void PaintCelestial(Canvas canvas, UniverseScene scene)
    {
        UniversePalette pal = scene.Palette;
        Vec light = scene.Light;
        double radius = scene.CelestialRadius;
        // Returning before any random draw means scenes without the sun or moon in view leave the
        // random stream unchanged here.
        if (!scene.SunInView)
        {
            return;
        }

        // Storm: the disc is hidden; only a faint corona shows through the deck.
        double discAlpha = scene.Weather == Weather.Storm ? 0.18 : 1.0;
        canvas.FillCircle(light, radius * 3.5, pal.Celestial, 0.35 * discAlpha, 1.0);
        canvas.FillCircle(light, radius, pal.Celestial, discAlpha,
            scene.Weather == Weather.Storm ? 0.6 : 0.08);
        if (scene.Weather == Weather.Storm)
        {
            return;
        }

        if (scene.IsNight)
        {
            // The rough craters of the full moon.
            for (int i = 0; i < 6; i++)
            {
                double angle = scene.Random.Range(0, Math.PI * 2);
                // Craters stay within 65% of the radius, so they sit on the disc; their U offsets
                // are aspect-corrected.
                double distance = radius * scene.Random.Range(0, 0.65);
                Vec crater = new(
                    light.U + (Math.Cos(angle) * distance / canvas.Aspect),
                    light.V + (Math.Sin(angle) * distance));
                canvas.FillCircle(crater, radius * scene.Random.Range(0.08, 0.2), pal.Celestial.Darken(0.25), 0.55, 0.6);
            }

            // A faint sky-coloured tint across one side of the disc.
            canvas.FillCircle(
                new Vec(light.U + (radius * 0.35 / canvas.Aspect), light.V + (radius * 0.2)),
                radius * 0.9, pal.SkyTop, 0.12, 0.5);

            // Some nights there is a second, smaller moon flanking the first.
            if (scene.Random.Chance(0.5))
            {
                // The second moon goes on the side away from the screen edge nearest the main
                // light. It stays between 0.08 and 0.92 across.
                double flank = light.U < 0.5 ? 1 : -1;
                // The gap is at least 0.18, or five radii once aspect-corrected, so the two discs
                // stay apart.
                double gap = scene.Random.Range(Math.Max(0.18, radius * 5 / canvas.Aspect), 0.35);
                Vec second = new(
                    Math.Clamp(light.U + (flank * gap), 0.08, 0.92),
                    scene.Random.Range(0.08, 0.2));
                double second_r = radius * 0.45;
                // Crescent with the bite on the side away from the main light.
                double bite = scene.Light.U < second.U ? 1 : -1;
                Crescent(canvas, second, second_r,
                    new Vec(second.U + (bite * second_r * 0.55 / canvas.Aspect), second.V - (second_r * 0.10)),
                    second_r * 0.95, pal.Celestial.Lerp(Swatches.Sky.SecondMoon, 0.3));
            }
        }
        else
        {
            // A soft halo around the sun.
            canvas.AddGlow(light, radius * 2.2, pal.Celestial, 0.35);
        }
    }

    /// <summary>The second moon: a crescent with a bite cut from it.</summary>
    private static void Crescent(Canvas canvas, Vec center, double radius, Vec biteCenter, double biteRadius, Rgb color)
    {
        double aspect = canvas.Aspect;
        // The pixel bounding box of the disc is padded by a pixel and clamped to the canvas, so
        // only nearby pixels are tested.
        int minX = Math.Max(0, (int)((center.U - (radius / aspect)) * canvas.Width) - 1);
        int maxX = Math.Min(canvas.Width - 1, (int)((center.U + (radius / aspect)) * canvas.Width) + 1);
        int minY = Math.Max(0, (int)((center.V - radius) * canvas.Height) - 1);
        int maxY = Math.Min(canvas.Height - 1, (int)((center.V + radius) * canvas.Height) + 1);
        for (int py = minY; py <= maxY; py++)
        {
            for (int px = minX; px <= maxX; px++)
            {
                double u = (px + 0.5) / canvas.Width;
                double v = (py + 0.5) / canvas.Height;
                double distance = Math.Sqrt(Math.Pow((u - center.U) * aspect, 2) + Math.Pow(v - center.V, 2));
                // Distances are in height units. Multiplying by Height turns the edge into a
                // one-pixel ramp: 0.5 exactly on the circle, 1 inside and 0 outside.
                double inDisc = Math.Clamp(0.5 + ((radius - distance) * canvas.Height), 0, 1);
                double biteDist = Math.Sqrt(Math.Pow((u - biteCenter.U) * aspect, 2) + Math.Pow(v - biteCenter.V, 2));
                // The bite ramp is inverted, so coverage drops to 0 inside the bite circle.
                // Multiplying the two ramps leaves an anti-aliased crescent.
                double inBite = Math.Clamp(0.5 + ((biteDist - biteRadius) * canvas.Height), 0, 1);
                double alpha = inDisc * inBite;
                if (alpha > 0)
                {
                    canvas.BlendPixel(px, py, color, alpha);
                }
            }
        }
    }

    private static void PaintClouds(Canvas canvas, UniverseScene scene)
    {
        UniversePalette pal = scene.Palette;
        Rgb cloud = scene.IsNight
            ? pal.SkyTop.Lighten(0.18)
            : pal.SkyHorizon.Lighten(0.5);
        Rgb rim = scene.IsNight
            ? pal.Celestial.Lerp(cloud, 0.6)
            : pal.Celestial.Lerp(Rgb.White, 0.5);
        Rgb belly = cloud.Lerp(pal.SkyTop, 0.55).Darken(0.15);
        // The noise threshold for cloud: lower values mean more sky is covered.
        double cloudThreshold = scene.Random.Range(0.45, 0.62);
        double opacity = 0.85;
        // In a sky setting with no ocean below, the clouds reach further down.
        double horizon = scene.HorizonV + (scene.Recipe.Profile.Setting == ThemeSetting.Sky
            && !scene.Layout.OceanBelow ? 0.12 : 0.0);
        double scaleU = 2.2, scaleV = 7;
        double sharpness = 4;
        Func<double, double> band = _ => 1;
        switch (scene.Clouds)
        {
            case CloudStyle.Deck: // The overcast sky: essentially one cloud.
                // Lowering the threshold by 0.2, or 0.28 in a storm, fills nearly the whole sky,
                // and the storm also darkens the cloud and its underside.
                cloudThreshold -= scene.Weather == Weather.Storm ? 0.28 : 0.2;
                opacity = scene.Weather == Weather.Storm ? 0.97 : 0.95;
                if (scene.Weather == Weather.Storm)
                {
                    cloud = cloud.Darken(0.35);
                    belly = belly.Darken(0.45);
                }

                break;
            case CloudStyle.Streaks: // Mare's tails across the high sky.
                scaleU = 0.9;
                scaleV = 30;
                cloudThreshold += 0.02;
                opacity = 0.6;
                // Streaks stay at full strength down to a quarter of the way to the horizon and
                // then fade out by 0.875 of it.
                band = v => Math.Clamp(1.4 - (v / horizon * 1.6), 0, 1);
                break;
            case CloudStyle.Towers: // Cumulus standing on a valley deck.
                scaleU = 2.4;
                scaleV = 3.4;
                cloudThreshold -= 0.1;
                sharpness = 6;
                // Towers live in a band. They ramp up from 0.12 to 0.32 of the horizon height and
                // fade out between 0.6 and 0.72 of it.
                band = v => Math.Clamp((v - (horizon * 0.12)) / (horizon * 0.2), 0, 1)
                    * Math.Clamp(((horizon * 0.72) - v) / (horizon * 0.12), 0, 1);
                break;
            case CloudStyle.Dappled: // Alien heavens: small ragged clouds.
                scaleU = 9;
                scaleV = 24;
                cloudThreshold += 0.02;
                opacity = 0.7;
                sharpness = 6;
                band = v => Math.Clamp(1.3 - (v / horizon * 1.5), 0, 1);
                break;
            case CloudStyle.Clear: // A bright sky with a few wisps.
                cloudThreshold += 0.18;
                opacity = 0.7;
                break;
        }

        double aspect = canvas.Aspect;
        // The lit rim faces the sun.
        double towardsU = (scene.Light.U - 0.5) * 0.02;
        canvas.Shade((u, v, current) =>
        {
            if (v > horizon)
            {
                return null;
            }

            // Besides the style's band, every cloud fades out over the last 15% above the horizon.
            double weight = band(v) * Math.Clamp((horizon - v) / (horizon * 0.15), 0, 1);
            if (weight <= 0)
            {
                return null;
            }

            double field = scene.Noise.Fbm(u * aspect * scaleU, v * scaleV, 5);
            // Sharpness sets how quickly the noise above cloudThreshold turns into solid cloud: at
            // 4, the full shape is reached 0.25 above the threshold.
            double shape = Math.Clamp((field - cloudThreshold) * sharpness, 0, 1) * weight;
            if (shape <= 0)
            {
                return null;
            }

            // A second sample is taken from a point shifted towards the sun and 0.012 upwards.
            // Where the cloud is denser here than there, the pixel faces the light and gets the
            // rim colour; otherwise it gets the belly colour.
            double lit = scene.Noise.Fbm((u + towardsU) * aspect * scaleU, (v + -0.012) * scaleV, 5);
            double lighting = Math.Clamp((field - lit) * 10, -1, 1);
            Rgb color = lighting >= 0 ? cloud.Lerp(rim, lighting * 0.8) : cloud.Lerp(belly, -lighting);
            return current.Lerp(color, shape * opacity);
        });
    }
}
