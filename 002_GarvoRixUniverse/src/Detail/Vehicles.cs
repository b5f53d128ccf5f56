/*
 * Paints one car from fixed fractions of size and baseV, the car's bottom edge, so the whole car
 * scales together: a ground shadow, two tyres, a shaded body slab, a trapezoid cabin and roof
 * line, then a lamp, an optional road beam and a glow on each side. When away is set, the head
 * lamps become tail lamps, round lamps become bars with a light bar between them, and the grille
 * is left out.
 */

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A small car, seen from behind or head-on: a body, a cabin, two tyres, and two lamps that
/// glow brighter when the lights are on.
/// </summary>
public static class Vehicles
{
    public static void Car(Canvas canvas, UniverseScene scene, double u, double baseV,
        double size, Rgb body, bool away)
    {
        double halfW = size / 2;
        // Height follows width times the canvas aspect, so the car keeps its proportions on any
        // canvas; for size 0.1 and aspect 1.5, tall is 0.093, the body starts 0.054 above baseV
        // and the cabin top sits 0.093 above it.
        double tall = size * canvas.Aspect * 0.62;
        double bodyTop = baseV - tall * 0.58;
        double cabTop = baseV - tall;
        bool lit = scene.LightsOn;
        Rgb lamp = away ? Swatches.Vehicles.Tail : Swatches.Vehicles.Head;
        // With the lights off the glow strength drops to 40%, so the lamps still shine faintly.
        double glow = Neon.GlowStrength(scene) * (lit ? 1.0 : 0.4);

        // Shadow on the ground.
        canvas.FillRect(u - halfW * 1.25, baseV - tall * 0.05, u + halfW * 1.25,
            baseV + tall * 0.09, Swatches.Vehicles.CarShadow, 0.75);

        // Tyres.
        foreach (double side in new[] { -1.0, 1.0 })
        {
            canvas.FillRect(u + side * halfW * 0.78 - halfW * 0.17, baseV - tall * 0.13,
                u + side * halfW * 0.78 + halfW * 0.17, baseV, Swatches.Vehicles.Tyre, 1);
        }

        // Body — a slab with a flatter top edge, lit from above more than below.
        canvas.FillRect(u - halfW, bodyTop, u + halfW, baseV, (pu, pv) =>
        {
            // height runs from 0 at the body's top to 1 at baseV, so the top row is lightened 25%
            // and the bottom darkened 40%, while the far sides lose another 30%; the Max guards a
            // body of zero height.
            double height = Math.Clamp((pv - bodyTop) / Math.Max(1e-4, baseV - bodyTop), 0, 1);
            double side = Math.Abs(pu - u) / halfW;
            return body.Lighten((1 - height) * 0.25).Darken(side * side * 0.3 + height * height * 0.4);
        });

        // Cabin: windscreen and side glass, slightly narrower and shorter.
        canvas.FillPolygon(
        [
            new Vec(u - halfW * 0.82, bodyTop), new Vec(u + halfW * 0.82, bodyTop),
            new Vec(u + halfW * 0.58, cabTop), new Vec(u - halfW * 0.58, cabTop),
        ], (_, pv) => Swatches.Vehicles.CabGlass.Lighten(
            (1 - (pv - cabTop) / Math.Max(1e-4, bodyTop - cabTop)) * 0.25));

        // Roof line.
        canvas.FillRect(u - halfW * 0.58, cabTop, u + halfW * 0.58, cabTop + tall * 0.04,
            body.Lighten(0.45), 1);

        // A grille between the lamps when the car is coming straight at you.
        double lampV = baseV - tall * 0.38;
        if (!away)
        {
            canvas.FillRect(u - halfW * 0.5, lampV - tall * 0.07, u + halfW * 0.5,
                lampV + tall * 0.09, Swatches.Vehicles.Grille, 1);
        }

        // Lamps.
        foreach (double side in new[] { -1.0, 1.0 })
        {
            double lampU = u + side * halfW * 0.7;
            if (away)
            {
                canvas.FillRect(lampU - halfW * 0.2, lampV - tall * 0.05, lampU + halfW * 0.2,
                    lampV + tall * 0.06, lamp, 1);
            }
            else
            {
                canvas.FillCircle(new Vec(lampU, lampV), halfW * 0.15, lamp.Lighten(0.35), 1);
            }

            if (away && side > 0)
            {
                // A light bar across the boot between the lamps.
                canvas.FillRect(u - halfW * 0.42, lampV - tall * 0.012, u + halfW * 0.42,
                    lampV + tall * 0.012, lamp.Darken(0.55), 0.85);
            }

            // A short beam of light pooling on the road.
            if (lit)
            {
                // The beam runs from just under baseV to 1.4 car heights below it, darkening to
                // full at its far end.
                canvas.FillRect(lampU - halfW * 0.1, baseV + tall * 0.02, lampU + halfW * 0.1,
                    baseV + tall * 1.4, (_, pv) =>
                        lamp.Darken((pv - baseV) / (tall * 1.4)), 0.25);
            }

            // Head lamps throw a wider and stronger glow than tail lamps: a radius of 1.7
            // half-widths against 1.1, and a strength of 0.45 against 0.3, both scaled by glow.
            canvas.AddGlow(new Vec(lampU, lampV), halfW * (away ? 1.1 : 1.7),
                lamp, (away ? 0.3 : 0.45) * glow);
        }
    }
}
