/*
 * Paints an obsidian fortress on a crag. The constructor draws every shared measurement once from
 * the scene's random source: the crag's foot, crest and half-widths and the moat's extent. The
 * private steps then read those fields, so the lavafalls, walls, gate and causeway line up with
 * the crag and moat. Paint calls the steps in painter's order: backdrop, moat, crag, lavafalls,
 * fortress, gate, causeway and embers. Each later layer covers the earlier ones, and the random
 * draws happen in this order too.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Volcano;

/// <summary>
/// An obsidian crag on the focus column with a walled, towered fortress on its crest: lavafalls run
/// down its flanks into a lava moat at its foot, a gate glows with lava, and a paved causeway runs from
/// the gate towards the beholder. A far volcano stands on the skyline behind it.
/// </summary>
internal sealed class ObsidianFortressLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect;
    private readonly double _u;
    private readonly double _footV;
    private readonly double _crestV;
    private readonly double _halfFoot;
    private readonly double _halfTop;
    private readonly double _moatTop;
    private readonly double _moatBottom;

    private ObsidianFortressLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
        _u = scene.FocusU;

        // The crag's foot, crest and half-widths.
        double scale = scene.Scale;
        // Capping the foot at 0.84 keeps the moat's bottom, at most 0.84 + 0.065, inside the
        // frame.
        _footV = Math.Min(0.84, scene.GroundV(_u) + _r.Range(0.12, 0.15));
        _crestV = _footV - _r.Range(0.24, 0.28) * scale;
        _halfFoot = _r.Range(0.14, 0.17) * scale;
        _halfTop = _r.Range(0.065, 0.08) * scale;

        // A moat across the crag's foot, where the lavafalls land and the causeway starts.
        _moatTop = _footV - 0.035;
        _moatBottom = _footV + _r.Range(0.05, 0.065);
    }

    /// <summary>
    /// The instance only exists for one paint, so that the measurements fixed in the constructor
    /// are shared by every step.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene) => new ObsidianFortressLayout(canvas, scene).Paint();

    private void Paint()
    {
        Backdrop();
        LavaRiver();
        Obsidian.Crag(_canvas, _scene, _u, _footV + 0.01, _crestV, _halfFoot, _halfTop);
        Lavafalls();
        Fortress();
        Gate();
        Causeway();
        Ambience.Embers(_canvas, _scene);
    }

    private void Backdrop()
    {
        // The far volcano stands on the opposite side of the frame from the crag, with its base
        // just below the horizon.
        double peak = _u < 0.5 ? _r.Range(0.7, 0.86) : _r.Range(0.14, 0.3);
        double baseV = _scene.HorizonV + 0.02;
        double height = _r.Range(0.26, 0.32);
        double half = _r.Range(0.24, 0.3);
        Volcanoes.Plume(_canvas, _scene, peak, baseV - height, height);
        Volcanoes.Cone(_canvas, _scene, peak, baseV, height, half,
            _scene.Palette.FarRidge.Lerp(_scene.Palette.NearRidge, 0.35).Darken(0.3), far: true);
    }

    private void LavaRiver()
    {
        _canvas.Shade((u, v, _) =>
        {
            // The offsets 3 and 17 make the moat's two banks wobble independently, by up to about
            // ±0.015.
            double top = _moatTop + Wobble(u, 3);
            double bottom = _moatBottom + Wobble(u, 17);
            if (v < top || v > bottom)
            {
                return null;
            }
            double edge = Math.Min(v - top, bottom - v);
            // Within 0.006 of either bank the lava is drawn as crust, blending into darkened lava.
            // Otherwise the surface's brightness argument is 0.62 at mid-moat and rises to 0.87 at
            // the banks.
            return edge < 0.006
                ? Swatches.LavaCrust.Lerp(Swatches.Lava.Darken(0.4), edge / 0.006)
                : LavaFlow.Surface(_scene, u, v, _aspect, 0.62 + Math.Abs((v - top) / (bottom - top) - 0.5) * 0.5,
                    10, 140, 1.8);
        });
        // Glows are placed every 0.12 along the moat's centre line, each jittered by up to 0.03.
        for (double u = 0.03; u < 1.0; u += 0.12)
        {
            _canvas.AddGlow(new Vec(u + _r.Range(-0.03, 0.03), (_moatTop + _moatBottom) / 2), 0.1, Swatches.Lava, 0.18);
        }
    }

    private void Lavafalls()
    {
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // slope sets how far along the crest's half-width the fall starts, from 50 to 75
            // percent of the way out.
            double slope = _r.Range(0.5, 0.75);
            double u = _u + side * _halfTop * slope;
            double top = _crestV + 0.03;
            // The fall's foot is pushed outward by 0.8 of the flank's spread at the same fraction,
            // so it roughly follows the crag's slope down into the moat.
            double sway = side * (_halfFoot - _halfTop) * slope * 0.8;
            double width = _r.Range(0.018, 0.024) * _scene.Scale;
            Waterfall.Fall(_canvas, _scene, u, top, _footV + 0.01, width, Swatches.Lava, side,
                Liquid.Lava, sway);
            // The splash lands at the fall's swayed foot. It gets its own seed from the shared
            // source.
            Waterfall.LavaSplash(_canvas, _scene, u + sway, _footV + 0.012, width, _r.Next(int.MaxValue));
        }
    }

    private void Fortress()
    {
        double scale = _scene.Scale;
        // The wall is 92% as wide as the crest, so its ends sit just inside the crag's top.
        double wallHalf = _halfTop * 0.92;
        double wallTop = _crestV - 0.045 * scale;

        // The keep: a wall with merlons along its top, two pairs of towers and the tallest tower at its centre.
        _canvas.FillRect(_u - wallHalf, wallTop, _u + wallHalf, _crestV + 0.004, (pu, pv) =>
            _scene.Shade(Swatches.Obsidian, _scene.Round(pu, _u, wallHalf) * 0.5)
                .Lerp(Swatches.Lava.Darken(0.3), Math.Clamp((pv - wallTop) / (_crestV - wallTop), 0, 1) * 0.15));
        // A merlon is placed every 0.012 * scale across the wall. Each one is shaded by its own u,
        // so the row follows the wall's rounding.
        for (double u = _u - wallHalf; u < _u + wallHalf; u += 0.012 * scale)
        {
            _canvas.FillPolygon(Shapes.Triangle(u + 0.006 * scale, wallTop + 0.001, 0.008 * scale, 0.014 * scale),
                _scene.Shade(Swatches.Obsidian, _scene.Round(u, _u, wallHalf) * 0.5));
        }
        // Each entry gives inset as a fraction of the wall's half-width, then width and height.
        // The outer pair is 0.1 high and the inner pair 0.15. The central tower, at 0.2, is drawn
        // last and is the tallest.
        foreach ((double inset, double width, double height) in new[] { (0.85, 0.011, 0.1), (0.45, 0.015, 0.15) })
        {
            foreach (double side in new[] { -1.0, 1.0 })
            {
                Obsidian.Tower(_canvas, _scene, _u + side * inset * wallHalf, _crestV + 0.004, width * scale,
                    height * scale, height * 0.35 * scale);
            }
        }
        Obsidian.Tower(_canvas, _scene, _u, _crestV + 0.004, 0.022 * scale, 0.2 * scale, 0.08 * scale);
    }

    private void Gate()
    {
        double scale = _scene.Scale;
        double gateHalf = 0.022 * scale;
        double height = 0.075 * scale;
        double sill = _footV + 0.006;
        var dark = _scene.Shade(Swatches.Obsidian, -0.2);
        // A dark obsidian arch 1.6 times as wide and 1.18 times as tall is drawn first. It frames
        // the lava-filled opening.
        _canvas.FillPolygon(Arch(gateHalf * 1.6, height * 1.18, sill), dark);
        // The opening is HotLava at the sill and blends to Lava one arch-height above it.
        _canvas.FillPolygon(Arch(gateHalf, height, sill), (_, pv) =>
            Swatches.HotLava.Lerp(Swatches.Lava, Math.Clamp((sill - pv) / height, 0, 1)).Darken(0.1));
        _canvas.AddGlow(new Vec(_u, sill - height * 0.4), 0.08, Swatches.Lava, 0.4);
    }

    /// <summary>An arch pointed at the crown and squared-off at the spring line, sat on the sill.</summary>
    private Vec[] Arch(double half, double height, double sill)
    {
        var points = new List<Vec> { new(_u - half, sill) };
        // The left side runs i = 0..8, from the spring line to the crown at t = 1. The right side
        // runs i = 7..0, so the crown point is not repeated. Together with the two sill corners
        // this makes 19 points.
        points.AddRange(Enumerable.Range(0, 9).Select(i => Step(-1, i)));
        points.AddRange(Enumerable.Range(0, 8).Select(i => Step(1, 7 - i)));
        points.Add(new Vec(_u + half, sill));
        return points.ToArray();
        Vec Step(double side, int i)
        {
            double t = i / 8.0;
            // The height factor goes from 0.55 at the spring line to 1 at the crown. At t = 0.5 it
            // is 0.55 + 0.45 * 0.5^0.6, about 0.85. Both sides meet at the centre, which gives the
            // pointed crown.
            return new Vec(_u + side * half * (1 - t), sill - height * (0.55 + 0.45 * Math.Pow(t, 0.6)));
        }
    }

    private void Causeway()
    {
        double scale = _scene.Scale;
        double gateHalf = 0.026 * scale;
        // bottomHalf is not multiplied by scale, so at the frame's bottom edge the causeway is
        // always 0.18 wide.
        double bottomHalf = 0.09;
        double gateV = _footV + 0.006;
        var slab = Swatches.Obsidian.Lerp(_scene.Palette.Stone, 0.3);
        // The shaded strip is placed on the side given by LightSide.
        double side = _scene.LightSide;

        // The causeway's shaded side, widening towards the beholder and lit by the moat.
        _canvas.FillPolygon(
            new[]
            {
                new Vec(_u + side * gateHalf, gateV), new Vec(_u + side * bottomHalf, 1.01),
                new Vec(_u + side * (bottomHalf + 0.012), 1.01), new Vec(_u + side * (gateHalf + 0.003), gateV + 0.008),
            }, (_, pv) =>
            {
                var dark = _scene.Shade(slab, -0.7);
                // Above moatBottom + 0.01 the side takes 35% lava glow from the moat. Below that
                // it takes 8%.
                return pv < _moatBottom + 0.01 ? dark.Lerp(Swatches.Lava, 0.35) : dark.Lerp(Swatches.Lava, 0.08);
            });

        // The paved top, glowing where it crosses the moat.
        _canvas.FillPolygon(
            new[]
            {
                new Vec(_u - gateHalf, gateV), new Vec(_u + gateHalf, gateV),
                new Vec(_u + bottomHalf, 1.01), new Vec(_u - bottomHalf, 1.01),
            }, (pu, pv) =>
                _scene.Shade(slab, 0.05 + Texture.Tiles(pu, pv, _aspect, 0.018) * 0.45)
                    .Lerp(Swatches.Lava.Darken(0.2),
                        Math.Max(0, 1 - Math.Abs(pv - (_moatTop + _moatBottom) / 2) / 0.06) * 0.3));
    }

    /// <summary>
    /// The noise is centred by subtracting 0.5 and scaled by 0.03, so the banks move by up to about
    /// ±0.015.
    /// </summary>
    private double Wobble(double u, double offset) => (_scene.Noise.Fbm1D(u * 5 + offset, 3) - 0.5) * 0.03;
}
