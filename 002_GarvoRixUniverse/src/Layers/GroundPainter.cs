/*
 * Picks one whole-canvas ground routine by the theme's setting: Sky gets the ocean below or a
 * cloud sea, Cavern the cave floor, Underwater the seabed, and every other setting a snowfield in
 * winter or a grassy bank. Each routine hands Canvas.Shade a per-pixel function of normalised u
 * and v that returns null above the ground line, which leaves those pixels unpainted. The seabed
 * seeds its own ValueNoise, while the other routines read scene.Noise. Reef shoulders and
 * scattered detail draw from the shared scene.Random, so the number and order of draws decide the
 * picture.
 */
using System;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>The ground: Sky's cloud-sea or ocean panorama, Caverns' floor, the Underwater's seabed,
/// all as whole-canvas shading; everywhere else the snowfield or grassy bank,
/// with scattered plants and stones.</summary>
internal static class GroundPainter
{
    public static void PaintGround(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        double aspect = canvas.Aspect;

        // The three special settings return early, so only the snowfield and the grassy bank go on
        // to ScatterGroundDetail.
        if (scene.Recipe.Profile.Setting == ThemeSetting.Sky)
        {
            if (scene.Layout.OceanBelow) { PaintOceanBelow(canvas, scene); return; }

            PaintCloudSea(canvas, scene);
            return;
        }

        if (scene.Recipe.Profile.Setting == ThemeSetting.Cavern) { PaintCaveFloor(canvas, scene); return; }

        if (scene.Recipe.Profile.Setting == ThemeSetting.Underwater) { PaintSeaFloor(canvas, scene); return; }

        if (scene.IsWinter)
        {
            PaintSnowfield(canvas, scene);
        }
        else
        {
            // Grassy bank: lit patches over a top-to-bottom gradient.
            Rgb lit = scene.Shade(p.GroundTop, 0.35);

            canvas.Shade((u, v, _) =>
            {
                double ridge = scene.GroundV(u);
                if (v < ridge) return null;
                // Depth runs from 0 at the ridge line to 1 at the bottom edge; for example, ridge
                // 0.6 and v 0.8 give 0.5.
                double depth = (v - ridge) / (1d - ridge);
                double grain = scene.Noise.Fbm((u * aspect) * 4, v * 9, 3);
                // Grass blades: mixed-scale fine fields, coarser toward the near edge.
                double blades = GrassBlades(scene, u * aspect, v, depth);
                Rgb ground = p.GroundTop.Lerp(p.GroundBottom, depth * 0.9);
                // Only grain above 0.45 pulls toward the lit colour, and the weight is capped at
                // 0.6; grain 0.7 gives 0.25 × 1.6 = 0.4.
                ground = ground.Lerp(lit, Math.Clamp((grain - 0.45) * 1.6, 0, 0.6));
                // Blades above 0.5 lighten and blades below it darken, weighted by their distance
                // from 0.5 times 1.4; blades 0.8 mix 0.42 toward Lighten(0.18).
                return ground.Lerp(blades > 0.5 ? ground.Lighten(0.18) : ground.Darken(0.22), Math.Abs(blades - 0.5) * 1.4);
            });
        }

        ScatterGroundDetail(canvas, scene);
    }

    /// <summary>Two scales of slanted noise, blended by depth so that the contrast
    /// stays even across the blend.</summary>
    private static double GrassBlades(UniverseScene scene, double x, double v, double depth)
    {
        static double Blades(UniverseScene scene, double x, double v, double scale)
            => scene.Noise.Fbm((x + v * 0.45) * scale * 2.5 + 300, v * scale * 1.1, 2);

        double near = Blades(scene, x, v, 30), far = Blades(scene, x, v, 150);
        double fn = Math.Clamp(depth, 0, 1);
        // Alpha is the length of the weight pair (1 − fn, fn). At fn 0 or 1 it is 1; at fn 0.5 it
        // is about 0.707, so the averaged deviation is scaled up by about 1.41 and does not
        // flatten in the blend.
        double alpha = Math.Sqrt((1 - fn) * (1 - fn) + fn * fn);
        return 0.5 + ((near - 0.5) * (1 - fn) + (far - 0.5) * fn) / alpha;
    }

