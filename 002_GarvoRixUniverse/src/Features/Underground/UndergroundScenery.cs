/*
 * Paints cave pieces. The stalagmite and crystal placers build a small round ground footprint and
 * give the Stage a deferred painter, while the ceiling and its stalactites paint straight onto the
 * canvas. Ceiling fills a jagged band along the top edge and then hangs stalactites whose roots
 * follow the same noise line, so both read CeilingV. InPool is a point test and draws nothing.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// Cave scenery also used by the crowded grotto: the stalagmite and crystal singles, the ceiling with
/// its stalactites, and the pool.
/// </summary>
internal static class UndergroundScenery
{
    /// <summary>
    /// `fixedSpot` places the stalagmite instead of seating it, so the spot is never lost to the
    /// ground fitting.
    /// </summary>
    public static void PlaceStalagmite(Stage stage, double u, double baseV, double half, double height, Rgb rock, bool fixedSpot = false)
    {
        // Both branches share this footprint; only the placement call differs.
        var footprint = Footprint.Round(u, baseV, half, stage.Aspect);
        if (fixedSpot)
            stage.PlaceFixed(PropKind.Standing, footprint, (canvas, scene) => Rocks.Stalagmite(canvas, scene, u, baseV, half, height, rock));
        else
            stage.Place(PropKind.Standing, footprint, (canvas, scene) => Rocks.Stalagmite(canvas, scene, u, baseV, half, height, rock));
    }

    /// <summary>
    /// Returns whether the cluster went down: the fixed path always reports true, while the seated
    /// path passes on the stage's own answer.
    /// </summary>
    public static bool PlaceCluster(Stage stage, double u, double baseV, Rgb crystal, double scale, bool fixedSpot = false)
    {
        // The ground weld is the foot (0.025 half); the landmark's spread is glow, which casts no wall
        // shadow — so a cold cast reaching a full 0.08 half walled the cluster to nothing.
        var footprint = Footprint.Round(u, baseV, 0.025 * scale, stage.Aspect);
        if (fixedSpot)
            stage.PlaceFixed(PropKind.Standing, footprint, (canvas, scene) => Crystals.Cluster(canvas, scene, u, baseV, crystal, scale));
        else
            return stage.Place(PropKind.Standing, footprint, (canvas, scene) => Crystals.Cluster(canvas, scene, u, baseV, crystal, scale));

        return true;
    }

    /// <summary>
    /// Strict ellipse test with horizontal radius poolHalf and vertical radius only 0.18 of it, so
    /// with poolHalf 0.1 a point 0.018 straight above or below the centre is already on the edge
    /// and counts as outside.
    /// </summary>
    public static bool InPool(double u, double v, double poolU, double poolV, double poolHalf) =>
        Math.Pow((u - poolU) / poolHalf, 2) + Math.Pow((v - poolV) / (poolHalf * 0.18), 2) < 1;

    public static void Ceiling(Canvas canvas, UniverseScene scene, Rgb rock)
    {
        var outline = CeilingOutline(scene);
        canvas.FillPolygon(outline, (pu, pv) =>
        {
            var blotch = (scene.Noise.Fbm(pu * canvas.Aspect * 30, pv * 30, 4) - 0.5) * 0.6;
            // The shade offset grows by 0.3 for every 0.1 down the canvas, so with no blotch a
            // pixel at pv 0.06 gets -0.12 and one at pv 0.14 gets +0.12.
            return scene.Shade(rock, blotch + (pv - 0.1) * 3);
        });

        // Stalactites go on after the fill so they overlap the ceiling band.
        Stalactites(canvas, scene, rock);
    }

    private static List<Vec> CeilingOutline(UniverseScene scene)
    {
        // Closed polygon: top-left corner, 41 samples of the ceiling line from u 0 to 1, then
        // top-right, so the fill covers everything above the line.
        var outline = new List<Vec> { new(0, 0) };
        for (var i = 0; i <= 40; i++)
        {
            var u = i / 40.0;
            outline.Add(new Vec(u, CeilingV(scene, u)));
        }

        outline.Add(new Vec(1, 0));
        return outline;
    }

    private static double CeilingV(UniverseScene scene, double u) =>
        0.06 + scene.Noise.Fbm1D(u * 4 + 30, 3) * 0.08;

    private static void Stalactites(Canvas canvas, UniverseScene scene, Rgb rock)
    {
        var random = scene.Random;
        for (var i = 0; i < 26; i++)
        {
            // Each of the 26 stalactites is jittered only within the middle 80% of its own 1/26
            // slot, so neighbours never swap order.
            var u = (i + random.Range(0.1, 0.9)) / 26;
            // The root starts 0.01 above the ceiling line so the triangle's top edge is buried in
            // the fill.
            var top = CeilingV(scene, u) - 0.01;
            // Every third one (i 0, 3, 6, …) may reach 0.30; the rest stop at 0.16.
            var length = random.Range(0.05, i % 3 == 0 ? 0.30 : 0.16);
            var half = length * random.Range(0.1, 0.16) / canvas.Aspect;
            PaintStalactite(canvas, scene, rock, u, top, half, length);
        }
    }

    private static void PaintStalactite(Canvas canvas, UniverseScene scene, Rgb rock, double u, double top, double half, double length)
    {
        var random = scene.Random;
        canvas.FillPolygon(
            new[] { new Vec(u - half, top), new Vec(u + half, top), new Vec(u + half * 0.1, top + length) },
            (pu, pv) =>
            {
                // along runs from 0 at the root to 1 at the tip; the rounding term drops out once
                // width reaches 0, the sine adds growth rings, and the -0.45·along ramp darkens
                // toward the tip, e.g. at along 0.5 the fixed part is 0.12 - 0.225 = -0.105.
                var along = (pv - top) / length;
                var width = half * (1 - along);
                var ring = Math.Sin((pv - top) * 160) * 0.04;
                var grain = (scene.Noise.Fbm(pu * canvas.Aspect * 50, pv * 50, 2) - 0.5) * 0.20;
                return scene.Shade(rock, (width > 0 ? scene.Round(pu, u, width) * 0.55 : 0) + ring + grain + 0.12 - along * 0.45);
            });

        // A quarter of tips get a faint droplet of white tinted 40% toward the accent colour.
        if (random.Chance(0.25))
            canvas.FillCircle(new Vec(u + half * 0.1, top + length), 0.003, Rgb.White.Lerp(scene.Palette.Accent, 0.4), alpha: 0.6);

        // About one in eight gets a glowworm glow at the root or up to 0.03 above it, inside the
        // ceiling band.
        if (random.Chance(0.12))
        {
            var jitter = random.Range(-0.02, 0.02);
            var drip = new Vec(u + jitter, top - random.Range(0, 0.03));
            canvas.AddGlow(drip, 0.012, Swatches.Underground.Glowworm, 0.4);
        }
    }
}
