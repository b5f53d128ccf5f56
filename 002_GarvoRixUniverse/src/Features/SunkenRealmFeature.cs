/*
 * Paints a sea-bed scene in three stages. First a Stage is built over the canvas and one of three
 * layouts is chosen from scene.Layout.Variant, with the palace for any variant other than 1 or 2.
 * The layout methods and the urns only register props on the stage, through PlaceFixed for set
 * pieces and Place for scattered items, each with a drawing callback, and stage.Paint then draws
 * them all. After that, Water draws tint, rays, fish, bubbles and plankton straight onto the
 * canvas. Most placement draws come from the shared scene.Random, so adding, removing or
 * reordering a draw moves everything after it, while urns and scattered shells use their own
 * seeded sources. FloorV turns a fractional depth into a V between the ground line and the canvas
 * bottom.
 */
namespace GarvoRix.Universe.Features;

using System.Linq;
using GarvoRix;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

/// <summary>A painted sea bed: ruins, kelp, coral, shells, and fish-filled water above.</summary>
public sealed class SunkenRealmFeature : IUniverseFeature
{
    /// <summary>
    /// The title and subject lists share the order of the Variant switch in Paint: index 0 is the
    /// palace, 1 the kelp forest and 2 the coral garden.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.SunkenRealm,
        () => new SunkenRealmFeature(),
        new ThemeHues(0.52, 0.12, 0.11, 0.38, 0.95, 0.14))
    {
        LayoutTitles = ["The Sunken Palace", "A Kelp Forest", "The Coral Garden"],
        LayoutSubjects = [Subject.Temple, Subject.Kelp, Subject.Reef],
        Ground = Ground.Sand,
        Setting = ThemeSetting.Underwater,
        BlueHourNights = false,
        Scatter = GroundScatter.None,
        Foreground = ForegroundKind.None,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // The stage only collects placements here, and nothing it holds is painted until
        // stage.Paint runs.
        Stage stage = new(canvas, scene);
        switch (scene.Layout.Variant)
        {
            case 1: KelpForest(scene, stage); break;
            case 2: CoralGarden(canvas, scene, stage); break;
            default: Palace(canvas, scene, stage); break;
        }

        // Urns are placed after the layout's props, so they go into whatever room the stage has
        // left. The coral garden gets three and the other layouts four.
        Amphorae(scene, stage, scene.Layout.Variant == 2 ? 3 : 4);
        stage.Paint();
        // Water runs after stage.Paint so its tint, fish and bubbles lie over every prop.
        Water(canvas, scene);
    }

    /// <summary>
    /// Builds a new array holding each swatch colour passed through Tint.Underwater.
    /// </summary>
    private static Rgb[] Underwater(UniverseScene scene, params Rgb[] colors) => colors.Select(c => Tint.Underwater(scene, c)).ToArray();

    /// <summary>The V of the floor level at <paramref name="u"/>, <paramref name="depth"/> of the distance
    /// from there to the bottom—so places at different levels stay at different depths.</summary>
    private static double FloorV(UniverseScene scene, double u, double depth)
    {
        double groundV = scene.GroundV(u);
        // The span starts 0.01 below the ground line and runs to 0.99. For example, with groundV
        // 0.6 and depth 0.5 the result is 0.61 + 0.5 × 0.38 = 0.80; depth 0 gives 0.61 and depth 1
        // gives 0.99.
        return groundV + 0.01 + depth * (0.99 - groundV - 0.01);
    }

    private static void Palace(Canvas canvas, UniverseScene scene, Stage stage)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;
        double u = scene.FocusU;
        double s = scene.Scale;
        // A depth of 0.12 keeps the palace near the ground line, far back on the bed.
        double floor = FloorV(scene, u, 0.12);
        Rgb stone = p.Stone.Lerp(Swatches.SunkenRealm.PalaceStone, 0.35);
        Rgb roof = Tint.Underwater(scene, Swatches.SunkenRealm.WeatheredCopper.Lerp(p.Accent, 0.10));
        double half = 0.20 * s;

        // The random kelp heights inside this callback are drawn from r whenever the stage runs
        // the callback, not at the time of placement.
        stage.PlaceFixed(PropKind.Structure, new Footprint(u, floor, half + 0.03, 0.03, 0.30), (c, scn) =>
        {
            // steps going down into the water
            for (int i = 0; i < 3; i++)
            {
                // Step i spans 0.012 in V, with i = 0 at the bottom. The inset shrinks as the
                // steps rise: the bottom step reaches half + 0.024 and the top step reaches
                // exactly half.
                double inset = half + (2 - i) * 0.012;
                Classical.Step(c, scn, u - inset, u + inset, floor - (i + 1) * 0.012, floor - i * 0.012, stone);
            }

            // V grows downward, so subtracting three step heights lands on the top surface of the
            // stairs.
            double hallBaseV = floor - 3 * 0.012; // on top of the top step
            double eaves = hallBaseV - 0.16 * s;

            // turrets: tapered rings with small domes
            foreach (double side in new[] { -1.0, 1.0 })
            {
                // Turrets stand at 0.95 of the half-width and rise 0.26 × scale above the door
                // line, which is higher than the hall's 0.16 × scale.
                double tu = u + side * half * 0.95, tHalf = 0.035 * s;
                double tTop = hallBaseV - 0.26 * s;
                c.FillRect(tu - tHalf, tTop, tu + tHalf, hallBaseV, (pu, pv) =>
                    scn.Shade(stone, scn.Round(pu, tu, tHalf) + Texture.Bricks(pu, pv, aspect, 0.009) * 0.3 - 0.05));
                Classical.Dome(c, scn, tu, tTop, tHalf * 1.05, 0.08 * s, stone, roof);
            }

            // the hall, with a lit doorway
            c.FillRect(u - half * 0.85, eaves, u + half * 0.85, hallBaseV, (pu, pv) =>
                scn.Shade(stone, Texture.Bricks(pu, pv, aspect, 0.010) * 0.35 - 0.12));
            Rgb candle = Swatches.Candlelight;
            for (int i = 0; i < 5; i++)
            {
                // The five doorways sit at the centres of five equal slots across ±0.68 × half.
                // The first is at u − 0.544 × half.
                double x = u - half * 0.68 + half * 1.36 * (i + 0.5) / 5;
                double w = half * 0.07;
                // The outline runs from the bottom-left corner, over an eight-segment arch, to the
                // bottom-right corner. It is lit with candle colour, or a dark stone shade when
                // the lights are off.
                c.FillPolygon([new Vec(x - w, hallBaseV - 0.02), .. Shapes.ArcTop(x, eaves + 0.045 * s, w, 0.02 * s, 8), new Vec(x + w, hallBaseV - 0.02)],
                    scn.LightsOn ? candle : scn.Shade(stone, -0.75));
                if (scn.LightsOn)
                {
                    c.AddGlow(new Vec(x, hallBaseV - 0.05), 0.04, candle, 0.25);
                }
            }

            // colonnade, lintel, and a crown over the top of it
            for (int i = 0; i < 6; i++)
            {
                // Six columns run evenly from u − 0.8 × half to u + 0.8 × half, spaced 0.32 × half
                // apart. Each reaches from the door line to 0.01 below the eaves.
                double columnU = u - half * 0.80 + half * 1.6 * i / 5;
                Classical.Column(c, scn, columnU, hallBaseV, 0.018 * s, hallBaseV - eaves - 0.01, broken: false, stone);
            }

            // Going up from the eaves come a 0.012-tall crown band, then a 0.004 lighter cornice,
            // then the central dome sitting on the cornice.
            double crownTop = eaves - 0.012;
            c.FillRect(u - half * 0.92, crownTop, u + half * 0.92, eaves, (pu, pv) =>
                scn.Shade(stone, 0.10 + Texture.Bricks(pu, pv + 0.5, aspect, 0.012) * 0.30));
            c.FillRect(u - half * 0.95, crownTop - 0.004, u + half * 0.95, crownTop, scn.Shade(stone, 0.45));
            Classical.Dome(c, scn, u, crownTop - 0.004, half * 0.42, 0.17 * s, stone, roof);

            // kelp flanking the steps
            foreach (double side in new[] { -1.0, 1.0 })
            {
                for (int i = 0; i < 3; i++)
                {
                    // Three kelp stalks on each side step outward from the hall edge in 0.012
                    // increments.
                    Sea.Kelp(c, scn, u + side * (half + i * 0.012), floor + 0.003, r.Range(0.08, 0.16) * s, p.Foliage);
                }
            }
        });

        // fallen stones here and there
        for (int i = 0; i < 6; i++)
        {
            double bu = r.Range(0.05, 0.95);
            double bv = FloorV(scene, bu, r.Range(0.25, 0.90));
            // Stones further down the canvas, where Floor.Scale is larger, are drawn bigger.
            double size = 0.012 + stage.Floor.Scale(bv) * 0.025;
            stage.Place(PropKind.Standing, Footprint.Round(bu, bv, size / aspect, aspect), (c, scn) =>
                Classical.StoneBlock(c, scn, bu, bv, size, stone));
        }

        // These run after the fallen stones, so they take the next scene.Random draws in this
        // order.
        PalaceGuardians(scene, stage, u, floor, half, stone);
        StandingColumns(scene, stage, stone, 3);
        FloorClutter(scene, stage, stone, 8);
        KelpBeds(scene, stage, 14, nearest: 0.7);
    }

    /// <summary>The gatekeepers: two pointed steles flanking the approach, glowing when the lights are on.</summary>
    private static void PalaceGuardians(UniverseScene scene, Stage stage, double u, double floor, double half, Rgb stone)
    {
        double aspect = stage.Aspect;
        double s = scene.Scale;
        // The steles stand 0.06 in front of the palace floor, and their height is scaled by the
        // floor's perspective relative to that line.
        double v = floor + 0.06;
        double height = 0.13 * s * stage.Floor.ScaleRelativeTo(v, floor);
        // When the lights are off, the glow passed to each stele is null.
        Rgb? glow = scene.LightsOn ? Tint.Underwater(scene, Swatches.SunkenRealm.GuardianGlow) : null;
        Rgb color = stone.Darken(0.12);
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // Each stele sits 0.06 outside the palace half-width, just beyond the bottom step.
            double gu = u + side * (half + 0.06);
            stage.PlaceFixed(PropKind.Standing, Footprint.Round(gu, v, height * 0.2 / aspect, aspect), (c, scn) =>
                Monuments.Stele(c, scn, gu, v, height, color, Monuments.SteleTop.Pointed, glow));
        }
    }

    private static void StandingColumns(UniverseScene scene, Stage stage, Rgb stone, int count)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = stage.Aspect;
        for (int i = 0; i < count; i++)
        {
            double cu = r.Range(0.04, 0.96);
            // Depths from 0.1 to 0.6 keep these columns in the back half of the bed.
            double cv = FloorV(scene, cu, r.Range(0.1, 0.6));
            double prox = stage.Floor.Scale(cv);
            double width = 0.012 + prox * 0.030;
            double height = width * r.Range(3.0, 6.0);
            // Eight columns in ten are drawn broken.
            bool broken = r.Chance(0.8);
            // Lower proximity, meaning further back, blends up to 35% toward the haze colour.
            Rgb color = stone.Darken(r.Range(0.05, 0.2)).Lerp(p.Haze, (1 - prox) * 0.35);
            stage.Place(PropKind.Standing, Footprint.Round(cu, cv, width * 0.6, aspect), (c, scn) =>
                Classical.Column(c, scn, cu, cv, width, height, broken, color));
        }
    }

    // --- kelp forest -----------------------------------------------------------------------------------------

    private static void KelpForest(UniverseScene scene, Stage stage)
    {
        UniversePalette p = scene.Palette;
        double u = scene.FocusU;
        // The arch sits deeper than the palace does, at 0.18.
        double floor = FloorV(scene, u, 0.18);
        Rgb stone = p.Stone.Lerp(Swatches.SunkenRealm.KelpStone, 0.30);
        stage.PlaceFixed(PropKind.Structure, new Footprint(u, floor, 0.12 * scene.Scale, 0.03, 0.30), (c, scn) =>
            Classical.Arch(c, scn, u, floor, stone));
        // side decides the layout around the arch: the far temple and the fallen drums go on one
        // side, and the broken columns on the other.
        double side = scene.Random.Chance(0.5) ? 1.0 : -1.0;
        FarTemple(scene, stage, u, side, stone);
        ArchRuins(scene, stage, u, floor, side, stone);
        StandingColumns(scene, stage, stone, 3);
        KelpBeds(scene, stage, 30, nearest: 1.0);
        FloorClutter(scene, stage, stone, 14);
    }

    /// <summary>A small colonnaded temple presiding from the sloped shelf behind the arch: its floor a few points
    /// higher than the bed below, so it belongs to that distance, never the realms in front of it.</summary>
    private static void FarTemple(UniverseScene scene, Stage stage, double archU, double side, Rgb stone)
    {
        double s = scene.Scale;
        double u = archU - side * 0.36 * s;
        // A depth of 0.04 puts the temple almost on the ground line, behind the arch at 0.18.
        double v = FloorV(scene, u, 0.04);
        Rgb color = stone.Lerp(scene.Palette.Haze, 0.3);
        stage.PlaceFixed(PropKind.Structure, new Footprint(u, v, 0.17 * s + 0.024, 0.05), (c, scn) =>
            Classical.Temple(c, scn, u, v, color));
    }

    /// <summary>Broken columns to one side of the arch, tumbled drums to the other, and rubble in front of it, so the
    /// near ground has its own story even where the shelf behind belongs elsewhere.</summary>
    private static void ArchRuins(UniverseScene scene, Stage stage, double u, double floor, double side, Rgb stone)
    {
        IRandomSource r = scene.Random;
        double aspect = stage.Aspect;
        double s = scene.Scale;
        for (int i = 0; i < 3; i++)
        {
            // Each column steps 0.07 × scale further out and 0.025 further forward than the last,
            // so the row comes toward the viewer.
            double columnU = u + side * (0.17 + i * 0.07) * s;
            double columnV = floor + 0.015 + i * 0.025;
            double prox = stage.Floor.ScaleRelativeTo(columnV, floor);
            double width = 0.034 * s * prox;
            double height = r.Range(0.08, 0.17) * s * prox;
            Rgb color = stone.Darken(r.Range(0.03, 0.12));
            stage.Place(PropKind.Standing, Footprint.Round(columnU, columnV, width * 0.6, aspect), (c, scn) =>
                Classical.Column(c, scn, columnU, columnV, width, height, broken: true, color));
        }

        double drumV = floor + 0.05, radius = 0.018 * s * stage.Floor.ScaleRelativeTo(drumV, floor);
        double drumLength = radius * 2.2 / aspect;
        for (int i = 0; i < 3; i++)
        {
            double drumU = u - side * (0.17 * s + i * drumLength * 1.1);
            Rgb color = stone.Darken(0.08 + i * 0.04);
            stage.Place(PropKind.Standing, Footprint.Round(drumU, drumV, drumLength * 0.5, aspect), (c, scn) =>
                ColumnDrum.Fallen(c, scn, drumU, drumV, radius, color), ColumnDrum.CastShadow);
        }

        for (int i = 0; i < 6; i++)
        {
            double bu = u + r.Range(-0.3, 0.3) * s, bv = floor + r.Range(0.02, 0.12);
            double size = r.Range(0.012, 0.022) * stage.Floor.ScaleRelativeTo(bv, floor + 0.05);
            Rgb color = stone.Darken(r.Range(0.05, 0.25));
            stage.Place(PropKind.Standing, Footprint.Round(bu, bv, size / aspect, aspect), (c, scn) =>
                Classical.StoneBlock(c, scn, bu, bv, size, color));
        }
    }

    private static void FloorClutter(UniverseScene scene, Stage stage, Rgb stone, int count)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = stage.Aspect;
        // One base rock tone, slightly greened toward the foliage colour, serves for every
        // boulder.
        Rgb rockTone = stone.Darken(0.15).Lerp(p.Foliage, 0.12);
        for (int i = 0; i < count; i++)
        {
            double bu = r.Range(0.02, 0.98), bv = FloorV(scene, bu, r.Range(0.05, 0.95));
            double size = 0.015 + stage.Floor.Scale(bv) * r.Range(0.05, 0.12);
            // Boulders toward the back blend up to 40% toward the haze colour.
            Rgb color = rockTone.Lerp(p.Haze, (1 - stage.Floor.Scale(bv)) * 0.4);
            stage.Place(PropKind.Standing, Footprint.Round(bu, bv, size * 0.7 / aspect, aspect), (c, scn) =>
                Rocks.Boulder(c, scn, bu, bv, size, color, moss: true));
        }

        Rgb[] tones = Underwater(scene, Swatches.SunkenRealm.ClutterTones);
        for (int i = 0; i < count; i++)
        {
            // Brain corals stay at depth 0.20 or more, out of the far strip along the ground line.
            double cu = r.Range(0.02, 0.98), cv = FloorV(scene, cu, r.Range(0.20, 0.95));
            double size = 0.008 + stage.Floor.Scale(cv) * 0.035;
            Rgb color = tones[r.Next(tones.Length)];
            stage.Place(PropKind.Standing, Footprint.Round(cu, cv, size / aspect, aspect), (c, scn) => BrainCoral.Paint(c, scn, cu, cv, size, color));
        }

        Rgb shell = Tint.Underwater(scene, Swatches.SunkenRealm.ShellCream.Lerp(p.Haze, 0.2));
        Rgb star = Tint.Underwater(scene, Swatches.SunkenRealm.StarfishRed);
        for (int i = 0; i < count; i++)
        {
            double su = r.Range(0.02, 0.98), sv = FloorV(scene, su, r.Range(0.30, 0.98));
            double size = 0.008 + stage.Floor.Scale(sv) * 0.032;
            // The star-or-shell choice is drawn now, so the callback itself draws nothing from r.
            bool isStar = r.Chance(0.5);
            stage.Place(PropKind.Cover, Footprint.Round(su, sv, size / aspect, aspect), (c, scn) =>
            {
                if (isStar)
                {
                    Sea.Starfish(c, scn, su, sv, size, star);
                }
                else
                {
                    Seashell.Scallop(c, scn, su, sv, size, shell);
                }
            });
        }
    }

    // --- coral garden ----------------------------------------------------------------------------------------

    private static void CoralGarden(Canvas canvas, UniverseScene scene, Stage stage)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;
        double u = scene.FocusU;
        double s = scene.Scale;
        // The reef shelf sits well forward, at depth 0.32.
        double floor = FloorV(scene, u, 0.32);
        Rgb rock = p.Stone.Darken(0.3).Lerp(Swatches.SunkenRealm.ReefRock, 0.3);
        Rgb[] corals = Underwater(scene, Swatches.SunkenRealm.CoralTones);
        Rgb shellColor = Tint.Underwater(scene, Swatches.SunkenRealm.ShellPeach.Lerp(p.Accent, 0.12));

        stage.PlaceFixed(PropKind.Structure, new Footprint(u, floor, 0.22 * s, 0.05, 0.25), (c, scn) =>
        {
            // a shelf of reef-rock the coral grows from
            List<Vec> outline = [];
            const int STEPS = 24;
            double half = 0.22 * s;
            // The loop builds 25 outline points from u − half to u + half. Their height follows (1
            // − x²)^0.6 × 0.12 × scale, which is zero at both ends and peaks at the centre. For
            // example, x = 0.5 gives 0.75^0.6 ≈ 0.84, so about 0.10 × scale. The noise wobble then
            // roughens the top edge.
            for (int i = 0; i <= STEPS; i++)
            {
                double f = i / (double)STEPS;
                double x = f * 2 - 1;
                double wobble = scn.Noise.Fbm1D(f * 6 + 3, 2) * 0.035 * s;
                outline.Add(new Vec(u + x * half, floor - Math.Pow(Math.Max(0, 1 - x * x), 0.6) * 0.12 * s - wobble));
            }

            c.FillPolygon(outline, (pu, pv) =>
                scn.Shade(rock, scn.Round(pu, u, half) * 0.5 + (scn.Noise.Fbm(pu * aspect * 30, pv * 30, 3) - 0.5) * 0.5));

            for (int i = 0; i < 18; i++)
            {
                double along = r.Range(0.05, 0.95);
                // With along between 0.05 and 0.95, the index falls from 1 to 22, which keeps the
                // roots off the two end points.
                Vec root = outline[(int)(along * STEPS)];
                double height = r.Range(0.05, 0.10) * s;
                Rgb color = corals[r.Next(corals.Length)];
                // Roughly 55% of the roots grow branching coral. The rest get a brain coral at
                // half the height, set slightly lower.
                if (r.Chance(0.55))
                {
                    Sea.Coral(c, scn, root.U, root.V + 0.004, height, color);
                }
                else
                {
                    BrainCoral.Paint(c, scn, root.U, root.V + 0.006, height * 0.5, color);
                }
            }

            // The smallest V is the top of the shelf, and the large scallop sits 0.02 below it.
            double peak = outline.Min(v => v.V);
            Seashell.Scallop(c, scn, u, peak + 0.02, 0.24 * s, shellColor);
            for (int i = 0; i < 4; i++)
            {
                // The anemone spots start at point 4, which keeps them off the thin left end of
                // the shelf.
                Vec spot = outline[4 + r.Next(17)];
                Anemone.Paint(c, scn, spot.U, spot.V + 0.004, r.Range(0.02, 0.035) * s * 1.4);
            }
        });

        for (int i = 0; i < 16; i++)
        {
            double cu = r.Range(0.03, 0.97), cv = FloorV(scene, cu, r.Range(0.1, 0.95));
            double size = 0.03 + stage.Floor.Scale(cv) * 0.08;
            Rgb color = corals[r.Next(corals.Length)];
            // About 40% of the loose corals are round brain corals. The rest branch.
            bool round = r.Chance(0.4);
            stage.Place(PropKind.Standing, Footprint.Round(cu, cv, size * 0.4 / aspect, aspect), (c, scn) =>
            {
                if (round)
                {
                    BrainCoral.Paint(c, scn, cu, cv, size * 0.45, color);
                }
                else
                {
                    Sea.Coral(c, scn, cu, cv, size, color);
                }
            });
        }

        KelpBeds(scene, stage, 8, nearest: 0.6);
        ScatteredShells(scene, stage, p);
    }

    // --- amphorae ---------------------------------------------------------------------------------------------

    /// <summary>Some small urns: some standing in the sand with a lean on them, the odd one broken in two.</summary>
    private static void Amphorae(UniverseScene scene, Stage stage, int count)
    {
        // The urns use their own source seeded from the recipe, so their draws do not depend on
        // how many scene.Random draws the layout used.
        SeededRandomSource r = new(scene.Recipe.Seed ^ Salts.SunkenAmphorae);
        Rgb[] tones = Underwater(scene, Swatches.SunkenRealm.AmphoraTones);
        double lean = r.Chance(0.5) ? 1.0 : -1.0;
        // At most six attempts per urn are made, so with a count of 4 the loop stops after 24
        // attempts even if fewer urns fit.
        for (int drawn = 0, attempts = 0; drawn < count && attempts < count * 6; attempts++)
        {
            // The lean flips sign with each urn actually placed, so accepted urns alternate
            // direction.
            if (PlaceAmphora(scene, stage, r, tones, drawn % 2 == 0 ? lean : -lean))
            {
                drawn++;
            }
        }
    }

    private static bool PlaceAmphora(UniverseScene scene, Stage stage, SeededRandomSource r, Rgb[] tones, double lean)
    {
        double aspect = stage.Aspect;
        double u = r.Range(0.04, 0.96);
        // Urns stay in the front part of the bed, at depths from 0.3 to 0.95.
        double v = FloorV(scene, u, r.Range(0.3, 0.95));
        double prox = stage.Floor.Scale(v);
        double size = 0.035 + prox * 0.09;
        Rgb color = tones[r.Next(tones.Length)].Lerp(scene.Palette.Haze, (1 - prox) * 0.2);
        double tilt = lean * r.Range(1.35, 1.8);

        // Half the urns stand whole. The others are placed as a base plus a separate top piece.
        if (r.Chance(0.5))
        {
            return stage.Place(PropKind.Standing, Footprint.Round(u, v, size * 0.5 / aspect, aspect), (c, scn) =>
                Amphora.Paint(c, scn, u, v, size, tilt, color));
        }

        // Both pieces are drawn with the same jag value. The top piece is tilted by its own draw.
        double jag = r.Range(0.0, 100.0), topTilt = lean * r.Range(1.25, 1.9);
        // The neck lies beside the base, 0.6 to 0.95 of the urn's size toward the lean, and
        // shifted slightly in V.
        double neckU = u + lean * size * r.Range(0.6, 0.95) / aspect;
        double neckV = v + r.Range(-0.2, 0.25) * size * 0.3;
        // If the base is rejected the top is never placed, and the attempt counts as a failure.
        // Once the base is accepted the urn counts as drawn, whatever happens to the top.
        if (!stage.Place(PropKind.Standing, Footprint.Round(u, v, size * 0.3 / aspect, aspect), (c, scn) =>
                Amphora.Paint(c, scn, u, v, size, tilt, color, AmphoraPiece.Base, jag)))
        {
            return false;
        }

        stage.Place(PropKind.Standing, Footprint.Round(neckU, neckV, size * 0.25 / aspect, aspect), (c, scn) =>
            Amphora.Paint(c, scn, neckU, neckV, size, topTilt, color, AmphoraPiece.Top, jag));
        return true;
    }

    private static void ScatteredShells(UniverseScene scene, Stage stage, UniversePalette p)
    {
        // The shells take a separate seeded stream, so they do not shift the scene's other random
        // draws.
        SeededRandomSource r = new(scene.Recipe.Seed ^ Salts.SunkenShells);
        double aspect = stage.Aspect;
        Rgb[] tones = Underwater(scene, Swatches.SunkenRealm.ScallopTones);
        for (int i = 0; i < 10; i++)
        {
            double su = r.Range(0.03, 0.97), sv = FloorV(scene, su, r.Range(0.35, 0.98));
            double size = 0.01 + stage.Floor.Scale(sv) * 0.035;
            // Shells further back blend up to 30% toward the haze colour.
            Rgb color = tones[r.Next(tones.Length)].Lerp(p.Haze, (1 - stage.Floor.Scale(sv)) * 0.3);
            stage.Place(PropKind.Cover, Footprint.Round(su, sv, size * 0.6 / aspect, aspect), (c, scn) =>
                Seashell.Scallop(c, scn, su, sv, size, color));
        }
    }

    private static void KelpBeds(UniverseScene scene, Stage stage, int count, double nearest)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        for (int i = 0; i < count; i++)
        {
            double ku = r.Range(0.0, 1.0);
            // nearest caps how far forward kelp may grow, ranging from 0.6 in the coral garden to
            // 1.0 in the kelp forest.
            double depth = r.Range(0.020, nearest);
            double kv = FloorV(scene, ku, depth);
            double height = 0.12 + stage.Floor.Scale(kv) * 0.45;
            // The haze blend uses the drawn depth, not the final V, so kelp near the ground line
            // is up to 50% haze.
            Rgb color = p.Foliage.Lerp(p.Haze, (1 - depth) * 0.5);
            stage.Place(PropKind.Standing, Footprint.Point(ku, kv), (c, scn) => Sea.Kelp(c, scn, ku, kv, height, color));
        }
    }

    // --- water --------------------------------------------------------------------------------------------------

    private static void Water(Canvas canvas, UniverseScene scene)
    {
        UniversePalette p = scene.Palette;
        IRandomSource r = scene.Random;
        Rgb tint = p.Haze;
        double horizon = scene.HorizonV;

        canvas.Shade((u, v, current) =>
        {
            // deep is 1 at or above the horizon and falls to 0 at the bottom. So the blend toward
            // the haze colour is 0.20 at the horizon and 0.08 at v = 1.
            double deep = 1.0 - Math.Clamp((v - horizon) / (1.0 - horizon), 0.0, 1.0);
            return current.Lerp(tint, 0.08 + deep * 0.12);
        });

        Sea.LightRays(canvas, scene);
        double drift = r.Chance(0.5) ? 1.0 : -1.0;
        // At night the fish are a lightened haze colour instead of the gold swatch.
        Rgb fish = scene.IsNight ? p.Haze.Lighten(0.2) : Swatches.SunkenRealm.FishGold.Lerp(p.Haze, 0.25);
        int schools = 1 + r.Next(2);
        for (int i = 0; i < schools; i++)
        {
            // Schools are centred in open water, between V 0.20 and 0.05 above the horizon.
            Vec center = new(r.Range(0.15, 0.85), r.Range(0.20, horizon - 0.05));
            Sea.FishSchool(canvas, scene, center, 10 + r.Next(10), r.Range(0.06, 0.10), r.Range(0.012, 0.02), drift, fish);
        }

        for (int i = 0; i < 3; i++)
        {
            // Each of the three bubble columns starts below the horizon and carries 5 to 9
            // bubbles.
            Sea.Bubbles(canvas, scene, r.Range(0.1, 0.9), r.Range(horizon + 0.05, 0.95), 5 + r.Next(5));
        }

        // Plankton is drawn last, so it lies over the fish and bubbles.
        Sea.Plankton(canvas, scene);
    }
}