    /// <summary>The seabed: sand ribs that widen toward the near edge, caustic light,
    /// and haze thickening toward the far floor.</summary>
    private static void PaintSeaFloor(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        // A fixed offset from the recipe seed gives the seabed its own repeatable noise field.
        var n = new ValueNoise(scene.Recipe.Seed + 515);
        double aspect = canvas.Aspect;
        // Caustics show only where the surface's light falls: strong by day, faint at night.
        double causticStrength = scene.IsNight ? 0.08 : 0.45;

        canvas.Shade((u, v, _) =>
        {
            double floor = scene.GroundV(u);
            if (v < floor) return null;

            // Max(0.01, …) keeps the divisor positive when the floor line reaches the bottom edge.
            double g = (v - floor) / Math.Max(0.01, 1 - floor);
            // The rib frequency 240 / (0.3 + g) falls from 800 at the floor line to about 185 at
            // the near edge, so ribs widen downward. Their amplitude 0.1 × (0.3 + g) grows in
            // step, and noise times 6 warps their phase.
            double rib = Math.Sin(v * 240 / (0.3 + g) + n.Fbm(u * aspect * 4, v * 8, 2) * 6) * 0.1 * (0.3 + g);
            // 1 − |n − 0.5| × 2 peaks where the noise equals 0.5, and the tenth power keeps only
            // thin lines; 0.9 falls to about 0.35.
            double caustic = Math.Pow(1 - Math.Abs(n.Fbm(u * aspect * 9 + 7, v * 22, 3) - 0.5) * 2, 10) * causticStrength;
            var ground = scene.Shade(p.GroundTop, rib + g * 0.15 - 0.1 + caustic);
            // The haze weight is 0.55 at the floor line and falls to 0 at the bottom edge.
            return ground.Lerp(p.Haze, (1 - g) * 0.55);
        });
    }

    /// <summary>The snowfield: lit snow with lavender hollows, fine snow texture
    /// and scattered sparkles.</summary>
    private static void PaintSnowfield(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        double aspect = canvas.Aspect;
        var hollow = p.GroundBottom.Lerp(p.SkyTop, 0.25);

        canvas.Shade((u, v, _) =>
        {
            double ridge = scene.GroundV(u);
            if (v < ridge) return null;
            double depth = (v - ridge) / (1 - ridge);
            double hollowMask = scene.Noise.Fbm((u * aspect) * 3, v * 10, 4);
            double snow = scene.Noise.Fbm((u * aspect) * 14 + 80, v * 50, 2);
            // A hollow mask below 0.55 and greater depth both push toward the hollow colour,
            // capped at 0.55; mask 0.4 at depth 0.5 gives 0.18 + 0.175 = 0.355.
            var ground = p.GroundTop.Lerp(hollow, Math.Clamp((0.55 - hollowMask) * 1.2 + depth * 0.35, 0, 0.55));
            ground = scene.Shade(ground, (snow - 0.5) * 0.35);
            // Sparkling flecks.
            return scene.Noise.Sample((u * aspect) * 400, v * 400) > 0.985 ? ground.Lighten(0.6) : ground;
        });
    }

