/*
 * Draws three fantasy plants onto a canvas, taking colour, shading, noise and every random choice
 * from the scene. Smaller V is higher, as top = baseV - height shows, and horizontal distances are
 * divided by canvas.Aspect so that shapes keep their proportions. TwistedTree builds a trunk spine
 * and draws roots, the trunk tube, glowing vein lanes and crown limbs. It then passes the spine
 * top and its lean side to WindsweptCrown, which layers clumps along a curved axis and calls
 * CrownBody for the dense mass between the back and front layers. All random values come from
 * scene.Random in call order, so reordering the steps changes which value each part receives.
 */
namespace GarvoRix.Universe.Detail;

public static class StrangeFlora
{
    public static void UmbrellaTree(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        var trunk = scene.Palette.Foliage.Lerp(scene.Palette.Stone, 0.4);
        var cap = Rgb.FromHsv(random.NextDouble(), 0.55, 0.75);

        // Lean is scaled by t², so the base stays at u and the bend grows toward the top; at t =
        // 0.5 the offset is a quarter of lean.
        double lean = random.Range(-0.03, 0.03);
        for (int i = 0; i < 8; i++)
        {
            double t0 = i / 8.0, t1 = (i + 1) / 8.0;
            var a = new Vec(u + lean * t0 * t0, baseV - height * t0);
            var b = new Vec(u + lean * t1 * t1, baseV - height * t1);
            // Width tapers from 0.012 to 0.012 * (1 - 0.4375) = 0.00675 on the last segment, and
            // the alternating +0.1/-0.2 shade bands the trunk.
            canvas.DrawLine(a, b, 0.012 * (1 - t0 * 0.5), scene.Shade(trunk, i % 2 == 0 ? 0.1 : -0.2));
        }

        var top = new Vec(u + lean, baseV - height);
        // Divided by aspect so the cap's half-width equals half the tree height in vertical units.
        double capHalf = height * 0.5 / aspect;
        var outline = new List<Vec> { new(top.U - capHalf, top.V + 0.01) };
        outline.AddRange(Shapes.ArcTop(top.U, top.V + 0.01, capHalf, height * 0.25, 20));
        // Light is 60% Round across the cap plus 30% of the height above the rim, measured in cap
        // heights: 0 at the rim and 0.3 at top.V - 0.25 * height.
        canvas.FillPolygon(outline, (pu, pv) => scene.Shade(cap,
            scene.Round(pu, top.U, capHalf) * 0.6 + (top.V - pv) / (height * 0.25) * 0.3));
        // The dark strip 0.006 to 0.012 below the top is drawn after the cap, so it covers the
        // cap's lower edge.
        canvas.FillRect(top.U - capHalf, top.V + 0.006, top.U + capHalf, top.V + 0.012, scene.Shade(cap, -0.6));

        for (int i = 0; i < 5; i++)
        {
            // Spots fall within the inner 80% of the cap width, just under the dark strip.
            var p = new Vec(top.U + random.Range(-0.8, 0.8) * capHalf, top.V + 0.014);
            canvas.AddGlow(p, 0.012, cap.Lighten(0.5), 0.5);
        }
    }

    public static void BulbPlant(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        var random = scene.Random;
        var bulb = Rgb.FromHsv(random.NextDouble(), 0.7, 1.0);
        double sway = random.Range(-0.02, 0.02);
        var previous = new Vec(u, baseV);
        for (int i = 1; i <= 6; i++)
        {
            double t = i / 6.0;
            // sin(t·π) is zero at t = 0 and t = 1, so the stalk bows sideways mid-height but the
            // bulb sits directly above u.
            var point = new Vec(u + Math.Sin(t * Math.PI) * sway, baseV - height * t);
            canvas.DrawLine(previous, point, 0.004 * (1.2 - t * 0.5), scene.Shade(scene.Palette.Foliage, -0.1));
            previous = point;
        }

        // After the loop, previous holds the stalk tip. The glow is added before the solid bulb so
        // the bulb is painted over it.
        canvas.AddGlow(previous, 0.035, bulb, 0.45);
        canvas.FillCircle(previous, 0.01, (pu, _) => scene.Shade(bulb,
            scene.Round(pu, previous.U, 0.01 / canvas.Aspect) * 0.5));
        // The highlight moves horizontally with LightSide and 0.004 upward.
        canvas.FillCircle(new Vec(previous.U - scene.LightSide * 0.003 / canvas.Aspect, previous.V - 0.004),
            0.003, Rgb.White, 0.8);
    }

