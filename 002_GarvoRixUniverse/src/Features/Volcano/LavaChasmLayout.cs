/*
 * Paints the foot of a volcano as a stack of layers. From back to front these are a plume and
 * cone, a carved archway with a lava-filled opening, an uneven band of lava crossing the frame,
 * paved ways, and torches and embers. The archway, ramp and way across the chasm all centre near
 * scene.FocusU. The ramp and crossing are joined at chasmTop through the shared midU, so the
 * polygons meet without a gap. Everything is drawn in painter's order, so later fills cover
 * earlier ones.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Volcano;

/// <summary>
/// The foot of a volcano: an archway glowing with lava in the cone's wall, a paved ramp running down
/// to a glowing chasm, a paved way crossing it towards the beholder, and torches on either side.
/// </summary>
internal static class LavaChasmLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        UniversePalette palette = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;

        double peak = scene.FocusU;
        double baseV = scene.GroundV(peak) + 0.02;

        // The Math.Min keeps the peak at least 0.1 below the top of the frame.
        double height = Math.Min(r.Range(0.3, 0.4) * scene.Scale, baseV - 0.1);
        double half = r.Range(0.28, 0.38) * scene.Scale;
        Rgb rock = palette.NearRidge.Darken(0.35);

        Volcanoes.Plume(canvas, scene, peak, baseV - height, height);
        Volcanoes.Cone(canvas, scene, peak, baseV, height, half, rock, far: false);

        // The archway, drawn on top of the cone's wall.
        double gateHalf = 0.035 * scene.Scale;
        double gateTop = baseV - 0.13 * scene.Scale;
        double gateStep = gateHalf * 0.45;
        Rgb carved = rock.Lighten(0.04);

        // This is the carved surround behind the opening. It is 1.6 jamb-widths wider on each side
        // and rises 0.03 above gateTop. Its shade darkens away from the centre through scene.Round
        // and is roughened with noise.
        canvas.FillRect(peak - gateHalf - gateStep * 1.6, gateTop - 0.03,
            peak + gateHalf + gateStep * 1.6, baseV,
            (pu, pv) => scene.Shade(carved,
                -0.35 + scene.Round(pu, peak, gateHalf * 2.5) * 0.4
                + (scene.Noise.Fbm(pu * aspect * 45, pv * 45, 3) - 0.5) * 0.8));
        // The opening runs from the bottom-left corner, over a 16-step arc, to the bottom-right
        // corner. The arc's vertical radius is gateHalf * aspect * 0.6, so it is measured in the
        // same units as the aspect-scaled noise. That makes the arch keep its proportions on a
        // wide frame.
        var opening = new List<Vec> { new(peak - gateHalf, baseV) };
        opening.AddRange(Shapes.ArcTop(peak, gateTop + gateHalf * aspect * 0.6, gateHalf, gateHalf * aspect * 0.6, 16));
        opening.Add(new Vec(peak + gateHalf, baseV));
        // The lava colour blends from Lava at gateTop to HotLava at the sill, so the opening
        // brightens towards its foot.
        canvas.FillPolygon(opening, (pu, pv) => Swatches.Lava.Lerp(Swatches.HotLava,
                Math.Clamp((pv - gateTop) / (baseV - gateTop), 0, 1)).Darken(0.15));
        canvas.AddGlow(new Vec(peak, baseV - (baseV - gateTop) * 0.4), 0.09, Swatches.Lava, 0.45);

        foreach (double side in new[] { -1.0, 1.0 })
        {
            // Each jamb starts 0.2 step-widths outside the opening and is one step wide.
            // Multiplying by side * LightSide brightens the jamb on the lit side and darkens the
            // other.
            double near = peak + side * (gateHalf + gateStep * 0.2);
            double far = near + side * gateStep;
            canvas.FillRect(Math.Min(near, far), gateTop - 0.02, Math.Max(near, far), baseV,
                scene.Shade(carved, -0.2 + side * scene.LightSide * 0.3));
        }
        // This is the lintel, a thin band across the top that is slightly wider than the surround.
        canvas.FillRect(peak - gateHalf - gateStep * 1.8, gateTop - 0.036,
            peak + gateHalf + gateStep * 1.8, gateTop - 0.026, scene.Shade(carved, 0.05));

        // Math.Max keeps the chasm at least 0.1 below the archway's foot, even when the ground
        // sits low in the frame.
        double chasmTop = Math.Max(baseV + 0.1, r.Range(0.7, 0.76));
        double chasmBottom = chasmTop + r.Range(0.09, 0.13);

        // An uneven band of lava across the frame, brightest a little below its middle and dark
        // rock along its lower edge.
        canvas.Shade((u, v, _) =>
        {
            // The two edges use different noise offsets, 1 and 9, so the top and bottom of the
            // band wobble independently.
            double top = chasmTop + Wobble(u, 1);
            double bottom = chasmBottom + Wobble(u, 9);
            if (v < top || v > bottom)
            {
                return null;
            }
            // depth runs from 0 at the band's upper edge to 1 at its lower edge.
            double depth = (v - top) / (bottom - top);
            // light is a Gaussian that peaks at depth 0.62 with width 0.12. At depth 0.74 it is
            // exp(-1), about 0.37.
            double light = Math.Exp(-Math.Pow((depth - 0.62) / 0.12, 2));
            Rgb reflected = rock.Darken(0.4).Lerp(Swatches.Lava.Darken(0.3),
                Math.Pow(1 - Math.Abs(depth - 0.62), 3) * 0.8);
            Rgb charged = Swatches.Lava.Lerp(Swatches.HotLava, scene.Noise.Fbm(u * aspect * 30, v * 60, 2));
            // Below depth 0.75 the band is flat dark rock. This forms the chasm's lower lip.
            return depth > 0.75 ? rock.Darken(0.55) : reflected.Lerp(charged, light);
        });
        // Soft glows are spaced every 0.07 across the frame, jittered by up to 0.02. They sit at
        // 55% of the chasm's height, close to the brightest depth.
        for (double u = 0.02; u < 1.0; u += 0.07)
        {
            canvas.AddGlow(new Vec(u + r.Range(-0.02, 0.02), chasmTop + (chasmBottom - chasmTop) * 0.55),
                0.06, Swatches.Lava, 0.22);
        }

        // The ramp from the archway to the chasm, the way across it and its shaded side, all paved.
        Rgb paving = rock.Lighten(0.2).Lerp(palette.Stone, 0.4);
        double midU = peak + r.Range(-0.04, 0.04);
        // The ramp narrows from 0.8 of the archway's width at the sill to 0.07 wide at the chasm's
        // top edge. It is centred on midU, which can sit up to 0.04 off the peak.
        var approach = new[]
        {
            new Vec(peak - gateHalf * 0.8, baseV), new Vec(peak + gateHalf * 0.8, baseV),
            new Vec(midU + 0.035, chasmTop + 0.005), new Vec(midU - 0.035, chasmTop + 0.005),
        };
        canvas.FillPolygon(approach, (pu, pv) =>
            scene.Shade(paving, -0.2 + (scene.Noise.Fbm(pu * aspect * 90, pv * 90, 2) - 0.5) * 0.5));
        // The way across starts where the ramp ends and widens to 0.12 below the frame's bottom
        // edge, which suggests perspective. A darker line within 0.01 of chasmBottom marks where
        // it meets the far rim.
        var slot = new[]
        {
            new Vec(midU - 0.035, chasmTop), new Vec(midU + 0.035, chasmTop),
            new Vec(midU + 0.06, 1.01), new Vec(midU - 0.06, 1.01),
        };
        canvas.FillPolygon(slot, (pu, pv) =>
            scene.Shade(paving, 0.1 + Texture.Tiles(pu, pv, aspect, 0.02) * 0.5
                - (Math.Abs(pv - chasmBottom) < 0.01 ? 0.3 : 0)));
        // This thin sliver along the left edge of the crossing is its shaded side.
        var throat = new[]
        {
            new Vec(midU - 0.035, chasmTop), new Vec(midU - 0.06, 1.01),
            new Vec(midU - 0.066, 1.01), new Vec(midU - 0.04, chasmTop + 0.01),
        };
        canvas.FillPolygon(throat, scene.Shade(paving, -0.7));

        foreach (double side in new[] { -1.0, 1.0 })
        {
            // One pair of torches stands just beyond the chasm's lower edge. A smaller pair stands
            // at its top edge, so each pair flanks one end of the crossing.
            Lights.Torch(canvas, midU + side * 0.058, chasmBottom + 0.03, 0.08);
            Lights.Torch(canvas, midU + side * 0.036, chasmTop - 0.002, 0.045);
        }

        Ambience.Embers(canvas, scene);

        // The noise is centred by subtracting 0.5 and scaled by 0.04. Scaling u by aspect keeps
        // the wobble's horizontal spacing comparable to its height.
        double Wobble(double u, double offset) => (scene.Noise.Fbm(u * aspect * 6 + offset, offset, 3) - 0.5) * 0.04;
    }
}
