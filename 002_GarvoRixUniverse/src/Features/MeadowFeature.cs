/*
 * Paints the meadow theme in two passes. PaintBackdrop shades rolling grass onto the ground and
 * lays three hazy ranges of hills over it. Paint then adds a tree line, the layout's extras and
 * wildflowers, followed by sun rays and, on some nights, fireflies. Trees, flowers and the oak are
 * handed to a Stage through Place and PlaceFixed and are only painted when stage.Paint runs.
 * Clumps of woods, the hills and the fence go straight onto the canvas. Every random choice draws
 * from scene.Random, so the number and order of draws shape the picture.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>The Meadow: a wildflower field, rolling pastures, and a lone oak.</summary>
public sealed class MeadowFeature : IUniverseFeature
{
    /// <summary>The rolling ground and the hills behind it — drawn before the rest of the scene.</summary>
    public void PaintBackdrop(Canvas canvas, UniverseScene scene)
    {
        // Rolling ground must go first, because Hills reads back pixels just below the ground line
        // to choose its colour. Swapping the calls would tint the hills from whatever lay there
        // before.
        RollingGround(canvas, scene);
        Hills(canvas, scene);
    }

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        var stage = new Stage(canvas, scene, null, null);
        // TreeLine runs before the layout switch, so its distant woods and field trees appear in
        // every variant.
        TreeLine(canvas, scene, stage);

        // Variant 1 adds a flock of 5 to 10 (Next(6) gives 0 to 5) and flowers at 0.45 density,
        // limited to depths 0.5 to 1. Variant 2 adds the fence and oak, with flowers at 0.6
        // density over the same depths. Anything else fills every depth at full density.
        switch (scene.Layout.Variant)
        {
            case 1:
                Creatures.Flock(stage, 5 + scene.Random.Next(6));
                Wildflowers(stage, 0.45, 0.5);
                break;
            case 2:
                LoneOak(canvas, scene, stage);
                Wildflowers(stage, 0.6, 0.5);
                break;
            default:
                Wildflowers(stage, 1.0, 0.0);
                break;
        }

        // Everything staged is painted here, before sun rays and fireflies are drawn.
        stage.Paint();
        Ambience.SunRays(canvas, scene);

        // Fireflies need night, a clear sky and spring or summer. The pattern reads as Season
        // being Summer or Spring.
        if (scene.IsNight && !scene.IsOvercast && scene.Season is Season.Summer or Season.Spring)
            Ambience.Fireflies(canvas, scene);
    }

    /// <summary>
    /// The three titles and subjects match variants 0 to 2 of Paint. Plains are weighted four to
    /// one against mountains and against valleys.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.Meadow,
        () => new MeadowFeature(),
        new ThemeHues(0.57, 0.26, 0.10, 0.28, 0.12, 0.18))
    {
        LayoutTitles = ["A Wildflower Meadow", "The Rolling Pastures", "The Lone Oak"],
        LayoutSubjects = [Subject.Fields, Subject.Fields, Subject.Tree],
        Ground = Ground.Flowers,
        Terrains = [(Terrain.Plains, 4), (Terrain.Mountains, 1), (Terrain.Valley, 1)],
        HasSeasons = true,
        HasLakes = true,
        LowDuskSun = true,
        FarRidgeOnly = true,
        Scatter = GroundScatter.Flowers,
        Foreground = ForegroundKind.None,
    };

    /// <summary>Three layers of soft blue-green hills between the tree line and the grass.</summary>
    private static void Hills(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var palette = scene.Palette;
        double aspect = canvas.Aspect;

        // Keeps hills out of the lake. across is the horizontal distance from the lake centre in
        // half-widths. A point counts as lake when across is at most 1 and the point lies below a lip
        // that curves down from the horizon. The sixth power keeps the lip flat until near the
        // ends: across 0.5 adds only 0.06/64 ≈ 0.001, while across 1 adds the full 0.06.
        bool InLake(double pu, double pv)
        {
            if (!scene.HasLake)
                return false;

            double across = Math.Abs(pu - scene.LakeCenter) / scene.LakeHalf;

            return across <= 1.0 && pv >= scene.HorizonV + 0.002 + Math.Pow(across, 6) * 0.06;
        }

        // The colour right behind the treeline drives how deep the hills read.
        float hr = 0, hg = 0, hb = 0;

        // Averages 16 evenly spaced samples (u = 0.03125, 0.09375, …) taken 0.03 below the ground
        // line, clamped to the last row. Each channel gains a sixteenth of every sample, giving
        // the mean colour.
        for (int i = 0; i < 16; i++)
        {
            double u = (i + 0.5) / 16;
            var behind = canvas.Get((int)(u * canvas.Width),
                Math.Min(canvas.Height - 1, (int)((scene.GroundV(u) + 0.03) * canvas.Height)));
            hr += behind.R / 16; hg += behind.G / 16; hb += behind.B / 16;
        }

        var horizonColor = new Rgb(hr, hg, hb);
        double fieldV = scene.GroundV(0.5);

        for (int layer = 0; layer < 3; layer++)
        {
            // back takes the values 0, 0.5 and 1 over the three layers. baseV steps from the
            // horizon toward 80% of the way to the centre ground line. Height grows through 0.025,
            // 0.04 and 0.055, and the hump factor falls from 1.4 to 1.0.
            double back = layer / (float)(3 - 1);
            double baseV = scene.HorizonV + back * (fieldV - scene.HorizonV) * 0.8;
            double height = 0.025 + back * 0.03;
            double humps = random.Range(1.2, 2.5) * (1.4 - back * 0.4);
            double phase = random.Range(0, Math.PI * 2), offset = random.Range(0.0, 100.0);

            // More haze inland — but the back range stays blue-green, not grey.
            double haze = (scene.IsWinter ? 0.3 : 0.5) - back * 0.3;
            // The blend toward the palette haze is 0.5, 0.35 and 0.2 by layer, or 0.3, 0.15 and 0
            // in winter.
            var color = horizonColor.Lerp(palette.Haze, haze);

            // Smaller v is higher on screen, so subtracting from baseV raises the crest. The crest
            // swings by 0.45·height around 0.55·height above baseV, plus noise.
            double top(double u) => baseV - height * (0.55 + 0.45 * Math.Sin(u * humps * 2 * Math.PI + phase)
                                    + (scene.Noise.Fbm1D(u * 3 + offset) - 0.5) * 0.8);

            // Outline up over the hills, then back along the grass — edge-AA fills it.
            var pts = new List<Vec>();

            // Crest points are kept at least 0.002 above the ground line. The return pass runs
            // 0.004 below it, giving 81 points each way to close the polygon.
            for (int s = 0; s <= 80; s++)
            {
                double u = s / 80.0;
                pts.Add(new Vec(u, Math.Min(top(u), scene.GroundV(u) - 0.002)));
            }

            for (int s = 80; s >= 0; s--)
            {
                double u = s / 80.0;
                pts.Add(new Vec(u, scene.GroundV(u) + 0.004));
            }

            // Each later layer paints over the earlier ones, so the less hazy ranges overlap those
            // toward the horizon.
            canvas.FillPolygon(pts, (pu, pv) =>
            {
                if (InLake(pu, pv))
                    return null;

                // Darker just above the grass line, so they always read behind it.
                double shade = Math.Clamp((pv - top(pu)) / 0.05, 0, 1);
                // The texture noise is scaled by 1 − haze, so hazier layers come out smoother.
                double texture = (scene.Noise.Fbm(pu * aspect * 10 + offset, pv * 70, 2) - 0.5) * 0.12 * (1 - haze);

                // The shade offset runs from +0.18 at the crest down to −0.17 from 0.05 below it,
                // plus texture.
                return scene.Shade(color, 0.18 - shade * 0.35 + texture);
            });
        }
    }

    /// <summary>The slopes of bending green grass — the base of every meadow, everywhere it is.</summary>
    private static void RollingGround(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        double aspect = canvas.Aspect;
        // Cloud shadows appear only on clear daytime scenes outside winter. A glow toward the sun
        // appears only at clear dusk.
        bool cloudShadows = scene.Recipe.Time == TimeOfDay.Day && !scene.IsOvercast && !scene.IsWinter;
        bool lowSun = scene.Recipe.Time == TimeOfDay.Dusk && !scene.IsOvercast;

        // Spring moves 15% toward a green and autumn 40% toward gold. Other seasons blend by 0.
        var (tint, tintAmount) = scene.Season switch
        {
            Season.Spring => (Swatches.Meadow.SpringGreen, 0.15),
            Season.Autumn => (Swatches.Meadow.AutumnGold, 0.4),
            _ => (palette.GroundTop, 0.0),
        };

        double sunU = scene.Light.U;

        canvas.Shade((u, v, current) =>
        {
            double groundV = scene.GroundV(u);

            // Returning null leaves pixels above the ground line, or in the sea, untouched, so
            // only the grass is recoloured from its current colour.
            if (v < groundV || scene.IsSea(u, v))
                return null;

            // depth is 0 at the ground line and 1 at the bottom edge. far is the log of the
            // distance below a point 0.02 above the horizon, floored at 0.002 so the log stays
            // finite. The log packs the sway bands tighter toward the horizon.
            double depth = (v - groundV) / (1 - groundV);
            double far = Math.Log(Math.Max(0.002, v - (scene.HorizonV - 0.02)));

            double sway = Math.Sin(far * 6 + (scene.Noise.Fbm(u * aspect * 1.2 + 40, 7.7) - 0.5) * 6);

            var result = current.Lerp(tint, tintAmount);

            // Positive sway lightens by up to 0.14, halved by the bottom edge. Negative sway
            // darkens by up to 0.24 at every depth.
            result = sway > 0
                ? result.Lighten(sway * 0.14 * (1 - depth * 0.5))
                : result.Darken(-sway * 0.24);

            if (cloudShadows)
            {
                double cloud = scene.Noise.Fbm(u * aspect * 1.4 + 90, far * 2.2);
                // Shadow starts where the cloud noise passes 0.52 and reaches its full 0.3
                // darkening at 0.60.
                result = result.Darken(Math.Clamp((cloud - 0.52) / 0.08, 0, 1) * 0.3);
            }

            if (lowSun)
            {
                // The glow falls off as a Gaussian in aspect-corrected horizontal distance from
                // the sun. At distance 0.5 the weight is exp(−0.75) ≈ 0.47 of the 0.35 peak, and
                // it fades to nothing at the bottom edge.
                double from = (u - sunU) * aspect;
                result = result.Lerp(palette.Celestial, Math.Exp(-from * from * 3.0) * 0.35 * (1 - depth));
            }

            return result;
        });
    }

    /// <summary>Clumps of distant woods along the horizon, and a few round trees standing in the field.</summary>
    private static void TreeLine(Canvas canvas, UniverseScene scene, Stage stage)
    {
        var random = scene.Random;
        var palette = scene.Palette;

        // Winter uses a fixed swatch and other seasons use darkened foliage. Both are hazed 30%,
        // and dusk darkens them further.
        var woods = (scene.IsWinter ? Swatches.Meadow.WinterWoods : palette.Foliage.Darken(0.45)).Lerp(palette.Haze, 0.3);

        if (scene.Recipe.Time == TimeOfDay.Dusk)
            woods = woods.Darken(0.35);

        {
            // There are two to four clumps, each starting between just off the left edge and 0.9
            // and spanning 0.06 to 0.25. Circles step 0.003 to 0.009 apart, and steps outside 0 to
            // 1 are skipped.
            int clumps = 2 + random.Next(3);

            for (int c = 0; c < clumps; c++)
            {
                double start = random.Range(-0.05, 0.9);
                double span = random.Range(0.06, 0.25);

                for (double u = start; u < start + span; u += random.Range(0.003, 0.009))
                {
                    if (u is < 0 or > 1)
                        continue;

                    // rise is 0.4 at a clump's ends and 1 at its centre, so the circles swell
                    // toward the middle. Each circle is centred 0.7 of its radius above its base.
                    double rise = 0.4 + 0.6 * Math.Sin(Math.PI * (u - start) / span);
                    double radius = random.Range(0.005, 0.02) * rise;
                    double baseV = scene.GroundV(u) + 0.004 + random.Range(-0.004, 0.003);
                    double tone = random.Range(-0.15, 0.15);

                    canvas.FillCircle(new Vec(u, baseV - radius * 0.7), radius, (pu, _) =>
                        scene.Shade(woods, scene.Round(pu, u, radius / canvas.Aspect) * 0.3 + tone));
                }
            }
        }

        {
            // One to three round trees stand 0.02 to 0.06 below the ground line, hazed 30%. They
            // go through the stage rather than onto the canvas.
            int trees = 1 + random.Next(3);

            for (int t = 0; t < trees; t++)
            {
                double u = random.Range(0.05, 0.95);
                double v = scene.GroundV(u) + random.Range(0.02, 0.06);
                double height = random.Range(0.05, 0.09);

                var leaves = palette.Foliage.Lerp(palette.Haze, 0.3);

                stage.Place(PropKind.Standing, Footprint.Round(u, v, height * 0.07 / canvas.Aspect, canvas.Aspect),
                    (c, s) => Flora.RoundTree(c, s, u, v, height, leaves));
            }
        }
    }

    /// <summary>Blades, daisies, spikes, clover, buttercups and seed-heads — a noticeable wash over the whole field.</summary>
    private static void Wildflowers(Stage stage, double density, double minDepth)
    {
        var scene = stage.Scene;
        var random = scene.Random;

        var flowers = scene.Season switch
        {
            Season.Spring => new[] { (Wildflower.Grass, 30), (Wildflower.Daisy, 20), (Wildflower.Buttercup, 25), (Wildflower.Clover, 10), (Wildflower.Spike, 3), (Wildflower.SeedHead, 5) },
            Season.Autumn => new[] { (Wildflower.Grass, 40), (Wildflower.SeedHead, 35), (Wildflower.Spike, 5), (Wildflower.Clover, 5), (Wildflower.Daisy, 3) },
            Season.Winter => new[] { (Wildflower.SeedHead, 75), (Wildflower.Grass, 25) },
            _ => new[] { (Wildflower.Grass, 30), (Wildflower.Daisy, 25), (Wildflower.Spike, 10), (Wildflower.Clover, 10), (Wildflower.Buttercup, 10), (Wildflower.SeedHead, 15) },
        };

        // A weighted pick walks pick down the list. Spring totals 93, so a pick of 40 passes Grass
        // (30) and lands in Daisy, since 10 < 20.
        int weightSum = flowers.Sum(f => f.Item2);
        // Density 1 gives 900 plants, cut to 30% in winter. The lone-oak layout's density of 0.6
        // gives 540.
        int plantCount = (int)(900 * density * (scene.IsWinter ? 0.3 : 1.0));

        var plants = new List<(double U, double Depth, Wildflower Kind)>(plantCount);

        for (int i = 0; i < plantCount; i++)
        {
            // Depth falls between minDepth and 1. The 0.75 power pushes it toward 1, the front.
            double depth = minDepth + (1 - minDepth) * Math.Pow(random.NextDouble(), 0.75);
            int pick = random.Next(weightSum);
            var kind = flowers[^1].Item1;

            foreach (var (f, weight) in flowers)
                if (pick < weight) { kind = f; break; } else pick -= weight;

            plants.Add((random.Range(-0.02, 1.02), depth, kind));
        }

        // Plain grass blades, reaching a little nearer than the flowers.
        {
            // Gives 2400 blades at minDepth 0 and 1800 at 0.5, cut to 20% in winter. With minDepth
            // 0.5, blades start from depth 0.3.
            int blades = (int)(2400 * (1 - minDepth * 0.5) * (scene.IsWinter ? 0.2 : 1.0));

            for (int i = 0; i < blades; i++)
                plants.Add((random.Range(-0.02, 1.02), minDepth * 0.6 + (1 - minDepth * 0.6) * Math.Pow(random.NextDouble(), 0.75), Wildflower.Blade));
        }

        // Plants are placed from the farthest to the nearest.
        foreach (var plant in plants.OrderBy(plant => plant.Depth))
        {
            double u = plant.U, depth = plant.Depth;
            double groundAt = scene.GroundV(Math.Clamp(u, 0, 1));
            // Depth 0 maps to 0.010 below the ground line and depth 1 to v = 1.03, past the bottom
            // edge. u is clamped because plants range from −0.02 to 1.02.
            double v = groundAt + 0.010 + depth * (1.03 - groundAt - 0.010);

            // Nothing grows in the sea or in the far edge of the lake.
            if (scene.IsSea(Math.Clamp(u, 0, 1), v))
                continue;

            // Within the lake's width, plants in the first 0.05 below the ground line are dropped.
            if (scene.HasLake && v < groundAt + 0.05 && Math.Abs(u - scene.LakeCenter) < scene.LakeHalf)
                continue;

            // Size grows with the square of depth: 0.004 at the back, 0.02525 at depth 0.5 and
            // 0.089 at the front.
            double size = 0.004 + depth * depth * 0.085;
            var kind = plant.Kind;

            stage.PlaceFixed(PropKind.Cover, Footprint.Point(u, v), (canvas, s) =>
                FieldPlants.Paint(canvas, s, kind, u, v, size, depth));
        }
    }

    private static void LoneOak(Canvas canvas, UniverseScene scene, Stage stage)
    {
        var random = scene.Random;
        var palette = scene.Palette;
        double aspect = canvas.Aspect;

        // The oak stands at the scene's focus, clamped to the middle half, 0.035 to 0.05 below the
        // ground line.
        double tu = Math.Clamp(scene.FocusU, 0.25, 0.75);
        double baseV = scene.GroundV(tu) + random.Range(0.035, 0.05);

        // A low wavy fence across the middle of the field.
        var rail = Tint.Field(scene, Swatches.Meadow.LoneOakWood, 0.5);
        double fenceV = scene.GroundV(0.5) + random.Range(0.02, 0.03), wave = random.Range(2, 5), phase = random.Range(0, Math.PI * 2);
        double Anchor(double fu) => fenceV + Math.Sin(fu * wave + phase) * 0.012;

        Vec? previous = null;

        // Posts sit every 0.035 from a jittered start to past the right edge, each 0.035 tall.
        // From the second post on, two rails join each post to the one before at 45% and 85% of
        // that height. The fence is drawn on the canvas before stage.Paint runs.
        for (double fu = random.Range(-0.02, 0.02); fu < 1.04; fu += 0.035)
        {
            var point = new Vec(fu, Anchor(fu));

            // A post, then two rails back to the previous one.
            canvas.DrawLine(point, new Vec(fu, point.V - 0.035), 0.004, scene.Shade(rail, random.Range(-0.2, 0.1)));

            if (previous is { } prev)
                foreach (double rise in new[] { 0.45, 0.85 })
                    canvas.DrawLine(new Vec(prev.U, prev.V - 0.035 * rise), new Vec(fu, point.V - 0.035 * rise),
                        0.0025, scene.Shade(rail, 0.1));

            previous = point;
        }

        // Height is 0.38 to 0.46, scaled by scene.Scale only when that exceeds 1.
        double height = random.Range(0.38, 0.46) * Math.Max(1, scene.Scale);
        // Unlike the field trees, the oak keeps the plain foliage colour, and it is staged with a
        // ShadowCast of 0.25.
        var leaves = palette.Foliage;

        // The oak itself, casting a shadow.
        stage.PlaceFixed(PropKind.Standing, Footprint.Round(tu, baseV, height * 0.07 / aspect, aspect), (canvas, scene) =>
            Flora.RoundTree(canvas, scene, tu, baseV, height, leaves),
            new ShadowCast(0.25));
    }
}