    public static void TwistedTree(
        Canvas canvas,
        UniverseScene scene,
        double u,
        double baseV,
        double height,
        Rgb bark,
        Rgb crown,
        Rgb glow)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // The ±1 side sets the trunk's drift, the crown limbs' direction and the crown's wind
        // direction.
        double side = random.Chance(0.5) ? 1 : -1;

        // Tapers linearly from 0.12h at the base to 0.048h at the top, plus a root flare below t =
        // 0.18. At t = 0 this gives 0.22h; at t = 0.09, 0.1135h + 0.025h = 0.1385h.
        double barkThickness(double t) => height *
            (0.12 * (1 - 0.6 * t) + (t < 0.18 ? Math.Pow(1 - t / 0.18, 2) * 0.1 : 0.0));

        double amplitude = height * random.Range(0.10, 0.16);
        double phase = random.Range(-0.4, 0.4);
        var spine = new Vec[37];
        for (int index = 0; index <= 36; index++)
        {
            double t = index / 36.0;
            // Subtracting sin(phase) makes the offset zero at t = 0, so the trunk base stays at u.
            // The sway envelope grows from 0.4 to 1.0, and the side term drifts the top by up to
            // 0.1h.
            double off = (Math.Sin(t * Math.PI * 1.6 + phase) - Math.Sin(phase)) * amplitude * (0.4 + t * 0.6)
                         + side * t * t * height * 0.1;
            // The spine reaches only 0.66 of the height; the crown fills the rest.
            spine[index] = new Vec(u + off / aspect, baseV - t * height * 0.66);
        }

        int rootCount = 3 + random.Next(3);
        for (int p = 0; p < rootCount; p++)
        {
            // Roots alternate sides by parity.
            double direction = p % 2 == 0 ? -1 : 1;
            double length = height * random.Range(0.1, 0.2);
            // Headings near 0 point right and headings near π point left. Both tilt slightly
            // toward larger V, below the ground line.
            double heading = direction > 0
                ? random.Range(0.05, 0.35)
                : Math.PI - random.Range(0.05, 0.35);

            var waypoints = new Vec[10];
            // Each root starts inside the flared base, between 0.1 and 0.35 of the base thickness
            // from u.
            waypoints[0] = new Vec(u + direction * barkThickness(0) * random.Range(0.1, 0.35) / aspect, baseV - height * 0.01);
            for (int step = 1; step < waypoints.Length; step++)
            {
                // Adding direction * 0.04 per step curls both left and right roots further
                // downward.
                heading += direction * 0.04;
                waypoints[step] = new Vec(
                    waypoints[step - 1].U + Math.Cos(heading) * length / waypoints.Length / aspect,
                    waypoints[step - 1].V + Math.Sin(heading) * length / waypoints.Length);
            }

            double thick = barkThickness(0) * random.Range(0.3, 0.45);
            // Roots are drawn before the trunk tube so the trunk covers their starting ends.
            Shapes.Tube(canvas, scene, waypoints, t => thick * (1 - t * 0.85),
                (a, light) => scene.Shade(bark, light - 0.15));
        }

        // Shading brightens by up to 0.1 toward the top of the trunk.
        Shapes.Tube(canvas, scene, spine, barkThickness, (t, light) => scene.Shade(bark, light + t * 0.1));

