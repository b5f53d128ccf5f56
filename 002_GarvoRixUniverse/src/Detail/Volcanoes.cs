/*
 * Draws a volcano. Cone fills a jittered outline with per-pixel rock shading and a lava glow that
 * fades down from the vent, and Plume stacks ash puffs that rise and lean above a given crater
 * height. FlankHalfWidth solves the same slope curve the outline uses, so callers can find the
 * cone's width at any height. Vertical values grow downward, so topV lies above baseV.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>A volcano cone and its eruption plume.</summary>
public static class Volcanoes
{
    /// <summary>
    /// A volcano cone: a broad base tapering to a flat-topped crater, with a glow in the
    /// crater when close.
    /// </summary>
    public static void Cone(Canvas canvas, UniverseScene scene, double peak, double baseV,
        double height, double half, Rgb rock, bool far)
    {
        double aspect = canvas.Aspect;
        double topV = baseV - height;
        double craterHalf = half * 0.12;
        var rng = scene.Random;

        // Outline: left slope (jittered), crater rim, right slope.
        var polygon = new List<Vec> { new(peak - half, baseV) };
        for (int i = 1; i < 14; i++)
        {
            // Each flank point rises with t^1.8, so the slope is gentle at the foot and steep near
            // the rim: at t = 0.5 a point is halfway across but only about 29% of the way up. The
            // ±0.004 jitter roughens the silhouette.
            double t = i / 14.0;
            double u = -half + (half - craterHalf) * t;
            double v = baseV - height * Math.Pow(t, 1.8) + rng.Range(-0.004, 0.004);
            polygon.Add(new Vec(peak + u, v));
        }
        // t = 1 would land on the rim corner, so both loops stop at 13, and these four points draw
        // the rim with a shallow dip between them.
        polygon.Add(new Vec(peak - craterHalf, topV));
        polygon.Add(new Vec(peak - craterHalf * 0.3, topV + 0.012));
        polygon.Add(new Vec(peak + craterHalf * 0.3, topV + 0.01));
        polygon.Add(new Vec(peak + craterHalf, topV));
        for (int i = 13; i >= 1; i--)
        {
            double t = i / 14.0;
            double u = half - (half - craterHalf) * t;
            double v = baseV - height * Math.Pow(t, 1.8) + rng.Range(-0.004, 0.004);
            polygon.Add(new Vec(peak + u, v));
        }
        polygon.Add(new Vec(peak + half, baseV));

        canvas.FillPolygon(polygon, (pu, pv) =>
        {
            double side = (pu - peak) / half;                 // -1 .. 1 across
            double along = Math.Clamp((pv - topV) / height, 0, 1);

            // Shading from the light direction: faces toward/away the sun.
            double facing = -side * scene.LightSide;
            // ridge is the pixel's angle around a point just above the crater, so noise taken
            // along it makes streaks that run down from the summit.
            double ridge = Math.Atan2((pu - peak) * aspect, (pv - topV) + 0.02);
            double bands = (scene.Noise.Fbm(ridge * 14.0 + 100.0, along * 3.0, 3) - 0.5) * 0.7;
            double grain = (scene.Noise.Fbm(pu * aspect * 70.0, pv * 70.0, 2) - 0.5) * 0.3;
            Rgb shaded = scene.Shade(rock, facing * 0.5 + bands + grain - along * 0.2);

            // A hot glow creeps down the slopes near the vent.
            double glow = Math.Exp(-along * 9.0) * (far ? 0.3 : 0.75);
            return shaded.Lerp(Swatches.Lava, glow);
        }, 1);

        if (!far)
        {
            canvas.AddGlow(new Vec(peak, topV + 0.005), 0.12, Swatches.Lava, 0.5);
            // The cap reuses the outline's four rim points, so it fills exactly the crater dip.
            canvas.FillPolygon(
            [
                new Vec(peak - craterHalf, topV), new Vec(peak + craterHalf, topV),
                new Vec(peak + craterHalf * 0.3, topV + 0.01), new Vec(peak - craterHalf * 0.3, topV + 0.012),
            ], Swatches.HotLava, 1);
        }
    }

    /// <summary>A tall eruption plume of ash puffs above the crater.</summary>
    public static void Plume(Canvas canvas, UniverseScene scene, double peak, double topV,
        double height)
    {
        var rng = scene.Random;
        Rgb ash = scene.Palette.Stone.Darken(0.55).Lerp(scene.Palette.SkyTop, 0.2);

        // Scale with the mountain so a distant one still reads: at least this big.
        double scale = Math.Clamp(height / 0.35, 0.35, 1.0);
        double lean = rng.Range(0.06, 0.16) * scale * (rng.Chance(0.5) ? 1 : -1);
        // Puffs run from the top (t = 1) down to the vent, so each lower puff is drawn after the
        // ones above it.
        for (int i = 15; i >= 0; i--)
        {
            double t = i / 15.0;
            double radius = (0.03 + t * 0.09) * scale;
            Vec at = new(peak + lean * t * t + rng.Range(-0.02, 0.02) * scale,
                topV - 0.02 * scale - t * height * 0.75 + rng.Range(-0.01, 0.01) * scale);
            // fire is 1 at the vent and about 0.02 at the top puff; it scales how much of each
            // puff's lower half takes the lava tint.
            double fire = Math.Exp(-t * 4.0);
            int seed = i * 37;
            double aspect = canvas.Aspect;
            // Fill the puff's bounding box with per-pixel coverage — round circles were too
            // tidy for a plume of smoke.
            canvas.FillRect(at.U - radius * 1.7 / aspect, at.V - radius * 1.7,
                at.U + radius * 1.7 / aspect, at.V + radius * 1.7, (pu, pv) =>
                {
                    double x = (pu - at.U) * aspect / radius;
                    double y = (pv - at.V) / radius;
                    double distance = Math.Sqrt(x * x + y * y);
                    double wobble = 0.82 + scene.Noise.Fbm(pu * aspect * 18 + seed,
                        pv * 18, 3) * 0.4;
                    // A puff is solid out to distance wobble and fades to nothing 0.45 radii
                    // further out: with wobble 1, alpha is 1 at 1.0, 0.5 at 1.225 and 0 at 1.45.
                    double alpha = Math.Clamp((wobble + 0.45 - distance) / 0.45, 0, 1);
                    if (alpha <= 0)
                    {
                        return (null, 0.0);
                    }

                    // Top is lit from above, bottom warmed by the glow below.
                    double down = Math.Clamp(y, -1, 1);
                    double grain = (scene.Noise.Fbm(pu * aspect * 25, pv * 25, 3) - 0.5) * 0.6;
                    // The ragged lobes at the rim sit a bit open, like they're thinning out.
                    double lobes = Math.Max(0, distance / wobble - 0.8) * 0.4;
                    Rgb shaded = scene.Shade(ash, -down * 0.3 + grain
                        + scene.Round(pu, at.U, radius / aspect) * 0.3 - lobes);
                    return (shaded.Lerp(Swatches.Lava.Darken(0.2), Math.Max(0, down) * fire * 0.8),
                        0.96 * alpha);
                });
        }
    }

    /// <summary>Half-width of the cone at a given height.</summary>
    public static double FlankHalfWidth(double v, double baseV, double height, double half)
    {
        double along = Math.Clamp((baseV - v) / height, 0, 1);
        double craterHalf = half * 0.12;
        // Inverts the outline curve, since along^(1/1.8) recovers t: along 0.287 gives t = 0.5 and
        // a half-width of 0.56 × half. Heights above the crater clamp to the crater's width, and
        // heights below the base to the full half-width.
        return half - (half - craterHalf) * Math.Pow(along, 1 / 1.8);
    }
}