    /// <summary>The sea seen from above: hazy water deepening toward the near edge, waves,
    /// glitter below the light, and drifting fog mixed in.</summary>
    private static void PaintOceanBelow(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        double aspect = canvas.Aspect;
        // The water starts 0.1 below the horizon, and everything above it is left unpainted.
        double top = scene.HorizonV + 0.1;
        var deep = p.SkyTop.Lerp(Swatches.DeepWater, 0.5).Darken(0.2);
        var haze = p.Haze.Lighten(0.2);
        var glitter = p.Celestial.Lerp(Rgb.White, 0.3);

        canvas.Shade((u, v, _) =>
        {
            if (v < top) return null;
            double depth = (v - top) / (1 - top);
            double waves = scene.Noise.Fbm((u * aspect) * (10 + depth * 20), v * 120, 2);
            // The square root deepens the water quickly near the top; depth 0.25 already mixes
            // halfway toward the deep colour.
            var ground = haze.Lerp(deep, Math.Pow(depth, 0.5));
            ground = ground.Lerp(waves > 0.5 ? ground.Lighten(0.12) : ground.Darken(0.12), Math.Abs(waves - 0.5) * 1.4);
            // Glitter: the light's reflection road, widening toward the near edge.
            double band = Math.Exp(-Math.Pow((u - scene.Light.U) * aspect / (0.04 + depth * 0.08), 2));
            // At the centre the band lowers the wave threshold from 0.6 to 0.48, so more crests
            // glint there. An overcast sky gets no glitter.
            if (!scene.IsOvercast && waves > 0.6 - band * 0.12) ground = ground.Lerp(glitter, band * 0.6);
            // Low fog over the sea.
            double mist = scene.Noise.Fbm((u * aspect) * 3 + 60, v * 9, 4);
            // Mist above 0.55 blends in, and the weight is capped at 0.6.
            return ground.Lerp(haze.Lighten(0.2), Math.Clamp((mist - 0.55) * 2.5, 0, 0.6));
        });

        // Distant reef shoulders breaking the surface.
        var rng = scene.Random;

        // These draws come from scene.Random after the shading; each shoulder sits 0.02 to 0.12
        // below the water's top.
        for (int i = 0; i < 4; i++)
        {
            double cx = rng.Range(0.05, 0.95), cy = top + rng.Range(0.02, 0.12);
            double ry = rng.Range(0.01, 0.03);
            canvas.FillPolygon([.. Shapes.ArcTop(cx, cy, ry, ry * 0.6)], p.FarRidge.Lerp(haze, 0.4));
        }
    }

    /// <summary>The cloud sea: ragged strata, softest at the horizon and thickening downward
    /// into the cloud ground, lit tops over shadowed bulges.</summary>
    private static void PaintCloudSea(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        double aspect = canvas.Aspect;
        var cloudTop = p.SkyHorizon.Lighten(0.5);
        var cloudBottom = p.SkyHorizon.Lighten(0.1);
        double top = scene.HorizonV + 0.12;

        canvas.Shade((u, v, _) =>
        {
            // The fixed second coordinate of 3.3 makes the cloud edge vary only with u, by up to
            // ±0.05 around top.
            double stratum = top + (scene.Noise.Fbm((u * aspect) * 3, 3.3, 4) - 0.5) * 0.1;
            if (v < stratum) return null;
            double g = scene.Noise.Fbm((u * aspect) * 7, v * 14, 4);
            // The colour reaches cloudBottom 0.4 below the stratum line.
            var cloud = cloudTop.Lerp(cloudBottom, (v - stratum) * 2.5);
            return cloud.Lerp(g > 0.5 ? cloud.Lighten(0.25) : cloud.Darken(0.15), Math.Abs(g - 0.5) * 1.6);
        });
    }