        double veinAlpha = scene.LightsOn ? 0.95 : 0.6;
        for (int lane = 0; lane < 3; lane++)
        {
            double offset = random.Range(-0.5, 0.5);
            double turns = random.Range(2.0, 4.0);
            // Each lane starts at a random index of at most 7 and stops at segment 33→34, leaving
            // the top of the spine without veins.
            for (int index = (int)(random.Range(0, 0.2) * 36); index < 34; index++)
                canvas.DrawLine(at(index), at(index + 1), Math.Max(0.0012, height * 0.004), glow, veinAlpha);
            if (scene.LightsOn) canvas.AddGlow(at(18), height * 0.05, glow, 0.25);

            // The lateral offset is clamped to ±0.8 of the half thickness, so veins stay on the
            // trunk. Adding lane to the sine phase separates the three lanes.
            Vec at(int i) => new(spine[i].U + Math.Clamp(offset + 0.3 * Math.Sin(i / 36.0 * turns * Math.PI + lane), -0.8, 0.8)
                                 * barkThickness(i / 36.0) * 0.5 / aspect, spine[i].V);
        }

        var top = spine[36];
        double crownHalf = height * 0.36;
        for (int limb = 0; limb < 3; limb++)
        {
            // For side = 1 the heading is -0.3 to -0.9 (up and right); for side = -1 it is
            // mirrored. Adding side * 0.06 per step bends the limb back toward horizontal.
            double heading = (side > 0 ? 0 : Math.PI) - side * random.Range(0.3, 0.9);
            double length = crownHalf * random.Range(0.4, 0.8);

            var waypoints = new Vec[8];
            waypoints[0] = top;
            for (int step = 1; step < waypoints.Length; step++)
            {
                heading += side * 0.06;
                waypoints[step] = new Vec(
                    waypoints[step - 1].U + Math.Cos(heading) * length / waypoints.Length / aspect,
                    waypoints[step - 1].V + Math.Sin(heading) * length / waypoints.Length);
            }

            double thick = barkThickness(1.0) * 0.6;
            Shapes.Tube(canvas, scene, waypoints, t => thick * (1 - t * 0.7),
                (a, light) => scene.Shade(bark, light));
        }

