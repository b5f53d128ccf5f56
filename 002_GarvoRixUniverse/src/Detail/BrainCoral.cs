/*
 * Paints a brain-coral mound: a faint dark oval under it, then one polygon whose pixels are shaded
 * by Light. The outline is a ridged upper half ellipse standing on baseV plus a shallow lower half
 * ellipse for the foot. Light treats the upper part as a hemisphere and carves winding grooves
 * into it from noise. The random offset makes the ridges and grooves of each mound differ.
 */
namespace GarvoRix.Universe.Detail;

/// <summary>A mound of coral like a brain: rounded, heavily ridged, and flat along
/// its bottom.</summary>
public sealed class BrainCoral
{
    const int Steps = 20;

    readonly Canvas _canvas;
    readonly UniverseScene _scene;
    readonly double _u, _baseV, _half, _height, _foot, _offset;
    readonly Rgb _color;

    BrainCoral(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color, double offset)
    {
        _canvas = canvas; _scene = scene; _u = u; _baseV = baseV; _color = color;
        _half = size / canvas.Aspect;          // horizontal extent → a round top
        _height = size * 0.8;
        // How far the foot's underside bulges below baseV.
        _foot = size * 0.14;
        _offset = offset;
    }

    public static void Paint(Canvas canvas, UniverseScene scene,
        double u, double baseV, double size, Rgb color)
    {
        var mound = new BrainCoral(canvas, scene, u, baseV, size, color,
            scene.Random.Next(1000));

        mound.Shadow();
        canvas.FillPolygon(mound.Outline(), mound.Light);
    }

    void Shadow()
    {
        _canvas.FillPolygon(Shapes.Oval(_u, _baseV + _foot * 0.3, _half * 0.95, _foot * 1.1), Swatches.Abyss, 0.2);
    }

    /// <summary>Top first, across uneven ridges, then the flat foot back down.</summary>
    List<Vec> Outline()
    {
        var points = new List<Vec>();

        for (var i = 0; i <= Steps; i++)
        {
            // Angles run from π to 0, so the top is traced left to right; ridge scales each point
            // by up to 6% either way.
            var angle = Math.PI - Math.PI * i / Steps;
            var ridge = 1 + (_scene.Noise.Fbm1D(i * 0.45 + _offset, 2) - 0.5) * 0.12;
            points.Add(new Vec(_u + Math.Cos(angle) * _half * ridge, _baseV - Math.Sin(angle) * _height * ridge));
        }

        // The foot is traced back right to left, skipping both ends because the top arc already
        // holds them.
        for (var i = 1; i < Steps; i++)
        {
            var angle = Math.PI * i / Steps;
            points.Add(new Vec(_u + Math.Cos(angle) * _half, _baseV + Math.Sin(angle) * _foot));
        }

        return points;
    }

    Rgb? Light(double pu, double pv)
    {
        var nx = Math.Clamp((pu - _u) / _half, -1.0, 1.0);
        var ny = Math.Clamp((_baseV - pv) / _height, -1.0, 1.0);
        var nz = Math.Sqrt(Math.Max(0, 1 - nx * nx - ny * ny));

        // Pixels in the foot below baseV are flat and dark, rounded only from side to side.
        if (pv > _baseV)
        {
            return _scene.Shade(_color, -0.55 + _scene.Round(pu, _u, _half) * 0.15);
        }

        var side = _scene.LightSide;
        var lit = -nx * side * 0.55 + ny * 0.45 + nz * 0.40;

        // The lobe and tier angles feed the noise, so the grooves follow the mound's curve. Where
        // lobed is below 0.45 a groove cuts in, up to -0.5 deep, and values near 1 lift the crests
        // by up to 0.12.
        var lobeAngle = Math.Asin(nx);
        var tierAngle = Math.Asin(ny);
        var lobed = Math.Abs(Math.Sin((_scene.Noise.Fbm(lobeAngle * 1.3 + _offset, tierAngle * 1.3 + _offset * 0.37, 2) * 5 + lobeAngle * 1.6 + tierAngle * 0.5) * Math.PI));
        var grooves = -0.5 * (1 - Math.Clamp(lobed / 0.45, 0.0, 1.0));
        var crests = Math.Pow(lobed, 4) * 0.12;

        return _scene.Shade(_color, Math.Clamp(lit * 0.75 - 0.20 + grooves + crests, -1.0, 1.0));
    }
}
