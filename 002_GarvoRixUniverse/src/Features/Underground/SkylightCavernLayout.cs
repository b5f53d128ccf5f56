/*
 * Paints the skylight cavern from back to front. The ceiling comes first, then the sky opening and
 * its light cone, then the floor stalagmites and crystals on one stage. Next come the waterfall,
 * its pool and the splash, and last the moss on a second stage that reserves the pool. The
 * opening's centre and rim width place the waterfall, and the waterfall's landing point and pool
 * size place the moss, so these values carry through in that order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Underground;

/// <summary>
/// The skylight cavern. An opening in the ceiling shows the sky, by night or by day,
/// and sheds a cone of light. Stalagmites and crystals stand on the floor. A waterfall
/// drops into a pool ringed with moss.
/// </summary>
internal static class SkylightCavernLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var random = scene.Random;
        var rock = palette.Stone.Darken(0.55);
        UndergroundScenery.Ceiling(canvas, scene, rock);

        var center = scene.FocusU;
        var rimU = random.Range(0.08, 0.13);

        // the shaft: an uneven oval of open sky, brightening toward its top, with a glow around it
        var sky = scene.IsNight ? Swatches.Underground.NightSkylight : Swatches.Underground.DaySkylight;
        var shaft = new Vec[24];
        for (var i = 0; i < shaft.Length; i++)
        {
            var angle = System.Math.Tau * i / shaft.Length;
            // Each of the 24 rim points sits on an ellipse rimU wide and 0.045 tall around v =
            // 0.07. Its radius is scaled by 0.35 times the noise's offset from 0.5.
            var radius = 1 + (scene.Noise.Sample(i * 0.9, 3.3) - 0.5) * 0.35;
            shaft[i] = new Vec(center + System.Math.Cos(angle) * rimU * radius,
                0.07 + System.Math.Sin(angle) * 0.045 * radius);
        }

        // Only the upper half whitens: the blend is zero at v = 0.07 and reaches its 0.4 cap at v
        // = 0.02.
        canvas.FillPolygon(shaft, (_, v) => sky.Lerp(Rgb.White, System.Math.Clamp((0.07 - v) * 8, 0, 0.4)));
        canvas.AddGlow(new Vec(center, 0.07), 0.2, sky, 0.5);

        // the light it sheds
        var coneBottomV = scene.HorizonV + 0.25;
        // The cone widens from 0.8 to 1.6 rim widths, reaching 0.25 below the horizon, and is
        // drawn faintly at 0.13.
        canvas.FillPolygon(new Vec[]
        {
            new(center - rimU * 0.8, 0.07), new(center + rimU * 0.8, 0.07),
            new(center + rimU * 1.6, coneBottomV), new(center - rimU * 1.6, coneBottomV),
        }, sky.Lighten(0.4), 0.13);
        var near = new Stage(canvas, scene);

        // the cavern itself: stalagmites, and crystal clusters off to the sides
        for (var i = 0; i < 6; i++)
        {
            var u = random.Range(0.03, 0.97);
            UndergroundScenery.PlaceStalagmite(near, u, scene.GroundV(u) + random.Range(0.0, 0.06),
                random.Range(0.012, 0.025), random.Range(0.06, 0.16), rock.Lighten(0.08), false);
        }

        for (var i = 0; i < 2; i++)
        {
            var u = random.Chance(0.5) ? random.Range(0.05, 0.25) : random.Range(0.75, 0.95);
            UndergroundScenery.PlaceCluster(near, u, scene.GroundV(u) + random.Range(0.05, 0.15),
                palette.Accent, random.Range(0.6, 0.9), false);
        }

        near.Paint();

        // the waterfall and the pool it lands in
        var fallU = center + rimU * random.Range(-0.4, 0.4);
        var poolV = random.Range(0.83, 0.88);
        var fallHalf = random.Range(0.035, 0.05);
        // side points the way the fall lies from the centre, and is 1 when the fall is exactly on
        // the centre. The landing spot moves a further 0.9 of the fall's half-width that way.
        var side = fallU < center ? -1 : 1;
        Waterfall.Fall(canvas, scene, fallU, 0.095, poolV, fallHalf, sky, side);
        var landU = fallU + side * fallHalf * 0.9 / canvas.Aspect;
        var poolHalf = random.Range(0.16, 0.22);
        Pools.CavePool(canvas, scene, landU, poolV, poolHalf);
        // Splash is given its own seed, drawn from the scene's source.
        Waterfall.Splash(canvas, scene, landU, poolV - 0.005, fallHalf, random.Next(int.MaxValue));

        // moss bushes and tufts around the pool's edge, kept off the water
        var poolStage = new Stage(canvas, scene);
        // The reserved area is a flattened ellipse around the landing spot, 0.18 as tall as it is
        // wide. With poolHalf 0.2 it reaches 0.036 above and below poolV.
        poolStage.ReserveArea(PropKind.Water, (pu, pv) => Math.Pow((pu - landU) / poolHalf, 2) + Math.Pow((pv - poolV) / (poolHalf * 0.18), 2) < 1);
        var moss = Swatches.Underground.Moss.Lerp(palette.Stone, 0.25);
        for (var i = 0; i < 8; i++)
        {
            // Moss spreads within 0.3 either side of the fall and from 0.02 above to 0.07 below
            // the pool line. The locals are declared per iteration, so each lambda keeps its own
            // values.
            var u = fallU + random.Range(-1, 1) * 0.3;
            var v = poolV + random.Range(-0.02, 0.07);
            var bushSize = random.Range(0.012, 0.022);
            var tuftU = u + random.Range(-0.03, 0.03);
            var tuftHeight = random.Range(0.025, 0.04);
            poolStage.Place(PropKind.Standing, Footprint.Round(u, v, bushSize / canvas.Aspect, canvas.Aspect),
                (c, s) => Flora.Bush(c, s, u, v, bushSize, moss));
            poolStage.Place(PropKind.Cover, Footprint.Point(tuftU, v + 0.01),
                (c, s) => GroundPlants.GrassTuft(c, s, tuftU, v + 0.01, tuftHeight, moss.Lighten(0.1)));
        }

        poolStage.Paint();
    }
}
