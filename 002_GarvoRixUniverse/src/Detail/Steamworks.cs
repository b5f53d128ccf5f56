/*
 * Paints steam-age city pieces onto a Canvas through stateless static methods. Each method takes
 * the scene for shading, lamp state and randomness, plus positions in canvas coordinates. V grows
 * downward, and horizontal extents are divided by canvas.Aspect so circles stay round. Chimney
 * appends smoke sources to a caller-owned list and Locomotive returns its stack top; Smoke then
 * draws puffs over whatever sources it is given, so the list must be filled before Smoke is
 * called. Airship, Chimney and ClockTower take values from the shared scene.Random, while Smoke
 * builds its own source from the recipe seed, so its drift does not depend on those draws.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class Steamworks
{
    // ──────────────────── Machine parts ────────────────────
                /// <summary>Gear wheel with perpendicular-cut teeth — square bands alternating with narrower valleys, so the teeth read chamfered to light from the side like cut steel, not like a sun.</summary>
    public static void Gear(Canvas canvas, UniverseScene scene, Vec center, double radius, int teeth, Rgb metal, double turn)
    {
        var aspect = canvas.Aspect;
        // Builds the toothed rim as count * 4 points: two at full radius, then two at 0.84 r,
        // repeated once per tooth. For 10 teeth that gives 40 points 9° apart, each tooth and each
        // valley spanning 18°. The phase is in tooth pitches, so a turn of 1 rotates the wheel by
        // exactly one tooth.
        static IReadOnlyList<Vec> Outline(Vec at, double r, int count, double phase, double aspect)
        {
            int n = count * 4;
            var ring = new List<Vec>(n);
            for (int i = 0; i < n; i++)
            {
                double t = Math.Tau * i / n + phase * Math.Tau / count;
                int quarter = i % 4;
                double amp = quarter == 0 || quarter == 1 ? r : r * 0.84; // square teeth, square valleys
                // Only the U offset is divided by aspect; V stays in its own units, which keeps
                // the outline circular on a non-square canvas.
                ring.Add(new Vec(at.U + Math.Cos(t) * amp / aspect, at.V + Math.Sin(t) * amp));
            }

            return ring;
        }

        var ring = Outline(center, radius, teeth, turn, aspect);
        canvas.FillPolygon(ring, (pu, pv) =>
        {
            // Maps the pixel back into aspect-corrected space, so r is the distance as a fraction
            // of the radius: 0 at the hub and 1 at the tooth tips.
            double du = (pu - center.U) * aspect, dv = pv - center.V;
            double r = Math.Sqrt(du * du + dv * dv) / radius;
            // Six square spokes make each wheel a machine with character; the turn rotates them to sell the drive.
            bool spoke = Math.Abs(Math.Sin((Math.Atan2(dv, du) - turn * Math.Tau / teeth) * 3)) < 0.22;
            // Between 20% and 68% of the radius, pixels that are not on a spoke return null and
            // are left unpainted, leaving the wheel's open ring. The hub inside 0.2 and the rim
            // outside 0.68 stay solid.
            if (r < 0.68 && r > 0.2 && !spoke)
                return null; // one band reads as the face of the wheel
            // Horizontal offset against LightSide gives a side-to-side gradient of up to ±0.4 at
            // the edge. The toothed band beyond 0.68 gets a further +0.1 so the rim stands apart
            // from the spokes.
            double cut = -du * scene.LightSide / radius * 0.4 + (r > 0.68 ? 0.1 : 0);
            return scene.Shade(metal, cut);
        });
        // The hub cap is drawn after the fill so it covers the spoke crossing at the centre.
        canvas.FillCircle(center, radius * 0.12, scene.Shade(Swatches.Iron, 0.2), 1);
    }

    /// <summary>Airship: inflated hull, gondola underneath, stabilising fins.</summary>
    public static void Airship(Canvas canvas, UniverseScene scene, Vec center, double length, double dir, double far)
    {
        // Both Range calls below take values from the scene's shared random source, so every
        // airship gets its own tint.
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // half is the horizontal half-length in canvas U, already divided by aspect; rise is the
        // vertical half-height, 22% of length.
        double half = length / aspect, rise = length * 0.22;
        // Starts from the airship cloth colour, pulls it up to halfway toward a random warm hue
        // (0–0.12 hue, fixed saturation and value), then fades toward the haze by far, so distant
        // ships sink into the sky.
        var cloth = Swatches.Steamworks.AirshipCloth.Lerp(Rgb.FromHsv(random.Range(0, 0.12), 0.5, 0.6), random.Range(0, 0.5)).Lerp(scene.Palette.Haze, far);
        // Sits 85% of the way out on the side opposite dir. The two fin triangles below are
        // mirrored above and below the centre line and pushed further out from there.
        double tailU = center.U - dir * half * 0.85;
        canvas.FillPolygon(new Vec[] { new(tailU, center.V - rise * 0.3), new(tailU - dir * half * 0.25, center.V - rise * 1.3), new(tailU - dir * half * 0.3, center.V - rise * 0.2) }, scene.Shade(cloth.Lerp(Swatches.Copper, 0.4), -0.1), 1);
        // The lower fin is shaded 0.2 darker than the upper one.
        canvas.FillPolygon(new Vec[] { new(tailU, center.V + rise * 0.3), new(tailU - dir * half * 0.25, center.V + rise * 1.3), new(tailU - dir * half * 0.3, center.V + rise * 0.2) }, scene.Shade(cloth.Lerp(Swatches.Copper, 0.4), -0.3), 1);
        // The hull reads as cloth: banded along the length with a hard seam along the middle and a lit top.
        canvas.FillRect(center.U - half, center.V - rise, center.U + half, center.V + rise, (pu, pv) =>
        {
            // Normalises the pixel to the hull box, so x and y both run from -1 to 1.
            double x = (pu - center.U) / half, y = (pv - center.V) / rise;
            // Sets the hull's half-height at each x. Where x lies on the dir side the profile is
            // an ellipse, √(1−x²). On the other side it is √(1−x⁴), which stays fuller for longer,
            // so the two ends have different shapes. At x = 0.7 this is about 0.71 versus 0.87.
            double radius = x * dir > 0 ? Math.Sqrt(Math.Max(0, 1 - x * x)) : Math.Sqrt(Math.Max(0, 1 - Math.Pow(x, 4)));
            if (Math.Abs(y) > radius)
                return null;
            // |sin(14x)| < 0.06 hits about nine narrow lines across x from -1 to 1 (14·2/π ≈ 8.9),
            // giving the dark fabric bands.
            double band = Math.Abs(Math.Sin(x * 14)) < 0.06 ? -0.3 : 0;
            double seam = Math.Abs(y) < 0.05 ? 0.15 : 0;
            // -y * 0.5 brightens the upper half. The last term adds a side-to-side gradient of up
            // to ±0.25 against LightSide.
            return scene.Shade(cloth, -y * 0.5 + band + seam + (pu - center.U) * -scene.LightSide / half * 0.25);
        });

        // Gondola and suspension lines.
        double gondolaHalf = half * 0.3, hingeV = center.V + rise + 0.006;
        // Each suspension line starts at 90% of rise, inside the hull, so it appears to hang from
        // the fabric, and ends at hingeV, just under the hull.
        canvas.DrawLine(new Vec(center.U - gondolaHalf * 0.7, center.V + rise * 0.9), new Vec(center.U - gondolaHalf * 0.7, hingeV), 0.0015, scene.Shade(Swatches.Iron, 0), 1);
        canvas.DrawLine(new Vec(center.U + gondolaHalf * 0.7, center.V + rise * 0.9), new Vec(center.U + gondolaHalf * 0.7, hingeV), 0.0015, scene.Shade(Swatches.Iron, 0), 1);
        canvas.FillRect(center.U - gondolaHalf, hingeV, center.U + gondolaHalf, hingeV + rise * 0.5, scene.Shade(Swatches.Copper.Lerp(scene.Palette.Haze, far), 0.1), 1);
        var glow = scene.LightsOn ? Swatches.GasLight : Swatches.SlateGlass;
        for (int i = 0; i < 4; i++)
        {
            // Spaces four window centres at -0.75, -0.25, 0.25 and 0.75 of gondolaHalf, a
            // quarter-width apart.
            double u = center.U - gondolaHalf + (i + 0.5) * gondolaHalf / 2;
            canvas.FillRect(u - 0.002, hingeV + rise * 0.12, u + 0.002, hingeV + rise * 0.32, glow.Lerp(scene.Palette.Haze, far));
        }

        // Tail fin and the propeller hub behind.
        var tail = new Vec(center.U - dir * (gondolaHalf + 0.006), hingeV + rise * 0.25);
        // Placed just past the gondola on the side opposite dir and spans 45% of rise above and
        // below its centre.
        canvas.FillRect(tail.U - 0.0015, tail.V - rise * 0.45, tail.U + 0.0015, tail.V + rise * 0.45, scene.Shade(Swatches.Brass, 0.1).Lerp(scene.Palette.Haze, far));
        canvas.FillCircle(tail, 0.003, scene.Shade(Swatches.Brass, 0.3), 1);
    }

    /// <summary>Side-on steam locomotive: tank boiler, dome and stack, cab, and a coupling rod across the wheels. Returns the stack top for the smoke.</summary>
    public static Vec Locomotive(Canvas canvas, UniverseScene scene, double u, double deckV, double size, double dir)
    {
        double aspect = canvas.Aspect;
        // length is in canvas U, divided by aspect; wheel and the boiler heights are in V. The
        // boiler sits 1.4 wheel radii above the deck and is 0.55·size tall.
        double length = size * 2.4 / aspect, wheel = size * 0.33, boilerBottom = deckV - wheel * 1.4, boilerTop = boilerBottom - size * 0.55;
        var paint = Swatches.Steamworks.LocomotivePaint;
        // Every later offset is multiplied by dir, so a negative dir mirrors the engine. That is
        // why the rectangles below sort their edges with Math.Min and Math.Max.
        double front = u + dir * length * 0.5, back = u - dir * length * 0.5;
        // Wheels first so the underframe overlaps them.
        for (int i = 0; i < 3; i++)
        {
            // (i − 0.6) · 0.28 puts the three axles at -0.168, 0.112 and 0.392 of length from u,
            // biased toward the front.
            var at = new Vec(u + dir * ((i - 0.6) * length * 0.28), deckV - wheel);
            canvas.FillCircle(at, wheel, scene.Shade(Swatches.Iron, 0.3), 1);
            canvas.FillCircle(at, wheel * 0.78, scene.Shade(Swatches.Steamworks.WheelRed, 0));
            for (int s = 0; s < 6; s++)
            {
                double t = s * Math.PI / 3;
                // Six spokes 60° apart, with their U offset divided by aspect to match the wheel
                // circle.
                canvas.DrawLine(at, new Vec(at.U + Math.Cos(t) * wheel * 0.78 / aspect, at.V + Math.Sin(t) * wheel * 0.78), 0.0012, scene.Shade(Swatches.Iron, 0.35));
            }
        }

        // Runs from -0.17 to 0.4 of length at axle height, just reaching past the rear and front
        // axle centres at -0.168 and 0.392, so it reads as tying the wheels together.
        canvas.DrawLine(new Vec(u - dir * length * 0.17, deckV - wheel), new Vec(u + dir * length * 0.4, deckV - wheel), 0.0025, scene.Shade(Swatches.Steamworks.ConnectingRod, 0.2));

        // Boiler.
        double boilerFront = front - dir * length * 0.05, boilerBack = u - dir * length * 0.15;
        canvas.FillRect(Math.Min(boilerFront, boilerBack), boilerTop, Math.Max(boilerFront, boilerBack), boilerBottom, (pu, pv) =>
        {
            // t is 0 at the boiler top and 1 at its bottom, so the paint shading falls from +0.5
            // to -0.4 down the barrel.
            double t = (pv - boilerTop) / (boilerBottom - boilerTop);
            // Narrow brass hoops where |sin| < 0.08 of the aspect-corrected offset, repeating
            // about every π/70 of corrected width.
            bool band = Math.Abs(Math.Sin((pu - u) * aspect * 70)) < 0.08;
            return band ? scene.Shade(Swatches.Brass, 0.3) : scene.Shade(paint, 0.5 - t * 0.9);
        });
        // Fills the short front section between boilerFront and front in iron, 0.002 taller than
        // the boiler.
        canvas.FillRect(Math.Min(front, boilerFront), boilerTop - 0.002, Math.Max(front, boilerFront), boilerBottom, scene.Shade(Swatches.Iron, 0.1));
        double topTrim = boilerTop + 0.003;
        canvas.DrawLine(new Vec(boilerBack + dir * 0.004, topTrim), new Vec(boilerFront - dir * 0.004, topTrim), 0.0013, scene.Shade(paint.Lighten(0.4), 0.35));
        // A small square brass plate on the boiler side, 45% of the way down, just behind centre.
        canvas.FillRect(u - dir * length * 0.03 - 0.006, boilerTop + (boilerBottom - boilerTop) * 0.45, u - dir * length * 0.03 + 0.006, boilerTop + (boilerBottom - boilerTop) * 0.45 + 0.006, scene.Shade(Swatches.Brass, 0.35));

        // Stack and dome.
        double stackX = front - dir * length * 0.12, stackTop = boilerTop - size * 0.65, stackHalf = 0.0035;
        // The stack flares from a half-width of 0.0035 at the boiler to 0.0065 at the top; the
        // brass cap on the next line is wider still.
        canvas.FillPolygon(new Vec[] { new(stackX - stackHalf, boilerTop), new(stackX + stackHalf, boilerTop), new(stackX + 0.0065, stackTop), new(stackX - 0.0065, stackTop) }, scene.Shade(Swatches.Iron, 0.1));
        canvas.FillRect(stackX - 0.008, stackTop - 0.005, stackX + 0.008, stackTop, scene.Shade(Swatches.Brass, 0.25));

        double domeX = u + dir * length * 0.12;
        canvas.FillCircle(new Vec(domeX, boilerTop), size * 0.14, scene.Shade(Swatches.Brass, 0.3));
        canvas.FillCircle(new Vec(u + dir * length * 0.26, boilerTop), size * 0.09, scene.Shade(Swatches.Brass, 0.2));

        double trim = boilerTop + (boilerBottom - boilerTop) * 0.3;
        canvas.DrawLine(new Vec(boilerBack + dir * length * 0.02, trim), new Vec(boilerFront - dir * length * 0.06, trim), 0.0016, scene.Shade(Swatches.Brass, 0.45));
        canvas.DrawLine(new Vec(back + dir * length * 0.06, boilerBottom), new Vec(front - dir * length * 0.06, boilerBottom), 0.0016, scene.Shade(Swatches.Brass, 0.25));

        // Cab behind the boiler; its windows glow when the lamps are lit.
        double cabL = boilerBack, cabR = back, cabTop = boilerTop - size * 0.3;
        canvas.FillRect(Math.Min(cabL, cabR), cabTop, Math.Max(cabL, cabR), boilerBottom, scene.Shade(paint, 0.2));
        // The roof overhangs by 0.003 on both ends, plus 0.002 more on the boiler side. That side
        // is the Max edge when dir is positive and the Min edge when dir is negative.
        canvas.FillRect(Math.Min(cabL, cabR) - 0.003 - (dir < 0 ? 0.002 : 0), cabTop - 0.005, Math.Max(cabL, cabR) + 0.003 + (dir > 0 ? 0.002 : 0), cabTop, scene.Shade(Swatches.Iron, 0.1));
        double cabWindowBottom = cabTop + (boilerBottom - cabTop) * 0.8;
        canvas.DrawLine(new Vec(cabR + dir * 0.003, cabWindowBottom), new Vec(cabL - dir * 0.003, cabWindowBottom), 0.001, scene.Shade(Swatches.Brass, 0.3));
        double cabCenter = (cabL + cabR) / 2;
        canvas.FillRect(cabCenter - 0.0068, cabTop + 0.005, cabCenter + 0.0068, cabTop + 0.027, scene.Shade(Swatches.Brass, 0.3));
        canvas.FillRect(cabCenter - 0.0055, cabTop + 0.006, cabCenter + 0.0055, cabTop + 0.026, scene.LightsOn ? Swatches.GasLight : Swatches.SlateGlass);
        // A second, smaller pane sits 30% of the cab width from its centre toward the front.
        double cabCenterPane = cabCenter + dir * (Math.Abs(cabR - cabL) * 0.3);
        canvas.FillRect(cabCenterPane - 0.0038, cabTop + 0.008, cabCenterPane + 0.0038, cabTop + 0.024, scene.LightsOn ? Swatches.GasLight : Swatches.SlateGlass);

        // Buffer beam and cowcatcher in front.
        canvas.FillRect(Math.Min(front, front + dir * 0.006), boilerBottom, Math.Max(front, front + dir * 0.006), deckV - wheel * 0.6, Swatches.Steamworks.BufferBeam);
        // The triangular cowcatcher runs from the buffer beam down to the deck and
        // size·0.26/aspect ahead of it, textured with the brick pattern at low strength.
        canvas.FillPolygon(new Vec[] { new(front + dir * 0.006, deckV - wheel * 0.6), new(front + dir * (size * 0.26 / aspect), deckV), new(front + dir * 0.006, deckV) },
            (pu, pv) => scene.Shade(Swatches.Steamworks.Cowcatcher, Texture.Bricks(pu, pv, aspect, 0.004) * 0.3));

        // Headlight, stronger when the lamps are lit; the firebox glows under the cab.
        var lamp = new Vec(front, boilerBottom - 0.006);
        canvas.FillCircle(lamp, 0.004, Swatches.GasLight);
        // The headlight and firebox glows are both added whether or not the lamps are lit; only
        // their strength changes, 0.5 vs 0.2 and 0.4 vs 0.15.
        canvas.AddGlow(lamp, 0.05, Swatches.GasLight, scene.LightsOn ? 0.5 : 0.2);
        canvas.AddGlow(new Vec(cabCenter, boilerBottom), 0.03, Swatches.Steamworks.FireboxGlow, scene.LightsOn ? 0.4 : 0.15);
        // Returns a point 0.006 above the stack top, just clear of the brass cap that ends at
        // stackTop − 0.005, as the smoke origin.
        return new Vec(stackX, stackTop - 0.006);
    }

    /// <summary>Passenger coach: wheels, windows along the side (warm when the lamps are on), roof vents, hanging lamps.</summary>
    public static void Carriage(Canvas canvas, UniverseScene scene, double u, double deckV, double length, double size, Rgb livery)
    {
        // Unlike the locomotive, length here is used directly in U with no aspect division. The
        // body sits 1.6 wheel radii above the deck and is 0.7·size tall.
        double wheel = size * 0.16, bottom = deckV - wheel * 1.6, top = bottom - size * 0.7;
        foreach (double side in new[] { -0.32, 0.32 })
            canvas.FillCircle(new Vec(u + side * length, deckV - wheel), wheel, scene.Shade(Swatches.Iron, 0.1));
        canvas.DrawLine(new Vec(u - length * 0.32, deckV - wheel), new Vec(u + length * 0.32, deckV - wheel), 0.0016, scene.Shade(Swatches.Iron, 0.3));
        canvas.FillRect(u - length / 2 + length * 0.04, bottom, u + length / 2 - length * 0.04, bottom + wheel * 0.3, scene.Shade(Swatches.Iron, -0.1));

        canvas.FillRect(u - length / 2, top, u + length / 2, bottom, (pu, pv) =>
        {
            double edge = scene.Round(pu, u, length / 2);
            // Round gives the horizontal rounding across the body, and (bottom − pv)/(bottom −
            // top) adds up to +0.3 toward the roof.
            return scene.Shade(livery, edge * 0.2 + (bottom - pv) / (bottom - top) * 0.3);
        });
        // Roof rail with vents.
        canvas.FillRect(u - length / 2 - 0.002, top - 0.006, u + length / 2 + 0.002, top, scene.Shade(Swatches.Steamworks.CarriageRoof, 0.1));
        foreach (double side in new[] { -0.25, 0.25 })
            canvas.FillRect(u + side * length - length * 0.03, top - 0.011, u + side * length + length * 0.03, top - 0.006, scene.Shade(Swatches.Iron, 0.25));
        // Panel joints across the side.
        foreach (double side in new[] { -0.25, 0, 0.25 })
            canvas.DrawLine(new Vec(u + side * length, top + size * 0.05), new Vec(u + side * length, bottom - size * 0.05), 0.0009, scene.Shade(livery, -0.5));

        // Four framed windows; the panes glow with gas light when the lamps are on.
        var pane = scene.LightsOn ? Swatches.GasLight : Swatches.Steamworks.UnlitCarriageWindow;
        for (int window = 0; window < 4; window++)
        {
            // Window centres fall at -0.375, -0.125, 0.125 and 0.375 of length. Frames are
            // 0.2·length wide on a 0.25·length pitch, leaving 0.05·length of livery between them.
            double wu = u - length / 2 + (window + 0.5) * length / 4;
            canvas.FillRect(wu - length * 0.1, top + size * 0.09, wu + length * 0.1, top + size * 0.41, scene.Shade(livery, -0.45));
            canvas.FillRect(wu - length * 0.08, top + size * 0.12, wu + length * 0.08, top + size * 0.38, pane);
            // Glazing bar across the pane.
            canvas.FillRect(wu - length * 0.08, top + size * 0.24, wu + length * 0.08, top + size * 0.255, scene.Shade(livery, -0.3));
        }
        // A brass belt line and a hanging lamp at each end.
        canvas.FillRect(u - length / 2, bottom - size * 0.1, u + length / 2, bottom - size * 0.06, scene.Shade(Swatches.Brass, 0.2));
        foreach (double side in new[] { -0.45, 0.45 })
        {
            var lamp = new Vec(u + side * length, top + size * 0.05);
            // Unlit lamps are painted as dull brass, and only lit ones get a glow.
            canvas.FillCircle(lamp, size * 0.045, scene.LightsOn ? Swatches.GasLight : scene.Shade(Swatches.Brass, -0.15));
            if (scene.LightsOn)
                canvas.AddGlow(lamp, 0.018, Swatches.GasLight, 0.3);
        }
    }

    /// <summary>Factory chimney with mortar and cap; collects a smoke source.</summary>
    public static void Chimney(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb brick, double far, List<Vec> smoke)
    {
        double top = baseV - height;
        // The shaft is a fixed 0.008 wide whatever the height, shaded by Round across its width
        // plus the brick texture.
        canvas.FillRect(u - 0.004, top, u + 0.004, baseV, (pu, pv) => scene.Shade(brick.Darken(0.15), scene.Round(pu, u, 0.004) * 0.4 + Texture.Bricks(pu, pv, canvas.Aspect, 0.005) * 0.4));
        canvas.FillRect(u - 0.006, top - 0.004, u + 0.006, top, scene.Shade(Swatches.Iron.Lerp(scene.Palette.Haze, far), 0.1));
        // A 60% chance, drawn from the shared scene.Random, decides whether this chimney smokes.
        // When it does, the cap top is appended to the caller's list for Smoke to use later.
        if (scene.Random.Chance(0.6))
            smoke.Add(new Vec(u, top - 0.004));
    }

    /// <summary>Clock tower: banded shaft, lit round clock face with hands, corner buttresses, a belfry and a spired cap.</summary>
    public static void ClockTower(Canvas canvas, UniverseScene scene, double u, double baseV, double half, double height)
    {
        double aspect = canvas.Aspect;
        var brick = scene.Palette.Stone.Lerp(Swatches.Steamworks.Brick, 0.5);
        double top = baseV - height;
        // The shaft shading combines Round across its width with a brick texture; the face, belfry
        // and spire are drawn over it afterwards.
        canvas.FillRect(u - half, top, u + half, baseV, (pu, pv) => scene.Shade(brick, scene.Round(pu, u, half) * 0.6 + Texture.Bricks(pu, pv, aspect, 0.008) * 0.5));
        foreach (double s in new[] { -1.0, 1.0 })
            canvas.FillRect(u + s * half - 0.003, top, u + s * half + 0.003, baseV, scene.Shade(Swatches.Brass, s * -scene.LightSide * 0.3));

        // Clock face.
        double faceR = Math.Min(half * aspect * 0.8, height * 0.2);
        // The centre is 1.3 radii below the top, so the brass rim at 1.12 radii stays inside the
        // shaft with a small margin above.
        var face = new Vec(u, top + faceR * 1.3);
        canvas.FillCircle(face, faceR * 1.12, scene.Shade(Swatches.Brass, 0.2));
        canvas.FillCircle(face, faceR, scene.LightsOn ? Swatches.Steamworks.LitClockFace : Swatches.Steamworks.ClockFace);
        for (int hour = 0; hour < 12; hour++)
        {
            double t = hour * Math.PI / 6;
            // Angles are measured clockwise from twelve o'clock: sin gives the U offset and −cos
            // the V offset, because V grows downward.
            var hi = new Vec(face.U + Math.Sin(t) * faceR * 0.9 / aspect, face.V - Math.Cos(t) * faceR * 0.9);
            // The 12, 3, 6 and 9 marks reach in to 0.7 of the radius and are drawn thicker; the
            // others stop at 0.78.
            var lo = new Vec(face.U + Math.Sin(t) * faceR * (hour % 3 == 0 ? 0.7 : 0.78) / aspect, face.V - Math.Cos(t) * faceR * (hour % 3 == 0 ? 0.7 : 0.78));
            canvas.DrawLine(lo, hi, hour % 3 == 0 ? 0.003 : 0.0018, Swatches.Steamworks.ClockMarks);
        }

        // Both hand angles are random draws from scene.Random; the hand drawn with the first is
        // 0.5 radius long and the one with the second 0.78.
        double shortHand = scene.Random.Range(0, Math.Tau), longHand = scene.Random.Range(0, Math.Tau);
        canvas.DrawLine(face, new Vec(face.U + Math.Sin(shortHand) * faceR * 0.5 / aspect, face.V - Math.Cos(shortHand) * faceR * 0.5), 0.004, Swatches.Steamworks.ClockHand);
        canvas.DrawLine(face, new Vec(face.U + Math.Sin(longHand) * faceR * 0.78 / aspect, face.V - Math.Cos(longHand) * faceR * 0.78), 0.0025, Swatches.Steamworks.ClockHand);
        canvas.FillCircle(face, 0.004, scene.Shade(Swatches.Brass, 0.3));
        if (scene.LightsOn)
            canvas.AddGlow(face, faceR * 2, Swatches.GasLight, 0.3);

        // Belfry with open bell arches.
        double beltop = top - height * 0.12;
        canvas.FillRect(u - half * 0.85, beltop, u + half * 0.85, top, scene.Shade(brick, 0.05));
        for (int side = -1; side <= 1; side++)
        {
            // Three openings, centred at the middle and at half of half to either side.
            double cu = u + side * half * 0.5;
            canvas.FillRect(cu - half * 0.15, beltop + 0.012, cu + half * 0.15, top - 0.004, Swatches.Steamworks.BelfryOpening);
        }
        // Tiled spire cap with a finial.
        double spireHeight = height * 0.35;
        // The spire is split into two flat halves, +0.35 on the side facing away from LightSide's
        // sign and −0.35 on the other, plus a tile texture.
        canvas.FillPolygon(Shapes.Triangle(u, beltop, half * 2.1, spireHeight), (pu, pv) => scene.Shade(Swatches.Verdigris.Lerp(Swatches.Copper, 0.25), ((pu - u) * -scene.LightSide > 0 ? 0.35 : -0.35) + Texture.Tiles(pu, pv, aspect, 0.008) * 0.4));
        canvas.DrawLine(new Vec(u, beltop - spireHeight), new Vec(u, beltop - spireHeight - 0.03), 0.002, scene.Shade(Swatches.Brass, 0.3));
    }

    /// <summary>Tapered lattice mooring tower ending in a warm lamp — the skyline's only evidence of an airship harbour.</summary>
    public static double MooringTower(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        double aspect = canvas.Aspect, top = baseV - height;
        // The legs taper from 18% to 5% of the height, divided by aspect, on each side of the
        // centre line.
        double baseHalf = height * 0.18 / aspect, topHalf = height * 0.05 / aspect;
        // Linear half-width along the tower: t = 0 at the base, t = 1 at the top.
        double Half(double t) => baseHalf + (topHalf - baseHalf) * t;
        var strut = scene.Shade(Swatches.Brass.Lerp(Swatches.Iron, 0.6), -0.15);
        canvas.DrawLine(new Vec(u - baseHalf, baseV), new Vec(u - topHalf, top), 0.004, strut);
        canvas.DrawLine(new Vec(u + baseHalf, baseV), new Vec(u + topHalf, top), 0.004, strut);
        // Alternating diagonal lattice.
        for (int band = 0; band < 7; band++)
        {
            // Seven equal bands. Each gets two crossing diagonals from one band edge to the next,
            // plus a horizontal tie at its upper edge.
            double t0 = band / 7.0, t1 = (band + 1) / 7.0;
            double v0 = baseV - height * t0, v1 = baseV - height * t1;
            canvas.DrawLine(new Vec(u - Half(t0), v0), new Vec(u + Half(t1), v1), 0.002, strut);
            canvas.DrawLine(new Vec(u + Half(t0), v0), new Vec(u - Half(t1), v1), 0.002, strut);
            canvas.DrawLine(new Vec(u - Half(t1), v1), new Vec(u + Half(t1), v1), 0.0022, strut);
        }

        canvas.FillRect(u - topHalf * 2.4, top - 0.008, u + topHalf * 2.4, top, scene.Shade(Swatches.Copper, 0.2));
        canvas.DrawLine(new Vec(u, top - 0.008), new Vec(u, top - 0.05), 0.003, strut);
        canvas.FillCircle(new Vec(u, top - 0.05), 0.004, scene.LightsOn ? Swatches.GasLight : scene.Shade(Swatches.Brass, 0.3));
        if (scene.LightsOn)
            canvas.AddGlow(new Vec(u, top - 0.05), 0.04, Swatches.GasLight, 0.4);
        // The lamp is centred at top − 0.05 with radius 0.004, so the returned V of top − 0.045
        // lies just below the lamp's lower edge.
        return top - 0.045;
    }

    /// <summary>Factory silhouette: one long, low mass of factory brick under a sawtooth roof.</summary>
    public static void Factory(Canvas canvas, UniverseScene scene, double u, double baseV, double width, double far)
    {
        double aspect = canvas.Aspect;
        var brick = scene.Palette.Stone.Lerp(Swatches.Steamworks.FactoryBrick, 0.5).Lerp(scene.Palette.Haze, far);
        // The wall height is fixed at 0.05 whatever the width, so wider factories only get longer.
        double factoryHeight = 0.05, right = u + width / 2, wallBottom = baseV, wallTop = wallBottom - factoryHeight;
        canvas.FillRect(u - width / 2, wallTop, right, wallBottom, (pu, pv) => scene.Shade(brick, Texture.Bricks(pu, pv, aspect, 0.006) * 0.4));

        // Roughly one bay per 0.025 of width, with at least three. For example, width 0.1 gives 4
        // bays, while width 0.05 would give 2 and is raised to 3.
        int bays = Math.Max(3, (int)(width / 0.025));
        for (int bay = 0; bay < bays; bay++)
        {
            double left = u - width / 2 + bay * width / bays, pitchRight = left + width / bays;
            // One sawtooth per bay: a roof sheet sloping up to a vertical face.
            canvas.FillPolygon(new Vec[] { new(left, wallTop), new(pitchRight, wallTop), new(pitchRight, wallTop - 0.02) }, scene.Shade(Swatches.Steamworks.FactoryRoof.Lerp(scene.Palette.Haze, far), 0.1));
        }
    }

    /// <summary>Curling smoke from the collected chimney sources. Seeded from the recipe, so the same scene always drifts the same way.</summary>
    public static void Smoke(Canvas canvas, UniverseScene scene, List<Vec> sources)
    {
        // The separate source is derived from the recipe seed, so the same recipe gives the same
        // drift however many values the other parts took from scene.Random. The wind values are
        // drawn even when the source list is empty.
        var drift = new SeededRandomSource(scene.Recipe.Seed ^ Salts.ChimneySmoke);
        // Wind strength is 0.4–1, with a 50% chance of either direction.
        double wind = drift.Range(0.4, 1) * (drift.Chance(0.5) ? 1 : -1);
        var colour = scene.IsNight ? Swatches.Steamworks.NightSmoke : Swatches.Steamworks.Smoke;
        foreach (var source in sources)
            for (int i = 0; i < 7; i++)
            {
                // Puff i rises 0.014·i and drifts wind·0.008·i, plus ±0.003 jitter, so the column
                // leans downwind as it climbs.
                var at = new Vec(source.U + wind * i * 0.008 + drift.Range(-0.003, 0.003), source.V - i * 0.014);
                // Each puff grows by 0.003 per step and moves 0.08 closer to the haze. The fourth
                // argument drops from 0.55 to 0.16 by puff 6.
                canvas.FillCircle(at, 0.006 + i * 0.003, colour.Lerp(scene.Palette.Haze, i * 0.08), 0.55 - i * 0.065, 0.7);
            }
    }
}
