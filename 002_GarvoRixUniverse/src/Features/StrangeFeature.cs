/*
 * Paints the four layouts of the strange theme, chosen by scene.Layout.Variant: Paint draws the
 * ground-level scene and PaintSky draws the sky piece for variants 1 and 3. Each scene method
 * builds a Stage, places props with closures over values already drawn from scene.Random, paints
 * the stage, then adds mist and loose extras on top. Sky pieces and per-seed colours instead use
 * their own SeededRandomSource, built from the recipe seed XOR a fixed constant, so for one seed
 * they come out the same however much of scene.Random has been used. EyeOf is shared by PaintSky
 * and WatchingSky, so the drawn eye and the beam falling from it line up.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// The strange: tentacles from an old play, and one thing looking back.
/// </summary>
public sealed class StrangeFeature : IUniverseFeature
{
    /// <summary>
    /// Candidate iris hues; EyeOf picks one uniformly with its seeded source.
    /// </summary>
    private static readonly double[] IrisHues = [0.12, 0.47, 0.78, 0.33];

    /// <summary>
    /// The order of LayoutTitles and LayoutSubjects matches the variant numbers in Paint: 0 ruins,
    /// 1 sky, 2 spires, 3 tree. PlanetLayouts lists 1 and 3, the two variants PaintSky draws into.
    /// Terrains and Ridges pair each option with an integer weight.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.Strange,
        () => new StrangeFeature(),
        new ThemeHues(0.70, 0.86, 0.64, 0.84, 0.50, 0.10))
    {
        LayoutTitles = ["The Grasping Ruins", "The Watching Sky",
                        "The Bone Spires", "The Twisted Tree"],
        LayoutSubjects = [Subject.Tentacles, Subject.Eye, Subject.Spires,
                          Subject.Tree],
        Ground = Ground.Rock,
        PlanetLayouts = [1, 3],
        Terrains = [(Terrain.Plains, 3), (Terrain.Valley, 2), (Terrain.Mesas, 1)],
        Ridges = [(RidgeStyle.Rolling, 3), (RidgeStyle.Classic, 2),
                  (RidgeStyle.Open, 2)],
        BlueHourNights = false,
        Scatter = GroundScatter.Stones,
        Foreground = ForegroundKind.None,
        Mossy = false,
        Water = WaterKind.Strange,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 0 and any value outside 1 to 3 fall through to GraspingRuins.
        switch (scene.Layout.Variant)
        {
            case 1: WatchingSky(canvas, scene); break;
            case 2: BoneSpires(canvas, scene); break;
            case 3: TwistedTree(canvas, scene); break;
            default: GraspingRuins(canvas, scene); break;
        }
    }

    public void PaintSky(Canvas canvas, UniverseScene scene)
    {
        // Variants 0 and 2 draw nothing here.
        switch (scene.Layout.Variant)
        {
            case 1:
                {
                    // The swirl is drawn before the eye, so the eye paints over its own cloud
                    // trails.
                    var (at, radius, iris, gaze) = EyeOf(canvas, scene);
                    CloudSwirl(canvas, scene, at, radius);
                    Creatures.Eye(canvas, scene, at, radius, iris, gaze);
                    break;
                }
            case 3:
                {
                    var r = new SeededRandomSource(scene.Recipe.Seed ^ Salts.StrangePlanet);
                    // The planet goes to the side away from the focus: with FocusU 0.4, side is +1
                    // and U lands between 0.62 and 0.72, then is clamped to 0.12 to 0.88 and
                    // pushed off the sun or moon.
                    var side = scene.FocusU < 0.5 ? 1.0 : -1.0;
                    var radius = r.Range(0.08, 0.12);
                    var at = new Vec(Math.Clamp(scene.FocusU + side * r.Range(0.22, 0.32), 0.12, 0.88),
                        scene.HorizonV - r.Range(0.12, 0.20));
                    Planets.Planet(canvas, scene, r, ClearOfTheLight(canvas, scene, at, radius),
                        radius, Rgb.FromHsv(r.Range(0.50, 0.75), 0.25, 0.85));
                    break;
                }
        }
    }

    /// <summary>The eye and its trails: every show of the theme uses the same
    /// ones.</summary>
    private static (Vec At, double Radius, Rgb Iris, double Gaze) EyeOf(
        Canvas canvas, UniverseScene scene)
    {
        // Both callers get the same eye because the source is rebuilt from the same seed each
        // time. The draw order (radius, U offset, V, hue index, gaze) is part of that: reordering
        // it moves every eye.
        var r = new SeededRandomSource(scene.Recipe.Seed ^ Salts.StrangeEye);
        var radius = r.Range(0.100, 0.125);
        var at = new Vec(Math.Clamp(scene.FocusU + r.Range(-0.08, 0.08), 0.25, 0.75),
            r.Range(0.22, 0.27));
        var iris = Rgb.FromHsv(IrisHues[r.Next(IrisHues.Length)], 0.7, 0.9);
        // Clear of the moon's halo: a drawn eye is what you look at, and the
        // theme can be keyed to the seed rather than to this scene's hour.
        return (ClearOfTheLight(canvas, scene, at, radius * 1.7), radius, iris,
            r.Range(0.45, 0.62));
    }

    /// <summary>The eye's cloud trails: a few cosine swirls drawn in seed,
    /// reaching both sides of the pupil and off the top of the frame like
    /// the pupil's own.</summary>
    private static void CloudSwirl(Canvas canvas, UniverseScene scene,
        Vec at, double radius)
    {
        // Three arms start 120 degrees apart plus up to one radian of jitter, and all spiral the
        // same way, chosen by sign. Each arm lays 40 dots over 1.4π of turn while its distance
        // grows from 2.1 to about 4.3 eye radii. U is stretched by 1.5/aspect and V squashed by
        // 0.55, so the swirl reads as a flat ellipse. Dots shrink from 0.55 to about 0.26 radii
        // and fade from 0.18 opacity toward zero.
        var r = new SeededRandomSource(scene.Recipe.Seed ^ Salts.StrangeCloudSwirl);
        var aspect = canvas.Aspect;
        var cloud = Ambience.CloudColour(scene);
        var sign = r.Chance(0.5) ? 1.0 : -1.0;
        for (var arm = 0; arm < 3; arm++)
        {
            var a0 = arm * Math.PI * 2 / 3 + r.Range(0.0, 1.0);
            for (var i = 0; i < 40; i++)
            {
                var t = i / 40.0;
                var a = a0 + sign * t * Math.PI * 1.4;
                var rad = radius * (2.1 + t * 2.2);
                var p = new Vec(at.U + Math.Cos(a) * rad * 1.5 / aspect,
                    at.V + Math.Sin(a) * rad * 0.55);
                // The shade offset is 0.4 times -sin(a) times 0.55, so it stays between -0.22 and
                // 0.22 and is positive for dots above the eye.
                canvas.FillCircle(p, radius * (0.55 - t * 0.30),
                    scene.Shade(cloud, (at.V - p.V) / rad * 0.4),
                    0.18 * (1 - t), 1.0);
            }
        }
    }

    /// <summary>Nudges a drawn spot off the sun or moon besides it — sideways,
    /// or back to the other side, whichever still fits in frame — so clouds go
    /// behind it rather than through it, and nothing reads as its shadow.</summary>
    private static Vec ClearOfTheLight(Canvas canvas, UniverseScene scene,
        Vec at, double radius)
    {
        // The keep-out zone is a circle of radius reach in V, narrowed in U by the aspect.
        // Example: radius 0.1, CelestialRadius 0.05 gives reach 0.34; with dv 0.1 and aspect 1.5,
        // half is about 0.217. A spot at U 0.5 with the light at U 0.6 is inside, so it moves to
        // 0.6 - 0.217 ≈ 0.383 and keeps its V.
        var light = scene.Light;
        // Past the corona's reach, and past the spot's own halo ring.
        var reach = radius * 2.3 + scene.CelestialRadius * 2.2;
        var dv = at.V - light.V;
        if (Math.Abs(dv) >= reach) return at;
        var half = Math.Sqrt(reach * reach - dv * dv) / canvas.Aspect;
        if (Math.Abs(at.U - light.U) >= half) return at;
        var side = at.U >= light.U ? 1.0 : -1.0;
        var beyond = light.U + side * half;
        // When the near side would leave the 0.12 to 0.88 band, the spot goes past the light on
        // the other side instead. The clamp still applies if both sides overflow.
        if (beyond < 0.12 || beyond > 0.88) beyond = light.U - side * half;
        return new Vec(Math.Clamp(beyond, 0.12, 0.88), at.V);
    }

    /// <summary>Strange stone is earthier than the palette's own.</summary>
    private static Rgb Stone(UniverseScene scene) => Tint.Field(scene,
        scene.Palette.Stone.Lerp(Swatches.Strange.Stone, 0.4));

    /// <summary>
    /// 0.96 is listed twice, so it comes up half the time. The separate seeded source keeps the
    /// skin colour fixed per seed.
    /// </summary>
    private static Rgb Skin(UniverseScene scene)
    {
        var hues = new[] { 0.96, 0.96, 0.80, 0.48 };
        return Tint.Field(scene,
            Rgb.FromHsv(hues[new SeededRandomSource(scene.Recipe.Seed ^ Salts.StrangeSkin).Next(hues.Length)],
                0.62, 0.7));
    }

    /// <summary>A stout tentacle climbing off the ruins (standing bodies float
    /// above their ground; the bent top is the grasp).</summary>
    private static Action<Canvas, UniverseScene> RisingTentacle(IRandomSource r,
        Vec root, double length, double thickness, double away, Rgb skin)
    {
        // Heading -π/2 points straight up, since V grows downward. The away value of -1 or 1 leans
        // the tentacle 0.25 rad outward from the focus. All random values are drawn here, before
        // the closure is returned, so the draws happen in placement order rather than when the
        // closure runs.
        var heading = -Math.PI / 2 + r.Range(-0.3, 0.3) + away * 0.25;
        var bend = r.Range(-0.6, 0.6);
        var curl = (r.Chance(0.5) ? 1 : -1) * r.Range(2.5, 4.5);
        return (c, s) => Creatures.Tentacle(c, s, root, length, thickness,
            heading, bend, curl, skin);
    }

    /// <summary>The grasping ruins: a colonnade ringed and knotted with
    /// tentacles.</summary>
    private static void GraspingRuins(Canvas canvas, UniverseScene scene)
    {
        // Height is capped at baseV - 0.14, so even the base colonnade leaves at least 0.14 of
        // frame above it. Half is the colonnade's half-width in U: 0.62 of its height, corrected
        // by aspect.
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;
        var u = Math.Clamp(scene.FocusU, 0.30, 0.70);
        var baseV = scene.GroundV(u) + r.Range(0.06, 0.09);
        var height = Math.Min(r.Range(0.30, 0.36) * scene.Scale, baseV - 0.14);
        var half = 0.62 * height / aspect;
        var stone = Stone(scene);
        var skin = Skin(scene);
        var stage = new Stage(canvas, scene);
        var hazedSkin = skin.Lerp(palette.Haze, 0.4);

        // A standing chorus around the palace, each a full film-set tentacle.
        var ring = 2 + r.Next(3);
        // Candidates that land within half + 0.06 of the centre are skipped, not retried, so fewer
        // than ring tentacles may appear. These use hazedSkin rather than skin.
        for (var i = 0; i < ring; i++)
        {
            var tu = r.Range(0.04, 0.96);
            if (Math.Abs(tu - u) < half + 0.06) continue;
            var tv = scene.GroundV(tu) + r.Range(0.005, 0.03);
            var length = height * r.Range(0.7, 1.1) * stage.Floor.ScaleRelativeTo(tv, baseV);
            stage.Place(PropKind.Standing, Footprint.Round(tu, tv, length * 0.05 / aspect, aspect),
                RisingTentacle(r, new Vec(tu, tv), length,
                    length * 0.12, away: tu < u ? -1 : 1, hazedSkin),
                Creatures.TentacleShadow);
        }

        // The ruined organ-palace behind them, with tentacles knotting the
        // fallen columns — the grasping.
        var knotTentacles = 3 + r.Next(2);
        for (var p = 0; p < knotTentacles; p++)
        {
            // The knotting tentacles are spread evenly across 85% of the colonnade width. For 3 of
            // them, the offsets are -1/3, 0 and 1/3 of 2·half·0.85, plus a small jitter.
            var tu = u + ((p + 0.5) / knotTentacles - 0.5) * 2 * half * 0.85
                + r.Range(-0.015, 0.015);
            var tv = baseV - 0.012 - r.Range(0.0, 0.008);
            var length = height * r.Range(1.2, 1.7);
            stage.PlaceFixed(PropKind.Standing, Footprint.Point(tu, tv),
                RisingTentacle(r, new Vec(tu, tv), length,
                    height * r.Range(0.16, 0.20),
                    away: tu < u ? -1 : 1, skin),
                Creatures.TentacleShadow);
        }

        // Colonnade receives captured values but draws from scene.Random itself when the closure
        // runs, not at placement.
        stage.PlaceFixed(PropKind.Structure, new Footprint(u, baseV, half * 1.05, 0.03, 0.008),
            (c, s) => Colonnade(c, s, u, baseV, half, height, stone),
            new ShadowCast(0.24, Deepest: 0.038));

        // Fallen tentacles draped over the square.
        var fallen = 2 + r.Next(2);
        for (var i = 0; i < fallen; i++)
        {
            var tu = u + r.Range(-1, 1) * half * 0.85;
            var tv = baseV + r.Range(0.015, 0.05);
            var length = height * r.Range(0.6, 0.95) * stage.Floor.ScaleRelativeTo(tv, baseV);
            // Away points toward the centre here, the opposite of the rising tentacles, so bend
            // and curl fold the pieces back over the square.
            var away = tu < u ? 1.0 : -1.0;
            // Fallen pieces are draped along the ground.
            var heading = -Math.PI / 2 + r.Range(-0.25, 0.25) - away * 0.20;
            var bend = away * r.Range(0.4, 0.9);
            var curl = away * r.Range(2.0, 3.5);
            var thickness = height * r.Range(0.10, 0.13);
            stage.Place(PropKind.Standing,
                Footprint.Round(tu, tv, 0.004, aspect),
                (c, s) => Creatures.Tentacle(c, s, new Vec(tu, tv), length,
                    thickness, heading, bend, curl, skin),
                Creatures.TentacleShadow);
        }

        // One on each side of the frame for symmetry, half left, half right.
        foreach (var side in new[] { -1.0, 1.0 })
        {
            if (r.Chance(0.35)) continue;
            var ou = side < 0 ? r.Range(0.02, 0.20) : r.Range(0.80, 0.98);
            var ov = r.Range(0.86, 0.95);
            // The min keeps a tall edge tentacle's top at least 0.12 below the frame top when
            // drawn near the bottom edge. Each side is independently skipped 35% of the time.
            var length = Math.Min(height * r.Range(0.9, 1.2)
                * stage.Floor.ScaleRelativeTo(ov, baseV), ov - 0.12);
            stage.Place(PropKind.Standing,
                Footprint.Round(ou, ov, length * 0.05 / aspect, aspect),
                RisingTentacle(r, new Vec(ou, ov), length,
                    length * 0.13, away: side, skin),
                Creatures.TentacleShadow);
        }

        // Rubble is placed before stage.Paint so it is laid out together with the tentacles; mist
        // goes on after, over the painted stage.
        Classical.Rubble(stage, stone, 10, shadow: false);
        stage.Paint();
        Ambience.Mist(canvas, scene, baseV - 0.005, strength: 0.25);
    }

    /// <summary>A crumbling colonnade on two steps, with a lintel across its
    /// two tall columns.</summary>
    private static void Colonnade(Canvas canvas, UniverseScene scene,
        double u, double baseV, double half, double height, Rgb stone)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var stepHeight = height * 0.05;
        Classical.Step(canvas, scene, u - half, u + half, baseV - stepHeight, baseV, stone);
        Classical.Step(canvas, scene, u - half * 0.92, u + half * 0.92,
            baseV - 2 * stepHeight, baseV - stepHeight, stone);
        // The columns stand on the upper of the two steps, each step 5% of the height tall.
        var columnBaseV = baseV - 2 * stepHeight;

        var count = 4 + r.Next(2);
        // Next(count - 1) keeps keystone + 1 a valid column, so the two tall columns are always
        // adjacent. With count 4, keystone is 0 to 2 and spacing is 1.6·half/3.
        var keystone = r.Next(count - 1);
        var radius = half * 0.18;
        var spacing = 1.6 * half / (count - 1);
        var keystoneTop = columnBaseV;
        for (var i = 0; i < count; i++)
        {
            var cu = u - half * 0.8 + i * spacing;
            var tall = i == keystone || i == keystone + 1;
            var top = Classical.Column(canvas, scene, cu, columnBaseV, radius,
                tall ? height * 0.85 : height * r.Range(0.3, 0.7), broken: !tall, stone);
            if (tall) keystoneTop = top;
        }
        // The lintel runs from just left of the keystone column to just right of its neighbour:
        // one spacing plus 0.9 radius of overhang on each side.
        var lintelLeft = u - half * 0.8 + keystone * spacing - radius * 0.9;
        Classical.Step(canvas, scene, lintelLeft, lintelLeft + spacing + radius * 1.8,
            keystoneTop - height * 0.08, keystoneTop, stone);

        // A fallen drum beside the steps.
        var side = r.Chance(0.5) ? -1.0 : 1.0;
        ColumnDrum.Fallen(canvas, scene, u + side * half * 1.1, baseV + 0.006,
            radius * aspect * 0.5, stone);
    }

    /// <summary>The eye turned down: a beam of its own light falls into a
    /// ring of glowing shards.</summary>
    private static void WatchingSky(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;

        var (eye, radius, iris, _) = EyeOf(canvas, scene);
        // The floor centre follows the eye's U, clamped to 0.30 to 0.70, so the beam leans only as
        // far as that clamp allows.
        var u = Math.Clamp(eye.U, 0.30, 0.70);
        // Low: the beam needs room to fall to the floor.
        var baseV = scene.GroundV(u) + r.Range(0.08, 0.12);
        var ring = r.Range(0.17, 0.21) * scene.Scale;
        var stone = Tint.Field(scene, palette.Stone.Darken(0.45));
        var glow = iris.Lighten(0.3);

        // The beam: a long ease along the gaze's line, with its own light.
        var topV = eye.V + radius * 0.8;
        var topHalf = radius * 0.5 / aspect;
        // F runs 0 at just below the eye to 1 at baseV. The beam centre slides from the eye's U to
        // u, and its half-width grows from topHalf to ring. Blend strength is (1 - d²)·0.2·(0.4 +
        // 0.6f): on the axis, 0.08 at the top, 0.14 halfway and 0.2 at the floor.
        canvas.Shade((pu, pv, current) =>
        {
            if (pv < topV || pv > baseV) return null;
            var f = (pv - topV) / (baseV - topV);
            var cu = eye.U + (u - eye.U) * f;
            var halfW = topHalf + (ring - topHalf) * f;
            var d = Math.Abs(pu - cu) / halfW;
            return d >= 1 ? null : current.Lerp(glow, (1 - d * d) * 0.20 * (0.4 + f * 0.6));
        });

        var stage = new Stage(canvas, scene);
        var staves = 7 + r.Next(3);
        var width = r.Range(0.12, 0.15) * scene.Scale;
        for (var i = 0; i < staves; i++)
        {
            // Each shard sits in its own angular slot with ±0.15 of a slot's jitter. V is
            // flattened by aspect·0.3 so the ring reads as lying on the floor.
            var a = (i + r.Range(-0.15, 0.15)) / staves * Math.PI * 2;
            var su = u + Math.Cos(a) * ring;
            var sv = baseV + Math.Sin(a) * ring * aspect * 0.3;
            var height = width * r.Range(0.75, 1.15) * stage.Floor.ScaleRelativeTo(sv, baseV);
            stage.Place(PropKind.Structure,
                Footprint.Round(su, sv, height * 0.12 / aspect, aspect),
                (c, s) => Monuments.Shard(c, s, su, sv, height * 0.14 / aspect, height,
                    stone, glow));
        }
        // The reservation is made before Plants runs, so it is already in place when the plants
        // are placed.
        stage.Reserve(PropKind.Structure, Footprint.Round(u, baseV, ring * 0.7, aspect));
        Plants(stage, scene, 12, fromV: baseV - 0.04);
        stage.Paint();
        // The glow is added after stage.Paint, so it lies over the shards and plants.
        canvas.AddGlow(new Vec(u, baseV), ring * 1.2, glow, 0.25);

        // Floating stones drifting about the beam, smaller nearer the eye.
        var drift = 5 + r.Next(4);
        for (var i = 0; i < drift; i++)
        {
            var fu = u + r.Range(-1.6, 1.6) * ring;
            var fv = baseV - r.Range(0.06, 0.3);
            // The size factor runs from about 0.6 near the eye's height to 1.2 at baseV.
            FloatingRock.Veined(canvas, scene, new Vec(fu, fv),
                r.Range(0.014, 0.030) * (0.6 + (fv - eye.V) / (baseV - eye.V) * 0.6));
        }
        Ambience.Mist(canvas, scene, baseV - 0.02, strength: 0.2);
    }

    /// <summary>Bulb plants and umbrella trees, scattered from `fromV` down to
    /// the foot of the frame.</summary>
    private static void Plants(Stage stage, UniverseScene scene, int count, double fromV)
    {
        var r = scene.Random;
        var aspect = stage.Aspect;
        for (var i = 0; i < count; i++)
        {
            double u = r.Range(0.02, 0.98);
            // V is spread uniformly from fromV to 0.97. Sizes scale with the floor depth at that
            // V.
            var v = fromV + r.NextDouble() * (0.97 - fromV);
            var scale = stage.Floor.Scale(v);
            // 60% become small Cover bulb plants; the rest are Standing umbrella trees with a
            // footprint 0.30 of their height wide.
            if (r.Chance(0.6))
            {
                var height = r.Range(0.06, 0.10) * scale;
                stage.Place(PropKind.Cover, Footprint.Round(u, v, 0.006, aspect),
                    (c, s) => StrangeFlora.BulbPlant(c, s, u, v, height));
            }
            else
            {
                var height = r.Range(0.12, 0.18) * scale;
                stage.Place(PropKind.Standing, Footprint.Round(u, v, height * 0.30 / aspect, aspect),
                    (c, s) => StrangeFlora.UmbrellaTree(c, s, u, v, height));
            }
        }
    }

    /// <summary>Bone spires: fingers of dead stone pressed up out of the
    /// floor.</summary>
    private static void BoneSpires(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;

        var u = Math.Clamp(scene.FocusU, 0.30, 0.70);
        var baseV = scene.GroundV(u) + r.Range(0.05, 0.08);
        // Height is capped at baseV - 0.10, so the main spire's top keeps 0.10 of frame above it.
        var height = Math.Min(r.Range(0.42, 0.50) * scene.Scale, baseV - 0.10);
        var half = height * 0.16 / aspect;
        var bone = Tint.Field(scene,
            Swatches.Strange.SpireBone.Lerp(palette.Stone, 0.2));
        var stage = new Stage(canvas, scene);

        // The spire over the landing.
        stage.PlaceFixed(PropKind.Structure, new Footprint(u, baseV, half, 0.02, 0),
            (c, s) => Rocks.BoneSpire(c, s, u, baseV, half, height, bone));

        // Two or three smaller neighbours either side.
        var neighbours = 2 + r.Next(2);
        for (var i = 0; i < neighbours; i++)
        {
            // Neighbours sit 1.6 to 3.2 main half-widths to either side, on a side picked
            // independently for each.
            var cu = u + (r.Chance(0.5) ? -1 : 1) * half * r.Range(1.6, 3.2);
            var cv = baseV + r.Range(-0.012, 0.030);
            var ch = height * r.Range(0.35, 0.70) * stage.Floor.ScaleRelativeTo(cv, baseV);
            var chalf = ch * r.Range(0.10, 0.14) / aspect;
            stage.Place(PropKind.Structure, new Footprint(cu, cv, chalf, 0.01, 0),
                (c, s) => Rocks.BoneSpire(c, s, cu, cv, chalf, ch, bone));
        }

        // A forest of fainter ones receding down the ball.
        var far = 4 + r.Next(4);
        for (var i = 0; i < far; i++)
        {
            var fu = r.Range(0.03, 0.97);
            var fv = scene.GroundV(fu) + r.Range(0.004, 0.030);
            var fh = height * r.Range(0.3, 0.65) * stage.Floor.ScaleRelativeTo(fv, baseV);
            var fhalf = fh * r.Range(0.10, 0.14) / aspect;
            // Far spires share one colour, hazed 35% toward the palette haze.
            var tone = bone.Lerp(palette.Haze, 0.35);
            stage.Place(PropKind.Structure, new Footprint(fu, fv, fhalf, 0.006, 0),
                (c, s) => Rocks.BoneSpire(c, s, fu, fv, fhalf, fh, tone));
        }

        // One close spire at the frame's edge, on the side away from the focus.
        var side = scene.FocusU < 0.5 ? 1.0 : -1.0;
        var iu = side > 0 ? r.Range(0.86, 0.97) : r.Range(0.03, 0.14);
        var iv = r.Range(0.90, 0.97);
        var ih = Math.Min(height * r.Range(0.75, 0.95)
            * stage.Floor.ScaleRelativeTo(iv, baseV), iv - 0.12);
        var ihalf = ih * 0.12 / aspect;
        stage.Place(PropKind.Structure, new Footprint(iu, iv, ihalf, 0.02, 0),
            (c, s) => Rocks.BoneSpire(c, s, iu, iv, ihalf, ih, bone));

        // Dead shoals on the floor — dark stones standing like graves.
        for (var i = 0; i < 14; i++)
        {
            var su = r.Range(0.02, 0.98);
            // The boulders are spread uniformly from baseV down to 0.97, slightly darker than the
            // spire bone.
            var sv = baseV + r.NextDouble() * (0.97 - baseV);
            var size = r.Range(0.012, 0.03) * stage.Floor.Scale(sv);
            stage.Place(PropKind.Standing, Footprint.Round(su, sv, size / aspect, aspect),
                (c, s) => Rocks.Boulder(c, s, su, sv, size, bone.Darken(0.1),
                    moss: false));
        }

        stage.Paint();
        Ambience.Mist(canvas, scene, baseV - 0.01, strength: 0.3);

        // Floating stones above the spires.
        var sky = 3 + r.Next(3);
        for (var i = 0; i < sky; i++)
        {
            // These are drawn after the stage and mist, so they sit over the mist. The max keeps
            // them at least 0.07 below the frame top.
            var at = new Vec(u + r.Range(-3, 3) * half,
                Math.Max(0.07, baseV - height - r.Range(0.03, 0.12)));
            FloatingRock.Veined(canvas, scene, at, r.Range(0.012, 0.024));
        }
    }

    /// <summary>The twisted tree standing over glowing streams, among glowing
    /// shards.</summary>
    private static void TwistedTree(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        var palette = scene.Palette;

        // The streams are painted straight onto the canvas before the stage exists, so everything
        // placed afterwards covers them.
        var glow = Rgb.FromHsv(0.50 + r.Range(-0.03, 0.03), 0.6, 1.0);
        var deep = Tint.Field(scene, Swatches.Strange.DeepViolet);
        Pools.GlowStreams(canvas, scene, scene.HorizonV, glow, deep);

        var u = Math.Clamp(scene.FocusU, 0.32, 0.68);
        // BaseV here is a fixed band near the frame foot, not GroundV, and height is capped at
        // baseV - 0.10.
        var baseV = r.Range(0.86, 0.92);
        var height = Math.Min(r.Range(0.60, 0.70) * scene.Scale, baseV - 0.10);
        var stage = new Stage(canvas, scene);

        var bark = Tint.Field(scene, Swatches.Strange.VioletBark);
        var crown = Rgb.FromHsv(0.86 + r.Range(-0.04, 0.04), 0.6, 0.88);
        // At night the crown is only darkened and skips Tint.Field.
        crown = scene.IsNight ? crown.Darken(0.25) : Tint.Field(scene, crown);
        stage.PlaceFixed(PropKind.Standing,
            Footprint.Round(u, baseV, height * 0.06 / aspect, aspect),
            (c, s) => StrangeFlora.TwistedTree(c, s, u, baseV, height, bark, crown, glow));

        // Glowing shards across the ground, hazed with distance.
        var rockCount = 5 + r.Next(5);
        var rock = Tint.Field(scene, Swatches.Strange.TwistedTreeStone);
        for (var i = 0; i < rockCount; i++)
        {
            var ru = r.Range(0.03, 0.97);
            var rv = scene.GroundV(ru) + r.Range(0.01, 0.14);
            var rh = r.Range(0.30, 0.50) * stage.Floor.ScaleRelativeTo(rv, baseV);
            var rhalf = rh * r.Range(0.08, 0.12) / aspect;
            // Shards with a smaller floor scale at their V get more haze, up to 40%.
            var tone = rock.Lerp(palette.Haze, 0.4 * (1 - stage.Floor.Scale(rv)));
            stage.Place(PropKind.Structure, new Footprint(ru, rv, rhalf, 0.006, 0),
                (c, s) => Monuments.Shard(c, s, ru, rv, rhalf, rh, tone, glow));
        }
        stage.Paint();
        // The mist here is anchored to the horizon rather than to baseV.
        Ambience.Mist(canvas, scene, scene.HorizonV + 0.07, strength: 0.30);

        // Fireflies: only when the lights are on and the sky is not overcast.
        if (scene.LightsOn && !scene.IsOvercast)
            Ambience.Fireflies(canvas, scene);
    }
}
