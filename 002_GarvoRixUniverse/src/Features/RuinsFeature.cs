/*
 * Paint sends the scene's layout variant to one of four layouts. Each layout builds one Stage,
 * registers props on it with a footprint, a paint callback and a shadow, and then calls
 * stage.Paint once, so nothing is drawn at the time it is placed. PlaceFixed is used for the main
 * structures and Place for the scattered props. The monuments layout picks its subject with
 * MonumentFor, which reads only the seed, and the profile's SeedTitle calls the same function, so
 * the title always matches the picture. Placement draws come from scene.Random in a fixed order,
 * so reordering draws changes every later choice for a seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Features.Ruins;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// Ancient ruins in four layouts: a temple with an arch, a stepped
/// pyramid, a monument chosen by the seed, or an aqueduct.
/// </summary>
public sealed class RuinsFeature : IUniverseFeature
{
    /// <summary>
    /// The single monument a seed commits to in the monuments layout.
    /// </summary>
    public enum Monument
    {
        /// <summary>
        /// A fallen colossal head with a stone hand and broken columns beside it.
        /// </summary>
        Colossus,
        /// <summary>
        /// A row of obelisks, one of them broken, with a fallen one lying
        /// in pieces nearby.
        /// </summary>
        Obelisks,
        /// <summary>A giant's legs standing on their plinth.</summary>
        Legs,
        /// <summary>A stone ring on stepped base, set with runes.</summary>
        RingGate,
    }

    /// <inheritdoc />
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 0, and any value outside 1–3, falls to the temple layout. The cases follow the
        // order of LayoutTitles in Profile.
        switch (scene.Layout.Variant)
        {
            case 1:
                StepPyramid(canvas, scene);
                break;
            case 2:
                Monuments(canvas, scene);
                break;
            case 3:
                AqueductLayout.Paint(canvas, scene);
                break;
            default:
                TempleAndArch(canvas, scene);
                break;
        }
    }

    /// <summary>
    /// Sizes the pyramid from a half-width drawn in 0.12–0.16 times the scale. The centre is
    /// clamped so that 1.4 half-widths fit on both sides: with half 0.14, baseU stays in
    /// 0.196–0.804. Because v shrinks upward, capping height at baseV − 0.14 keeps the stacked
    /// tiers below v = 0.14. For example, with scale 1 and baseV 0.6, height is 0.28 and tierHeight
    /// is 0.04.
    /// </summary>
    private static void StepPyramid(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;

        var aspect = canvas.Aspect;
        var stone = palette.Stone.Lerp(Swatches.Ruins.Stone, 0.3);
        var half = random.Range(0.12, 0.16) * scene.Scale;
        var baseU = Math.Clamp(scene.FocusU, half * 1.4, 1 - half * 1.4);
        var baseV = scene.GroundV(baseU) + 0.04;
        var height = Math.Min(0.28 * scene.Scale, baseV - 0.14);
        const int tiers = 6;
        // Splits the height into tiers + 1 slices: six stepped tiers, plus one slice for the
        // chamber on top.
        var tierHeight = height / (tiers + 1);

        var stage = new Stage(canvas, scene);

        // One unit: the tiers, the stair with its cap, the lit chamber,
        // and the ivy on the slopes.
        stage.PlaceFixed(
            PropKind.Structure,
            new Footprint(baseU, baseV, half * 1.15, tierHeight * 0.3 + 0.01),
            (c, s) => PyramidBody(c, s, stone, baseU, baseV, half, tierHeight, tiers),
            new ShadowCast(0.2));

        // There are six palm attempts. The side and offset (1.05–1.8 half-widths), the v and the
        // height are drawn before the land test, so a skipped palm still uses its draws and the
        // sequence stays the same.
        for (var i = 0; i < 6; i++)
        {
            var palmU = baseU + (random.Chance(0.5) ? -1 : 1) * random.Range(half * 1.05, half * 1.8);
            var palmV = scene.GroundV(palmU) + random.Range(0.03, 0.1);
            var palmHeight = random.Range(0.10, 0.16);
            if (!scene.IsLandAt(palmU, 0.02))
            {
                continue;
            }

            // The footprint radius is 7% of the palm height, divided by the aspect to turn it into
            // u units.
            var foliage = palette.Foliage;
            stage.Place(
                PropKind.Standing,
                Footprint.Round(palmU, palmV, palmHeight * 0.07 / aspect, aspect),
                (c, s) => Flora.RoundTree(c, s, palmU, palmV, palmHeight, foliage),
                new ShadowCast(0.28));
        }

        // Everything registered above is drawn here, in the stage's own order.
        stage.Paint();
    }

    /// <summary>
    /// Draws six tiers from the base upward, each 14% narrower than the one below: tier 5 is 30% of
    /// half. For each tier it fills a brick face, then draws a dark face on the side opposite
    /// LightSide and a light tread strip above it. Then come the central stair, the chamber with
    /// its cap, and the ivy. Its random draws happen when the stage paints, after all placement
    /// draws.
    /// </summary>
    private static void PyramidBody(
        Canvas canvas,
        UniverseScene scene,
        Rgb stone,
        double baseU,
        double baseV,
        double half,
        double tierHeight,
        int tiers)
    {
        var palette = scene.Palette;
        var random = scene.Random;

        var aspect = canvas.Aspect;
        var side = -scene.LightSide;
        var height = tierHeight * (tiers + 1);

        for (var t = 0; t < tiers; t++)
        {
            // v grows downward, so `top`, the tier's upper edge, holds the smaller v; FillRect
            // takes it as the first v bound.
            var bottom = baseV - t * tierHeight;
            var top = bottom - tierHeight;
            var tierHalf = half * (1 - t * 0.14);
            canvas.FillRect(
                baseU - tierHalf, top, baseU + tierHalf, bottom,
                (pu, pv) => scene.Shade(stone, -0.05 + Texture.Bricks(pu, pv, aspect, tierHeight / 3) * 0.6));

            // The notch and shelf shift the side face and tread by 12% of the tier's half-width
            // and 30% of its height, which gives the slanted, stepped look.
            var notch = side * tierHalf * 0.12;
            var shelf = tierHeight * 0.3;
            var edge = baseU + side * tierHalf;
            canvas.FillPolygon(
            [
                new Vec(edge, top),
                new Vec(edge + notch, top - shelf),
                new Vec(edge + notch, bottom - shelf),
                new Vec(edge, bottom),
            ], scene.Shade(stone, -0.6));
            canvas.FillPolygon(
            [
                new Vec(baseU - tierHalf, top),
                new Vec(baseU + tierHalf, top),
                new Vec(baseU + tierHalf + notch, top - shelf),
                new Vec(baseU - tierHalf + notch, top - shelf),
            ], scene.Shade(stone, 0.35));
            // A thin highlight line marks each tier's upper edge over the tread.
            canvas.DrawLine(
                new Vec(baseU - tierHalf, top),
                new Vec(baseU + tierHalf, top),
                0.0015, scene.Shade(stone, 0.6));
        }

        // The stair is 0.24 half-widths wide. It climbs in quarter-tier steps from the base to the
        // chamber floor, so six tiers give 24 steps, each with a 0.002-tall highlight on its upper
        // edge.
        var stairHalf = half * 0.12;
        var chamberTop = baseV - tiers * tierHeight;

        for (var v = baseV; v > chamberTop; v -= tierHeight / 4)
        {
            canvas.FillRect(baseU - stairHalf, v - tierHeight / 4,
                baseU + stairHalf, v, scene.Shade(stone, 0.2));
            canvas.FillRect(baseU - stairHalf, v - tierHeight / 4,
                baseU + stairHalf, v - tierHeight / 4 + 0.002, scene.Shade(stone, 0.55));
        }

        // The chamber is 0.44 half-widths wide and one tier tall, set on the top tier. Its cap is
        // 20% wider and a quarter tier tall.
        var bodyHalf = half * 0.22;
        canvas.FillRect(
            baseU - bodyHalf, chamberTop - tierHeight, baseU + bodyHalf, chamberTop,
            (pu, pv) => scene.Shade(stone, 0.1 + Texture.Bricks(pu, pv, aspect, tierHeight / 3) * 0.5));
        canvas.FillRect(
            baseU - bodyHalf * 1.2, chamberTop - tierHeight * 1.25,
            baseU + bodyHalf * 1.2, chamberTop - tierHeight, scene.Shade(stone, 0.4));

        // The doorway colour is a firelit accent when lights are on, otherwise a deep shade. The
        // same colour feeds the glow below.
        var interior = scene.LightsOn ? palette.Accent.Lerp(Swatches.Firelight, 0.5) : scene.Shade(stone, -0.9);
        canvas.FillRect(
            baseU - bodyHalf * 0.3, chamberTop - tierHeight * 0.7,
            baseU + bodyHalf * 0.3, chamberTop, interior);

        if (scene.LightsOn)
        {
            canvas.AddGlow(new Vec(baseU, chamberTop - tierHeight * 0.4), 0.07, interior, 0.4);
        }

        // Adds six ivy tufts spread across ±0.9 half-widths of the base, each 20–50% of the full
        // pyramid height.
        for (var i = 0; i < 6; i++)
        {
            GroundPlants.DenseIvy(
                canvas, scene,
                baseU + random.Range(-0.9, 0.9) * half, baseV,
                height * random.Range(0.2, 0.5));
        }
    }

    /// <summary>
    /// The seed's monument, rolled from the seed alone.
    /// </summary>
    public static Monument MonumentFor(int seed)
    {
        // Multiplies the seed, read as unsigned, by a constant with wrap-around, keeps the bits
        // from bit 20 up (at most 4095), and takes that modulo 4, so the result is never negative.
        // Seed 0 gives 0, which is Colossus. Seed 1 gives 2246822519 >> 20 = 2142, and 2142 % 4 =
        // 2, which is Legs.
        var mix = unchecked((uint)seed * 2246822519u);
        return (Monument)((int)(mix >> 20) % 4);
    }

    private static void Monuments(Canvas canvas, UniverseScene scene)
    {
        // Any value other than the three named ones falls to Colossus, the same default SeedTitle
        // uses.
        switch (MonumentFor(scene.Recipe.Seed))
        {
            case Monument.Obelisks:
                Obelisks(canvas, scene);
                break;
            case Monument.Legs:
                Legs(canvas, scene);
                break;
            case Monument.RingGate:
                RingGate(canvas, scene);
                break;
            default:
                Colossus(canvas, scene);
                break;
        }
    }

    /// <summary>
    /// Places a row of obelisks and one fallen obelisk in pieces, then rubble.
    /// </summary>
    private static void Obelisks(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var stage = new Stage(canvas, scene);

        var aspect = canvas.Aspect;
        var stone = scene.Palette.Stone.Lerp(Swatches.Ruins.ObeliskStone, 0.4);
        var count = 3 + random.Next(3);
        // Offsets sit symmetrically around FocusU: with count 3 the multipliers are −1, 0 and 1,
        // each times its own spacing drawn in 0.10–0.16. The list is then sorted by jitter. Higher
        // jitter puts a stone lower and larger, so the order runs from far to near.
        var stones = Enumerable.Range(0, count)
            .Select(i => (u: scene.FocusU + (i - (count - 1) / 2d) * random.Range(0.10, 0.16) * scene.Scale, jitter: random.NextDouble()))
            .OrderBy(s => s.jitter)
            .ToList();
        // The broken obelisk is chosen by its index after sorting, not by its position along u.
        var fallen = random.Next(count);

        foreach (var ((u, jitter), index) in stones.Select((s, i) => (s, i)))
        {
            if (!scene.IsLandAt(u, 0.02))
            {
                continue;
            }

            // Jitter in 0–1 moves the base 0.03–0.15 below the ground line and scales the stone by
            // 0.6–1.2. For example, jitter 0.5 gives ground + 0.09 and a scale of 0.9.
            var baseV = scene.GroundV(u) + 0.03 + jitter * 0.12;
            var scale = (0.6 + jitter * 0.6) * scene.Scale;
            var height = random.Range(0.28, 0.45) * scale;
            var half = random.Range(0.018, 0.026) * scale;
            var isBroken = index == fallen;
            // A broken shaft keeps 40–60% of its height. An unbroken one runs to the full height
            // and gets a cap.
            var shaftTop = baseV - (isBroken ? height * random.Range(0.4, 0.6) : height);
            var topHalf = half * 0.62;
            stage.PlaceFixed(
                PropKind.Structure,
                Footprint.Round(u, baseV, half * 1.8, aspect),
                (c, s) => Obelisk(c, s, stone, u, baseV, height, half, shaftTop, topHalf, isBroken, scale),
                new ShadowCast(ShadowCast.DefaultAlpha));
        }

        // The fallen obelisk lies 0.2–0.3 below the ground line at a random u, capped at v 0.93.
        // Its length is drawn only when the spot is land and not sea, so later draws shift with
        // that outcome.
        var lu = random.Range(0.15, 0.85);
        var lv = Math.Min(0.93, scene.GroundV(lu) + random.Range(0.2, 0.3));

        if (!scene.IsSea(lu, lv) && scene.IsLandAt(lu, 0.02))
        {
            var length = random.Range(0.18, 0.26) * scene.Scale;

            stage.PlaceFixed(
                PropKind.Structure,
                new Footprint(lu, lv, length / 2 + 0.006, 0.028 * scene.Scale),
                (c, s) =>
                {
                    for (var i = 0; i < 3; i++)
                    {
                        // Three pieces, each a third of the length less 0.006, with gaps of 0.012.
                        // The last piece ends at lu + length/2 + 0.006, which is exactly the
                        // footprint's half-width. Each piece is 12% lower than the one before.
                        var pieceU0 = lu - length / 2 + i * length / 3 + i * 0.006;
                        var pieceU1 = pieceU0 + length / 3 - 0.006;
                        var height = 0.028 * s.Scale * (1 - i * 0.12);
                        c.FillRect(pieceU0, lv - height, pieceU1, lv,
                            (pu, pv) => Classical.Weathered(s, pu, pv, stone, (pieceU0 + pieceU1) / 2, (pieceU1 - pieceU0) / 2, aspect, -0.05));
                        // The top quarter of each piece is lightened to read as its upper face.
                        c.FillRect(pieceU0, lv - height, pieceU1, lv - height * 0.75,
                            s.Shade(stone, 0.35));
                    }
                },
                new ShadowCast(ShadowCast.DefaultAlpha));
        }

        // Rubble is registered on the same stage before painting, so the stage orders it along
        // with the obelisks.
        Classical.Rubble(stage, stone, 8, shadow: true);
        stage.Paint();
    }

    /// <summary>
    /// Draws the base slab (1.8 half-widths wide, 5% of the height), then the tapering shaft, a
    /// narrow face on the side opposite LightSide, and carved bands. It ends with either a jagged
    /// stump or a two-tone cap.
    /// </summary>
    private static void Obelisk(
        Canvas canvas,
        UniverseScene scene,
        Rgb stone,
        double u,
        double baseV,
        double height,
        double half,
        double shaftTop,
        double topHalf,
        bool isBroken,
        double scale)
    {
        var random = scene.Random;
        var aspect = canvas.Aspect;
        var side = -scene.LightSide;

        canvas.FillRect(u - half * 1.8, baseV - height * 0.05, u + half * 1.8, baseV,
            (pu, pv) => Classical.Weathered(scene, pu, pv, stone, u, half * 1.8, aspect, -0.1));

        var shaftBase = baseV - height * 0.05;
        Vec[] shaft =
        [
            new(u - half, shaftBase),
            new(u + half, shaftBase),
            new(u + topHalf, shaftTop),
            new(u - topHalf, shaftTop),
        ];
        canvas.FillPolygon(shaft, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, u, half, aspect, 0.15));

        Vec[] shadedFace =
        [
            new(u + side * half, shaftBase),
            new(u + side * half * 1.45, shaftBase - 0.004),
            new(u + side * topHalf * 1.4, shaftTop - 0.003),
            new(u + side * topHalf, shaftTop),
        ];
        canvas.FillPolygon(shadedFace, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, u, half, aspect, -0.5));

        // Bands are spaced 0.018 × scale apart and kept 0.02 clear of both ends. Each band's width
        // follows the taper: full at the base and 0.7 of it at the top, so a band halfway up is
        // 0.85.
        for (var glyphV = shaftTop + 0.02; glyphV < shaftBase - 0.02; glyphV += 0.018 * scale)
        {
            var glyphHalf = half * 0.35 * (1 - (shaftBase - glyphV) / (shaftBase - shaftTop) * 0.3);
            canvas.FillRect(u - glyphHalf, glyphV, u + glyphHalf, glyphV + 0.004 * scale, scene.Shade(stone, -0.45), alpha: 0.7);
        }

        if (isBroken)
        {
            // The jagged break spans the full top width and dips up to 0.015 above the cut.
            Vec[] stump =
            [
                new(u - topHalf, shaftTop),
                new(u - topHalf * 0.2, shaftTop - 0.012),
                new(u + topHalf * 0.4, shaftTop - 0.004),
                new(u + topHalf, shaftTop - 0.015),
                new(u + topHalf, shaftTop),
            ];
            canvas.FillPolygon(stump, scene.Shade(stone, -0.1));
        }
        else
        {
            // capHeight multiplies a u half-width by the aspect to get a v height. The two halves
            // swap light and dark shades with the sign of LightSide.
            var capHeight = topHalf * aspect * 1.6;
            canvas.FillPolygon(
            [
                new Vec(u - topHalf, shaftTop),
                new Vec(u, shaftTop - capHeight),
                new Vec(u, shaftTop),
            ], scene.Shade(stone, scene.LightSide < 0 ? 0.45 : -0.3));
            canvas.FillPolygon(
            [
                new Vec(u, shaftTop),
                new Vec(u, shaftTop - capHeight),
                new Vec(u + topHalf, shaftTop),
            ], scene.Shade(stone, scene.LightSide < 0 ? -0.3 : 0.45));

            // This draw happens while the stage paints, so whether a cap gets the gilded glow
            // depends on the stream at paint time.
            if (random.Chance(0.5))
            {
                canvas.AddGlow(new Vec(u, shaftTop - capHeight), 0.02, Swatches.Ruins.GildedTip, 0.35);
            }
        }
    }

    /// <summary>
    /// Places the giant's legs on a plinth at FocusU, 0.1 below the ground line, with size 0.42 ×
    /// scale. Around it go three columns, one or two fallen relics, and rubble.
    /// </summary>
    private static void Legs(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var stage = new Stage(canvas, scene);

        var aspect = canvas.Aspect;
        var stone = scene.Palette.Stone.Lerp(Swatches.Ruins.StatueStone, 0.35);
        var u = scene.FocusU;
        var baseV = scene.GroundV(u) + 0.1;
        var size = 0.42 * scene.Scale;

        for (var i = 0; i < 3; i++)
        {
            // Columns land 0.2–0.4 from the centre on a random side. Their height is drawn only
            // when there is land, after the position draws.
            var columnU = u + (random.Chance(0.5) ? -1 : 1) * random.Range(0.2, 0.4);
            if (scene.IsLandAt(columnU, 0.02))
            {
                PlaceColumn(stage, columnU, scene.GroundV(columnU) + 0.02, 0.022, random.Range(0.06, 0.16), stone);
            }
        }

        // This must match plinthHalf in PlinthAndLegs so the footprint covers the drawn plinth.
        var plinthHalf = size * 0.42 / aspect;
        stage.PlaceFixed(
            PropKind.Structure,
            Footprint.Round(u, baseV, plinthHalf, aspect),
            (c, s) => PlinthAndLegs(c, s, stone, u, baseV, size),
            new ShadowCast(0.24));

        // sign is +1 when the focus is in the left half, so the first relic goes toward the canvas
        // centre and the optional second relic goes to the other side, a little smaller. The
        // arguments are drawn even when PlaceRelic then finds no land.
        var (relic, pair) = FallenArms.Choose(random);
        var sign = scene.FocusU < 0.5 ? 1 : -1;
        PlaceRelic(stage, scene, stone, relic, u + sign * plinthHalf * random.Range(1.6, 2.2),
            Math.Min(0.92, baseV + random.Range(0.06, 0.12)), size);
        if (pair is { } second)
        {
            PlaceRelic(stage, scene, stone, second, u - sign * plinthHalf * random.Range(1.5, 1.9),
                Math.Min(0.92, baseV + random.Range(0.02, 0.07)), size * 0.85);
        }

        Classical.Rubble(stage, stone, 8, shadow: true);
        stage.Paint();
    }

    /// <summary>
    /// Places one fallen relic where it lies, if there is land under it.
    /// </summary>
    private static void PlaceRelic(Stage stage, UniverseScene scene, Rgb stone, Relic relic, double ru, double rv, double size)
    {
        // Places nothing over water. The caller's random draws for this relic have already
        // happened.
        if (!scene.IsLandAt(ru, 0.02))
        {
            return;
        }

        var aspect = stage.Aspect;
        var half = FallenArms.HalfWidth(relic, size, aspect);
        stage.PlaceFixed(
            PropKind.Structure,
            Footprint.Round(ru, rv, half, aspect),
            (canvas, scene2) => FallenArms.Paint(canvas, scene2, stone, relic, ru, rv, size),
            new ShadowCast(ShadowCast.DefaultAlpha));
    }

    /// <summary>
    /// Draws the plinth (0.16 size tall) with a highlight on top and a dark inset band. Then, for
    /// each leg at ±38% of the plinth half-width, it draws a foot block, a shin polygon from ankle
    /// to knee that ends in a jagged break, a knee crease, and a stone foot. For example, size 0.42
    /// and aspect 1.5 give plinthHalf 0.1176, so the legs sit about 0.045 from the centre.
    /// </summary>
    private static void PlinthAndLegs(Canvas canvas, UniverseScene scene, Rgb stone, double u, double baseV, double size)
    {
        var random = scene.Random;
        var aspect = canvas.Aspect;

        var plinthHalf = size * 0.42 / aspect;
        var plinthTop = baseV - size * 0.16;
        canvas.FillRect(u - plinthHalf, plinthTop, u + plinthHalf, baseV,
            (pu, pv) => Classical.Weathered(scene, pu, pv, stone, u, plinthHalf, aspect));
        canvas.FillRect(u - plinthHalf, plinthTop, u + plinthHalf, plinthTop + 0.005, scene.Shade(stone, 0.45));
        canvas.FillRect(u - plinthHalf * 0.7, plinthTop + size * 0.06, u + plinthHalf * 0.7, plinthTop + size * 0.08, scene.Shade(stone, -0.35), alpha: 0.6);

        // Both legs share the same widths, and the foot block extends 1.3 times further on the +
        // side.
        foreach (var sign in new[] { -1d, 1d })
        {
            var legU = u + sign * plinthHalf * 0.38;
            var footHalf = size * 0.09 / aspect;
            canvas.FillRect(legU - footHalf, plinthTop - size * 0.05, legU + footHalf * 1.3, plinthTop,
                (pu, pv) => Classical.Weathered(scene, pu, pv, stone, legU, footHalf, aspect));

            var kneeV = plinthTop - size * 0.5;
            // The break sits 12–30% of size above the knee. It is drawn per leg, so the two legs
            // break at different heights.
            var breakV = kneeV - size * random.Range(0.12, 0.3);
            var ankleHalf = size * 0.045 / aspect;
            var kneeHalf = size * 0.06 / aspect;
            var thigh = size * 0.075 / aspect;

            List<Vec> shin =
            [
                new(legU - ankleHalf, plinthTop - size * 0.04),
                new(legU + ankleHalf, plinthTop - size * 0.04),
                new(legU + kneeHalf, kneeV),
                new(legU + thigh, breakV + 0.008),
                new(legU + thigh * 0.3, breakV - 0.006),
                new(legU - thigh * 0.2, breakV + 0.004),
                new(legU - thigh, breakV - 0.01),
                new(legU - kneeHalf, kneeV),
            ];
            canvas.FillPolygon(shin, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, legU, thigh, aspect, 0.05));

            canvas.DrawLine(new Vec(legU - kneeHalf * 0.6, kneeV), new Vec(legU + kneeHalf * 0.6, kneeV + 0.004),
                0.003, scene.Shade(stone, -0.5), alpha: 0.6);

            // -sign points each foot outward, away from the other leg.
            StoneFoot.Paint(canvas, scene, stone, legU, plinthTop, size, -sign);
        }
    }

    /// <summary>
    /// Registers a fluted column as a standing prop whose footprint radius is 65% of the column's
    /// width.
    /// </summary>
    private static void PlaceColumn(Stage stage, double u, double baseV, double width, double height, Rgb stone)
    {
        stage.PlaceFixed(
            PropKind.Standing,
            Footprint.Round(u, baseV, width * 0.65, stage.Aspect),
            (c, s) => Classical.Column(c, s, u, baseV, width, height, broken: false, stone),
            new ShadowCast(ShadowCast.DefaultAlpha));
    }

    /// <summary>
    /// Builds a stone ring on three stacked steps, with runes around it, then scatters standing
    /// stones and rubble.
    /// </summary>
    private static void RingGate(Canvas canvas, UniverseScene scene)
    {
        var stage = new Stage(canvas, scene);

        var random = scene.Random;
        var aspect = canvas.Aspect;
        var stone = scene.Palette.Stone.Lerp(Swatches.Ruins.RingGateStone, 0.4);
        var u = scene.FocusU;
        var baseV = scene.GroundV(u) + 0.1;
        var outer = 0.2 * scene.Scale;
        var inner = outer * random.Range(0.68, 0.76);

        stage.PlaceFixed(
            PropKind.Structure,
            Footprint.Round(u, baseV, outer / aspect * 1.15, aspect),
            (c, s) =>
            {
                for (var step = 0; step < 3; step++)
                {
                    // Each step is 0.018 tall and 0.2 × outer/aspect narrower than the one below.
                    // The third step's upper edge is at baseV − 0.054, which is where the ring's
                    // bottom is set.
                    var half = outer / aspect * (1.15 - step * 0.2);
                    var stepTop = baseV - (step + 1) * 0.018;
                    c.FillRect(u - half, stepTop, u + half, stepTop + 0.018,
                        (pu, pv) => Classical.Weathered(s, pu, pv, stone, u, half, aspect, -0.05 - step * 0.05));
                    c.FillRect(u - half, stepTop, u + half, stepTop + 0.003, s.Shade(stone, 0.4));
                }

                var ringBottom = baseV - 0.054;
                var center = new Vec(u, ringBottom - outer);
                c.FillCircle(center, outer, (pu, pv) =>
                {
                    // dx is scaled by the aspect so the distance is measured in v units, which
                    // matches the radii. Pixels inside the inner radius return null and are left
                    // unpainted, which opens the ring.
                    var dx = (pu - center.U) * aspect;
                    var dy = pv - center.V;
                    var r = Math.Sqrt(dx * dx + dy * dy);
                    if (r < inner)
                    {
                        return null;
                    }

                    // t runs from 0 at the inner edge to 1 at the outer edge. The sine term
                    // brightens the middle of the band and the dx term shades across it. For
                    // example, with inner = 0.72 × outer, a pixel at 0.86 × outer has t 0.5 and
                    // gains 0.25.
                    var t = (r - inner) / (outer - inner);
                    var light = dx * -s.LightSide / outer * 0.6 + Math.Sin(t * Math.PI) * 0.25;
                    return Classical.Weathered(s, pu, pv, stone, center.U, outer / aspect, aspect, light - 0.1);
                });

                // Runes use the rune colour when lights are on, otherwise a dark shade.
                var runeColour = s.LightsOn ? Swatches.Ruins.Rune : s.Shade(stone, -0.5);
                // Sixteen runes sit evenly on the band's middle radius, starting at 0.1 radians.
                // The u offset is divided by the aspect so they follow the ring.
                var runeR = (outer + inner) / 2;
                for (var i = 0; i < 16; i++)
                {
                    var a = i / 16d * Math.PI * 2 + 0.1;
                    var runeAt = new Vec(center.U + Math.Cos(a) * runeR / aspect,
                        center.V + Math.Sin(a) * runeR);
                    c.FillCircle(runeAt, (outer - inner) * 0.16, runeColour, 0.85);
                    if (s.LightsOn)
                    {
                        c.AddGlow(runeAt, 0.02, runeColour, 0.2);
                    }
                }
            },
            new ShadowCast(0.2));

        for (var i = 0; i < 5; i++)
        {
            // Stones alternate left and right by i, 0.18–0.4 from the centre. The position is
            // drawn before the land test and the size and lean after it.
            var sideU = u + (i % 2 == 0 ? -1 : 1) * random.Range(0.18, 0.4);
            if (!scene.IsLandAt(sideU, 0.02))
            {
                continue;
            }

            var sideV = scene.GroundV(sideU) + random.Range(0.02, 0.08);
            var h = random.Range(0.06, 0.12) * scene.Scale;
            var w = h * 0.25 / aspect;
            // lean moves only the top two corners, so each stone tilts on a fixed base.
            var lean = random.Range(-0.012, 0.012);
            stage.Place(
                PropKind.Standing,
                Footprint.Round(sideU, sideV, w, aspect),
                (c, s) => c.FillPolygon(
                [
                    new Vec(sideU - w, sideV),
                    new Vec(sideU + w, sideV),
                    new Vec(sideU + w * 0.8 + lean, sideV - h),
                    new Vec(sideU - w * 0.7 + lean, sideV - h * 0.95),
                ], (pu, pv) => Classical.Weathered(s, pu, pv, stone, sideU, w, aspect)),
                new ShadowCast(ShadowCast.DefaultAlpha));
        }

        Classical.Rubble(stage, stone, 6, shadow: true);
        stage.Paint();
    }

    /// <summary>
    /// Places the colossal head at FocusU, 0.12 below the ground line, with columns and a hand on
    /// the side away from where it faces. facing is +1 when the focus is in the left half.
    /// </summary>
    private static void Colossus(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        var aspect = canvas.Aspect;
        var stone = scene.Palette.Stone.Lerp(scene.Palette.GroundTop, 0.1).Lighten(0.05);
        var moss = scene.Palette.Foliage.Lerp(scene.Palette.GroundTop, 0.3);
        var u = scene.FocusU;
        var groundV = scene.GroundV(u) + 0.12;
        var size = 0.3 * scene.Scale;
        var facing = scene.FocusU < 0.5 ? 1 : -1;
        var stage = new Stage(canvas, scene);

        for (var i = 0; i < 4; i++)
        {
            // Every column is placed at u − facing × 0.15–0.35, so all of them land behind the
            // head.
            var columnU = u - facing * random.Range(0.15, 0.35);
            if (scene.IsLandAt(columnU, 0.02))
            {
                PlaceColumn(stage, columnU, scene.GroundV(columnU) + 0.02, 0.025, random.Range(0.08, 0.2), stone);
            }
        }

        stage.PlaceFixed(
            PropKind.Structure,
            Footprint.Round(u, groundV, size * 0.42 / aspect, aspect),
            (c, s) => ColossusHead(c, s, stone, moss, u, groundV, size, facing),
            new ShadowCast(0.32));

        // The hand sits 0.22–0.3 × scale behind the head and is only placed on land.
        var hu = u - facing * random.Range(0.22, 0.3) * scene.Scale;
        if (scene.IsLandAt(hu, 0.02))
        {
            var hv = scene.GroundV(hu) + 0.1;
            var hand = size * 0.6;
            stage.PlaceFixed(
                PropKind.Structure,
                Footprint.Round(hu, hv, hand * 0.32 / aspect, aspect),
                (c, s) =>
                {
                    for (var finger = 0; finger < 4; finger++)
                    {
                        // Four fingers centred on hu at offsets −1.5 to 1.5 finger spacings. The
                        // middle two are 0.95 of the hand size long and the outer two 0.8.
                        var fu = hu + (finger - 1.5) * hand * 0.16 / aspect;
                        var fLen = hand * (finger is 1 or 2 ? 0.95 : 0.8);
                        c.FillRect(fu - hand * 0.06 / aspect, hv - fLen, fu + hand * 0.06 / aspect, hv - hand * 0.3,
                            (pu, pv) => s.Shade(stone, s.Round(pu, fu, hand * 0.06 / aspect) * 0.6 - (Math.Abs(Math.Sin((hv - pv) / hand * 9)) < 0.06 ? 0.4 : 0)));
                    }

                    c.FillRect(hu - hand * 0.32 / aspect, hv - hand * 0.35, hu + hand * 0.32 / aspect, hv,
                        (pu, _) => s.Shade(stone, s.Round(pu, hu, hand * 0.32 / aspect) * 0.6));
                    // The thumb is a thick line angled toward the facing side.
                    c.DrawLine(new Vec(hu + facing * hand * 0.3 / aspect, hv - hand * 0.2),
                        new Vec(hu + facing * hand * 0.5 / aspect, hv - hand * 0.5), hand * 0.1, s.Shade(stone, 0.2));
                },
                new ShadowCast(0.24));
        }

        Classical.Rubble(stage, stone, 8, shadow: true);
        stage.Paint();
    }

    private static void ColossusHead(
        Canvas canvas,
        UniverseScene scene,
        Rgb stone,
        Rgb moss,
        double u,
        double groundV,
        double size,
        double facing)
    {
        // The head uses its own random source, seeded from the recipe seed XOR a constant. Its
        // shape then depends only on the seed and uses none of scene.Random's draws.
        ColossalHead.Paint(canvas, scene, stone, moss, u, groundV, size, facing, new SeededRandomSource(scene.Recipe.Seed ^ Salts.ColossusHead));
    }

    private static void TempleAndArch(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;
        var stone = palette.Stone.Lerp(palette.GroundTop, 0.15).Lighten(0.12);
        // In winter grass is null. Otherwise the ground colour is blended 40% toward foliage and
        // passed to the fallen drums.
        var grass = scene.IsWinter ? null : (Rgb?)palette.GroundTop.Lerp(palette.Foliage, 0.4);

        random.Chance(0.5);
        var templeU = scene.FocusU;
        // A temple in the left half puts the arch at u 0.66–0.8, otherwise at 0.2–0.34. The arch
        // is only placed when there is land and no lake within 0.08.
        var templeOnLeft = templeU < 0.5;
        var archU = templeOnLeft ? random.Range(0.66, 0.8) : random.Range(0.2, 0.34);
        var aspect = canvas.Aspect;

        var stage = new Stage(canvas, scene);

        var archV = scene.GroundV(archU) + 0.02;
        if (scene.IsLandAt(archU, 0.08) && !scene.IsLakeAt(archU, 0.08))
        {
            stage.PlaceFixed(
                PropKind.Structure,
                new Footprint(archU, archV, 0.1, 0.03),
                (c, s) => Classical.Arch(c, s, archU, archV, stone),
                new ShadowCast(ShadowCast.DefaultAlpha, Deepest: 0.03));
        }

        var templeV = scene.GroundV(templeU) + 0.035;
        // The temple's footprint widens with the scale, plus a fixed 0.024 margin.
        stage.PlaceFixed(
            PropKind.Structure,
            new Footprint(templeU, templeV, 0.17 * scene.Scale + 0.024, 0.05),
            (c, s) => Classical.Temple(c, s, templeU, templeV, stone),
            new ShadowCast(0.24, Deepest: 0.05));

        for (var i = 0; i < 3; i++)
        {
            var u = random.Range(0.08, 0.92);
            var drumV = scene.GroundV(u) + random.Range(0.08, 0.2);
            // Three fallen drums anywhere across 0.08–0.92, each sized by the floor's perspective
            // scale at its v. The footprint half-width is 2.1 radii divided by the aspect.
            var drumRadius = random.Range(0.025, 0.035) * stage.Floor.Scale(drumV);
            stage.Place(
                PropKind.Standing,
                new Footprint(u, drumV, drumRadius * 1.1 / aspect + drumRadius / aspect, drumRadius),
                (c, s) => ColumnDrum.Fallen(c, s, u, drumV, drumRadius, stone, grass),
                ColumnDrum.CastShadow);
        }

        for (var i = 0; i < 9; i++)
        {
            // Nine loose blocks spread across nearly the full width, each scaled by perspective
            // and darkened by up to 20%.
            var u = random.Range(0.02, 0.98);
            var blockV = scene.GroundV(u) + random.Range(0.03, 0.22);
            var blockSize = random.Range(0.012, 0.03) * stage.Floor.Scale(blockV);
            var blockStone = stone.Darken(random.Range(0.0, 0.2));
            stage.Place(
                PropKind.Standing,
                Footprint.Round(u, blockV, blockSize / aspect, aspect),
                (c, s) => Classical.StoneBlock(c, s, u, blockV, blockSize, blockStone),
                Classical.BlockShadow);
        }

        stage.Paint();
    }

    /// <summary>The theme's registry profile.</summary>
    public static ThemeProfile Profile { get; } =
        new ThemeProfile(
            UniverseTheme.AncientRuins,
            () => new RuinsFeature(),
            new ThemeHues(0.55, 0.11, 0.1, 0.25, 0.08, 0.18))
        {
            LayoutTitles = ["Ancient Ruins", "A Stepped Pyramid", "The Stone Colossus", "The Old Aqueduct"],
            LayoutSubjects = [Subject.Temple, Subject.Pyramid, Subject.Statue, Subject.Arches],
            SeedTitle = (variant, seed) => variant == 2
                ? MonumentFor(seed) switch
                {
                    Monument.Obelisks => "The Field of Obelisks",
                    Monument.Legs => "The Broken Giant",
                    Monument.RingGate => "The Ring Gate",
                    _ => "The Stone Colossus",
                }
                : null,
            Terrains = [(Terrain.Mesas, 3), (Terrain.Plains, 2), (Terrain.Coast, 2), (Terrain.Mountains, 1)],
            LayoutTerrains = [null, null, null,
                [(Terrain.Plains, 2), (Terrain.Coast, 2), (Terrain.Mountains, 1)]],
            HasSeasons = true,
            HasLakes = true,
            LakeAvoidsLandmark = true,
            SnowyPeaks = true,
        };
}
