/*
 * Paints one-off sky events, chosen by the recipe's SkyEvent, in two passes that the sky painter
 * calls around the cloud deck. Aurora, comet and shooting stars go behind the clouds. Rainbow,
 * birds and dragon go in front, followed by a lightning bolt whenever the weather is a storm. Most
 * painters draw all of their placement from the shared scene.Random. Which events run, and in what
 * order, therefore changes the values that later draws receive. Sprites use canvas primitives, and
 * the aurora and rainbow shade every pixel, blending into the colour already there.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// The sky events: aurora, comet, shooting stars and rainbow (fourth-edition
/// pictures), plus the flock of birds and the armoured dragon the illustration
/// adds at random - the last two flying in front of the clouds.
/// </summary>
public static class SkyEventLayer
{
    /// <summary>The events painted behind the cloud deck.</summary>
    public static void PaintBehindClouds(Canvas canvas, UniverseScene scene)
    {
        switch (scene.Recipe.SkyEvent)
        {
            case SkyEvent.Aurora:
                Aurora(canvas, scene);
                break;
            case SkyEvent.Comet:
                Comet(canvas, scene);
                break;
            case SkyEvent.ShootingStars:
                ShootingStars(canvas, scene);
                break;
        }
    }

    /// <summary>
    /// The events painted over the cloud deck, followed by storm lightning. The lightning runs
    /// whatever event the recipe picked.
    /// </summary>
    public static void PaintInFrontOfClouds(Canvas canvas, UniverseScene scene)
    {
        switch (scene.Recipe.SkyEvent)
        {
            case SkyEvent.Rainbow:
                Rainbow(canvas, scene);
                break;
            case SkyEvent.Birds:
                Birds(canvas, scene);
                break;
            case SkyEvent.Dragon:
                Dragon(canvas, scene);
                break;
        }

        // The shared bolt obeys the shared weather.
        if (scene.Weather == Weather.Storm)
        {
            Lightning(canvas, scene);
        }
    }

    // -- aurora -----------------------------------------------------------

    private static void Aurora(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        double baseV = random.Range(0.18, 0.3);
        double wave = random.Range(2, 4);
        double phase = random.Range(0, 6);
        Rgb green = Swatches.SkyEvent.AuroraGreen;
        Rgb violet = Swatches.SkyEvent.AuroraViolet;

        canvas.Shade((u, v, current) =>
        {
            double flicker = scene.Noise.Fbm((u * aspect * 40) + 200, v * 2, 2);
            // The curtain's lower edge is a slow sine swell plus two noise wobbles, centred
            // between 0.18 and 0.3 of the height.
            double bottom = baseV
                + (Math.Sin((u * wave * Math.PI) + phase) * 0.06)
                + (scene.Noise.Fbm1D((u * 3) + 50, 3) * 0.05)
                + ((scene.Noise.Fbm((u * aspect * 25) + 300, 1.5, 2) - 0.5) * 0.04);
            // How far above the curtain's lower edge the pixel sits.
            double into = bottom - v;
            // The curtain is painted only from 0.05 below its edge to 0.22 above it.
            if (into < -0.05 || into > 0.22)
            {
                return null;
            }

            // Below the edge, the glow dies off quickly; at into = -0.02 it is exp(-1.2) * 0.3,
            // about 0.09. Above the edge, it ramps from 0.3 to full strength over 0.03.
            double strength = into < 0
                ? Math.Exp(into * 60) * 0.3
                : Math.Min(1.0, 0.3 + (into / 0.03 * 0.7));
            // The light fades with height, to about a quarter by into = 0.1, and flickers with
            // noise in thin vertical bands.
            double fade = Math.Exp(-Math.Max(0, into) * 14) * (0.4 + (flicker * 0.8));
            // The colour turns fully violet by 0.2 above the edge.
            Rgb tint = green.Lerp(violet, Math.Clamp(into * 5, 0, 1));
            return current.Lerp(current.Lighten(0.2).Lerp(tint, 0.75), strength * fade * 0.55);
        });
    }

    // -- comet ------------------------------------------------------------

    private static void Comet(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        Vec head = new(random.Range(0.2, 0.8), random.Range(0.1, 0.25));
        // Adding π flips the tail to the other side, so the tail trails left or right of the head
        // within about ±0.5 radians.
        double angle = random.Range(-0.5, 0.5) + (random.Chance(0.5) ? 0 : Math.PI);
        double length = random.Range(0.28, 0.4);

        // Dissipating tail: dim gas circles trailing away from the head.
        const int circles = 24;
        // Drawing from the far end back to the head puts the brighter circles near the head on
        // top.
        for (int j = circles; j >= 0; j--)
        {
            double fraction = (double)j / circles;
            // U steps are divided by the aspect ratio to keep the tail's proportions on wide
            // canvases. The absolute sine, plus an extra 0.04 lift, always bends the tail upwards.
            Vec circle = new(
                head.U + (Math.Cos(angle) * length * fraction / canvas.Aspect),
                head.V - (Math.Abs(Math.Sin(angle)) * length * fraction * 0.5) - (fraction * 0.04));
            // The radius grows from 0.006 at the head to 0.032 at the end, while the opacity falls
            // from 0.28 to 0.
            canvas.FillCircle(circle, 0.006 + (fraction * 0.026), Swatches.SkyEvent.CometTail, 0.28 * (1 - fraction), 1.0);
        }

        canvas.AddGlow(head, 0.05, Swatches.SkyEvent.CometHead, 0.8);
        canvas.FillCircle(head, 0.006, Rgb.White, 1.0, 0.0);
    }

    // -- shooting stars ------------------------------------------------------

    public static IReadOnlyList<(Vec Start, double DirU, double DirV)> ShootingStarPaths(IRandomSource r)
    {
        ArgumentNullException.ThrowIfNull(r);
        int count = 1 + r.Next(3);
        double heading = r.Chance(0.5) ? 1 : -1;
        double steepness = r.Range(0.35, 0.6);
        List<(Vec, double, double)> paths = [];
        for (int i = 0; i < count; i++)
        {
            Vec start = new(r.Range(0.1, 0.9), r.Range(0.05, 0.3));
            double length = r.Range(0.06, 0.12);
            // DirV is always positive, so every star moves down the picture towards its head at
            // Start + (DirU, DirV).
            paths.Add((start, length * heading, length * (steepness + r.Range(-0.04, 0.04))));
        }

        return paths;
    }

    private static void ShootingStars(Canvas canvas, UniverseScene scene)
    {
        foreach ((Vec start, double dirU, double dirV) in ShootingStarPaths(scene.Random))
        {
            // Bright head fading into a thin trail.
            const int steps = 10;
            // Ten segments grow in width, from 0.0015 to 0.003, and in opacity, up to 0.8, towards
            // the head end.
            for (int j = 0; j < steps; j++)
            {
                double from = (double)j / steps;
                double to = (double)(j + 1) / steps;
                canvas.DrawLine(
                    new Vec(start.U + (dirU * from), start.V + (dirV * from)),
                    new Vec(start.U + (dirU * to), start.V + (dirV * to)),
                    0.0015 + (to * 0.0015), Rgb.White, to * 0.8);
            }

            canvas.AddGlow(new Vec(start.U + dirU, start.V + dirV), 0.012, Rgb.White, 0.5);
        }
    }

    // -- rainbow ----------------------------------------------------------

    private static void Rainbow(Canvas canvas, UniverseScene scene)
    {
        double aspect = canvas.Aspect;
        // The arc stands on the side of the horizon away from the sun.
        Vec center = new(
            scene.Light.U < 0.5 ? scene.Random.Range(0.6, 0.8) : scene.Random.Range(0.2, 0.4),
            scene.HorizonV + 0.08);
        double radius = scene.Random.Range(0.38, 0.5);
        const double width = 0.045;

        canvas.Shade((u, v, current) =>
        {
            // Pixels more than 0.02 below the horizon are never touched.
            if (v > scene.HorizonV + 0.02)
            {
                return null;
            }

            double dx = (u - center.U) * aspect;
            double dy = v - center.V;
            // t measures the position across the ribbon: 0 on the inner circle of the given radius
            // and 1 at 0.045 outside it. Anything else is skipped.
            double t = ((Math.Sqrt((dx * dx) + (dy * dy)) - radius) / width);
            if (t < 0 || t > 1)
            {
                return null;
            }

            // The hue runs across the ribbon, red inside to violet outside.
            Rgb color = Rgb.FromHsv(0.78 * t, 0.8, 1.0);
            // Intensity peaks at 0.28 in the middle of the ribbon. It also fades towards the
            // centre's height: at the horizon, which lies 0.08 above the centre, the factor is
            // 0.48.
            double intensity = Math.Sin(t * Math.PI)
                * 0.28
                * Math.Clamp((center.V - v) * 6, 0, 1);
            return current.Lerp(color, intensity);
        });
    }

    // -- birds ------------------------------------------------------------

    private static void Birds(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        // A V-shaped flock of chevrons trailing behind a lead bird.
        Vec lead = new(random.Range(0.25, 0.75), random.Range(0.12, 0.3));
        double face = random.Chance(0.5) ? 1 : -1;
        Rgb color = scene.Palette.SkyTop.Darken(0.7);
        int count = 5 + random.Next(6);
        for (int i = 0; i < count; i++)
        {
            // Rank pairs up the birds behind the leader: i = 0 gives 0, 1 and 2 give 1, and 3 and
            // 4 give 2. The alternating wing sign puts one bird of each pair on each arm of the V.
            int rank = (i + 1) / 2;
            double wing = i % 2 == 0 ? 1 : -1;
            Vec bird = new(
                lead.U - (face * rank * 0.025) + random.Range(-0.005, 0.005),
                lead.V + (wing * rank * 0.018) + random.Range(-0.004, 0.004));
            double size = random.Range(0.008, 0.013);
            double droop = random.Range(-0.4, 0.6);
            // Each chevron runs tip, dip, body, dip, tip. A droop between -0.4 and 0.6 of the size
            // raises or lowers the wing tips, and horizontal spans are divided by the aspect
            // ratio.
            Vec left = new(bird.U - (size / canvas.Aspect * 1.6), bird.V - (size * droop));
            Vec right = new(bird.U + (size / canvas.Aspect * 1.6), bird.V - (size * droop));
            Vec leftDip = new(bird.U - (size / canvas.Aspect * 0.5), bird.V - (size * 0.25));
            Vec rightDip = new(bird.U + (size / canvas.Aspect * 0.5), bird.V - (size * 0.25));
            canvas.DrawLine(left, leftDip, 0.0022, color);
            canvas.DrawLine(leftDip, bird, 0.0022, color);
            canvas.DrawLine(bird, rightDip, 0.0022, color);
            canvas.DrawLine(rightDip, right, 0.0022, color);
        }
    }

    // -- dragon -----------------------------------------------------------

    private static void Dragon(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        double size = random.Range(0.05, 0.08);
        double facing = random.Chance(0.5) ? 1 : -1;
        Vec at = new(random.Range(0.2, 0.8), random.Range(0.14, 0.3));

        // Maps local dragon coordinates to the canvas. The size scales the shape, facing mirrors
        // it, and x is divided by the aspect ratio. Negative y is higher in the picture.
        Vec P(double x, double y) => new(at.U + (facing * x * size / aspect), at.V + (y * size));

        Rgb color = scene.Palette.SkyTop.Darken(0.65);

        // Sinuous body and tail along the flight line.
        const int segments = 10;
        for (int i = 0; i < segments; i++)
        {
            double from = (double)i / segments;
            double to = (double)(i + 1) / segments;
            // The body runs from the head at x = 1 back to the tail tip at x = -1.6, swaying by
            // 0.12 of the size.
            Vec a = P(1 - (from * 2.6), Math.Sin(from * 5) * 0.12);
            Vec b = P(1 - (to * 2.6), Math.Sin(to * 5) * 0.12);
            // The stroke tapers from 0.14 of the size at the neck to about a quarter of that on
            // the last tail segment.
            canvas.DrawLine(a, b, size * 0.14 * (1 - (from * 0.85)), color);
        }

        // Head and horn.
        canvas.FillPolygon([P(1.0, -0.06), P(1.35, 0), P(1.0, 0.08)], color);
        canvas.DrawLine(P(1.05, -0.05), P(0.95, -0.2), size * 0.03, color);

        // Two wings, one reaching above the body and one below it.
        foreach (double wing in new[] { -1.0, 0.6 })
        {
            canvas.FillPolygon(
                [
                    P(0.55, 0.0),
                    P(0.2, wing * 0.9),
                    P(-0.1, (wing * 0.6) + 0.05),
                    P(-0.05, 0.05)
                ],
                color);
        }
    }

    // -- lightning --------------------------------------------------------

    /// <summary>The shared storm bolt, shaped from the illustration's ones.</summary>
    private static void Lightning(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        double u = random.Range(0.15, 0.85);
        double v = random.Range(0.05, 0.15);
        // Each step descends at least 0.02, so the loop always ends once the bolt is 0.05 above
        // the horizon.
        double bottom = scene.HorizonV - 0.05;
        Rgb color = Swatches.SkyEvent.Lightning;
        canvas.AddGlow(new Vec(u, v), 0.25, color, 0.25);
        while (v < bottom)
        {
            double nextU = u + random.Range(-0.025, 0.025);
            double nextV = v + random.Range(0.02, 0.045);
            // Each segment is drawn twice: a wide, faint tinted halo first, then a thin white core
            // on top.
            canvas.DrawLine(new Vec(u, v), new Vec(nextU, nextV), 0.009, color, 0.2);
            canvas.DrawLine(new Vec(u, v), new Vec(nextU, nextV), 0.0025, Rgb.White);
            // A quarter of the joints sprout a short side branch that always points downwards.
            if (random.Chance(0.25))
            {
                canvas.DrawLine(
                    new Vec(nextU, nextV),
                    new Vec(nextU + random.Range(-0.05, 0.05), nextV + random.Range(0.02, 0.05)),
                    0.0015, color, 0.8);
            }

            u = nextU;
            v = nextV;
        }
    }
}
