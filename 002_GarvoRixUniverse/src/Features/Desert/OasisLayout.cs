/*
 * Paints an oasis around the scene's focus column, with the pool centred 0.10 below the ground
 * line there. Back palms, the grass rim, reeds and water are painted straight onto the canvas in
 * that order, each covering the previous layers. The camp and front palms are queued on a shared
 * Stage, and the stage is given an ellipse around the pool as a water area. The top of that
 * ellipse is returned so sand tufts are scattered only below it. Stage.Paint runs last, so
 * everything queued is drawn over the pool.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Desert;

/// <summary>The pool: sand rim, palms, reeds, sky-tinted water and a camp beside it.</summary>
internal sealed class OasisLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    /// <summary>
    /// _u and _poolV are the pool centre; _halfU and _halfV are the water ellipse's half-width and
    /// half-height, so at Scale 1 the water is 0.34 wide and 0.07 tall.
    /// </summary>
    private readonly double _aspect, _u, _poolV, _halfU, _halfV;

    private OasisLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas; _scene = scene; _r = scene.Random; _aspect = canvas.Aspect;
        _u = scene.FocusU;
        _poolV = scene.GroundV(_u) + 0.10;
        _halfU = 0.17 * scene.Scale; _halfV = 0.035 * scene.Scale;
    }

    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var stage = new Stage(canvas, scene);
        // Tufts with a smaller v than the returned value would land on or above the pool, so they
        // are skipped.
        double poolTopV = new OasisLayout(canvas, scene).Paint(stage);
        SandTufts.Scatter(stage, 6, minV: poolTopV);
        stage.Paint();
    }

    private double Paint(Stage stage)
    {
        PaintBackPalms();
        Rgb grass = PaintRim();
        PaintReeds(grass);
        PaintWater();
        PlaceCamp(stage);
        PlaceFrontPalms(stage);
        // The reserved ellipse is 1.3 times wider and 1.5 times taller than the water, which takes
        // in the grass rim around it.
        stage.ReserveArea(PropKind.Water, (pu, pv) =>
        {
            double du = (pu - _u) / (_halfU * 1.3), dv = (pv - _poolV) / (_halfV * 1.5);
            return du * du + dv * dv < 1;
        });

        // At Scale 1 this is _poolV - 0.0525, the upper edge of the reserved ellipse.
        return _poolV - _halfV * 1.5;
    }

    private void PaintBackPalms()
    {
        // This separate stage is painted before the method returns, so back palms end up beneath
        // the rim and water, unlike the front palms on the shared stage.
        var stage = new Stage(_canvas, _scene);
        for (int i = 0, n = 4 + _r.Next(3); i < n; i++)
        {
            double pu = _u + _r.Range(-1.1, 1.1) * _halfU;
            // Their bases sit 0.3 to 0.9 half-heights above the pool centre, so they stand on the
            // far bank.
            double pv = _poolV - _halfV * _r.Range(0.3, 0.9);
            double h = _r.Range(0.16, 0.30) * _scene.Scale, lean = _r.Range(-0.5, 0.5);
            stage.PlaceFixed(PropKind.Standing,
                Footprint.Point(pu, pv), (c, sc) => JunglePlants.Palm(c, sc, pu, pv, h, lean));
        }
        stage.Paint();
    }

    /// <returns>grass colour, reused for the reeds</returns>
    private Rgb PaintRim()
    {
        UniverseScene scene = _scene;
        double aspect = _aspect;
        Rgb grass = Tint.Desert(scene, Swatches.Desert.OasisGrass);
        var rim = new Vec[64];
        for (int i = 0; i < rim.Length; i++)
        {
            // The rim is at least 1.12 times the pool's size, plus noise, and 0.25 more
            // vertically. For example, with a noise value of 0 it spans 1.12 half-widths by 1.37
            // half-heights, so grass shows around the water painted later.
            double a = 2 * Math.PI * i / rim.Length, wobble = 1.12 + scene.Noise.Fbm1D(i * 0.35 + 17, 3) * 0.5;
            rim[i] = new Vec(_u + Math.Cos(a) * _halfU * wobble, _poolV + Math.Sin(a) * _halfV * (wobble + 0.25));
        }
        _canvas.FillPolygon(rim, (pu, pv) =>
        {
            double grain = scene.Noise.Fbm(pu * aspect * 200, pv * 40, 2);
            double damp = scene.Noise.Fbm(pu * aspect * 12 + 5, pv * 30, 3);
            // Only damp values above 0.55 move the grass toward the dry colour, and the blend is
            // capped at 0.6. For example, a damp value of 0.65 gives a blend of 0.3.
            var c = grass.Lerp(Tint.Desert(scene, Swatches.Desert.DryPatch), Math.Clamp((damp - 0.55) * 3, 0, 0.6));
            // The -0.15 offset darkens the rim overall, so a grain value of 0.5 still shades by
            // -0.15.
            return scene.Shade(c, (grain - 0.5) * 0.9 - 0.15);
        });
        return grass;
    }

    private void PaintReeds(Rgb grass)
    {
        for (int i = 0; i < 10; i++)
        {
            double a = _r.Range(0, 2 * Math.PI);
            // The reeds sit on an ellipse at 1.02 and 1.05 times the water outline, just outside
            // its edge.
            var at = new Vec(_u + Math.Cos(a) * _halfU * 1.02, _poolV + Math.Sin(a) * _halfV * 1.05);
            GroundPlants.GrassTuft(_canvas, _scene, at.U, at.V, _r.Range(0.02, 0.035) * _scene.Scale, grass.Lighten(0.1));
        }
    }

    private void PaintWater()
    {
        var pool = new Vec[40];
        for (int i = 0; i < pool.Length; i++)
        {
            double a = 2 * Math.PI * i / pool.Length;
            pool[i] = new Vec(_u + Math.Cos(a) * _halfU, _poolV + Math.Sin(a) * _halfV);
        }

        UniversePalette palette = _scene.Palette;
        double surface = _poolV - _halfV;
        var tint = palette.SkyHorizon.Lerp(palette.SkyTop, 0.5);
        Rgb[] soft = WaterBlur.Build(_canvas, surface, 1.0, 1.0);
        // Rows are counted from the water's top edge so they index into the buffer that
        // WaterBlur.Build made from that surface. Rows above the surface are clamped to 0.
        int topRow = (int)(surface * _canvas.Height);
        _canvas.FillPolygon(pool, (pu, pv) =>
        {
            double depth = pv - surface;
            double ripple = (_scene.Noise.Fbm(pu * _aspect * 10, pv * 200, 2) - 0.5) * 0.006;
            var blurred = WaterBlur.Sample(soft, _canvas.Width, pu, Math.Max(0, (int)(pv * _canvas.Height) - topRow), ripple);
            // The darkening grows with depth: 0.15 at the top edge, 0.30 at the centre and 0.45 at
            // the bottom edge.
            return blurred.Lerp(tint, 0.35).Darken(0.15 + depth / _halfV * 0.15);
        });
    }

    private void PlaceCamp(Stage stage)
    {
        double aspect = _aspect;
        // The tent goes on the side nearer the picture centre, so a focus left of 0.5 puts it to
        // the right.
        double tentSide = _u < 0.5 ? 1 : -1;
        double tentSize = 0.05 * _scene.Scale;
        // The tent term is divided by aspect to turn it into u units. At Scale 1 with aspect 1.5
        // and a draw of 1.85, the offset is 0.3145 + 0.0433, about 0.358.
        double tentU = _u + tentSide * (_halfU * _r.Range(1.75, 1.95) + tentSize * 1.3 / aspect);
        // When the tent would fall too near an edge or off land, the whole camp is skipped: tent,
        // camel and fire.
        if (tentU <= 0.04 || tentU >= 0.96 || !_scene.IsLandAt(tentU, 0.02))
        {
            return;
        }

        double tentV = _poolV + _r.Range(-0.01, 0.02);
        stage.PlaceFixed(PropKind.Standing,
            Footprint.Round(tentU, tentV, tentSize / aspect, aspect), (c, sc) => Rural.Tent(c, sc, tentU, tentV, tentSize));

        double camelSize = 0.04 * _scene.Scale;
        // The camel lies beyond the tent on the same side and faces -tentSide, back toward the
        // tent.
        double camelU = tentU + tentSide * (tentSize * 1.4 + camelSize) / aspect;
        double camelV = tentV + 0.025;
        var camel = Tint.Desert(_scene, Swatches.Desert.Camel);
        stage.Place(PropKind.Standing, Footprint.Round(camelU, camelV, camelSize * 1.2 / aspect, aspect),
            (c, _) => Creatures.Camel(c, camelU, camelV, camelSize, -tentSide, camel, kneeling: true));

        if (!_scene.LightsOn)
        {
            return;
        }

        // The fire sits on the pool side of the tent and is only added when the lights are on.
        var fire = new Vec(tentU - tentSide * 0.05 * _scene.Scale, tentV + 0.012);
        stage.Effect(fire.V, (c, _) =>
        {
            c.FillCircle(fire, 0.006, Swatches.Firelight, 1);
            c.AddGlow(fire, 0.06, Swatches.FireGlow, 0.55);
        });
    }

    private void PlaceFrontPalms(Stage stage)
    {
        int count = 2 + _r.Next(2);
        for (int i = 0; i < count; i++)
        {
            // Even indices go left and odd ones go right, 0.9 to 1.4 half-widths out. A v of 1.2
            // to 2.5 half-heights below the centre puts them in front of the pool.
            double pu = _u + (i % 2 == 0 ? -1 : 1) * _r.Range(_halfU * 0.9, _halfU * 1.4);
            double pv = _poolV + _halfV * _r.Range(1.2, 2.5);
            double h = _r.Range(0.26, 0.38) * _scene.Scale, lean = _r.Range(-0.6, 0.6);
            stage.PlaceFixed(PropKind.Standing, Footprint.Round(pu, pv, h * 0.05 / _aspect, _aspect), (c, sc) => JunglePlants.Palm(c, sc, pu, pv, h, lean));
        }
    }
}

/// <summary>Grass tufts scattered on the sand, each with a small shadow.</summary>
internal static class SandTufts
{
    public static void Scatter(Stage stage, int count, double minV = 0)
    {
        UniverseScene scene = stage.Scene;
        IRandomSource r = scene.Random;
        Rgb straw = Tint.Desert(scene, Swatches.Desert.Straw);
        for (int i = 0; i < count; i++)
        {
            // The power of 0.7 biases h toward 1. That same h sets both the depth down the picture
            // and the height, so lower tufts are taller.
            double u = r.Range(0.03, 0.97), h = Math.Pow(r.NextDouble(), 0.7);
            // v spans from 0.04 below the ground line down to 0.97. For example, h = 0.5 lands
            // halfway and gives a height of 0.012 + 0.015 = 0.027.
            double v = scene.GroundV(u) + 0.04 + h * (0.97 - scene.GroundV(u) - 0.04);
            // count is a number of attempts, so rejected tufts make the final count smaller.
            if (v < minV)
            {
                continue;
            }

            double height = 0.012 + h * h * 0.06;
            stage.Place(PropKind.Standing, Footprint.Round(u, v, height * 0.5 / stage.Aspect, stage.Aspect),
                (c, sc) => GroundPlants.GrassTuft(c, sc, u, v, height, straw), new ShadowCast(0.3));
        }
    }
}
