/*
 * Draws a scallop shell resting on the bed: a shade pool, then two flat ears, then a ribbed fan,
 * in that order so each later fill covers the one before. All three share the fields fixed once in
 * the constructor. The fan's rim and its per-point lighting both use Reach and RibPhase, which tie
 * every angle from straight up the beak to a rib. As a result the scalloped edge and the lit faces
 * line up rib for rib.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

public sealed class Seashell
{
    private const int Ribs = 13;
    private const double Spread = 1.02;

    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly double _u;
    private readonly double _baseV;
    private readonly double _size;
    private readonly Rgb _color;
    private readonly Rgb _band;
    private readonly Vec _beak;
    private readonly double _aspect;

    private Seashell(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color)
    {
        _canvas = canvas;
        _scene = scene;
        _u = u;
        _baseV = baseV;
        _size = size;
        _color = color;
        _band = color.Lerp(Swatches.Seashell.Band, 0.5);
        _aspect = canvas.Aspect;
        // The beak, where the fan's rays meet, sits 7% of size above the base line.
        _beak = new Vec(u, baseV - size * 0.07);
    }

    public static void Scallop(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color)
    {
        // Order matters: the fan is filled last, so it hides the ears' inner corners and the
        // middle of the shadow.
        var shell = new Seashell(canvas, scene, u, baseV, size, color);
        shell.Shadow();
        shell.Ears();
        shell.Fan();
    }

    /// <summary>Where the shell meets the water: a low band of shade under the beak.</summary>
    private void Shadow()
    {
        double unitsWide = _size * 0.5 / _aspect;
        double unitsDeep = _size * 0.06;
        Rgb shade = Swatches.Abyss;
        _canvas.FillPolygon(Shapes.Oval(_u, _baseV, unitsWide, unitsDeep), shade, 0.2);
        _canvas.FillPolygon(Shapes.Oval(_u, _baseV, unitsWide * 0.6, unitsDeep * 0.7), shade, 0.25);
    }

    /// <summary>One flat wing either side, angled out from the hinge.</summary>
    private void Ears()
    {
        Ear(-1, 0.3);
        Ear(1, 0.24);
    }

    private void Ear(int side, double length)
    {
        double reach = side * length * _size / _aspect;
        // Places the ear's upper corner at 0.2 size from the beak along the fan's outermost ray,
        // at angle Spread, so the ear meets the fan's side.
        double outerU = _u + side * Math.Sin(Spread) * 0.2 * _size / _aspect;
        double outerV = _beak.V - Math.Cos(Spread) * 0.2 * _size;
        Vec[] wing =
        [
            new Vec(_u, _baseV),
            new Vec(_u + reach * 0.75, _baseV - _size * 0.02),
            new Vec(_u + reach, _baseV - _size * 0.07),
            new Vec(_u + reach * 0.92, outerV - _size * 0.02),
            new Vec(outerU, outerV),
            _beak
        ];
        _canvas.FillPolygon(wing, (pu, pv) =>
        {
            double t = (pu - _u) * _aspect / _size;
            // Grain gives 28 fine ridges per size across the ear, sharpened by the fourth power,
            // each darkening by up to 0.15. Seam adds up to -0.25 over the lowest 6% of size.
            double grain = Math.Pow(0.5 + 0.5 * Math.Cos(t * double.Pi * 28), 4) * -0.15;
            double seam = Math.Clamp((pv - (_baseV - _size * 0.06)) / (_size * 0.06), 0, 1) * -0.25;
            return _scene.Shade(_color,
                -0.08 + grain + seam + _scene.Round(pu, _u, _size * 0.6 / _aspect) * 0.25);
        });
    }

    /// <summary>The ribbed fan: every rib lit for itself.</summary>
    private void Fan()
    {
        var rim = new List<Vec> { _beak };
        // 104 steps is 8 per rib across the 13 ribs, so every rib bite has the same number of rim
        // points.
        const int steps = 104;
        for (int step = 0; step <= steps; step++)
        {
            double angle = -Spread + 2 * Spread * step / steps;
            double reach = Reach(angle) * RimScallop(angle);
            rim.Add(new Vec(_u + Math.Sin(angle) * reach / _aspect,
                _beak.V - Math.Cos(angle) * reach));
        }
        _canvas.FillPolygon(rim, Light);
    }

    /// <summary>How far the fan reaches at an angle from straight up the beak.</summary>
    private double Reach(double angle)
        => _size * (1 - 0.3 * Math.Pow(angle / Spread, 2));

    /// <summary>Small bites out of the rim, one to a rib.</summary>
    private static double RimScallop(double angle)
        => 1 + 0.035 * Math.Sin(double.Pi * RibPhase(angle));

    /// <summary>Where a ray sits within its rib: 0 at the crest beside the lit face, 1 at the valley beside the shadowed one.</summary>
    private static double RibPhase(double angle)
    {
        // Maps angles from -Spread to +Spread onto 0 to 13 and keeps the fraction. Angle 0 gives
        // wave 6.5 and phase 0.5, the middle of the seventh rib.
        double wave = (angle + Spread) / (2 * Spread) * Ribs;
        return wave - Math.Floor(wave);
    }

    private Rgb? Light(double pu, double pv)
    {
        double dx = (pu - _u) * _aspect;
        double dy = _beak.V - pv;
        // Atan2 with dx first measures from straight up the beak, matching the Sin and Cos layout
        // Fan uses for the rim.
        double angle = Math.Atan2(dx, dy);
        double radius = Math.Clamp(
            Math.Sqrt(dx * dx + dy * dy) / Reach(Math.Clamp(angle, -Spread, Spread)), 0, 1);
        double along = RibPhase(angle);
        // Reach fades the rib and band shading in from the beak; it is full from radius about 0.56
        // outward.
        double reach = Math.Min(1, radius * 1.8);
        double facing = Math.Cos(double.Pi * along) * _scene.LightSide;
        // Valley is 1 at rib boundaries and 0 mid-rib, while facing swings from +LightSide at
        // phase 0 to -LightSide at phase 1.
        double valley = Math.Pow(1 - Math.Sin(double.Pi * along), 3);
        double tone = (facing * 0.3 - valley * 0.3 + Math.Sin(double.Pi * along) * 0.08) * reach;
        // Ridges that hold shade even lit: a body's own lines, not cast shade.
        double ridge = Math.Pow(0.5 + 0.5 * Math.Cos(radius * double.Pi * 22), 8) * -0.12 * reach;
        double rim = _scene.Round(pu, _u, _size * 0.75 / _aspect) * 0.25 + 0.12 * (1 - radius)
                   - Math.Pow(radius, 8) * 0.25;
        // The growth bands: pale stripes running round the fan.
        double band = Math.Clamp(
            (Math.Sin(radius * double.Pi * 4.5 - 0.8 + Math.Sin(angle * 9) * 0.15) - 0.35) * 2.2, 0, 1) * 0.55 * reach;
        return _scene.Shade(_color.Lerp(_band, band), tone + ridge + rim - 0.05);
    }
}
