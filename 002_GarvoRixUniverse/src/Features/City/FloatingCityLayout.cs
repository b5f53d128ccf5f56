/*
 * Paints a rock island floating over the land at the focus: its ground shadow, roots and rock body
 * first, then crystals hanging underneath, waterfalls off the rim, two rows of buildings on top
 * and lanterns around it. The constructor draws the island's half-width, top line and depth once.
 * The underside profile pow(1 − |u|, 1.6) · depth is used both for the rock outline and for
 * placing the crystals, so the crystals hang from the rock's edge. Later steps paint over earlier
 * ones, so the order of calls in Paint sets what overlaps what.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// A floating island of rock with a city on its cap: roots and glowing
/// crystals hanging from the underside, waterfalls pouring off the edges, a
/// shadow cast onto the land below and lanterns drifting around it.
/// </summary>
internal sealed class FloatingCityLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect;
    private readonly double _u0;
    private readonly double _half;
    private readonly double _topV;
    private readonly double _depth;
    private readonly Rgb _rock;
    private readonly Rgb _glow;

    private FloatingCityLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
        _u0 = scene.FocusU;
        // Half-width and depth are 0.20–0.26 times the scene scale, and the top sits 0.17–0.22
        // above the horizon.
        _half = _r.Range(0.20, 0.26) * scene.Scale;
        _topV = scene.HorizonV - _r.Range(0.17, 0.22);
        _depth = _r.Range(0.20, 0.26) * scene.Scale;
        _rock = scene.Palette.Stone.Darken(0.15).Lerp(scene.Palette.GroundBottom, 0.3);
        _glow = scene.Palette.Accent.Lerp(Swatches.MagicCyan, 0.4);
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new FloatingCityLayout(canvas, scene).Paint();

    private void Paint()
    {
        PaintShadowAndRock();
        PaintHangingCrystals();
        PaintWaterfalls();
        PaintCityTop();
        PaintLanterns();
    }

    private void PaintShadowAndRock()
    {
        var pal = _scene.Palette;
        // The shadow falls 0.08 below the ground line at the focus, but always at least 0.12 below
        // the island's lowest point.
        var shadowV = Math.Max(_scene.GroundV(_u0) + 0.08, _topV + _depth + 0.12);
        _canvas.FillCircle(new Vec(_u0, shadowV), _half * _aspect * 0.5,
            pal.GroundBottom.Darken(0.6), 0.30, 0.8);
        Rgb mineral = Swatches.PloughedEarth.Lerp(pal.GroundBottom, 0.3);
        // The roots are painted before the rock body, so the rock covers their upper ends.
        FloatingRock.Roots(_canvas, _scene, _u0, _topV, _half, _depth, mineral, 0,
            7 + _r.Next(5));

        // The outline runs from the left rim corner through 21 points across the underside to the
        // right rim corner. The dip is zero at the rim and the full depth at the centre; at u =
        // 0.5 it is about a third of the depth.
        var sides = new List<Vec> { new(_u0 - _half, _topV) };
        const int Steps = 20;
        for (var i = 0; i <= Steps; i++)
        {
            var t = i / (double)Steps;
            var u = -1 + 2 * t;
            var dip = Math.Pow(1 - Math.Abs(u), 1.6) * _depth;
            // Texture.Hash of the step index gives the same jitter on every render, within ±6% of
            // depth. It is applied only where the dip exceeds 0.01, so the rim corners stay
            // smooth.
            var crack = (Texture.Hash(i, 11) - 0.5) * _depth * 0.12;
            sides.Add(new Vec(_u0 + u * _half * 0.98,
                _topV + 0.01 + dip + (dip > 0.01 ? crack : 0)));
        }
        sides.Add(new Vec(_u0 + _half, _topV));
        _canvas.FillPolygon(sides, FloatingRock.Underside(_scene, _aspect, _u0, _topV, _half, _depth, _rock, mineral));
        FloatingRock.Cap(_canvas, _scene, _u0, _topV, _half, mineral,
            pal.Foliage.Lighten(0.15), 0);
    }

    private void PaintHangingCrystals()
    {
        for (var i = 0; i < 5; i++)
        {
            var u = _r.Range(-0.5, 0.5);
            // This follows the same profile as the rock outline, lifted 0.01 so each crystal's
            // base sits inside the rock. With u within ±0.5, crystals hang under the middle of the
            // island.
            var underside = _topV + 0.01 + Math.Pow(1 - Math.Abs(u), 1.6) * _depth - 0.01;
            // Length shrinks toward the rim: a crystal at u = 0.5 is half as long as one at the
            // centre.
            var length = _r.Range(0.03, 0.06) * (1 - Math.Abs(u));
            var halfW = length * 0.25 / _aspect;
            var cu = _u0 + u * _half;
            _canvas.FillPolygon(
                [new Vec(cu - halfW, underside), new Vec(cu + halfW, underside),
                    new Vec(cu, underside + length)],
                _glow.Lighten(0.3));
            _canvas.AddGlow(new Vec(cu, underside + length * 0.6), 0.040, _glow, 0.35);
        }
    }

    private void PaintWaterfalls()
    {
        // Water leaving the floor and falling into the mist below.
        foreach (var side in new[] { -1.0, 1.0 })
        {
            // Each side falls with 70% odds, so an island may have two falls, one or none.
            if (!_r.Chance(0.7)) continue;

            var u = _u0 + side * _half * _r.Range(0.75, 0.95);
            var topV = _topV + 0.005;
            // A fall drops 0.25–0.35 but never past 0.97.
            var v1 = Math.Min(topV + _r.Range(0.25, 0.35), 0.97);
            Waterfall.Fall(_canvas, _scene, u, topV, v1, _r.Range(0.018, 0.024),
                _scene.Palette.SkyHorizon.Lighten(0.3), side, Liquid.Water, 0, true);
        }
    }

    private void PaintCityTop()
    {
        // Two rows on the levelled top; the tallest roof of the front row
        // carries a crystal finial.
        var buildings = new List<(double u, double top, double width)>();
        for (var row = 0; row < 2; row++)
        {
            // The back row is painted first, shaded 0.20 and scaled to 0.75. The front row is
            // bright, at full 0.95 scale, and sits 0.008 lower.
            var shade = row == 0 ? 0.20 : 0.0;
            var rowScale = row == 0 ? 0.75 : 0.95;
            for (var u = _u0 - _half * 0.9; u < _u0 + _half * 0.85;)
            {
                var width = _r.Range(0.035, 0.065) * rowScale * _scene.Scale;
                var centre = u + width / 2;
                // Closeness to the centre, from 0 at the focus to about 1 at the rim. It scales
                // height from 1.1 at the centre down to 0.5 at the rim.
                var centerness = Math.Abs(centre - _u0) / _half;
                var bh = _r.Range(0.10, 0.22) * rowScale * _scene.Scale * (1.1 - centerness * 0.6);
                var top = Buildings.Paint(_canvas, _scene, centre, _topV + 0.002 + row * 0.008,
                    width, bh, shade, detailed: row == 1);
                // Only the front row is recorded. A smaller v is higher on the picture, so MinBy
                // on top finds the tallest roof.
                if (row == 1) buildings.Add((centre, top, width / 2));
                u += width + _r.Range(0.002, 0.012);
            }
        }
        (var spireU, var spireTop, _) = buildings.MinBy(building => building.top);
        Crystals.Finial(_canvas, _scene, spireU, spireTop);
    }

    private void PaintLanterns()
    {
        // Ten lanterns when the lights are on, four otherwise. They spread across 1.6 half-widths
        // each side and from 0.10 down to the island's lowest point.
        for (var i = 0; i < (_scene.LightsOn ? 10 : 4); i++)
        {
            var at = new Vec(_u0 + _r.Range(-1.6, 1.6) * _half, _r.Range(0.10, _topV + _depth));
            Lights.Lantern(_canvas, _scene, at, _r.Range(0.007, 0.012));
        }
    }
}
