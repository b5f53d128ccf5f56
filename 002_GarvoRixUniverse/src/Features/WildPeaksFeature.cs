/*
 * Paints one of four mountain scenes onto the canvas, chosen by the layout variant. Each painter
 * first draws its backdrop straight onto the canvas: water, cloud, road, frost wash. It then
 * builds a Stage, registers the areas it must keep (water, road), queues trees, rocks, fences,
 * cottages and grass on it, and finally calls Stage.Paint to draw them. Every position, size and
 * count comes from the scene's shared random source in a fixed order, so changing the order or
 * number of draws changes every later choice for the same seed. SnowColour, Pine, NearGrass and
 * FjordBank are shared by the painters.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features
{
    // Four poses of one mountain scene, picked by the layout variant:
    //
    //   Mirror Lake - a peak over a still lake with a conifer shore
    //   Summit      - the peak above a sea of cloud, a rocky ledge with a cairn
    //   Fjord Road  - a long water running away under the hillside, a road
    //                 across the near ground, cottages beside the water
    //   Frozen Grove - a frosted birch wood with a fence, the mountain beyond
    public sealed class WildPeaksFeature : IUniverseFeature
    {
        /// <summary>
        /// Registers the theme with a factory for this feature. The titles and subjects are listed
        /// in the same order as the variants Paint switches on: 0 Mirror Lake, 1 Summit, 2 Fjord
        /// Road, 3 Frozen Grove.
        /// </summary>
        public static ThemeProfile Profile { get; } = new ThemeProfile(
            UniverseTheme.WildPeaks,
            static () => new WildPeaksFeature(),
            new ThemeHues(0.58, 0.30, 0.60, 0.34, 0.55, 0.10))
        {
            LayoutTitles = [ "The Mirror Lake", "The Summit above the Clouds", "The Fjord Road", "The Frozen Grove" ],
            LayoutSubjects = [ Subject.Lake, Subject.Peak, Subject.Fjord, Subject.Woods ],
            Ground = Ground.Grass,

            Terrains = [ (Terrain.Mountains, 3), (Terrain.Valley, 2) ],
            Ridges = [ (RidgeStyle.Classic, 3), (RidgeStyle.Alpine, 2), (RidgeStyle.LonePeak, 1) ],
            LayoutRidges =
            [
                [ (RidgeStyle.Classic, 3), (RidgeStyle.Alpine, 2), (RidgeStyle.LonePeak, 2) ],
                [ (RidgeStyle.Classic, 2), (RidgeStyle.Alpine, 1) ],
                [ (RidgeStyle.Classic, 3), (RidgeStyle.Alpine, 2) ],
            ],

            SnowyPeaks = true,
            HasSeasons = true,
            Scatter = GroundScatter.Grass,
            Foreground = ForegroundKind.None,
        };

        /// <summary>
        /// Dispatches on the variant only; each scene painter reads everything else it needs from
        /// the scene.
        /// </summary>
        public void Paint(Canvas canvas, UniverseScene scene)
        {
            switch (scene.Layout.Variant)
            {
                case 1: Summit(canvas, scene); break;
                case 2: Fjord(canvas, scene); break;
                case 3: FrozenGrove(canvas, scene); break;
                // Any variant other than 1, 2 or 3, including 0, paints the Mirror Lake.
                default: MirrorLake(canvas, scene); break;
            }
        }

        // Snow tinted by the horizon sky, drawn toward the upper sky at dusk and
        // more strongly at night.
        private static Rgb SnowColour(UniverseScene scene)
        {
            // Weight pulling the snow toward the upper sky: 0 by day, 0.2 at dusk, 0.7 at night.
            double frost = scene.Recipe.Time switch { TimeOfDay.Dusk => 0.2, TimeOfDay.Night => 0.7, _ => 0.0 };
            // White mixed a quarter of the way toward the horizon sky, then shaded by 0.2. This is
            // the snow as it looks with no frost pull.
            Rgb cold = scene.Shade(Rgb.White.Lerp(scene.Palette.SkyHorizon, 0.25), 0.2);
            return cold.Lerp(scene.Palette.SkyTop.Lighten(0.2), frost);
        }

        // Darkened foliage for the conifers, tinted by depth.
        private static Rgb Pine(UniverseScene scene, double depth) =>
            Tint.Field(scene, scene.Palette.Foliage.Darken(0.35), depth);

        // ---- Mirror Lake -------------------------------------------------------
        // A still lake running off to both edges under the peak, a scrubby
        // conifer fringe along its far shore, boulders on the near bank and
        // taller spruce standing at one side or both.
        private static void MirrorLake(Canvas canvas, UniverseScene scene)
        {
            IRandomSource random = scene.Random;
            double aspect = canvas.Aspect;
            UniversePalette palette = scene.Palette;

            // v grows downward, so the lake's top line sits just below the horizon, by 0.014 to
            // 0.022.
            double waterV = scene.HorizonV + random.Range(0.014, 0.022);
            double nearV = random.Range(0.86, 0.90);
            int seed = random.Next(1000);
            // The near bank's line, drooping upward toward the sides. At u = 0.5 the cubed term is
            // 0, so the shore is at nearV. At u = 0 or 1 it is 1, so the shore rises by 0.1; for
            // example, nearV 0.88 gives 0.78 at the edges. Noise adds up to about ±0.015, and the
            // seed shifts the noise so each picture gets its own bank.
            double Shore(double u) =>
                nearV - Math.Pow(Math.Abs(u - 0.5) * 2.0, 3.0) * 0.1
                + (scene.Noise.Fbm1D(u * 9.0 + seed) - 0.5) * 0.03;
            var scrub = Pine(scene, 0.35);

            // A ragged strip of scrub directly above the water line. Its top edge rises 0.004 plus
            // up to 0.010 of noise above waterV. Pixels outside the strip return null and keep
            // what is already on the canvas.
            canvas.Shade((u, v, _) =>
            {
                double top = waterV - 0.004 - scene.Noise.Fbm1D(u * 30.0 + seed) * 0.010;
                return v >= top && v < waterV
                    ? scene.Shade(scrub, (scene.Noise.Fbm(u * aspect * 120.0, v * 200.0) - 0.5) * 0.5)
                    : null;
            });

            // A sparse little fringe of taller spruce on top of the scrub.
            int conifers = 18 + random.Next(14);
            // These spruce are drawn straight onto the canvas before the water, not through the
            // stage. Their bases stand on the scrub strip, 0.002 above the water line.
            for (int i = 0; i < conifers; i++)
            {
                double u = random.NextDouble();
                NorthernTrees.Conifer(canvas, scene, u, waterV - 0.002,
                    random.Range(0.014, 0.030), Pine(scene, 0.3));
            }

            // Water fills from waterV down to the Shore curve, which the predicate enforces per
            // pixel.
            Pools.StillWater(canvas, scene, waterV, (u, v) => v < Shore(u));
            // Mist is laid just under the far shore, after the water, so it softens the join
            // between trees and lake.
            Ambience.Mist(canvas, scene, waterV + 0.006, 0.35);

            var stage = new Stage(canvas, scene);
            // Registers the lake with the stage as a Water area, extended 0.004 past the shore so
            // the band reaches just below the drawn edge.
            stage.ReserveArea(PropKind.Water, (u, v) => v >= waterV && v < Shore(u) + 0.004);

            // Glacial stones strewn along the near bank.
            var stone = palette.Stone.Lerp(Swatches.MidGrey, 0.3);
            // At least three stones. The extra count comes from the shared random source, and so
            // does every draw below.
            int stones = 3 + random.Next(4);
            for (int i = 0; i < stones; i++)
            {
                double u = random.Range(0.03, 0.97);
                // Each stone sits 0.006 below the shore at its own u, so it rests on the bank
                // however the shore curves.
                double v = Shore(u) + 0.006;
                // Floor.Scale(v) grows the stone's size with its nearness to the viewer.
                double size = random.Range(0.04, 0.07) * stage.Floor.Scale(v);
                stage.PlaceFixed(PropKind.Standing,
                    Footprint.Round(u, v, size * 0.6 / aspect, aspect),
                    (canvas, scene) => Rocks.Boulder(canvas, scene, u, v, size, stone, true));
            }

            // Taller spruce on the near bank, at one side or both.
            int parted = random.Next(3); // 0 left only, 1 right only, 2 both
            foreach (double side in new[] { -1.0, 1.0 })
            {
                // parted 1 skips the left pass and parted 0 skips the right; parted 2 keeps both.
                if ((side < 0 && parted == 1) || (side > 0 && parted == 0)) continue;
                int count = 2 + random.Next(3);
                for (int i = 0; i < count; i++)
                {
                    // The ranges run past the frame edges, so some trunks stand partly out of
                    // view.
                    double u = side < 0
                        ? random.Range(-0.04, 0.16)
                        : random.Range(0.84, 1.04);
                    // u is clamped before calling Shore because it may lie outside 0..1. Trees
                    // start 0.015 below the shore and may stand up to 1.02, below the bottom edge.
                    double v = random.Range(Shore(Math.Clamp(u, 0.0, 1.0)) + 0.015, 1.02);
                    // The 1.6 factor makes these bank spruce tower over the far fringe, which uses
                    // heights of only 0.014 to 0.030.
                    double height = random.Range(0.30, 0.42) * stage.Floor.Scale(v) * 1.6;
                    var needles = Pine(scene, 1.0);
                    stage.Place(PropKind.Standing,
                        Footprint.Round(u, v, height * 0.08 / aspect, aspect),
                        (canvas, scene) => NorthernTrees.Conifer(canvas, scene, u, v, height, needles));
                }
            }

            // Grass is queued last so it joins the other stage props before the single Paint call.
            NearGrass(stage, Shore, 40);
            // Draws everything queued on the stage; nothing placed after this call would appear.
            stage.Paint();
        }

        // Grass tufts along the bottom edge, below the line fromV gives.
        private static void NearGrass(Stage stage, Func<double, double> fromV, int count)
        {
            // The grass shares the scene's random source, so calling this helper consumes draws
            // that later props would otherwise get.
            UniverseScene scene = stage.Scene;
            IRandomSource random = scene.Random;
            var grass = Tint.Field(scene, scene.Palette.Foliage, 1.0);

            for (int i = 0; i < count; i++)
            {
                double u = random.Range(-0.02, 1.02);
                // The tuft's top limit is 0.01 below the given line, but never above 0.85. u is
                // clamped because it ranges slightly past the edges.
                double v = random.Range(Math.Max(fromV(Math.Clamp(u, 0, 1)) + 0.01, 0.85), 1.03);
                // Tufts grow with depth down the frame: 0.015 at v = 0.85, 0.035 at v = 0.95 and
                // 0.051 at v = 1.03.
                double size = 0.015 + (v - 0.85) * 0.20;
                stage.Place(PropKind.Cover, Footprint.Point(u, v),
                    (canvas, scene) => GroundPlants.GrassTuft(canvas, scene, u, v, size, grass));
            }
        }

        // ---- Summit ------------------------------------------------------------
        // The peak standing out of a sea of cloud, a rocky ledge coming in from
        // one side with a cairn on it, and a few gulls in the sky.
        private static void Summit(Canvas canvas, UniverseScene scene)
        {
            IRandomSource random = scene.Random;
            double aspect = canvas.Aspect;
            UniversePalette palette = scene.Palette;

            // The cloud sea sits above the horizon and the peak's foot reaches
            // down into it.
            double seaV = scene.HorizonV - random.Range(0.06, 0.09);

            // The peak stays near the focus column, kept away from the edges.
            double u = Math.Clamp(scene.FocusU, 0.35, 0.65);
            // The peak's foot is placed 0.12 below the cloud line, so the cloud sea hides its
            // base.
            double footV = seaV + 0.12;
            double summitV = random.Range(0.09, 0.15);
            // The half-width is scaled by the scene scale but never by less than 0.9 of it.
            double halfWidth = random.Range(0.30, 0.40) * Math.Max(0.9, scene.Scale);
            var rock = palette.Stone.Darken(0.25);
            Peaks.Great(canvas, scene, u, footV, footV - summitV, halfWidth, rock, SnowColour(scene));

            // Mist is laid just above the cloud line before the cloud sea itself, so the cloud sea
            // covers its lower part.
            Ambience.Mist(canvas, scene, seaV - 0.025, 0.5);
            Ambience.CloudSea(canvas, scene, seaV);

            // Below the cloud line, billowed cloud thickening toward the bottom
            // of the frame.
            Rgb cloud = Ambience.CloudColour(scene);
            // Below seaV + 0.05, t ramps from 0 to 1 over the next 0.3 of height. The noise
            // frequency falls from 6 to 2.5 as t rises, so the billows grow larger toward the
            // bottom. Two samples 0.006 apart vertically are differenced and multiplied by 40 to
            // give a clamped relief edge that lights or shades each billow. The result is blended
            // over the existing pixel by up to 85 percent. For example, at seaV + 0.20, t = 0.5,
            // the frequency is 4.25 and the blend is 0.425.
            canvas.Shade((pu, pv, current) =>
            {
                if (pv < seaV + 0.05) return null;
                double t = Math.Clamp((pv - seaV - 0.05) / 0.3, 0.0, 1.0);
                double freq = 6.0 - t * 3.5;
                double a = scene.Noise.Fbm(pu * aspect * freq + 40, pv * freq * 1.6, 3);
                double b = scene.Noise.Fbm(pu * aspect * freq + 40, (pv - 0.006) * freq * 1.6, 3);
                double edge = Math.Clamp((a - b) * 40.0, -1.0, 1.0);
                var billowed = scene.Shade(cloud, edge * 0.7 + (a - 0.5) * 0.6);
                return current.Lerp(billowed, 0.85 * t);
            });

            // The rocky ledge, left or right: highest at the frame's edge and
            // falling out of the bottom of the frame toward the middle.
            double side = random.Chance(0.5) ? -1.0 : 1.0;
            // The ledge starts just outside the frame on its side so that no gap shows at the
            // edge.
            double edgeU = side < 0 ? -0.02 : 1.02;
            double innerU = side < 0
                ? random.Range(0.36, 0.46)
                : 1.0 - random.Range(0.36, 0.46);
            // The ledge's height at the frame edge.
            double ledgeV = random.Range(0.76, 0.82);
            int seed = random.Next(1000);
            // Along the ledge, t runs from 0 at the outer edge to 1 at innerU. Because t is cubed,
            // the top stays near ledgeV for most of the way and then drops to 1.04, below the
            // frame. For example, with ledgeV 0.80 and t = 0.5, the top lies at 0.80 + 0.125 ×
            // 0.24 = 0.83. Noise adds up to about ±0.0125.
            double PathV(double pu)
            {
                double t = Math.Clamp((pu - edgeU) / (innerU - edgeU), 0.0, 1.0);
                return ledgeV + t * t * t * (1.04 - ledgeV)
                    + (scene.Noise.Fbm1D(pu * 25.0 + seed) - 0.5) * 0.025;
            }
            var sunSide = palette.Stone.Darken(0.35);
            var cap = SnowColour(scene);
            // The polygon starts and ends at v = 1.05, below the frame, so the ledge is a closed
            // shape whose bottom is never seen. In between, 31 samples trace its top edge.
            var band = new List<Vec> { new(edgeU, 1.05) };
            for (int i = 0; i <= 30; i++)
            {
                double pu = edgeU + (innerU - edgeU) * i / 30.0;
                band.Add(new Vec(pu, PathV(pu)));
            }
            band.Add(new Vec(innerU, 1.05));
            canvas.FillPolygon(band, (pu, pv) =>
            {
                // grain is a coordinate across diagonal strata whose slant flips with the side the
                // ledge comes from. Each whole stratum gets one hashed brightness fleck. The first
                // 5 percent of every stratum is darkened by 0.4 as a crack line, and rock darkens
                // with its depth below the top edge.
                double grain = pu * aspect * 14 + pv * 18 * side
                    + (scene.Noise.Fbm(pu * aspect * 6, pv * 6, 2) - 0.5) * 3;
                double fleck = (Texture.Hash((int)Math.Floor(grain), 7) - 0.5) * 0.6;
                double crack = grain - Math.Floor(grain) < 0.05 ? -0.4 : 0.0;
                double face = pv - PathV(pu);
                double shade = fleck + crack - face * 2 + 0.1;
                // A summit is lit from above, so the upper edge of the path itself is
                // what catches the snow - not just the massif's own top line.
                return scene.Noise.Fbm(pu * aspect * 14 + seed, pv * 14, 3) > 0.58 - (face < 0.012 ? 0.15 : 0.0)
                    ? scene.Shade(cap, shade * 0.5)
                    : scene.Shade(sunSide, shade);
            });

            // A cairn partway along the ledge.
            double spawnU = edgeU + (innerU - edgeU) * random.Range(0.35, 0.55);
            Monuments.Cairn(canvas, scene, spawnU, PathV(spawnU) + 0.006,
                random.Range(0.13, 0.18), palette.Stone.Lerp(Swatches.WildPeaks.SummitStone, 0.4));

            // A long way above and away, so the eye has somewhere to go past the
            // cairn: a few gulls on the far side of the peak.
            Rgb gull = palette.SkyTop.Darken(0.6);
            int birds = 2 + random.Next(4);
            // The flock is centred 0.20 to 0.30 across from the peak, on whichever side of the
            // frame centre the peak is not.
            double centreU = u + (u < 0.5 ? 1 : -1) * random.Range(0.20, 0.30);
            // The flock's vertical position, 0.16 to 0.30 down from the top of the frame.
            double flockV = random.Range(0.16, 0.30);
            for (int i = 0; i < birds; i++)
            {
                var at = new Vec(
                    centreU + random.Range(-0.06, 0.06),
                    flockV + random.Range(-0.04, 0.04));
                double span = random.Range(0.006, 0.010);
                double dip = span * random.Range(0.3, 0.6);
                // Each gull is two thin strokes meeting at a point, with wingtips raised by dip.
                // Dividing the span by aspect keeps its on-screen width the same on any frame
                // shape.
                canvas.DrawLine(new Vec(at.U - span / aspect, at.V - dip), at, 0.0018, gull);
                canvas.DrawLine(at, new Vec(at.U + span / aspect, at.V - dip), 0.0018, gull);
            }
        }

        // ---- Fjord Road --------------------------------------------------------
        // A long quiet water running away under the hillside, an earth rim along
        // its edge, a road across the near ground with a fence along its far
        // side, cottages beside the water, and trees and boulders scattered over
        // the ground.
        private static void Fjord(Canvas canvas, UniverseScene scene)
        {
            IRandomSource random = scene.Random;
            double aspect = canvas.Aspect;
            UniversePalette palette = scene.Palette;

            // The water starts above the horizon, so the fjord runs back into the hills.
            double waterV = scene.HorizonV - random.Range(0.03, 0.05);
            double centre = 0.5 + random.Range(-0.08, 0.08);
            double farHalf = random.Range(0.14, 0.22);
            double nearV = scene.HorizonV + random.Range(0.14, 0.19);
            double bend = random.Range(0.0, Math.PI * 2);
            // The water's centre line sways ±0.04 around centre over its length; bend sets the
            // phase of the sway.
            double PathU(double v) => centre + Math.Sin((v - waterV) / (nearV - waterV) * 2.2 + bend) * 0.04;
            // The water's half width at depth v, with t from 0 at waterV to 1 at nearV. The half
            // width begins at 0.12 × farHalf and widens. The square-root term pinches it to zero
            // at t = 1, so the water closes off at nearV. At t = 0.5 the half width is about
            // farHalf: 1.07 × 0.935. Noise adds up to about ±0.0075.
            double HalfU(double v)
            {
                double t = Math.Clamp((v - waterV) / (nearV - waterV), 0.0, 1.0);
                return farHalf * (0.12 + 1.9 * t) * Math.Sqrt(Math.Max(0.0, 1.0 - Math.Pow(t, 3.0)))
                    + (scene.Noise.Fbm1D(v * 80 + bend, 2) - 0.5) * 0.015;
            }
            // This single predicate drives the water fill, the bank rim, the stage reservation and
            // the cottage checks.
            bool Water(double u, double v) =>
                v >= waterV && v < nearV && Math.Abs(u - PathU(v)) < HalfU(v);

            Pools.StillWater(canvas, scene, waterV, Water);
            FjordBank(canvas, scene, waterV, nearV, Water);
            Ambience.Mist(canvas, scene, waterV + 0.004, 0.25);

            // The road: a band across the frame, widening with perspective, its
            // centre line tilted and winding with a sine. Asphalt with white
            // dashes down the middle and darker edges.
            var floor = new PerspectiveFloor(scene);
            // Capped at 0.94 so the road stays inside the frame when the water runs far down.
            double roadV = Math.Min(0.94, nearV + random.Range(0.10, 0.16));
            double tilt = random.Range(-0.06, 0.06);
            double amp = random.Range(0.015, 0.030);
            double freq = random.Range(4.0, 7.0), phase = random.Range(0, Math.PI * 2);
            // Takes a horizontal position and returns the road's centre height there. roadV sets
            // its mean, tilt its slope across the frame and the sine its winding.
            double RoadV(double u) => roadV + (u - 0.5) * tilt + Math.Sin(u * freq + phase) * amp;
            // Takes a height and returns the road's half width there: 0.003 at floor scale 0,
            // growing to 0.025 at scale 1.
            double HalfV(double v) => 0.003 + 0.022 * floor.Scale(v);
            var polygon = new List<Vec>();
            // The upper edge is traced left to right and the lower edge right to left, from -0.05
            // to 1.05. This closes a band that runs past both side edges.
            for (int i = 0; i <= 40; i++) { double u = -0.05 + 1.1 * i / 40.0; polygon.Add(new Vec(u, RoadV(u) - HalfV(RoadV(u)))); }
            for (int i = 40; i >= 0; i--) { double u = -0.05 + 1.1 * i / 40.0; polygon.Add(new Vec(u, RoadV(u) + HalfV(RoadV(u)))); }

            var asphalt = Tint.Field(scene, Swatches.WildPeaks.Road, 1.0);
            var paint = Tint.Field(scene, Swatches.Bone, 1.0);
            canvas.FillPolygon(polygon, (pu, pv) =>
            {
                // t is the pixel's position across the road, running from -1 at one edge to 1 at
                // the other.
                double centreV = RoadV(pu), half = HalfV(centreV), t = (pv - centreV) / half;
                // A centre stripe 7 percent of the half width paints dashes wherever the sine
                // exceeds 0.2. Dividing by floor scale, floored at 0.3, lengthens the dashes
                // nearer the viewer.
                if (Math.Abs(t) < 0.07 && Math.Sin(pu * aspect * 90 / Math.Max(0.3, floor.Scale(centreV))) > 0.2)
                    return paint;
                double grain = (scene.Noise.Fbm(pu * aspect * 200, pv * 200) - 0.5) * 0.2;
                // The outer 15 percent on each side of the road is darkened by 0.15 to make the
                // edges.
                return scene.Shade(asphalt, grain - (Math.Abs(t) > 0.85 ? 0.15 : 0.0));
            });

            var stage = new Stage(canvas, scene);
            stage.ReserveArea(PropKind.Water, (u, v) => Water(u, v));
            // The road band is reserved with an extra 0.008 on each side.
            stage.ReserveArea(PropKind.Path, (u, v) => Math.Abs(v - RoadV(u)) < HalfV(RoadV(u)) + 0.008);

            // A stretch of fence just beyond the road's far edge.
            var wood = Tint.Field(scene, Swatches.WildPeaks.FjordWood, 1.0);
            double fenceFrom = random.Range(-0.05, 0.40);
            double fenceTo = fenceFrom + random.Range(0.35, 0.70);
            (Vec End, double Height)? fenceTip = null;
            // A post every 0.030 across, each standing 0.006 above the road's far edge.
            for (double fu = fenceFrom; fu <= fenceTo; fu += 0.030)
            {
                double foot = RoadV(fu) - HalfV(RoadV(fu)) - 0.006;
                double height = 0.070 * floor.Scale(foot);
                // previous is declared inside the loop, so each lambda captures that iteration's
                // earlier tip. Capturing fenceTip directly would make every stretch see the final
                // value. The first stretch gets null and a height of 0.
                var previous = fenceTip;
                var to = new Vec(fu, foot);
                stage.PlaceFixed(PropKind.Standing, Footprint.Point(fu, foot),
                    (canvas, scene) => Rural.FenceStretch(canvas, scene, previous?.End, previous?.Height ?? 0, to, height, wood));
                fenceTip = (to, height);
            }

            // Cottages on either side of the water, kept off it, inside the frame
            // and clear of what the stage already holds.
            var roof = Tint.Field(scene, Swatches.WildPeaks.RedRoof, 1.0);
            int houses = 2 + random.Next(3);
            // Up to 24 attempts are made to place the chosen number of houses; placed counts only the
            // houses actually placed.
            for (int tries = 0, placed = 0; tries < 24 && placed < houses; tries++)
            {
                double v = waterV + (nearV - waterV) * random.Range(0.30, 0.85);
                double side = random.Chance(0.5) ? -1.0 : 1.0;
                double size = random.Range(0.32, 0.42) * floor.Scale(v);
                double half = size * 1.05 / aspect;

                // The house centre is pushed out from the water's centre line past the half width.
                // It clears the water by the house's half width plus a gap of 0.02 to 0.06.
                double u = PathU(v) + side * (HalfU(v) + half + random.Range(0.02, 0.06));
                // The house is kept at or below the ground line at its column, with a 0.006
                // margin.
                double cv = Math.Max(v, scene.GroundV(Math.Clamp(u, 0, 1)) + 0.006);
                // The attempt is rejected if either wall or the centre touches water, if the house
                // is within 0.03 of a side, if it reaches more than 0.04 past nearV, or if the
                // stage reports the spot taken.
                if (Water(u - half, cv) || Water(u + half, cv) || Water(u, cv) || u <= 0.03 || u >= 0.97
                    || cv >= nearV + 0.04
                    || !stage.Fits(PropKind.Standing, Footprint.Round(u, cv, size * 0.9 / aspect, aspect))) continue;

                stage.PlaceFixed(PropKind.Standing,
                    Cottage.FootprintOf(u, cv, size, aspect),
                    (canvas, scene) => Cottage.Paint(canvas, scene, u, cv, size, roof));
                placed++;
            }

            // Conifers and boulders scattered over the ground, denser toward the front.
            var stone = palette.Stone.Lerp(Swatches.MidGrey, 0.3);
            for (int i = 0; i < 12; i++)
            {
                double u = random.Range(-0.03, 1.03);
                // The position is biased toward the ground line by raising the random draw to 1.8;
                // a draw of 0.5 lands about 0.29 of the way from the ground line to 1.02.
                double v = scene.GroundV(Math.Clamp(u, 0, 1)) + 0.01
                    + Math.Pow(random.NextDouble(), 1.8) * (1.02 - scene.GroundV(Math.Clamp(u, 0, 1)));
                double scale = floor.Scale(v);
                // Each of the 12 props is a conifer with chance 0.6, otherwise a boulder.
                if (random.Chance(0.6))
                {
                    double height = random.Range(0.35, 0.50) * scale;
                    // Nearer trees get a deeper tint, 1.4 times their floor scale, capped at 1.
                    var needles = Pine(scene, Math.Clamp(scale * 1.4, 0.0, 1.0));
                    stage.Place(PropKind.Standing,
                        Footprint.Round(u, v, height * 0.08 / aspect, aspect),
                        (canvas, scene) => NorthernTrees.Conifer(canvas, scene, u, v, height, needles));
                }
                else
                {
                    double size = random.Range(0.04, 0.07) * scale;
                    stage.Place(PropKind.Standing,
                        Footprint.Round(u, v, size * 0.6 / aspect, aspect),
                        (canvas, scene) => Rocks.Boulder(canvas, scene, u, v, size, stone, true));
                }
            }

            // Grass is scattered below the road's near edge, not below the water.
            NearGrass(stage, fromV: u => RoadV(u) + HalfV(RoadV(u)), 30);
            stage.Paint();
        }

        // An earth rim along the water's edge, wider nearer the viewer.
        private static void FjordBank(Canvas canvas, UniverseScene scene, double waterV, double nearV, Func<double, double, bool> water)
        {
            var floor = new PerspectiveFloor(scene);
            var earth = Tint.Field(scene, Swatches.WildPeaks.Earth, 1.0);
            canvas.Shade((u, v, _) =>
            {
                // Only pixels between the water's top and 0.03 past its near end, and outside the
                // water itself, can become bank.
                if (v < waterV || v > nearV + 0.03 || water(u, v)) return null;

                double p = floor.Scale(v);
                double noise = 0.6 + scene.Noise.Fbm(u * canvas.Aspect * 40 + 70, v * 40) * 0.8;
                // The probe distances grow with nearness and are varied by noise between 0.6 and
                // 1.4. The horizontal probe is divided by aspect so the rim looks the same width
                // across as down.
                double du = (0.003 + 0.010 * p) / canvas.Aspect * noise;
                double dv = (0.002 + 0.008 * p) * noise;
                // A pixel within 40 percent of a probe from the water is the inner edge and is
                // darkened by 0.25. Within the full probe it is plain earth; beyond that it is
                // left untouched.
                bool edge = water(u - du * 0.4, v) || water(u + du * 0.4, v) || water(u, v - dv * 0.4);
                if (!edge && !water(u - du, v) && !water(u + du, v) && !water(u, v - dv)) return null;
                double grain = (scene.Noise.Fbm(u * canvas.Aspect * 160, v * 160) - 0.5) * 0.5;
                return scene.Shade(earth, grain - (edge ? 0.25 : 0.0));
            });
        }

        // ---- Frozen Grove ------------------------------------------------------
        // The wood from the inside: outside winter the hills behind it take a
        // frosted wash, a fence runs in from one side, a clump of frosted birches
        // stands near the focus column and more are scattered in front.
        private static void FrozenGrove(Canvas canvas, UniverseScene scene)
        {
            IRandomSource random = scene.Random;
            double aspect = canvas.Aspect;
            var floor = new PerspectiveFloor(scene);

            if (!scene.IsWinter)
            {
                // Below the hills line the ground is washed with frost; above the
                // ground line only green pixels take the tint.
                double hills = scene.HorizonV - 0.12;
                // Pixels above the hills line are left alone. depth runs from 0 at the ground
                // line to 1 at the bottom and picks the depth of the frost tint.
                canvas.Shade((u, v, current) =>
                {
                    double floorV = scene.GroundV(u);
                    if (v < hills) return null;
                    double depth = Math.Clamp((v - floorV) / (1.0 - floorV), 0.0, 1.0);
                    var frost = Tint.Field(scene, Swatches.WildPeaks.GroveFrost, depth);
                    if (v < floorV)
                    {
                        // Above the ground line, only pixels whose green channel leads red and
                        // blue are tinted. The weight reaches 1 once green leads by 1/6, and the
                        // blend is never more than 0.6.
                        double rim = Math.Clamp((current.G - Math.Max(current.R, current.B)) * 6, 0.0, 1.0);
                        return rim > 0 ? current.Lerp(frost.Lerp(scene.Palette.Haze, 0.30), rim * 0.6) : null;
                    }
                    double slope = scene.Noise.Fbm(u * aspect * 6, v * 12, 3);
                    double ridge = (scene.Noise.Fbm(u * aspect * 260, v * 60, 2) - 0.5) * 0.15;
                    // At and below the ground line the frost takes over between 0.55 and 0.88 of
                    // the pixel, varied by slow noise. Fine streaky noise then shades the result.
                    var back = current.Lerp(frost, Math.Clamp(0.55 + slope * 0.35, 0.0, 0.88));
                    return scene.Shade(back, ridge);
                });
            }

            Ambience.Mist(canvas, scene, scene.GroundV(0.5) + 0.01, 0.55);

            var stage = new Stage(canvas, scene);

            // The fence runs from one side edge in toward the middle, its posts
            // spaced evenly in depth.
            var wood = Tint.Field(scene, Swatches.WildPeaks.GroveWood, 1.0);
            double side = random.Chance(0.5) ? -1.0 : 1.0;
            var farEnd = new Vec(side < 0 ? -0.02 : 1.02, random.Range(0.9, 0.97));
            double nearU = 0.5 + side * random.Range(0.05, 0.30);
            var nearEnd = new Vec(nearU, scene.GroundV(nearU) + random.Range(0.03, 0.05));
            // Posts are spaced evenly in 1 / (v − horizon) between the two ends, not in v itself.
            // This bunches them toward the horizon the way equal depth steps would. For example,
            // with horizon 0.5, farEnd.V 0.95 and nearEnd.V 0.6, farInverse is 2.22, nearInverse is
            // 10, and post 8 falls at v ≈ 0.664.
            double horizonV = scene.HorizonV, farInverse = 1.0 / (farEnd.V - horizonV), nearInverse = 1.0 / (nearEnd.V - horizonV);
            (Vec End, double Height)? fenceTip = null;
            for (int i = 0; i <= 16; i++)
            {
                double v = horizonV + 1.0 / (farInverse + (nearInverse - farInverse) * i / 16.0);
                // u is interpolated linearly in v between the two ends, so the fence runs straight
                // on the picture.
                double u = farEnd.U + (nearEnd.U - farEnd.U) * (farEnd.V - v) / (farEnd.V - nearEnd.V);
                double height = 0.11 * floor.Scale(v);
                var previous = fenceTip;
                var to = new Vec(u, v);
                stage.PlaceFixed(PropKind.Standing, Footprint.Point(u, v),
                    (canvas, scene) => Rural.FenceStretch(canvas, scene, previous?.End, previous?.Height ?? 0, to, height, wood));
                fenceTip = (to, height);
            }

            // A clump of frosted birches near the focus column.
            var frostCrown = Tint.Field(scene, Swatches.WildPeaks.Frost, 1.0);
            // The clump is centred on the focus column, kept between 0.25 and 0.75.
            double clumpU = Math.Clamp(scene.FocusU, 0.25, 0.75);
            double clumpV = scene.GroundV(clumpU) + random.Range(0.12, 0.18);
            double clumpHeight = 0.5 * Math.Max(0.9, scene.Scale);
            int clump = 3 + random.Next(3);
            for (int i = 0; i < clump; i++)
            {
                // The first tree stands exactly at the clump centre; the rest are scattered within
                // ±0.09 across and slightly in front of or behind it.
                double u = clumpU + (i == 0 ? 0 : random.Range(-0.09, 0.09));
                double v = clumpV + (i == 0 ? 0 : random.Range(-0.04, 0.02));
                // Height is scaled against the clump centre's depth, so trees behind the first
                // come out smaller.
                double height = clumpHeight * (i == 0 ? 1 : random.Range(0.75, 0.95)) * floor.ScaleRelativeTo(v, clumpV);
                // First of the clump is seen in full; the rest behind it.
                if (i == 0)
                    stage.PlaceFixed(PropKind.Standing, Footprint.Round(u, v, height * 0.03 / aspect, aspect),
                        (canvas, scene) => NorthernTrees.Birch(canvas, scene, u, v, height, frostCrown, true));
                else
                    stage.Place(PropKind.Standing, Footprint.Round(u, v, height * 0.03 / aspect, aspect),
                        (canvas, scene) => NorthernTrees.Birch(canvas, scene, u, v, height, frostCrown, true));
            }

            // More birches from the ground line to the front edge, bigger nearer
            // and thinning with distance.
            int scattered = 8 + random.Next(6);
            for (int n = 0; n < scattered; n++)
            {
                double u = random.Range(-0.03, 1.03);
                // Raising the draw to 1.5 biases the trees toward the ground line; they spread
                // from 0.01 below it down to 0.98.
                double v = scene.GroundV(Math.Clamp(u, 0, 1)) + 0.01 + Math.Pow(random.NextDouble(), 1.5) * (0.98 - scene.GroundV(Math.Clamp(u, 0, 1)));
                double scale = floor.Scale(v);
                double height = random.Range(0.45, 0.60) * scale;
                // Nearer birches get a stronger frost tint, 1.6 times their floor scale, capped at
                // 1.
                var frost = Tint.Field(scene, Swatches.WildPeaks.Frost, Math.Clamp(scale * 1.6, 0.0, 1.0));
                stage.Place(PropKind.Standing,
                    Footprint.Round(u, v, height * 0.03 / aspect, aspect),
                    (canvas, scene) => NorthernTrees.Birch(canvas, scene, u, v, height, frost, frosted: true));
            }

            // The fence, clump and scattered birches are all drawn by this one stage pass.
            stage.Paint();
        }
    }
}
