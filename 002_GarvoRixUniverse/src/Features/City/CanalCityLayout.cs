/*
 * Paints a canal town in a fixed order: cobbles and two rows of buildings, the brick quay edge and
 * the canal, a bridge running down the canal, a boat, then the near quay with lamps. The private
 * constructor works out the quay line, the water top and the colours once, and every painting step
 * reads these fields, so later steps paint over earlier ones. The nested Bridge reads the same
 * water top and WaterBottom, so its span starts at the far edge of the water and ends at the near
 * quay. Every random draw comes from the scene's shared random source.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// A canal town: two rows of buildings along the quay above a canal that
/// reflects them, a stone bridge over the water, a boat, and a near quay with
/// a row of lamps.
/// </summary>
internal sealed class CanalCityLayout
{
    /// <summary>
    /// Lower edge of the canal as a fraction of picture height; the near quay starts here and the
    /// bridge's near end lands here.
    /// </summary>
    private const double WaterBottom = 0.92;
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect;
    private readonly double _quayV;
    private readonly double _waterTop;
    private readonly Rgb _tint;
    private readonly Rgb _quay;

    private CanalCityLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
        // The quay sits 0.10 below the horizon but never lower than 0.72: a horizon of 0.55 gives
        // 0.65, and a horizon of 0.70 gives 0.72.
        _quayV = Math.Min(0.72, scene.HorizonV + 0.10);
        var pal = scene.Palette;
        _tint = pal.SkyTop.Lerp(Swatches.City.CanalWater, 0.4).Darken(0.2);
        _quay = pal.Stone.Darken(0.15);
        // The 0.02 gap between the quay line and the water top is filled by the brick coping strip
        // in PaintCanal.
        _waterTop = _quayV + 0.02;
    }

    /// <summary>
    /// Each call builds a fresh layout, so no state carries over from one scene to the next.
    /// </summary>
    public static void Paint(Canvas canvas, UniverseScene scene) =>
        new CanalCityLayout(canvas, scene).Paint();

    private void Paint()
    {
        // The building rows go first so that the canal, which is built from the canvas by
        // WaterBlur, has them to reflect.
        PaintRows();
        PaintCanal();
        PaintBridge();
        PaintGondola();
        PaintNearQuay();
    }

    private void PaintRows()
    {
        Buildings.Cobbles(_canvas, _scene);
        PaintRow(near: false);
        PaintRow(near: true);
    }

    private void PaintRow(bool near)
    {
        // The far row is shaded back by 0.45 and stands 0.06 higher than the near row, which sits
        // on the quay line.
        var back = near ? 0 : 0.45;
        var baseV = near ? _quayV : _quayV - 0.06;
        // Starting just left of 0 and running past 1.02 lets the edge buildings be cut off by the
        // frame instead of leaving gaps.
        var u = _r.Range(-0.04, 0);
        while (u < 1.02)
        {
            var width = _r.Range(0.045, 0.08);
            var centre = u + width / 2;
            // Far buildings appear only where land lies under their footprint, and near ones
            // always. The centre is clamped because the first and last centres can fall outside
            // 0..1.
            if (_scene.IsLandAt(Math.Clamp(centre, 0, 1), width / 2) || near)
            {
                // Heights are 0.1–0.22 times the scene scale, and the far row gets 0.8 of that.
                Buildings.Paint(_canvas, _scene, centre, baseV, width,
                    _r.Range(0.1, 0.22) * _scene.Scale * (near ? 1 : 0.8), back, detailed: near);
            }
            u += width + _r.Range(0, 0.006);
        }
    }

    private void PaintCanal()
    {
        _canvas.FillRect(0, _quayV, 1, _quayV + 0.02,
            (pu, pv) => _scene.Shade(_quay, 0.1 + Texture.Bricks(pu, pv, _aspect, 0.01) * 0.6));
        var w = _canvas.Width;
        var h = _canvas.Height;
        Rgb[] canal = WaterBlur.Build(_canvas, _waterTop, 1.4, WaterBottom);
        // This is the pixel row of the water top; subtracting it turns a pixel row into a row
        // index in the blurred buffer, clamped at 0 where rounding could go below.
        var canalRow = (int)(_waterTop * h);
        _canvas.Shade((pu, pv, _) =>
        {
            // Pixels above the water top or below WaterBottom return null, so the shader leaves
            // them out.
            if (pv < _waterTop || pv > WaterBottom) return null;
            var t = pv - _waterTop;
            // The noise is centred on zero, so the sideways offset stays within ±0.006; the 160
            // vertical frequency makes the ripples thin horizontal streaks.
            var ripple = (_scene.Noise.Fbm(pu * _aspect * 12, pv * 160, 2) - 0.5) * 0.012;
            // The tint mix grows with depth into the water: 0.35 at the water top, and 0.65 when
            // 0.2 lower.
            return WaterBlur.Sample(canal, w, pu, Math.Max(0, (int)(pv * h) - canalRow), ripple)
                .Lerp(_tint, 0.35 + t * 1.5);
        });
    }

    private void PaintBridge() => new Bridge(this).PaintWhole();

    private void PaintGondola()
    {
        // A black hull in the canal with a pole rising from its stern.
        var focus = _scene.FocusU;
        // The boat is put 0.2–0.3 away from the focus, on the side with more room: a focus of 0.3
        // places it at 0.5–0.6, and a focus of 0.7 places it at 0.4–0.5. This keeps it clear of
        // the bridge, which stands at the focus.
        var u = focus + (focus < 0.5 ? 1 : -1) * _r.Range(0.2, 0.3);
        var hull = Swatches.Soot;
        // The hull is 0.12 wide at its top edge (0.868) and narrows to 0.09 at its bottom edge
        // (0.880). These heights are fixed and do not follow the water top.
        _canvas.FillPolygon(
            [new Vec(u - 0.06, 0.868), new Vec(u + 0.06, 0.868), new Vec(u + 0.045, 0.880), new Vec(u - 0.045, 0.880)],
            _scene.Shade(hull, 0.2));
        _canvas.DrawLine(new Vec(u + 0.03, 0.868), new Vec(u + 0.045, 0.810), 0.0018, _scene.Shade(hull, 0.3));
    }

    private void PaintNearQuay()
    {
        // The fill runs to 1.01 so that no unpainted row is left at the bottom edge.
        _canvas.FillRect(0, WaterBottom, 1, 1.01,
            (pu, pv) => _scene.Shade(_quay, Texture.Bricks(pu, pv, _aspect, 0.016) * 0.6));
        // When the lights are off, the lamp heads take the quay stone colour instead of glass.
        var lamp = _scene.LightsOn ? Swatches.LampGlass : _scene.Shade(_quay, 0.3);
        // Lamps stand at u = 0.12, 0.37, 0.62 and 0.87.
        for (var u = 0.12; u < 0.95; u += 0.25)
        {
            _canvas.DrawLine(new Vec(u, WaterBottom), new Vec(u, 0.850),
                0.004, _scene.Shade(Swatches.City.LampPost, 0.1));
            _canvas.FillCircle(new Vec(u, 0.842), 0.009, lamp, 1, 0);
            if (_scene.LightsOn) _canvas.AddGlow(new Vec(u, 0.842), 0.06, lamp, 0.35);
        }
    }

    /// <summary>
    /// A stone span running down the canal from the far water toward the
    /// viewer, widening as it comes nearer and humping in the middle. The side
    /// wall away from the focus shows the underside arch, filled with the
    /// darkened canal tint, and a lamp stands at each near corner.
    /// </summary>
    private sealed class Bridge
    {
        /// <summary>
        /// Greatest lift of the deck, reached at the middle of the span.
        /// </summary>
        private const double Hump = 0.035;
        /// <summary>
        /// Each edge of the span is sampled at Steps + 1 points, at t = 0, 0.05, …, 1.
        /// </summary>
        private const int Steps = 20;
        private readonly CanalCityLayout _city;
        private readonly Canvas _canvas;
        private readonly UniverseScene _scene;
        private readonly double _u;
        private readonly double _nearHalf;
        private readonly double _farHalf;
        private readonly Rgb _stone;

        public Bridge(CanalCityLayout city)
        {
            _city = city;
            _canvas = city._canvas;
            _scene = city._scene;
            _u = _scene.FocusU;
            // At scale 1 the near end's half-width is 0.075 and the far end's is 0.045.
            _nearHalf = 0.075 * _scene.Scale;
            _farHalf = 0.045 * _scene.Scale;
            _stone = _scene.Palette.Stone.Lighten(0.05);
        }

        public void PaintWhole()
        {
            PaintSideWall();
            PaintDeck();
            PaintParapet(-1);
            PaintParapet(1);
            PaintLamp(-1);
            PaintLamp(1);
        }

        /// <summary>
        /// t runs from 0 at the far water top to 1 at WaterBottom. HalfAt and VAt interpolate
        /// linearly, Rise is a sine hump that is zero at both ends, and TAt inverts VAt with
        /// clamping, ignoring the hump.
        /// </summary>
        private double HalfAt(double t) => _farHalf + (_nearHalf - _farHalf) * t;
        private double VAt(double t) => _city._waterTop + (WaterBottom - _city._waterTop) * t;
        private static double Rise(double t) => Math.Sin(t * Math.PI) * Hump;
        private double TAt(double pv) => Math.Clamp((pv - _city._waterTop) / (WaterBottom - _city._waterTop), 0, 1);

        private void PaintSideWall()
        {
            // The wall is drawn on the side facing the picture's centre: right of the bridge when
            // the focus is left of 0.5.
            var side = _u < 0.5 ? 1 : -1;
            var band = new List<Vec>();
            for (var i = 0; i <= Steps; i++)
            {
                var t = i / (double)Steps;
                band.Add(new Vec(_u + side * HalfAt(t), VAt(t) - Rise(t)));
            }
            // The lower edge is added in reverse so the outline closes without crossing itself. It
            // sits 1.12 times wider and 0.006 below the water line, so the wall flares out at its
            // foot.
            for (var i = Steps; i >= 0; i--)
            {
                var t = i / (double)Steps;
                band.Add(new Vec(_u + side * HalfAt(t) * 1.12, VAt(t) + 0.006));
            }
            Rgb underArch = _city._tint.Darken(0.55);
            var aspect = _city._aspect;
            _canvas.FillPolygon(band, (pu, pv) =>
            {
                var t = TAt(pv);
                var archTop = VAt(t) - Rise(t) * 0.55;
                // The dark arch fills only the middle of the span (0.2 < t < 0.8), below a curve
                // at 55% of the hump; the rest of the wall is dim brick.
                return t > 0.2 && t < 0.8 && pv > archTop
                    ? underArch
                    : _scene.Shade(_stone, -0.35 + Texture.Bricks(pu, pv, aspect, 0.008) * 0.6);
            });
        }

        private void PaintDeck()
        {
            var shape = new List<Vec>();
            for (var i = 0; i <= Steps; i++)
            {
                var t = i / (double)Steps;
                shape.Add(new Vec(_u - HalfAt(t), VAt(t) - Rise(t)));
            }
            for (var i = Steps; i >= 0; i--)
            {
                var t = i / (double)Steps;
                shape.Add(new Vec(_u + HalfAt(t), VAt(t) - Rise(t)));
            }
            _canvas.FillPolygon(shape, (_, pv) =>
            {
                var t = TAt(pv);
                // Where |sin(pv·420)| is below 0.15, a dark course is drawn, about every 0.0075 of
                // picture height. Brightness falls from 0.25 at mid-span to 0.10 at either end.
                var course = Math.Abs(Math.Sin(pv * 420)) < 0.15 ? -0.25 : 0;
                return _scene.Shade(_stone, 0.25 + course - Math.Abs(t - 0.5) * 0.3);
            });
        }

        private void PaintParapet(double edge)
        {
            // The parapet whose edge sign matches −LightSide is shaded dark (−0.2), and the other
            // is lit (0.35).
            Rgb wall = _scene.Shade(_stone, edge * -_scene.LightSide > 0 ? -0.2 : 0.35);
            for (var i = 0; i < Steps; i++)
            {
                var t0 = i / (double)Steps;
                var t1 = (i + 1) / (double)Steps;
                // The rail grows from 0.0072 high at the far end to almost 0.012 at the near end.
                var rail = 0.012 * (0.6 + t0 * 0.4);
                var a0 = new Vec(_u + edge * HalfAt(t0), VAt(t0) - Rise(t0));
                var a1 = new Vec(_u + edge * HalfAt(t1), VAt(t1) - Rise(t1));
                _canvas.FillPolygon(
                    [a0, a1, new Vec(a1.U, a1.V - rail), new Vec(a0.U, a0.V - rail)], wall);
            }
        }

        private void PaintLamp(double edge)
        {
            // Each lamp stands just inside a near corner of the deck, 0.012 above WaterBottom,
            // where the hump has fallen back to zero.
            var start = new Vec(_u + edge * _nearHalf * 0.95, VAt(1) - 0.012);
            Rgb lamp = _scene.LightsOn ? Swatches.LampGlass : _scene.Shade(_stone, 0.3);
            _canvas.DrawLine(start, new Vec(start.U, start.V - 0.06),
                0.003, _scene.Shade(Swatches.City.LampPost, 0.1));
            _canvas.FillCircle(new Vec(start.U, start.V - 0.066), 0.007, lamp, 1, 0);
            if (_scene.LightsOn)
                _canvas.AddGlow(new Vec(start.U, start.V - 0.066), 0.05, lamp, 0.3);
        }
    }
}
