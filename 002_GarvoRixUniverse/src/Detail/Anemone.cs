/*
 * Paints one sea anemone from the bottom up: a back row of tentacles, the flesh column over them,
 * a front row over that, and a glow when the scene's lights are on. The constructor draws the sway
 * and then the colour from the scene's shared random source, so changing that order shifts every
 * later random draw in the scene. Both colours pass through the underwater tint; the column's
 * colour is first pulled halfway to the column tint and darkened.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>A sea anemone: a stalk of living flesh with a mouth full of tentacles.</summary>
public sealed class Anemone
{
    readonly Canvas _canvas;
    readonly UniverseScene _scene;
    readonly double _u, _baseV, _height, _aspect;
    readonly double _sway;
    readonly Rgb _tentacle, _column;

    Anemone(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        var random = scene.Random;
        _canvas = canvas; _scene = scene; _u = u; _baseV = baseV; _height = height;
        _aspect = canvas.Aspect;
        _sway = random.Range(-0.35, 0.35);

        Rgb colour = Swatches.Anemone.Colours[random.Next(Swatches.Anemone.Colours.Length)];
        _tentacle = Tint.Underwater(scene, colour);
        _column = Tint.Underwater(scene, colour.Lerp(Swatches.Anemone.ColumnTint, 0.5).Darken(0.15));
    }

    public static void Paint(Canvas canvas, UniverseScene scene,
        double u, double baseV, double height)
    {
        var a = new Anemone(canvas, scene, u, baseV, height);
        a.Tentacles(back: true);
        a.Column();
        a.Tentacles(back: false);
        a.Glow();
    }

    /// <summary>
    /// The mouth rim sits 0.40 of the height above the base; its half width is divided by aspect so
    /// it stays in proportion on screen.
    /// </summary>
    double MouthV => _baseV - _height * 0.40;
    double MouthHalf => _height * 0.22 / _aspect;

    void Column()
    {
        var bulge = _height * 0.13 / _aspect;
        // The column flares out from the foot to a waist at 0.20 of the height, 0.8 as wide as the
        // foot, then opens out to the mouth.
        var outline = new Vec[]
        {
            new(_u - bulge, _baseV),
            new(_u + bulge, _baseV),
            new(_u + bulge * 0.8, _baseV - _height * 0.20),
            new(_u + MouthHalf, MouthV),
            new(_u - MouthHalf, MouthV),
            new(_u - bulge * 0.8, _baseV - _height * 0.20),
        };

        _canvas.FillPolygon(outline, (pu, pv) =>
        {
            // Runs from 0 at the foot to 1 at the mouth, so the column lightens by 0.15 going up.
            var above = (_baseV - pv) / (_height * 0.4);
            return _scene.Shade(_column, _scene.Round(pu, _u, MouthHalf) * 0.5 - 0.15 + above * 0.15);
        });
    }

    void Tentacles(bool back)
    {
        const int count = 9;
        for (var i = 0; i < count; i++)
        {
            // Front tentacles spread from -1 to 1 across the rim. The back row is shifted half a
            // step, from -0.875 to 1.125, so it shows between them.
            var spread = ((i + (back ? 0.5 : 0)) / (count - 1)) * 2 - 1;
            // Edge tentacles are shorter: at spread 1 a front tentacle is 0.6 × 0.75 = 0.45 of the
            // height.
            var length = _height * (back ? 0.55 : 0.6) * (1 - 0.25 * spread * spread);
            // The ternary binds loosest, so back tentacles get a flat -0.3 and only front ones
            // vary with spread and light side.
            var lit = back ? -0.3 : 0.1 + spread * -_scene.LightSide * 0.25;
            Tentacle(spread, length, back ? 0.85 : 1, _scene.Shade(_tentacle, lit));
        }
    }

    /// <summary>One tentacle, from the mouth's rim up — a chain of segments, each a
    /// little further over, tapering to a point and a bead of itself.</summary>
    void Tentacle(double spread, double length, double rimScale, Rgb colour)
    {
        const int segments = 6;

        var at = new Vec(_u + spread * MouthHalf * 0.85 * rimScale, MouthV + _height * 0.02);
        var from = at;
        var thickness = _height * 0.07;

        for (var i = 1; i <= segments; i++)
        {
            var t = (double)i / segments;
            // Sideways reach grows linearly and the sway grows quadratically, so the tips bend
            // most; the rise follows sin(0.45πt) and is nearly level at the tip.
            var reach = spread * 0.95 * t;
            var flutter = _sway * t * t;

            var to = new Vec(
                at.U + (reach + flutter) * length / _aspect,
                at.V - Math.Sin(t * Math.PI * 0.45) * length * 0.9);

            // Width tapers to 0.3 of thickness at the tip, and the last two segments, at t 0.83
            // and 1, are drawn lighter.
            var width = thickness * (1 - 0.7 * t);
            _canvas.DrawLine(from, to, width, t > 0.8 ? colour.Lighten(0.25) : colour, 1);
            from = to;
        }

        _canvas.FillCircle(from, thickness * 0.35, colour.Lighten(0.35));
    }

    /// <summary>Stinging cells, glowing faintly when the scene's lights are on.</summary>
    void Glow()
    {
        if (_scene.LightsOn)
        {
            _canvas.AddGlow(new Vec(_u + _sway * _height * 0.3 / _aspect, MouthV - _height * 0.3),
                _height * 0.7, _tentacle.Lighten(0.5), 0.35);
        }
    }
}