    private static void ScatterGroundDetail(Canvas canvas, UniverseScene scene)
    {
        var scatter = scene.Recipe.Profile.Scatter;
        if (scatter == GroundScatter.None) return;

        var p = scene.Palette;
        var rng = scene.Random;
        bool flowers = scatter == GroundScatter.Flowers;

        // There are seventy attempts in all, and rejected attempts still use up random draws.
        for (int i = 0; i < 70; i++)
        {
            double u = rng.NextDouble();
            double ridge = scene.GroundV(u);
            double depth = rng.NextDouble();
            // Items start 0.02 below the ridge and reach at most 0.98, and their size grows with
            // depth from 0.004 to 0.018, so nearer items are larger.
            double v = ridge + 0.02 + depth * (0.98 - ridge);
            double size = 0.004 + depth * 0.014;
            if (scene.IsSea(u, v)) continue; // strandline scatter stays on the shore
            int kind = rng.Next(3);
            // In winter only kind 1 passes, and then only 35% of the time. Chance is drawn only
            // when kind is 1, so winter consumes fewer draws.
            if (scene.IsWinter && !(kind == 1 && rng.Chance(0.35))) continue; // bare snow: only the odd stone
            if (kind == 0 && scene.Season == Season.Autumn)
            {
                // Autumn: a fallen leaf, red to gold.
                var leaf = Rgb.FromHsv(rng.Range(0, 0.13), 0.8, 0.85);
                var leafLit = leaf.Lerp(p.GroundBottom, scene.IsNight ? 0.6 : 0.1);
                double spin = rng.Range(0, Math.PI);
                var shape = new Vec[8];
                // The leaf is an eight-point ellipse with half-axes 0.5 and 0.22 of size, rotated
                // by spin. Its x offsets are divided by aspect, and the vertical part of lx is
                // halved.
                for (int k = 0; k < shape.Length; k++)
                {
                    double a = Math.Tau * k / shape.Length;
                    double lx = Math.Cos(a) * size * 0.5, ly = Math.Sin(a) * size * 0.22;
                    shape[k] = new Vec(
                        u + (lx * Math.Cos(spin) - ly * Math.Sin(spin)) / canvas.Aspect,
                        v + lx * Math.Sin(spin) * 0.5 + ly * Math.Cos(spin));
                }
                canvas.FillPolygon(shape, scene.Shade(leafLit, rng.Range(-0.3, 0.3)));
            }
            else if (kind == 0 && flowers)
            {
                var petal = Rgb.FromHsv(rng.Range(0, 1), 0.55, 0.95);
                var petalLit = petal.Lerp(p.GroundTop, scene.IsNight ? 0.6 : 0.15);
                canvas.FillCircle(new Vec(u, v), size * 0.5, petalLit);
                canvas.FillCircle(new Vec(u, v), size * 0.18, Swatches.Land.Pebble);
            }
            else if (kind == 1)
                Rocks.Boulder(canvas, scene, u, v + size * 0.2, size * 0.9, p.Stone.Lerp(p.GroundBottom, 0.4), moss: true);
            else if (scatter != GroundScatter.Stones)
                GroundPlants.GrassTuft(canvas, scene, u, v, size * 2.2, p.GroundTop.Lerp(p.Foliage, 0.4));
        }
    }

    /// <summary>Caverns' floor: rock darkening toward the near edge, scalloped with dark seams,
    /// fine grit, puddle sheens and scattered bright flecks.</summary>
    private static void PaintCaveFloor(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        double aspect = canvas.Aspect;
        var rock = p.Stone.Lerp(p.GroundTop, 0.35).Darken(0.25);

        canvas.Shade((u, v, _) =>
        {
            double ridge = scene.GroundV(u);
            if (v < ridge) return null;
            double depth = (v - ridge) / (1 - ridge);
            double frequency = 8 + depth * 20;
            double scallop = scene.Noise.Fbm((u * aspect) * frequency + 500, v * frequency * 2.2, 3);
            // A thin contour within 0.02 of 0.5 darkens by 0.45, which draws the scallop seams.
            double seam = Math.Abs(scallop - 0.5) < 0.02 ? -0.45 : 0;
            double fines = (scene.Noise.Fbm((u * aspect) * 160 + 70, v * 160, 2) - 0.5) * 0.3;
            double puddle = Math.Clamp((scene.Noise.Fbm((u * aspect) * 3 + 90, v * 7, 3) - 0.6) * 2, 0, 0.35);
            // The floor is split into 90 cells per unit, and cells whose hash exceeds 0.93 get a
            // 0.3 bright fleck.
            int cellX = (int)Math.Floor(u * aspect * 90), cellY = (int)Math.Floor(v * 90);
            double fleck = Texture.Hash(cellX, cellY) > 0.93 ? 0.3 : 0;
            // Darkening toward the near edge.
            var ground = rock.Lerp(p.GroundBottom, depth * 0.6);
            // Seams, grit, flecks, puddles, the depth falloff and the scallop relief add into one
            // shade offset.
            return scene.Shade(ground, seam + fines + fleck + puddle - depth * 0.15 + (scallop - 0.5) * 0.3);
        });
    }
}
