/*
 * Draws a planet in layers: the back half of a ring if it has one, a soft glow, the body shaded
 * pixel by pixel as a lit hemisphere with craters or wavy bands, the front half of the ring, and
 * sometimes a moon. Ring draws one half of four concentric strips, so Planet calls it once before
 * and once after the body fill and the body covers the back half. Every random value comes from
 * the one IRandomSource in a fixed order.
 */
namespace GarvoRix.Universe.Detail;

using GarvoRix.Core.Randomness;

/// <summary>The planets and their rings: each with shading, cratering or banding,
/// the scene's light, and sometimes a moon.</summary>
public static class Planets
{
    //═════════════════════════════════════════════════════════════════
    //
    //  PLANETS
    //
    //═════════════════════════════════════════════════════════════════

    /// <summary>What kind of world a planet is.</summary>
    public enum PlanetKind { Ringed, Banded, Rocky }

    /// <summary>
    /// One planet: a body kind, shading, cratering/banding, and sometimes a ring
    /// and a moon pass.
    /// </summary>
    /// <seealso cref="T:GarvoRix.Universe.Detail.Planets.PlanetKind" />
    public static void Planet(
        Canvas canvas,
        UniverseScene scene,
        IRandomSource r,
        Vec at,
        double radius,
        Rgb color)
    {
        double aspect  = canvas.Aspect;
        // The drawn value is cast straight to PlanetKind, so 0, 1 and 2 map to Ringed, Banded and
        // Rocky in declared order.
        var    kind    = (PlanetKind)r.Next(3);
        // Tilt, ring colour and band frequency are drawn for every kind, even when they go unused,
        // so the random values that follow keep their positions; moving or removing any of these
        // draws changes every planet drawn from the same source.
        double tilt    = RandomExtensions.Range(r, 0.12, 0.35);
        Rgb    ringColour =
            color.Lighten(0.4).Lerp(
                Rgb.FromHsv(r.NextDouble(), 0.3, 0.9),
                RandomExtensions.Range(r, 0.0, 0.5));
        // The band frequency is in radians per unit of normalised height: with 12, nv going from -1
        // to 1 sweeps 24 radians, which is about four sine periods.
        double bandFrequency = RandomExtensions.Range(r, 9, 18);

        // The back half goes down first so the body fill below paints over the part of it behind
        // the planet.
        if (kind == PlanetKind.Ringed)
            Ring(canvas, at, radius, ringColour, front: false, tilt);

        canvas.AddGlow(at, radius * 1.5, color, 0.2);

        // Crater centres lie within ±0.7 and radii within 0.08–0.2, all in unit-disc coordinates.
        // The seven crater draws happen only for rocky worlds.
        var craters =
            kind == PlanetKind.Rocky
                ? Enumerable
                    .Range(0, 7)
                    .Select(_ => (
                        RandomExtensions.Range(r, -0.7, 0.7),
                        RandomExtensions.Range(r, -0.7, 0.7),
                        RandomExtensions.Range(r, 0.08, 0.2)))
                    .ToList()
                : [];

        canvas.FillCircle(at, radius, (pu, pv) =>
        {
            // Dividing by radius maps the disc to a unit circle. The U offset is multiplied by
            // aspect because positions in U are stored divided by it, as the moon's position is
            // below.
            double nu = (pu - at.U) * aspect / radius;
            double nv = (pv - at.V) / radius;
            // z is the height of a unit hemisphere. Max guards against edge pixels where rounding
            // puts nu² + nv² just over 1.
            double z  = Math.Sqrt(Math.Max(0.0, 1.0 - nu * nu - nv * nv));
            // Lit from the scene's light side.
            double light = nu * -scene.LightSide * 0.75 + z * 0.35 - nv * 0.2;

            // At the centre z = 1, so light = 0.35. If LightSide were 1, the limb at nu = -1 would
            // get 0.75, and the limb at nu = 1 would get -0.75.
            double texture;
            if (kind == PlanetKind.Rocky)
            {
                texture = (scene.Noise.Fbm(nu * 4 + 20, nv * 4 + 20, 4) - 0.5) * 0.5;
                foreach ((double cu, double cv, double cr) in craters)
                {
                    double cd = Math.Sqrt((nu - cu) * (nu - cu) + (nv - cv) * (nv - cv)) / cr;
                    // Craters add up where they overlap. A point at normalised distance 0.5 from a
                    // crater centre darkens by 0.25; one at 0.9 is on its raised rim and brightens
                    // by 0.15.
                    if (cd < 1.0) texture += cd < 0.8 ? -0.25 : 0.15;
                }
            }
            else
            {
                // Ringed and Banded worlds both take this branch. The noise term bends the bands
                // so they wobble instead of running straight.
                texture =
                    Math.Sin(nv * bandFrequency + scene.Noise.Fbm(nu * 3, nv * 6, 3) * 4) * 0.18;
            }

            // Only the lighting is clamped to [-1, 1]. The texture is added afterwards, so craters
            // can still push the value past either end.
            return scene.Shade(color, Math.Clamp(light, -1, 1) + texture);
        });

        if (kind == PlanetKind.Ringed)
            Ring(canvas, at, radius, ringColour, front: true, tilt);

        // Returns unless Chance(r, 0.4) holds, so no moon draws are taken from r on the early
        // path.
        if (!RandomExtensions.Chance(r, 0.4)) return;

        // A moon: a smaller round world out beyond.
        double side    = RandomExtensions.Chance(r, 0.5) ? 1 : -1;
        // The moon sits 1.8 to 2.6 radii to the left or right, divided by aspect like every other
        // U offset, and up to 0.6 radii above or below.
        var    moonAt  =
            new Vec(
                at.U + side * radius * RandomExtensions.Range(r, 1.8, 2.6) / aspect,
                at.V + radius * RandomExtensions.Range(r, -0.6, 0.6));
        double moonR   = radius * RandomExtensions.Range(r, 0.15, 0.25);
        var    moon    = Rgb.FromHsv(r.NextDouble(), 0.15, 0.85);
        canvas.FillCircle(moonAt, moonR, (pu, _) =>
        {
            double nu = (pu - moonAt.U) * aspect / moonR;
            // The moon is shaded by horizontal position alone, with no z term, plus a 0.1 base. It
            // gets no glow and no texture.
            return scene.Shade(moon, nu * -scene.LightSide * 0.7 + 0.1);
        });
    }

