/*
 * Paints one of three steampunk scenes onto the canvas, picked by the scene layout's variant. Each
 * layout paints back to front. Buildings or factories go down first and add their chimney tops to
 * a list, which Steamworks.Smoke then draws over them. The centrepiece comes next, then gas lamps
 * or the train's steam. Every step draws from the shared scene.Random, so adding, removing or
 * reordering a call shifts every later random choice in the scene. The static Profile ties the
 * feature to its layout titles, terrains and hues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// Steam and iron
/// </summary>
public sealed class SteampunkFeature : IUniverseFeature
{
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 1 gives the harbour and 2 the viaduct. Every other value, including 0, falls
        // through to the clockwork city, matching the order of LayoutTitles in Profile.
        switch (scene.Layout.Variant)
        {
            case 1: AirshipHarbour(canvas, scene); break;
            case 2: Viaduct(canvas, scene); break;
            default: ClockworkCity(canvas, scene); break;
        }
    }

    private static void ClockworkCity(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        Buildings.Cobbles(canvas, scene);
        List<Vec> chimneys = [];
        // Passing FocusU with a half-width of 0.07 makes the near row leave a gap where the clock
        // tower is drawn next.
        Rows(canvas, scene, chimneys, scene.FocusU, 0.07);
        // Smoke must come after Rows, because Rows is what fills the chimney list.
        Steamworks.Smoke(canvas, scene, chimneys);

        double towerU = scene.FocusU;
        double towerBase = scene.GroundV(towerU) + 0.08;
        // The cap keeps 1.5 × height within towerBase − 0.08. For example, towerBase 0.68 caps
        // height at 0.4, so at Scale 1 it wins over 0.42 × Scale.
        double height = Math.Min(0.42 * scene.Scale, (towerBase - 0.08) / 1.5);
        Steamworks.ClockTower(canvas, scene, towerU, towerBase, 0.07 * scene.Scale, height);

        // A bound gear standing on the plaza
        double gearU = towerU + (towerU < 0.5 ? 1 : -1) * random.Range(0.22, 0.3);
        // The gear is pushed toward the middle of the canvas. A tower at 0.3 puts it at 0.52–0.6,
        // and one at 0.7 puts it at 0.4–0.48. It is drawn only if there is land there.
        if (scene.IsLandAt(gearU, 0.02))
        {
            double r = 0.1 * scene.Scale;
            double gearV = scene.GroundV(gearU) + 0.06 - r;
            // The plinth behind the gears is r × 1.15 wide on each side. The radius is divided by
            // canvas.Aspect, as elsewhere in this file, to give that width in u.
            canvas.FillRect(gearU - r * 1.15 / canvas.Aspect, gearV, gearU + r * 1.15 / canvas.Aspect, gearV + r + 0.03, scene.Shade(Swatches.Iron, -0.2), 1);
            Steamworks.Gear(canvas, scene, new Vec(gearU, gearV), r, 14, Swatches.Brass, random.Range(0.0, 1.0));
            // A smaller eight-tooth copper gear sits down and to the right of the large one, with
            // its own random rotation.
            Steamworks.Gear(canvas, scene, new Vec(gearU + r * 1.05 / canvas.Aspect, gearV + r * 0.75), r * 0.45, 8, Swatches.Copper, random.Range(0.0, 1.0));
        }

        Lights.GasLamps(canvas, scene, 0.93);
    }

    private static void AirshipHarbour(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        // Airships drifting behind the towers
        for (int i = 0; i < 2; i++)
        {
            // The drifting airships are painted first so the rows and towers drawn later cover
            // them.
            Steamworks.Airship(canvas, scene, new Vec(random.Range(0.1, 0.9), random.Range(0.12, 0.3)), random.Range(0.05, 0.08), random.Chance(0.5) ? 1 : -1, 0.5);
        }

        List<Vec> chimneys = [];
        // With avoidU = −1 and avoidHalf = 0, every centre is at least 1 away from avoidU, so the
        // near row never leaves a gap.
        Rows(canvas, scene, chimneys, -1, 0);
        Steamworks.Smoke(canvas, scene, chimneys);

        // The mooring tower with a hitch to a low-flying airship
        double mooringU = scene.FocusU;
        // MooringTower's return value is the v where the tether starts.
        double mooringV = Steamworks.MooringTower(canvas, scene, mooringU, scene.GroundV(mooringU) + 0.12, 0.5 * scene.Scale);
        // The moored airship goes toward the wider half of the canvas.
        double side = mooringU < 0.5 ? 1 : -1;
        double size = 0.22 * scene.Scale;
        Vec hitch = new(mooringU + side * (size / canvas.Aspect + 0.015), mooringV + 0.02);
        // The tether ends at hitch.U − side × size / Aspect, which works out to mooringU + side ×
        // 0.015, so the line runs nearly straight from the tower.
        canvas.DrawLine(new Vec(mooringU, mooringV), new Vec(hitch.U - side * size / canvas.Aspect, hitch.V), 0.002, scene.Shade(Swatches.Iron, 0.1), 1);
        // Facing −side turns the airship back toward its tower.
        Steamworks.Airship(canvas, scene, hitch, size, -side, 0);

        // A second mooring tower further along
        double secondU = mooringU + side * random.Range(0.3, 0.42);
        // The bounds and the land test drop the second tower rather than letting it leave the
        // canvas or float over water.
        if (secondU > 0.05 && secondU < 0.95 && scene.IsLandAt(secondU, 0.02))
        {
            Steamworks.MooringTower(canvas, scene, secondU, scene.GroundV(secondU) + 0.06, 0.32 * scene.Scale);
        }

        Lights.GasLamps(canvas, scene, 0.95);
    }

    private static void Viaduct(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        // The factories below the viaduct
        List<Vec> chimneys = [];
        // Factories are spaced 0.15–0.3 apart, and any stretch that is not land is skipped.
        for (double u = random.Range(0.0, 0.1); u < 1; u += random.Range(0.15, 0.3))
        {
            if (scene.IsLandAt(u, 0.02))
            {
                double ground = scene.GroundV(u) + 0.01;
                double factoryWidth = random.Range(0.08, 0.14);
                Steamworks.Factory(canvas, scene, u, ground, factoryWidth, 0.6);
                // A smokestack beside the factory
                double stackU = u + random.Range(-factoryWidth / 2, factoryWidth / 2);
                double stackHeight = random.Range(0.12, 0.22);
                canvas.FillRect(stackU - 0.005, ground - stackHeight, stackU + 0.005, ground, (pu, pv) => scene.Shade(scene.Palette.Stone.Lerp(Swatches.Copper, 0.3).Lerp(scene.Palette.Haze, 0.4), Texture.Bricks(pu, pv, aspect, 0.006) * 0.4));
                // The stack top goes into the list so Smoke rises from it.
                chimneys.Add(new Vec(stackU, ground - stackHeight));
            }
        }

        Steamworks.Smoke(canvas, scene, chimneys);

        // The stone piers under the deck
        double parapet = random.Range(0.55, 0.62);
        Rgb stone = scene.Palette.Stone.Lerp(Swatches.Steampunk.Stone, 0.4);
        for (double u = random.Range(0.05, 0.15); u < 1; u += random.Range(0.24, 0.3))
        {
            // Each pier is 0.044 wide under the deck and widens to 0.0704 at v = 1.01, just past
            // the bottom edge, so no gap shows there.
            canvas.FillPolygon([new Vec(u - 0.022, parapet + 0.045), new Vec(u + 0.022, parapet + 0.045), new Vec(u + 0.022 * 1.6, 1.01), new Vec(u - 0.022 * 1.6, 1.01)], (x, y) => scene.Shade(stone, scene.Round(x, u, 0.022 * 1.3) * 0.5 + Texture.Bricks(x, y, aspect, 0.012) * 0.5));
        }

        // The elevated deck and its iron truss
        Rgb girder = scene.Shade(Swatches.Iron.Lerp(Swatches.Steampunk.Girder, 0.4), 0.1);
        canvas.FillRect(0, parapet, 1, parapet + 0.006, girder, 1);
        canvas.FillRect(0, parapet + 0.045 - 0.006, 1, parapet + 0.045, girder, 1);
        // Each 0.04 panel gets a post and two crossed braces, so the truss reads as a row of X
        // shapes.
        for (double u = 0.0; u < 1; u += 0.04)
        {
            canvas.DrawLine(new Vec(u, parapet), new Vec(u, parapet + 0.045), 0.003, girder, 1);
            canvas.DrawLine(new Vec(u, parapet), new Vec(u + 0.04, parapet + 0.045), 0.0022, girder, 1);
            canvas.DrawLine(new Vec(u + 0.04, parapet), new Vec(u, parapet + 0.045), 0.0022, girder, 1);
        }

        // A dark rail strip lies just above the deck for the train to run on.
        canvas.FillRect(0, parapet - 0.002, 1, parapet, scene.Shade(Swatches.Iron, -0.2), 1);

        // The locomotive with its carriages and a trail of steam
        double direction = random.Chance(0.5) ? 1 : -1;
        double trainSize = 0.09 * scene.Scale;
        // The engine is placed so its carriages trail into open space. Heading right, it sits at
        // 0.55–0.75 and the coaches extend left.
        double trainU = direction > 0 ? random.Range(0.55, 0.75) : random.Range(0.25, 0.45);
        Vec engine = Steamworks.Locomotive(canvas, scene, trainU, parapet, trainSize, direction);
        int carriageCount = 3 + random.Next(3);
        // Half the trains have hue 0, and the rest take a hue between 0.3 and 0.65.
        Rgb coachColour = Rgb.FromHsv(random.Chance(0.5) ? 0 : random.Range(0.3, 0.65), 0.55, 0.45);
        double carriageWidth = trainSize * 2.2 / aspect;
        for (int i = 0; i < carriageCount; i++)
        {
            // With trainSize 0.09 and Aspect 1.5, carriageWidth is 0.132. The first coach sits
            // 0.156 behind the engine, and each later one 0.138 further back.
            double cu = trainU - direction * (trainSize * 2.6 / aspect + i * (carriageWidth + 0.006));
            Steamworks.Carriage(canvas, scene, cu, parapet, carriageWidth, trainSize, coachColour);
        }

        List<Vec> trail = [];
        for (int i = 0; i < 10; i++)
        {
            // The steam trail runs back from the engine while rising, and the sine term makes it
            // waver.
            trail.Add(new Vec(engine.U - direction * i * 0.035, engine.V - i * 0.012 - Math.Sin(i * 0.7) * 0.01));
        }

        foreach ((Vec point, int i) in trail.Select((p, i) => (p, i)))
        {
            // The puffs grow and fade along the trail. Their radius goes from 0.012 to 0.048 and
            // their opacity from 0.75 to 0.21 at i = 9.
            canvas.FillCircle(point, 0.012 + i * 0.004, Swatches.Steampunk.Steam.Lerp(scene.Palette.Haze, i * 0.05), 0.75 - i * 0.06, 0.6);
        }
    }

    /// <summary>
    /// Two rows of buildings across the land; the near row leaves a gap around avoidU
    /// </summary>
    private static void Rows(Canvas canvas, UniverseScene scene, List<Vec> smoke, double avoidU, double avoidHalf)
    {
        IRandomSource random = scene.Random;
        for (int pass = 0; pass < 2; pass++)
        {
            // Pass 0 is the far row, drawn first so the near row covers it. It is hazed by 0.45,
            // with narrower and shorter buildings.
            double far = pass == 0 ? 0.45 : 0;
            // Starting at up to −0.04 and running to 1.02 lets buildings overhang both edges.
            for (double u = random.Range(-0.04, 0.0); u < 1.02;)
            {
                double width = random.Range(0.05, 0.09) * (pass == 0 ? 0.85 : 1);
                double center = u + width / 2;
                // The centre is clamped so land and ground height are only queried inside 0 to 1.
                if (scene.IsLandAt(Math.Clamp(center, 0, 1), width / 2))
                {
                    if (pass != 0 && Math.Abs(center - avoidU) <= avoidHalf + width / 2)
                    {
                        // The cursor has to advance here too, since continue skips the step at the
                        // bottom of the loop.
                        u += width + random.Range(0.0, 0.01);
                        continue;
                    }

                    // The near row's base is 0.05 lower, so it stands in front of the far row.
                    double baseV = scene.GroundV(Math.Clamp(center, 0, 1)) + pass * 0.05 + 0.02;
                    double height = random.Range(0.1, 0.22) * scene.Scale * (pass == 0 ? 0.8 : 1);
                    Building(canvas, scene, center, baseV, width, height, far, smoke);
                }

                u += width + random.Range(0.0, 0.01);
            }
        }
    }

    private static void Building(Canvas canvas, UniverseScene scene, double center, double baseV, double width, double height, double far, List<Vec> smoke)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        double half = width / 2;
        double top = baseV - height;
        // A random warm hue is mixed into the palette's stone, and far buildings are hazed by the
        // far amount.
        Rgb brick = scene.Palette.Stone.Lerp(Rgb.FromHsv(random.Range(0.0, 0.08), 0.5, random.Range(0.45, 0.65)), 0.6).Lerp(scene.Palette.Haze, far);
        // The side wall is drawn on the side opposite scene.LightSide and shaded 0.6 darker.
        double away = -scene.LightSide;
        // The side wall
        canvas.FillPolygon([new Vec(center + away * half, baseV), new Vec(center + away * half, top), new Vec(center + away * half * 1.35, top + 0.005), new Vec(center + away * half * 1.35, baseV)], scene.Shade(brick, -0.6));

        // The facade is shaded by its roundness and a brick texture, and darkens by up to 0.15
        // toward its base.
        canvas.FillRect(center - half, top, center + half, baseV, (pu, pv) => scene.Shade(brick, scene.Round(pu, center, half) * 0.3 + Texture.Bricks(pu, pv, aspect, 0.007) * 0.5 - (pv - top) / height * 0.15));
        // By day the windows are panes of dark glass reflecting the haze; at night gaslight
        Rgb lit = scene.LightsOn ? Swatches.GasLight.Lerp(scene.Palette.Haze, far * 0.5) : scene.Shade(Swatches.Steampunk.UnlitGlass, -0.2).Lerp(scene.Palette.Haze, far);
        // There are always at least two window columns; for example, a width of 0.07 gives 3.
        int columns = Math.Max(2, (int)(width / 0.018));
        for (double v = top + 0.02; v < baseV - 0.02; v += 0.035)
        {
            for (int i = 0; i < columns; i++)
            {
                double u = center - half + (i + 0.5) * width / columns;
                // By day every pane uses the glass colour. At night each pane is lit with chance
                // 0.6 and is otherwise dark brick.
                Rgb glass = !scene.LightsOn || random.Chance(0.6) ? lit : scene.Shade(brick, -0.5);
                canvas.FillRect(u - 0.003, v + 0.004, u + 0.003, v + 0.018, glass, 1);
                // The circle gives each window an arched head. Its radius, 0.003 × Aspect, matches
                // the pane's half-width.
                canvas.FillCircle(new Vec(u, v + 0.004), 0.003 * aspect, glass, 1, 0);
            }
        }

        // The brass cornice runs 5% wider than the facade.
        canvas.FillRect(center - half * 1.05, top, center + half * 1.05, top + 0.004, scene.Shade(Swatches.Brass.Lerp(scene.Palette.Haze, far), 0.2), 1);

        // Each building wears its own roof
        switch (random.Next(3))
        {
            case 0:
                // A cupola in brass and weathered green
                List<Vec> dome = [new Vec(center - half * 0.8, top), .. Shapes.ArcTop(center, top, half * 0.8, half * 0.8 * aspect * 0.9, 18)];
                Rgb cap = Swatches.Verdigris.Lerp(Swatches.Copper, random.Range(0.0, 0.4)).Lerp(scene.Palette.Haze, far);
                canvas.FillPolygon(dome, (pu, _) => scene.Shade(cap, scene.Round(pu, center, half * 0.8) * 0.7 + (Math.Abs(Math.Sin((pu - center) * aspect * 160)) < 0.15 ? -0.3 : 0)));
                canvas.DrawLine(new Vec(center, top - half * 0.8 * aspect * 0.9), new Vec(center, top - half * 0.8 * aspect * 0.9 - 0.02), 0.002, scene.Shade(Swatches.Brass, 0.3), 1);
                break;
            case 1:
                // A pitched tile roof, its sunward slope lit
                double peak = top - width * aspect * 0.25;
                // The sign test splits the roof at its centre and brightens one slope by 0.25
                // while darkening the other by 0.35.
                canvas.FillPolygon([new Vec(center - half, top), new Vec(center + half, top), new Vec(center, peak)], (pu, pv) => scene.Shade(Swatches.Steampunk.Brick.Lerp(scene.Palette.Haze, far), ((pu - center) * -scene.LightSide > 0 ? 0.25 : -0.35) + Texture.Tiles(pu, pv, aspect, 0.005) * 0.4));
                Steamworks.Chimney(canvas, scene, center + half * 0.5, peak + (top - peak) * 0.5, 0.05, brick, far, smoke);
                break;
            default:
                // A sawtooth roof with two chimneys
                for (int i = 0; i < 3; i++)
                {
                    double a = center - half + i * width / 3, b = a + width / 3;
                    canvas.FillPolygon([new Vec(a, top), new Vec(b, top), new Vec(b, top - 0.025)], scene.Shade(Swatches.Steampunk.BuildingRoof.Lerp(scene.Palette.Haze, far), 0.1));
                    // The strip on each sawtooth's upright face uses the same colour as the
                    // windows.
                    canvas.FillRect(b - 0.003, top - 0.025, b, top, lit, 1);
                }
                Steamworks.Chimney(canvas, scene, center - half * 0.6, top, 0.09, brick, far, smoke);
                Steamworks.Chimney(canvas, scene, center + half * 0.2, top, 0.07, brick, far, smoke);
                break;
        }

        // The near row has shafts and wheels turning on the walls
        if (far < 0.2 && random.Chance(0.35))
        {
            double shaftU = center + random.Range(-0.6, 0.6) * half;
            canvas.FillRect(shaftU - 0.002, top + 0.01, shaftU + 0.002, baseV, scene.Shade(Swatches.Copper, 0.2), 1);
            canvas.FillRect(shaftU - 0.012, top + 0.03, shaftU + 0.002, top + 0.034, scene.Shade(Swatches.Copper, 0.2), 1);
            if (random.Chance(0.5))
            {
                // The gear's radius is capped at 0.03 so it stays small on wide buildings.
                Steamworks.Gear(canvas, scene, new Vec(center, top + height * 0.35), Math.Min(half * aspect * 0.4, 0.03), 8, Swatches.Brass, random.NextDouble());
            }
        }
    }

    /// <summary>
    /// The title and subject lists follow the variant order used by Paint. Valley, plains and
    /// mountains carry weight 2 and coast weight 1.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(UniverseTheme.Steampunk, () => new SteampunkFeature(), new ThemeHues(0.09, 0.09, 0.04, 0.22, 0.12, 0.18)) { LayoutTitles = ["A Clockwork City", "The Airship Harbour", "The Iron Viaduct"], LayoutSubjects = [Subject.Tower, Subject.Vehicle, Subject.Vehicle], Ground = Ground.Paving, Terrains = [(Terrain.Valley, 2), (Terrain.Plains, 2), (Terrain.Mountains, 2), (Terrain.Coast, 1)], BlueHourHue = 0.62, HasSeasons = true, Scatter = GroundScatter.None, Foreground = ForegroundKind.None };
}
