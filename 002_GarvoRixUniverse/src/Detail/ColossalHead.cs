/*
 * Paints a fallen colossal stone head with a soft ground shadow, a carved face and one of four
 * headdresses. Paint makes its random choices in a fixed order and stores them in a Head. The Head
 * owns the local frame (centre, scale and a slight tilt) and converts between canvas and local
 * coordinates. The head polygon comes from Head.Outline, and Head.Color shades each of its pixels
 * from the slopes of the Relief height field, plus noise, cavity darkening, ground darkening and
 * moss. Crown spikes or the helmet crest are painted last so they sit over the skull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A colossal hewn head resting on the ground, with one of several headdresses.
/// </summary>
public static class ColossalHead
{
    public enum Headdress
    {
        Curls,
        Headcloth,
        Crown,
        Helmet
    }

    /// <param name="facing">-1..1.</param>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb stone, Rgb moss, double u, double groundV, double size, double facing, IRandomSource look)
    {
        // Arguments are evaluated left to right, so look is drawn from in this order: headdress,
        // open eyes (50%), broken nose (35%), then the chipped side. Reordering them changes every
        // head for a given seed.
        Head head = new(canvas.Aspect, u, groundV, size, facing, (Headdress)look.Next(4), look.Chance(0.5), look.Chance(0.35), look.Chance(0.5) ? -1 : 1);

        // The shadow band spans 1.25 head radii on each side of u, and 1 - across² makes it a
        // parabola. At the centre the shade is -0.6, at across 0.5 it is -0.45, and at the ends it
        // returns null and leaves the floor untouched.
        canvas.OnFloor(() => canvas.FillRect(u - head.Rx * 1.25, groundV - size * 0.02, u + head.Rx * 1.25, groundV + size * 0.03, (pu, _) =>
        {
            double across = (pu - u) / (head.Rx * 1.25);
            double side = 1 - across * across;
            return side <= 0 ? null : scene.Shade(scene.Palette.GroundTop, -0.6 * side);
        }, 0.55));

        canvas.FillPolygon(head.Outline(), (pu, pv) => head.Color(scene, stone, moss, pu, pv), alpha: 1);

        // Crown spikes and the crest are painted after the head fill so they overlap the top of
        // the skull.
        if (head.Wear == Headdress.Crown)
        {
            Crown(canvas, scene, stone, head);
        }
        else if (head.Wear == Headdress.Helmet)
        {
            Crest(canvas, scene, stone, head);
        }
    }

    /// <summary>
    /// Five spikes stand at local x -0.68, -0.34, 0, 0.34 and 0.68. Each is rooted 0.05 below the
    /// skull top so its base overlaps the head. The middle spike is 0.5 tall, the inner pair 0.42
    /// and the outer pair 0.32.
    /// </summary>
    private static void Crown(Canvas canvas, UniverseScene scene, Rgb stone, Head head)
    {
        double side = -scene.LightSide;
        for (int step = -2; step <= 2; step++)
        {
            double x = step * 0.34;
            double at = Head.TopY(x) + 0.05;
            double height = step is -2 or 2 ? 0.32 : step == 0 ? 0.5 : 0.42;
            double tip = at - height;
            Vec bottomLeft = head.ToCanvas(x - 0.13, at), bottomRight = head.ToCanvas(x + 0.13, at), apex = head.ToCanvas(x, tip);
            // Each spike is split down its axis into two triangles shaded +0.35 and -0.35, swapped
            // by the sign of the light side, so it reads as a faceted point.
            canvas.FillPolygon([bottomLeft, apex, head.ToCanvas(x, at)], scene.Shade(stone, side < 0 ? 0.35 : -0.35));
            canvas.FillPolygon([head.ToCanvas(x, at), apex, bottomRight], scene.Shade(stone, side < 0 ? -0.35 : 0.35));
        }
    }

    /// <summary>
    /// A ridged crest rising from the helmet.
    /// </summary>
    private static void Crest(Canvas canvas, UniverseScene scene, Rgb stone, Head head)
    {
        // sweep leans the crest top away from the facing direction, by up to 0.12 local units at
        // its middle.
        double sweep = -head.Facing * 0.12;
        List<Vec> path = [];

        // Up one side of the crest in canvas-x and back down the other.
        const int steps = 20;
        for (int step = 0; step <= steps; step++)
        {
            double span = (double)step / steps;
            double x = -0.42 + 0.84 * span;
            double arc = Math.Sin(Math.PI * span);
            path.Add(head.ToCanvas(x + sweep * Math.Sin(Math.PI * span), Head.TopY(x) - 0.08 - 0.34 * arc));
        }
        // The return path runs back along the skull, just under its top, so the polygon closes
        // without crossing itself and its base is hidden in the head.
        for (int step = steps; step >= 0; step--)
        {
            double x = -0.42 + 0.84 * step / steps;
            path.Add(head.ToCanvas(x, Head.TopY(x) + 0.03));
        }

        canvas.FillPolygon(path, (pu, pv) =>
        {
            (double cheek, double depth) = head.ToLocal(pu, pv);
            // Ridges fan out from local (0, -0.72) on the midline, since TopY(0) + 0.3 is -0.72.
            // Multiplying the angle by 22 alternates them quickly.
            double ridge = Math.Sin(Math.Atan2(cheek * 1.6, Head.TopY(0) + 0.3 - depth) * 22);
            // The 1e-9 makes the sign +1 on the midline instead of 0. Where |ridge| exceeds 0.93,
            // an extra -0.25 cuts a dark groove.
            double tone = -scene.LightSide * cheek * 0.8 + ridge * 0.22 * scene.LightSide * -Math.Sign(cheek + 1e-9) + 0.05;
            return scene.Shade(stone, Math.Clamp(tone + (Math.Abs(ridge) > 0.93 ? -0.25 : 0), -1, 1));
        });
    }

    // ── the head itself ─────────────────────────────────────────────────────

    private sealed class Head(double aspect, double u, double groundV, double size, double facing, Headdress wear, bool openEyes, bool brokenNose, int chipSide)
    {
        /// <summary>
        /// Rx is divided by aspect, so the head's half width in v-scale units is size * 0.42.
        /// </summary>
        public double Rx { get; } = size * 0.42 / aspect;
        public double Ry { get; } = size * 0.62;
        public double Facing { get; } = facing;
        public Headdress Wear { get; } = wear;

        /// <summary>
        /// The centre sits 0.88 Ry above the ground. Local y = 1 therefore falls 0.12 Ry below
        /// groundV, and the chin end is buried.
        /// </summary>
        private readonly double cu = u, cv = groundV - size * 0.62 * 0.88;

        /// <summary>
        /// The tilt is facing * 0.07 radians, at most about four degrees.
        /// </summary>
        private readonly double cos = Math.Cos(facing * 0.07);
        private readonly double sin = Math.Sin(facing * 0.07);

        /// <summary>
        /// Scales local units into aspect-corrected space, rotates by the tilt, then divides the
        /// horizontal part back by aspect; ToLocal undoes exactly these steps. Example: with facing
        /// 0, local (1, 0) maps to (cu + Rx, cv).
        /// </summary>
        public Vec ToCanvas(double x, double y)
        {
            double dx = x * Rx * aspect, dy = y * Ry;
            return new(cu + (dx * cos - dy * sin) / aspect, cv + dx * sin + dy * cos);
        }

        public (double Cheek, double Depth) ToLocal(double pu, double pv)
        {
            double dx = (pu - cu) * aspect, dy = pv - cv;
            return ((dx * cos + dy * sin) / (Rx * aspect), (-dx * sin + dy * cos) / Ry);
        }

        /// <summary>
        /// The bare profile has three pieces. Above y = -0.30 is an elliptical cap that reaches 0
        /// at y = -1.02, matching TopY(0). Down to y = 0.25 is a slight swell from 0.95 to about
        /// 0.98. Below that it tapers to 0.71 at y = 1.
        /// </summary>
        public double HalfWidth(double y)
        {
            double cheek = y < -0.30 ? 0.95 * Math.Sqrt(Math.Max(0, 1 - Math.Pow((y + 0.30) / 0.72, 2))) : y < 0.25 ? 0.95 + 0.03 * Math.Sin((y + 0.30) / 0.55 * Math.PI) : 0.95 - 0.24 * Math.Pow((y - 0.25) / 0.75, 1.4);
            // A headcloth makes the width at least 1.1 below y = -0.45, growing to 1.22 from y =
            // 0.9 down, and scales the cap above that by 1.06. A helmet scales the width by 1.05
            // above y = -0.25. The guarded headcloth arm must stay ahead of the plain one.
            return Wear switch
            {
                Headdress.Headcloth when y > -0.45 => Math.Max(cheek, 1.1 + 0.12 * Math.Clamp((y - 0.2) / 0.7, 0, 1)),
                Headdress.Helmet when y < -0.25 => cheek * 1.05,
                Headdress.Headcloth => cheek * 1.06,
                _ => cheek
            };
        }

        /// <summary>Top of the skull at <paramref name="x" />.</summary>
        public static double TopY(double x) => -0.30 - 0.72 * Math.Sqrt(Math.Max(0, 1 - Math.Pow(x / 0.95, 2)));

        /// <summary>
        /// The left side is traced from y = 1.10 up to -1.05 and the right side back down, 41
        /// samples each, so the points form one loop.
        /// </summary>
        public List<Vec> Outline()
        {
            List<Vec> outline = [];
            for (int side = -1; side <= 1; side += 2)
            {
                for (int step = 0; step <= 40; step++)
                {
                    double y = side < 0 ? 1.10 - 2.15 * step / 40 : -1.05 + 2.15 * step / 40;
                    double half = HalfWidth(y);
                    // The end samples at y = -1.05 are forced to 0 so both sides meet in a single
                    // top point.
                    if (y < -1)
                    {
                        half = 0;
                    }

                    // On the chipped side, a sine notch up to 0.12 deep, deepest at y = -0.70, is
                    // cut into the upper skull. Math.Max below stops the notch from crossing the
                    // midline.
                    if (side == chipSide && y > -0.85 && y < -0.55)
                    {
                        half -= 0.12 * Math.Sin((y + 0.85) / 0.3 * Math.PI);
                    }

                    Vec toCanvas = ToCanvas(side * Math.Max(0, half), y);
                    // Clamping to groundV flattens the buried bottom onto the ground line.
                    outline.Add(toCanvas with { V = Math.Min(groundV, toCanvas.V) });
                }
            }
            return outline;
        }

        /// <summary>Relief in local coordinates, positive proud of the plane.</summary>
        private double Relief(double x, double y)
        {
            // The facial midline shifts 0.16 toward the facing side. On the far side cheek is
            // divided by 0.78, so a feature 0.33 from the midline lands at about 0.26,
            // foreshortening that half.
            double cheek = x - Facing * 0.16;
            if (cheek * Facing < 0)
            {
                cheek /= 0.78;
            }

            double fromMidline = Math.Abs(cheek);
            // c sums signed Gaussian bumps and dips: positive values stand proud and negative
            // values are recessed.
            double c = 0;

            // A headcloth covers the face outside |x| 0.82, so nothing is carved there.
            if (Wear != Headdress.Headcloth || Math.Abs(x) < 0.82)
            {
                // A wide brow band runs at y = -0.22. At 0.33 either side of the midline sits a
                // deep socket at y = -0.07, with a smaller raised ball inside it.
                c += 0.45 * Gauss(0, y + 0.22, 1, 0.07) * Gauss(fromMidline, 0, 0.62, 1);
                c -= 0.75 * Gauss(fromMidline - 0.33, y + 0.07, 0.17, 0.10);
                c += 0.4 * Gauss(fromMidline - 0.33, y + 0.07, 0.12, 0.05);
                if (openEyes)
                {
                    // The 0.02 offset moves both pupils toward the facing direction: outward on
                    // the near side and inward on the far side.
                    c -= 0.45 * Gauss(fromMidline - 0.33 - (Facing * cheek > 0 ? 0.02 : -0.02), y + 0.07, 0.035, 0.035);
                }
                else
                {
                    c -= 0.35 * Gauss(fromMidline - 0.33, y + 0.05, 0.12, 0.012);
                }

                // Glabella swelling below it, so the brow reads as a mass rather than a seam.
                double swell = Math.Clamp((y + 0.15) / 0.45, 0, 1);
                double noseTop = brokenNose ? 0.22 : 0.33;
                // The bridge is full strength from y = -0.18 to noseTop and falls off outside that
                // with a 0.04 Gaussian. A broken nose ends it at 0.22 instead of 0.33.
                double beyond = y < -0.18 ? y + 0.18 : y - noseTop;
                double bridge = y > -0.18 && y < noseTop ? 1 : Gauss(0, beyond, 1, 0.04);

                // The bridge widens from 0.06 at y = -0.15 to 0.14 at y = 0.30, following swell.
                c += 0.65 * bridge * Gauss(cheek, 0, 0.06 + 0.08 * swell, 1);
                if (!brokenNose)
                {
                    // An intact nose gets a tip at y = 0.29 and two bumps 0.13 either side. A
                    // broken one gets a shallow dent instead.
                    c += 0.45 * Gauss(cheek, y - 0.29, 0.12, 0.07);
                    c += 0.28 * Gauss(fromMidline - 0.13, y - 0.31, 0.07, 0.05);
                }
                else
                {
                    c -= 0.15 * Gauss(cheek, y - 0.27, 0.12, 0.06);
                }

                // Then come cheek masses, creases beside the nose, two lip bands with a narrow
                // dark line between them at 0.522, a dip under them, and the chin at 0.8.
                c += 0.22 * Gauss(fromMidline - 0.47, y - 0.2, 0.2, 0.2);
                c -= 0.18 * Gauss(fromMidline - 0.27, y - 0.42, 0.06, 0.12);
                c += 0.35 * Gauss(cheek, y - 0.475, 0.23, 0.035);
                c += 0.40 * Gauss(cheek, y - 0.575, 0.19, 0.045);
                c -= 0.55 * Gauss(cheek, y - 0.522, 0.25, 0.012);
                c -= 0.20 * Gauss(cheek, y - 0.660, 0.15, 0.030);
                c += 0.30 * Gauss(cheek, y - 0.800, 0.22, 0.09);

                if (Wear is Headdress.Curls or Headdress.Crown)
                {
                    // With curls or a crown, a tall narrow bump is added at |x| 0.93, level with y
                    // = 0.12.
                    c += 0.3 * Gauss(Math.Abs(x) - 0.93, y - 0.12, 0.05, 0.17);
                }
            }

            // Headdress relief applies across the whole width, not only inside the face band.
            switch (Wear)
            {
                case Headdress.Curls:
                    if (y < -0.36)
                    {
                        c += 0.10 + Curl(x, y);
                    }

                    break;
                case Headdress.Headcloth:
                    if (y < -0.36 || Math.Abs(x) > 0.82)
                    {
                        // Pleats alternate ±0.08 about a 0.12 lift, one every 2π/46, about 0.14
                        // local units.
                        c += 0.12 + (Math.Sin(y * 46) > 0.2 ? 0.08 : -0.08);
                    }
                    else if (y < -0.30)
                    {
                        c += 0.25; // the brow-band above the fold
                    }

                    break;
                // A case whose when clause fails adds nothing. The crown adds only a band between
                // -0.48 and -0.30. The helmet adds a rim from -0.36 to -0.28 on top of its general
                // lift.
                case Headdress.Crown when y < -0.30 && y > -0.48:
                    c += 0.2;
                    break;
                case Headdress.Helmet when y < -0.28:
                    c += 0.22 + (y > -0.36 ? 0.1 : 0);
                    break;
            }

            return c;
        }

        /// <summary>
        /// One curl of hair on a staggered grid.
        /// </summary>
        private static double Curl(double x, double y)
        {
            // Cells are 0.15 local units. Odd rows, negative ones included since -1 % 2 is -1,
            // shift by half a cell, and the increment wraps negative remainders into 0..1.
            const double Size = 0.15;
            double row = Math.Floor(y / Size);
            double offset = (row % 2 == 0 ? 0 : 0.5);
            double cell = (x / Size + offset) % 1;
            if (cell < 0)
            {
                cell++;
            }

            double local = (cell - 0.5) * 2;
            double vertical = (y / Size - row - 0.5) * 2;
            double radius = Math.Sqrt(local * local + vertical * vertical);
            // Inside the unit disc is a dome with a central dimple: 0.14 - 0.1 = 0.04 at the
            // centre and about 0.115 at radius 0.5. Outside the disc a -0.05 gap separates curls.
            return radius > 1 ? -0.05 : 0.14 * Math.Sqrt(1 - radius * radius) - 0.1 * Gauss(radius, 0, 0.3, 1);
        }

        /// <summary>
        /// Returns 1 at the centre and e^-1, about 0.37, one width away along either axis.
        /// </summary>
        private static double Gauss(double dx, double dy, double sx, double sy) => Math.Exp(-(dx / sx * (dx / sx) + dy / sy * (dy / sy)));

        public Rgb? Color(UniverseScene scene, Rgb stone, Rgb moss, double pu, double pv)
        {
            // The cut-off varies only with pu, since the second noise coordinate is fixed. The
            // head therefore sinks behind a ragged line up to 0.06 Ry above groundV.
            if (pv > groundV - Ry * 0.06 * scene.Noise.Fbm(pu * aspect * 40, 3.7, 2))
            {
                return null;
            }

            (double cheek, double height) = ToLocal(pu, pv);
            double at = Relief(cheek, height);
            const double Step = 0.012;
            // Central differences over ±0.012 give the relief slope, so each pixel evaluates
            // Relief five times.
            double dx = (Relief(cheek + Step, height) - Relief(cheek - Step, height)) / (2 * Step);
            double dy = (Relief(cheek, height + Step) - Relief(cheek, height - Step)) / (2 * Step);

            double side = -scene.LightSide;
            double shading = (-dx * side * 0.55 + dy * 0.45) * 0.32;

            // The profile already reads as a head; more shading only has to separate the far
            // cheek from the background, not restate the silhouette.
            double spread = HalfWidth(height);
            // across is the position within the face's width at this height. The width is floored
            // at 0.2 so the narrow skull top does not blow up. The fourth power darkens the rim,
            // and above y = -0.4 the skull gets +0.15.
            double across = Math.Clamp(cheek / Math.Max(0.2, spread), -1, 1);
            double lighting = across * side * 0.6 - Math.Pow(Math.Abs(across), 4) * 0.25 + (height < -0.4 ? 0.15 : 0);
            // Only recesses darken here; raised relief is left to the slope shading.
            double cavity = Math.Min(0, at) * 0.55;
            // Darkens the lowest quarter of Ry linearly, reaching -0.35 at groundV.
            double ground = -0.35 * Math.Clamp((pv - (groundV - Ry * 0.25)) / (Ry * 0.25), 0, 1);

            // Marks only where the noise lies within 0.008 of 0.5, which leaves thin dark veins.
            double bandMark = Math.Abs(scene.Noise.Fbm(pu * aspect * 14, pv * 14, 3) - 0.5) < 0.008 ? -0.28 : 0;
            double chisel = (scene.Noise.Fbm(pu * aspect * 70, pv * 70, 2) - 0.5) * 0.22;
            double grain = (scene.Noise.Fbm(pu * aspect * 6, pv * 6, 3) - 0.5) * 0.3;

            Rgb colour = scene.Shade(stone, Math.Clamp(lighting + shading + cavity + ground + bandMark + chisel + grain, -1, 1));

            // Moss gathers toward the ground and on the crown.
            double nearGround = Math.Clamp((pv - (groundV - Ry * 0.5)) / (Ry * 0.5), 0, 1);
            double onCrown = Math.Clamp((-0.55 - height) / 0.4, 0, 1);
            double patch = scene.Noise.Fbm(pu * aspect * 11, pv * 11, 3) + nearGround * 0.22 + onCrown * 0.12
                           - (Math.Abs(height + 0.07) < 0.18 ? 0.3 : 0); // clear eyes

            // Moss appears only where patch exceeds 0.74, blending in at most 0.8; for example,
            // patch 0.8 gives a 0.3 blend.
            return patch > 0.74 ? colour.Lerp(scene.Shade(moss, shading * 0.6 - 0.15), Math.Min(0.8, (patch - 0.74) * 5)) : colour;
        }
    }
}