    /// <summary>
    /// A ring around a planet: <paramref name="front" /> is the part in front of
    /// the surface, the other half behind it, both tilted by the same amount.
    /// </summary>
    /// <seealso cref="M:GarvoRix.Universe.Detail.Planets.Planet(GarvoRix.Universe.Canvas,GarvoRix.Universe.UniverseScene,GarvoRix.Core.Randomness.IRandomSource,GarvoRix.Universe.Vec,System.Double,GarvoRix.Universe.Rgb)" />
    public static void Ring(
        Canvas canvas,
        Vec center,
        double radius,
        Rgb color,
        bool front,
        double tilt = 0.2)
    {
        // Five radii give four strips, one between each pair of neighbours, for example 1.35 to
        // 1.5 for i = 0.
        double[] bands = [1.35, 1.5, 1.62, 1.75, 1.9];

        for (int i = 0; i + 1 < bands.Length; i++)
        {
            var outer = new List<Vec>();
            var inner = new List<Vec>();

            for (int step = 0; step <= 48; step++)
            {
                // The front half sweeps θ from 0 to π, where sin θ ≥ 0, so its points lie at V ≥
                // center.V. The back half sweeps π to 2π. Each arc has 49 points.
                double theta =
                    (front ? 0.0 : Math.PI)
                    + Math.PI * step / 48.0;

                outer.Add(
                    new Vec(
                        center.U + Math.Cos(theta) * radius * bands[i + 1]
                        / canvas.Aspect,
                        center.V + Math.Sin(theta) * radius * bands[i + 1] * tilt));

                inner.Add(
                    new Vec(
                        center.U + Math.Cos(theta) * radius * bands[i] / canvas.Aspect,
                        center.V + Math.Sin(theta) * radius * bands[i] * tilt));
            }

            // Reversing the inner arc makes one closed outline: out along the outer edge and back
            // along the inner one.
            inner.Reverse();

            // Even strips take the ring colour and odd strips a 20% darker shade. The front half
            // is drawn more opaque (0.8) than the back (0.55).
            canvas.FillPolygon(
                [..outer, ..inner],
                i % 2 == 0 ? color : color.Darken(0.2),
                front ? 0.8 : 0.55);
        }
    }
}