        WindsweptCrown(canvas, scene, top, crownHalf, side, crown, glow);
    }

    static void WindsweptCrown(Canvas canvas, UniverseScene scene, Vec top, double crownHalf,
        double wind, Rgb crown, Rgb glow)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        double length = crownHalf * random.Range(1.9, 2.2);
        double thick = crownHalf * random.Range(1.0, 1.15);
        var root = new Vec(top.U - wind * crownHalf * 0.5 / aspect, top.V - crownHalf * 0.3);

        // The axis runs length downwind and bows up by 0.18·thick at s = 0.5. The s² sag of
        // 0.3·crownHalf brings axis(1).V back to top.V.
        Vec axis(double s) => new(root.U + wind * s * length / aspect,
            root.V - thick * 0.18 * Math.Sin(s * Math.PI) + s * s * crownHalf * 0.3);
        // Half-width rises as a quarter ellipse to thick/2 at s = 0.22, then tapers to 20% of that
        // at s = 1. At s = 0.61: 1 - 0.5^1.4·0.8 ≈ 0.70.
        double half(double s) => thick * 0.5 *
            (s < 0.22
                ? Math.Sqrt(Math.Max(0, 1 - Math.Pow((0.22 - s) / 0.22, 2)))
                : 1 - Math.Pow((s - 0.22) / 0.78, 1.4) * 0.8);

        if (scene.LightsOn)
            canvas.AddGlow(axis(0.4), crownHalf * 1.8, crown.Lighten(0.2), 0.3);

        // Dark clumps below the axis are drawn before the body, which covers their upper parts.
        for (int outer = 0; outer < 5; outer++)
        {
            double s = 0.1 + outer * 0.16 + random.Range(-0.04, 0.04);
            var a = axis(s);
            Flora.Clump(canvas, scene, new Vec(a.U, a.V + half(s) * 0.55),
                half(s) * random.Range(0.4, 0.55), scene.Shade(crown, -0.35));
        }

        CrownBody(canvas, scene, root, length, wind, axis, half, crown, glow);

        int arms = 3 + random.Next(2);
        for (int arm = 0; arm < arms; arm++)
        {
            double s = random.Range(0.62, 0.9);
            var point = axis(s);
            var drift = new Vec(point.U, point.V + half(s) * random.Range(-0.5, 0.5));
            double r = half(s) * random.Range(0.35, 0.5);
            double fall = random.Range(0.1, 0.35);
            // Each trailing clump shrinks by 0.72 and moves 1.3r downwind. The chain stops after
            // five clumps or once r·canvas.Height drops below 1.
            for (int step = 0; step < 5 && r * canvas.Height >= 1; r *= 0.72, step++)
            {
                Flora.Clump(canvas, scene, drift, r, scene.Shade(crown, -0.05 - step * 0.04));
                drift = new Vec(drift.U + wind * r * 1.3 / aspect, drift.V + r * fall);
            }
        }

        int tufts = 5 + random.Next(3);
        for (int tuft = 0; tuft < tufts; tuft++)
        {
            // Tufts are spaced evenly over s 0.05–0.75 with jitter; even-numbered tufts rise
            // higher above the axis.
            double s = 0.05 + tuft * 0.7 / tufts + random.Range(0.0, 0.08);
            var point = axis(s);
            double rise = tuft % 2 == 0 ? random.Range(0.3, 0.5) : random.Range(0.0, 0.2);
            Flora.Clump(canvas, scene, new Vec(point.U, point.V - half(s) * rise),
                half(s) * random.Range(0.45, 0.7), crown.Lerp(glow, 0.06));
        }

        if (scene.LightsOn)
        {
            for (int light = 0; light < 7; light++)
            {
                double s = random.Range(0.1, 0.85);
                var point = axis(s);
                canvas.AddGlow(new Vec(point.U, point.V + half(s) * random.Range(-0.6, 0.6)),
                    crownHalf * 0.08, glow, 0.55);
            }
        }
    }

    /// <summary>
    /// Fills the crown's bounding rectangle point by point, returning null for points outside the
    /// ragged crown outline.
    /// </summary>
    static void CrownBody(Canvas canvas, UniverseScene scene, Vec root, double length, double wind,
        Func<double, Vec> axis, Func<double, double> half, Rgb crown, Rgb glow)
    {
        double aspect = canvas.Aspect;
        double tipU = root.U + wind * length / aspect;
        double maxHalf = half(0.22);
        int offset = scene.Random.Next(1000);
        canvas.FillRect(Math.Min(root.U, tipU), root.V - maxHalf * 1.6, Math.Max(root.U, tipU), axis(1).V + maxHalf * 1.3,
            (pu, pv) =>
            {
                // Inverts axis: pu = root.U + wind·s·length/aspect. Multiplying by wind (±1) is
                // the same as dividing by it.
                double s = (pu - root.U) * aspect * wind / length;
                if (s < 0 || s > 1) return null;
                // across is the vertical distance from the axis in half-widths. The Max guard
                // avoids dividing by the zero width at s = 0.
                double halfAt = half(s), across = (pv - axis(s).V) / Math.Max(halfAt, 1e-6);
                // Noise makes the edge ragged: coverage is 1 when Fbm is 0.35 and 0.8 when Fbm is
                // 0.75.
                double coverage = 1 - (scene.Noise.Fbm(pu * aspect * 40 + offset, pv * 70, 3) - 0.35) * 0.5;
                if (Math.Abs(across) > coverage) return null;
                double grain = scene.Noise.Fbm(pu * aspect * 55 + offset, pv * 190, 2) - 0.5;
                double age = scene.Noise.Fbm(pu * aspect * 16 + offset + 50, pv * 38, 3) < 0.4 ? -0.28 : 0;
                double eaves = Math.Max(0, across - 0.55) * 0.9;
                // The upper side (negative across) is brighter, and points beyond 0.55 half-widths
                // below the axis darken. LightSide·wind brightens one end of the crown.
                double light = -across * 0.45 + grain * 0.6 + age - eaves + scene.LightSide * wind * (s - 0.4) * 0.25;
                // Only bright points get a glow tint, capped at 0.15. For example, light 0.55
                // gives a tint of 0.09.
                Rgb color = light > 0.25 ? crown.Lerp(glow, Math.Min(0.15, (light - 0.25) * 0.3)) : crown;
                return scene.Shade(color, light);
            });
    }
}
