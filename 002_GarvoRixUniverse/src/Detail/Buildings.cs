/*
 * Paints procedural city buildings, skybridges and a cobbled street onto a canvas, taking colours
 * from the scene palette and shading from the scene's Shade and Round helpers. Paint draws one
 * building's walls, cornices and windows, then hands off to DrawRoof, which picks one of eight
 * roof shapes and returns the highest v the roof reaches. Every random choice comes from the
 * shared scene.Random, so the order and number of draws set which shapes and colours every later
 * building gets. The v coordinate grows downward: top = baseV - height is higher on screen than
 * baseV, and a smaller returned value is a taller silhouette.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Box-tower building composition repertoire. Walls with a chamfered side, windows,
/// cornices; spires, domes, onions, tiled gables, teeth and twin battlements.
/// </summary>
public static class Buildings
{
    /// <summary>Common roof tones: orange-red, ochre, green, copper-teal, tin, slate.</summary>
    private static readonly (double Hue, double Sat, double Val)[] RoofTones =
    [
        (0.02, 0.68, 0.58),
        (0.11, 0.55, 0.62),
        (0.42, 0.48, 0.52),
        (0.58, 0.42, 0.50),
        (0.83, 0.38, 0.45),
        (0.0, 0.0, 0.28)
    ];

    /// <summary>
    /// Paints one building. <paramref name="baseV"/> is where the wall meets the ground
    /// (wet ground for reflection buildings); width in screen units.
    /// </summary>
    public static double Paint(Canvas canvas, UniverseScene scene, double center, double baseV,
        double width, double height, double far, bool detailed)
    {
        UniversePalette p = scene.Palette;
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        double half = width / 2.0;
        double top = baseV - height;
        // The wall is the palette stone pulled 30% toward a random hue at saturation 0.2, with the
        // stone's red channel as value, then hazed by far (0 keeps it near, 1 is pure haze).
        Rgb wall = p.Stone.Lerp(Rgb.FromHsv(
            random.Range(0, 1),
            0.2,
            p.Stone.R), 0.3).Lerp(p.Haze, far);
        (double hue, double sat, double val) = RoofTones[random.Next(RoofTones.Length)];
        Rgb roof = Rgb.FromHsv(hue, sat, val).Lerp(p.Accent, 0.2).Lerp(p.Haze, far);

        // Chamfered side facing away from the light.
        double direction = -scene.LightSide;
        // The chamfer sits beyond the wall's outer edge on the -LightSide side, for example center
        // 0.5, half 0.1, LightSide 1 gives outerX 0.4 and innerX 0.355; its inner top is raised by
        // 0.008 so the side face reads as angled.
        double chamferWidth = half * 0.45;
        double outerX = center + direction * half;
        double innerX = outerX + direction * chamferWidth;
        canvas.FillPolygon([
            new Vec(outerX, baseV),
            new Vec(outerX, top),
            new Vec(innerX, top - 0.008),
            new Vec(innerX, baseV - 0.004)
        ], scene.Shade(wall, 0.55 * -1), alpha: 1.0);
        // Main face with subtle vertical weathering.
        canvas.FillRect(center - half, top, center + half, baseV,
            (pu, pv) => scene.Shade(wall,
                0.15 + (scene.Noise.Fbm(pu * aspect * 50, pv * 50, octaves: 2) - 0.5) * 0.2 -
                (pv - top) / height * 0.25), alpha: 1.0);

        if (detailed)
        {
            // Cornices: a lit band over a shadow line.
            for (double v = top + 0.04; v < baseV - 0.02; v += 0.06)
            {
                // Each cornice is a lit band 4% wider than the wall on each side, with a darker
                // line just under it; bands repeat every 0.06 and stop 0.02 above the base.
                canvas.FillRect(center - half * 1.04, v, center + half * 1.04, v + 0.004, scene.Shade(wall, 0.45), alpha: 1.0);
                canvas.FillRect(center - half, v + 0.004, center + half, v + 0.007, scene.Shade(wall, -0.4), alpha: 1.0);
            }

            // Window grid with lit/unlit selection.
            Windows(canvas, scene, center, top + 0.012, baseV - 0.015, half, wall);
        }
        else if (scene.LightsOn)
        {
            // Far buildings get scattered lit dots instead of a grid: height 0.3 gives 18 tries,
            // about half drawn; both Range draws and the Chance draw happen on every try whether
            // or not a dot is drawn.
            for (int windowIndex = 0; windowIndex < (int)(height * 60.0); windowIndex++)
            {
                Vec at = new(
                    center + random.Range(-0.8, 0.8) * half,
                    top + random.Range(0.05, 0.95) * height);
                if (random.Chance(0.5))
                {
                    canvas.FillRect(at.U - 0.002, at.V - 0.003, at.U + 0.002, at.V + 0.003,
                        Swatches.Candlelight.Lerp(p.Haze, far * 0.6));
                }
            }
        }

        // The value returned is the v of the roof's highest point.
        return DrawRoof(canvas, scene, random, center, top, half, height, width, roof, wall);
    }

    private static double DrawRoof(Canvas canvas, UniverseScene scene, IRandomSource random,
        double center, double top, double half, double height, double width, Rgb roof, Rgb wall)
    {
        double aspect = canvas.Aspect;
        // Next(8) yields 0 to 7; cases 0 to 6 are listed and 7 falls to the battlement default.
        switch (random.Next(8))
        {
            case 0: // Lantern dome with spike.
            {
                // Vertical extents are multiplied by aspect, turning a horizontal screen distance
                // into the same visual length in v, so the dome looks round rather than squashed.
                double radius = half * aspect * random.Range(0.8, 1.1);
                List<Vec> dome = [new Vec(center - half * 0.95, top)];
                dome.AddRange(Shapes.ArcTop(center, top, half * 0.95, radius, 20));
                canvas.FillPolygon(dome, (pu, pv) =>
                {
                    // Ribs are found by mapping x to an angle with Asin and tripling it; |sin|
                    // below 0.08 near 3·angle = kπ puts bright ribs at the centre and near ±0.87
                    // of the dome radius.
                    double facet = Math.Abs(Math.Sin(Math.Asin(Math.Clamp((pu - center) / (half * 0.95), -1, 1)) * 3.0)) < 0.08 ? 0.35 : 0;
                    double along = (top - pv) / radius;
                    return scene.Shade(roof,
                        scene.Round(pu, center, half * 0.95) * 0.8 + along * 0.25 + facet);
                });
                // The gilt spike adds 0.02 above the dome crown, and the return value includes it.
                canvas.DrawLine(new Vec(center, top - radius), new Vec(center, top - radius - 0.02), 0.0025, scene.Shade(Swatches.Buildings.Gilt, 0.2));
                return top - radius - 0.02;
            }
            case 1: // Stepped pyramid spire.
            {
                // The spire height is 35% to 60% of the wall height, and the highlight band
                // narrows toward the apex because the Round width scales with the distance down
                // from the tip.
                double spire = height * random.Range(0.35, 0.6);
                canvas.FillPolygon(Shapes.Triangle(center, top, width * 0.7, spire),
                    (pu, pv) => scene.Shade(roof,
                        scene.Round(pu, center, half * 0.35 * Math.Max(0.1, (pv - (top - spire)) / spire)) * 0.8 +
                        Texture.Tiles(pu, pv, aspect, 0.008) * 0.6));
                return top - spire;
            }
            case 2: // Stepped tapered tiers.
                for (int tier = 0; tier < 3; tier++)
                {
                    // Three tiers of 0.012 each, with half widths 0.85, 0.63 and 0.41 of the
                    // wall's half, stack upward and darken by 0.1 per tier, giving a total rise of
                    // 0.036.
                    double tierHalf = half * (0.85 - tier * 0.22);
                    double tierV = top - 0.012 * (tier + 1);
                    canvas.FillRect(center - tierHalf, tierV, center + tierHalf, tierV + 0.012,
                        scene.Shade(wall, 0.3 - tier * 0.1));
                }
                return top - 0.036;
            case 3: // Steep gabled roof.
            {
                double gable = height * 0.22;
                // The half of the gable lying toward -LightSide from the centre gets +0.3 and the
                // other half -0.35, giving two flat roof planes.
                canvas.FillPolygon(Shapes.Triangle(center, top, width * 1.05, gable),
                    (pu, pv) => scene.Shade(roof, ((pu - center) * -scene.LightSide > 0 ? 0.3 : -0.35) + Texture.Tiles(pu, pv, aspect, 0.007) * 0.6));
                return top - gable;
            }
            case 4: // Industrial pitched roof with ventilator stack.
            {
                double pitched = height * random.Range(0.18, 0.3);
                canvas.FillPolygon(Shapes.Triangle(center, top, width * 1.02, pitched),
                    (pu, pv) => scene.Shade(roof, ((pu - center) * -scene.LightSide > 0 ? 0.3 : -0.35) + Texture.Tiles(pu, pv, aspect, 0.006) * 0.6));
                // The stack stands within ±55% of the half width and reaches 55% to 85% of the
                // roof's pitch, so it stays inside the roof triangle; a wider, lighter cap 0.003
                // tall sits on it.
                double stackX = center + half * random.Range(-0.55, 0.55);
                double stackTop = top - pitched * random.Range(0.55, 0.85);
                canvas.FillRect(stackX - 0.004, stackTop, stackX + 0.004, top, scene.Shade(wall, -0.2));
                canvas.FillRect(stackX - 0.0055, stackTop - 0.003, stackX + 0.0055, stackTop, scene.Shade(wall, 0.3));
                return top - pitched;
            }
            case 5: // Onion dome.
            {
                double onion = half * aspect * random.Range(1.4, 1.9);
                List<Vec> shape = [];
                // The left outline runs base to tip and the right one tip to base, so the polygon
                // closes without crossing; bulge is half at t=0, 0.9·half at t=0.5 and 0 at the
                // tip.
                for (int step = 0; step <= 16; step++)
                {
                    double t = step / 16.0;
                    double bulge = half * (1.0 - t) * (1.0 + 0.8 * Math.Sin(Math.PI * t));
                    shape.Add(new Vec(center - bulge, top - t * onion));
                }
                for (int step = 16; step >= 0; step--)
                {
                    double t = step / 16.0;
                    double bulge = half * (1.0 - t) * (1.0 + 0.8 * Math.Sin(Math.PI * t));
                    shape.Add(new Vec(center + bulge, top - t * onion));
                }
                canvas.FillPolygon(shape, (pu, pv) => scene.Shade(roof, scene.Round(pu, center, half) * 0.7 + (top - pv) / onion * 0.3));
                canvas.DrawLine(new Vec(center, top - onion), new Vec(center, top - onion - 0.015), 0.0022, scene.Shade(Swatches.Buildings.Gilt, 0.2));
                return top - onion - 0.015;
            }
            case 6: // Corrugated industrial teeth.
                canvas.FillRect(center - half * 1.02, top - 0.006, center + half * 1.02, top, scene.Shade(wall, 0.3));
                // One tooth fits per 0.012 of width with at least two, for example half 0.05 gives
                // 8 teeth on a 0.0125 spacing, each centred in its slot.
                int teeth = Math.Max(2, (int)(half * 2 / 0.012));
                for (int tooth = 0; tooth < teeth; tooth++)
                {
                    double cut = center - half + (tooth + 0.5) * (half * 2 / teeth);
                    canvas.FillRect(cut - 0.004, top - 0.014, cut + 0.004, top - 0.006, scene.Shade(wall, 0.15));
                }
                return top - 0.014;
            default: // Twin battlements.
            {
                double battlementHeight = height * random.Range(0.2, 0.35);
                // Two spires sit at ±60% of the half width, each with a base of 0.62 of the half.
                foreach (double side in new[] { -0.6, 0.6 })
                {
                    double battlementCenter = center + half * side;
                    canvas.FillPolygon(Shapes.Triangle(battlementCenter, top, half * 0.62, battlementHeight),
                        (pu, pv) => scene.Shade(roof, scene.Round(pu, battlementCenter, half * 0.3) * 0.7 + Texture.Tiles(pu, pv, aspect, 0.007) * 0.5));
                }
                return top - battlementHeight;
            }
        }
    }

    /// <summary>Window grid: arched panes over the wall, lit pane roll.</summary>
    public static void Windows(Canvas canvas, UniverseScene scene, double center, double top, double bottom,
        double half, Rgb wall)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        Rgb lit = Swatches.Buildings.LitWindow.Lerp(scene.Palette.Accent, 0.25);
        // One column fits per 0.014 of width with at least one, for example half 0.05 gives 7
        // columns of width ≈0.0143 and a pane half width of ≈0.0031.
        int columns = Math.Max(1, (int)(half * 2 / 0.014));
        double cell = half * 2 / columns;
        double windowHalf = cell * 0.22;
        for (double v = top + 0.01; v < bottom - 0.02; v += 0.03)
        {
            for (int c = 0; c < columns; c++)
            {
                double x = center - half + cell * (c + 0.5);
                // Windows are lit 55% of the time when the lights are on and 8% otherwise, so some
                // windows stay lit in any scene.
                bool litWindow = scene.LightsOn ? random.Chance(0.55) : random.Chance(0.08);
                List<Vec> poly = [new Vec(x - windowHalf, v + 0.016)];
                // The pane starts at its bottom-left corner 0.016 below the row, follows an arch
                // whose crown is at v and whose rise is the pane half width scaled by aspect, and
                // ends at the bottom-right.
                poly.AddRange(Shapes.ArcTop(x, v + windowHalf * aspect, windowHalf, windowHalf * aspect, 6));
                poly.Add(new Vec(x + windowHalf, v + 0.016));
                canvas.FillPolygon(poly, litWindow ? lit : scene.Shade(wall, -0.7));
                canvas.FillRect(x - windowHalf, v + 0.016, x + windowHalf, v + 0.018, scene.Shade(wall, 0.4));
                // Short-circuit evaluation means the 0.3 roll only uses a random draw for lit
                // windows when the lights are on.
                if (litWindow && scene.LightsOn && random.Chance(0.3))
                {
                    canvas.AddGlow(new Vec(x, v + 0.008), 0.018, lit, 0.15);
                }
            }
        }
    }

    /// <summary>Arched brick skybridge connecting two building tops.</summary>
    public static void Skybridge(Canvas canvas, UniverseScene scene,
        (double Center, double Top, double Half) left, (double Center, double Top, double Half) right)
    {
        double aspect = canvas.Aspect;
        double from = left.Center + left.Half;
        // The bridge spans from the right edge of the left building to the left edge of the right
        // one, and gaps narrower than 0.008 are skipped.
        double to = right.Center - right.Half;
        if (to - from < 0.008)
        {
            return;
        }
        // Max picks the lower of the two tops in screen terms, so the deck hangs 0.05 below the
        // shorter building's top and meets both walls.
        double deckV = Math.Max(left.Top, right.Top) + 0.05;
        Rgb stone = scene.Palette.Stone.Lighten(0.05);
        List<Vec> deck = [new Vec(from, deckV - 0.008), new Vec(to, deckV - 0.008), new Vec(to, deckV + 0.02)];
        // The outline runs along the top edge and down the right end, then follows the arch back
        // in reverse order to close the underside; the arch rises 0.016 over the full span.
        deck.AddRange(Enumerable.Reverse(Shapes.ArcTop((from + to) / 2, deckV + 0.02, (to - from) / 2, 0.016, 12)));
        canvas.FillPolygon(deck, (pu, pv) => scene.Shade(stone,
            0.1 + Texture.Bricks(pu, pv, aspect, 0.007) * 0.6));
        // A lit 0.003 strip on top of the deck forms the parapet.
        canvas.FillRect(from, deckV - 0.011, to, deckV - 0.008, scene.Shade(stone, 0.5));
    }

    /// <summary>Foreground cobblestones with wet/lit variation.</summary>
    public static void Cobbles(Canvas canvas, UniverseScene scene)
    {
        double aspect = canvas.Aspect;
        Rgb stone = scene.Palette.Stone.Lerp(scene.Palette.GroundTop, 0.25).Darken(0.15);
        Rgb warm = Swatches.Flame;
        canvas.Shade((pu, pv, _) =>
        {
            double ground = scene.GroundV(pu);
            // Returning null leaves the pixel as it was, both above the ground line and over the
            // sea.
            if (pv < ground || scene.IsSea(pu, pv))
            {
                return null;
            }
            // depth runs from 0 at the ground line to 1 at the bottom of the canvas and scales the
            // mortar, the darkening and the warm tint.
            double depth = (pv - ground) / (1.0 - ground);
            // Rows are set on a log scale of distance below a point 0.02 above the horizon, so
            // rows grow taller toward the viewer, for example a distance of 0.5 gives log ≈ -15.4,
            // row -16, f ≈ 0.6.
            double log = Math.Log(pv - (scene.HorizonV - 0.02)) / 0.045;
            int row = (int)Math.Floor(log);
            double f = log - row;
            // The row height, roughly the exp derivative doubled and divided by aspect, sets the
            // cell width in u, so stones keep their proportions as they grow; odd rows, including
            // negative ones where % yields -1, shift by half a cell.
            double cellWidthU = Math.Exp(row * 0.045) * 0.045 * 2 / aspect;
            double columnU = pu / cellWidthU + (row % 2 == 0 ? 0 : 0.5);
            double localU = (columnU - Math.Floor(columnU) - 0.5) * 2; // -1..1
            double localV = (f - 0.5) * 2;
            // An L4 norm of the local coordinates gives rounded-square stones; values above 0.92
            // are mortar, darker nearer the viewer with a floor of 25% strength.
            double r4 = Math.Pow(Math.Pow(Math.Abs(localU), 4) + Math.Pow(Math.Abs(localV), 4), 0.25);
            double mortar = r4 > 0.92 ? -0.75 * Math.Clamp(depth * 2.5, 0.25, 1) : 0;
            // The bevel brightens the upper half of each stone and darkens the lower, fading to
            // zero at the stone's rim.
            double bevel = -localV * 0.35 * Math.Sqrt(Math.Max(0, 1 - r4 * r4));
            // The hash of the cell column and row gives each stone a fixed tone within ±0.225.
            double tone = (Texture.Hash((int)Math.Floor(columnU), row) - 0.5) * 0.45;
            Rgb value = scene.Shade(stone, mortar + bevel + tone - depth * 0.15);
            return scene.LightsOn ? value.Lerp(warm, 0.08 * depth) : value;
        });
    }
}
