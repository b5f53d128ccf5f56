/*
 * Paints capital street scenery: a market of stalls and the outer city wall. Market picks a random
 * position and depth for each stall and sorts them far to near, so nearer stalls overlap farther
 * ones. Each stall is placed and scaled by its depth. Stall puts together a ground shadow, legs, a
 * counter of goods, a striped awning, an optional crate or barrel, and a lantern when the lights
 * are on. CityWall paints a fixed band at the bottom of the picture and leaves out every piece
 * that lies over the sea. All random choices come from the scene's random source.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// Street life and walls for a capital: a market of stalls with striped
/// awnings and lanterns, and a lamp-lit outer wall with crenellations.
/// </summary>
internal static class CityScenery
{
    public static void Market(Canvas canvas, UniverseScene scene,
        double? fromV = null, double toV = 0.88, double size = 1)
    {
        IRandomSource r = scene.Random;
        var stalls = 4 + r.Next(4);
        var spots = Enumerable.Range(0, stalls).Select(_ => (u: r.Range(0.06, 0.94), depth: r.NextDouble()));
        // The random draws for the spots happen here, when OrderBy first enumerates the lazy
        // Select.
        foreach (var (su, depth) in spots.OrderBy(s => s.depth).ToList()) // far ones first
        {
            // By default a stall's band starts 0.10 below the ground line at its own u; fromV
            // replaces that start for every stall.
            var lo = fromV ?? scene.GroundV(su) + 0.10;
            // Depth 0 lands on the start line and depth 1 on toV. For example, a start of 0.70, a
            // toV of 0.88 and a depth of 0.5 give 0.79.
            var v = lo + depth * (toV - lo);
            // v always lies between the start line and toV, so the height test can only drop a
            // stall when the start itself lies below max(0.9, toV).
            if (scene.IsSea(su, v) || v > Math.Max(0.9, toV)) continue;
            // Scale runs from 0.5 for the farthest stall to 1.2 for the nearest, then is
            // multiplied by size.
            Stall(canvas, scene, su, v, scale: (0.5 + depth * 0.7) * size);
        }
    }

    private static void Stall(Canvas canvas, UniverseScene scene, double u, double v, double scale)
    {
        IRandomSource r = scene.Random;
        Rgb wood = Swatches.City.MarketWood;
        // All stall sizes scale together. At scale 1: half-width 0.035, counter 0.030 tall, awning
        // edges 0.055 and 0.075 above the ground point.
        var half = 0.035 * scale;
        var counterTop = v - 0.030 * scale;
        var awningTop = v - 0.075 * scale;
        var awningEdge = v - 0.055 * scale;
        // One awning colour is chosen per stall.
        var awning = Swatches.City.Awnings[r.Next(Swatches.City.Awnings.Length)];

        // Ground shadow under the stall.
        var shadowHalf = half * 1.5;
        var shadowDeep = 0.008 * scale;
        canvas.FillRect(u - shadowHalf, v - shadowDeep, u + shadowHalf, v + shadowDeep,
            (pu, pv) =>
            {
                // These are coordinates normalised to the ellipse, so a sum below 1 is inside it.
                // The rectangle's corners return null and are left out; the black is laid at 30%
                // alpha.
                var dx = (pu - u) / shadowHalf;
                var dv = (pv - v) / shadowDeep;
                return dx * dx + dv * dv < 1 ? Rgb.Black : null;
            }, alpha: 0.3);

        // Two legs.
        canvas.DrawLine(new Vec(u - half, v), new Vec(u - half, awningTop),
            0.0025 * scale, scene.Shade(wood, -0.2));
        canvas.DrawLine(new Vec(u + half, v), new Vec(u + half, awningTop),
            0.0025 * scale, scene.Shade(wood, -0.2));

        // Counter with a row of goods on it.
        Counter(canvas, scene, u, v, half, counterTop, scale);

        // Striped awning with a scalloped edge.
        Awning(canvas, scene, u, v, half, awning, scale);

        // 60% of stalls get a crate or barrel, on either side with equal odds, placed 1.4
        // half-widths out so it clears the legs.
        if (r.Chance(0.6))
            CrateOrBarrel(canvas, scene, u + (r.Chance(0.5) ? -1 : 1) * half * 1.4, v, scale);
        if (scene.LightsOn)
        {
            // The lantern hangs 0.008·scale below the awning edge.
            var lantern = new Vec(u, awningEdge + 0.008 * scale);
            canvas.FillCircle(lantern, 0.004 * scale, Swatches.WindowLight, 1, 0);
            canvas.AddGlow(lantern, 0.03 * scale, Swatches.City.LanternGlow, 0.3);
        }
    }

    private static void Counter(Canvas canvas, UniverseScene scene, double u, double v,
        double half, double counterTop, double scale)
    {
        Rgb wood = Swatches.City.MarketWood;
        Rgb[] goods = Swatches.City.Goods;
        canvas.FillRect(u - half * 0.95, counterTop, u + half * 0.95, v,
            (_, pv) => scene.Shade(wood, 0.1 + (Math.Abs(Math.Sin(pv * 900)) < 0.2 ? -0.25 : 0)));
        // The seven goods share one base colour. Items 0, 3 and 6 blend halfway toward the next
        // palette entry, and odd items are shaded 0.2 darker.
        Rgb jar = goods[scene.Random.Next(goods.Length)];
        for (var i = 0; i < 7; i++)
        {
            // Items are spaced 0.27 half-widths apart, from −0.8 to +0.82 half-widths, and sit
            // just above the counter top.
            var cu = u - half * 0.8 + i * half * 0.27;
            var cv = counterTop - 0.004 * scale;
            canvas.FillCircle(new Vec(cu, cv), 0.006 * scale,
                scene.Shade(jar.Lerp(goods[(i + 1) % goods.Length], i % 3 == 0 ? 0.5 : 0), 0.2 - (i % 2) * 0.2), 1, 0);
        }
    }

    private static void Awning(Canvas canvas, UniverseScene scene, double u, double v,
        double half, Rgb awning, double scale)
    {
        var awningTop = v - 0.075 * scale;
        var awningEdge = v - 0.055 * scale;
        // The edge at awningEdge reaches 1.15 half-widths out and lies lower than the awningTop
        // edge, so the awning flares outward as it comes down.
        canvas.FillPolygon(
            [new Vec(u - half * 1.15, awningEdge), new Vec(u + half * 1.15, awningEdge),
                new Vec(u + half, awningTop), new Vec(u - half, awningTop)],
            (pu, _) =>
            {
                // Each stripe is a third of a half-width wide, and alternate stripes are nearly
                // white.
                var stripe = (int)Math.Floor((pu - u + half) / (half * 0.33)) % 2 == 0;
                return scene.Shade(stripe ? awning : Rgb.White.Lerp(awning, 0.15), 0.15);
            });
        // Six circles spaced evenly along awningEdge form the scallops.
        for (var i = 0; i < 6; i++)
        {
            canvas.FillCircle(
                new Vec(u - half * 1.15 + (i + 0.5) * half * 2.3 / 6, awningEdge), 0.0045 * scale,
                scene.Shade(awning, -0.1), 1, 0);
        }
    }

    private static void CrateOrBarrel(Canvas canvas, UniverseScene scene, double cu, double v, double scale)
    {
        Rgb wood = Swatches.City.MarketWood;
        if (scene.Random.Chance(0.5))
        {
            // A crate is 0.024·scale wide with a dark centre slat 0.004·scale wide.
            canvas.FillRect(cu - 0.012 * scale, v - 0.020 * scale, cu + 0.012 * scale, v,
                (pu, _) => scene.Shade(wood.Lighten(0.15),
                    Math.Abs(pu - cu) < 0.002 * scale ? -0.3 : 0.1));
        }
        else
        {
            // A barrel is rounded across its width, with dark hoop bands. Their spacing is divided
            // by scale, so they stay in step with the barrel's size.
            canvas.FillRect(cu - 0.010 * scale, v - 0.024 * scale, cu + 0.010 * scale, v,
                (pu, pv) => scene.Shade(wood,
                    scene.Round(pu, cu, 0.010 * scale) * 0.6 +
                    (Math.Abs(Math.Sin((pv - v) * 600 / scale)) < 0.15 ? -0.4 : 0)));
        }
    }

    /// <summary>
    /// The outer wall of a capital: a brick wall along the bottom of the
    /// picture with wide merlons, a bright coping and a row of lamps, left out
    /// wherever the sea lies.
    /// </summary>
    public static void CityWall(Canvas canvas, UniverseScene scene)
    {
        var aspect = canvas.Aspect;
        const double wallV = 0.92;
        Rgb stone = scene.Palette.Stone.Lerp(Swatches.City.Stone, 0.4);
        Rgb pale = stone.Lighten(0.30);

        // The wall body darkens with depth below its top: 0.16 darker at the bottom edge of the
        // picture.
        canvas.FillRect(0, wallV, 1, 1, (pu, pv) => scene.IsSea(pu, pv)
            ? null
            : scene.Shade(pale, -0.10 + Texture.Bricks(pu, pv, aspect, 0.02) - (pv - wallV) * 2));
        // Merlons are 0.015 wide every 0.03, leaving equal gaps, and each is tested for sea at its
        // centre just below the wall top.
        for (var u = 0.0; u < 1; u += 0.03) // wide merlons
        {
            if (!scene.IsSea(u + 0.0075, wallV + 0.01))
                canvas.FillRect(u, wallV - 0.015, u + 0.015, wallV, scene.Shade(pale, 0.1));
        }
        // The coping's sea test looks 0.01 lower, so it disappears wherever the wall beneath it is
        // left out.
        canvas.FillRect(0, wallV - 0.003, 1, wallV + 0.004,
            (pu, pv) => scene.IsSea(pu, pv + 0.01) ? null : scene.Shade(pale, 0.55));

        Rgb lamp = scene.LightsOn ? Swatches.LampGlass : scene.Shade(pale, 0.30);
        // Lamps stand at u = 0.10, 0.30, 0.50, 0.70 and 0.90, except over the sea.
        for (var u = 0.10; u < 0.95; u += 0.2)
        {
            if (scene.IsSea(u, wallV + 0.01)) continue;
            canvas.DrawLine(new Vec(u, wallV - 0.015), new Vec(u, 0.84),
                0.004, scene.Shade(Swatches.City.LampPost, 0.1));
            canvas.FillCircle(new Vec(u, 0.832), 0.010, lamp, 1, 0);
            if (scene.LightsOn) canvas.AddGlow(new Vec(u, 0.832), 0.07, lamp, 0.35);
        }
    }
}
