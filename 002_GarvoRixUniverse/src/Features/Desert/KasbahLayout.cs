/*
 * Paints a kasbah on a hill: a noise-roughened rock dome, a jagged mud wall with a granary tower,
 * four rings of mud blocks and towers with windows, and then staged palms and tufts. The
 * constructor fixes the shared geometry (centre _u, foot _baseV, _half, _hillHeight), which
 * HillTop and every painter read. Painting runs back to front, from hill to wall and from the
 * highest terrace down to the lowest, so nearer blocks overlap farther ones. All rolls come from
 * scene.Random in painting order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Desert;

/// <summary>
/// Kasbah: a hill of stepped mud blocks and towers with oven windows lit
/// in orange, palms at the edges, and tufts underfoot.
/// </summary>
internal sealed class KasbahLayout
{
    private const int Terraces = 4;

    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect;
    private readonly double _u;
    private readonly double _baseV;
    private readonly double _half;
    private readonly double _hillHeight;
    private readonly Rgb _mud;
    private readonly Rgb _rock;
    private readonly ValueNoise _noise;

    private KasbahLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
        _u = scene.FocusU;
        _baseV = scene.GroundV(_u) + 0.1;
        _half = 0.30 * scene.Scale;
        // Capped so the hilltop, _baseV − _hillHeight, never rises above v = 0.2 before noise.
        _hillHeight = Math.Min(0.26 * scene.Scale, _baseV - 0.2);
        _mud = Tint.Desert(scene, Swatches.Desert.Mud);
        _rock = Tint.Desert(scene, Swatches.Desert.KasbahRock);
        // Hill and wall texture come from this separately seeded noise, not from the random
        // stream.
        _noise = new ValueNoise(scene.Recipe.Seed + 77);
    }

    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        Stage stage = new Stage(canvas, scene);
        new KasbahLayout(canvas, scene).Paint(stage);
        SandTufts.Scatter(stage, 8);
        stage.Paint();
    }

    private void Paint(Stage stage)
    {
        PaintHill();
        PaintGranary();
        // Runs from terrace 3 down to 0, so lower, wider terraces cover the feet of higher ones.
        for (int level = Terraces - 1; level >= 0; level--)
        {
            PaintTerrace(level);
        }

        // Reserved before the palms and tufts are put on the stage.
        stage.Reserve(PropKind.Structure,
            new Footprint(_u, _baseV, _half, _hillHeight * 0.6));
        PlacePalms(stage);
    }

    /// <summary>The kasbah hill surface: rounded dome, flattened toward the edges.</summary>
    private double HillTop(double hu)
    {
        double d = (hu - _u) / _half;
        // Equals 1 at the centre, about 0.64 halfway out (d = 0.5), and 0 at and beyond the edges.
        double shape = Math.Abs(d) >= 1 ? 0.0 : Math.Pow(Math.Cos(d * Math.PI / 2), 1.3);
        // The noise bump is scaled by shape too, so the outline meets _baseV cleanly at both
        // edges.
        return _baseV - _hillHeight * shape - (_noise.Fbm1D(hu * 30 + 3, 3) - 0.5) * 0.012 * shape;
    }

    private void PaintHill()
    {
        _canvas.Shade((pu, pv, _) =>
        {
            // Only pixels inside the half-width, below the outline and at most 0.01 under the foot
            // are painted.
            if (Math.Abs(pu - _u) >= _half || pv < HillTop(pu) || pv > _baseV + 0.01)
            {
                return null;
            }

            double rim = _scene.Round(pu, _u, _half) * 0.5;
            double grain = (_noise.Fbm(pu * _aspect * 14 + 9, pv * 40, 3) - 0.5) * 0.6;
            // Darkens with distance under the outline: 0.1 down subtracts 0.15.
            return _scene.Shade(_rock, rim + grain - (pv - HillTop(pu)) * 1.5);
        });
    }

    /// <summary>A mud wall in <see cref="Swatches.Desert.Mud"/> along the hill, with a granary tower at one end.</summary>
    private void PaintGranary()
    {
        double left = _u - _half * _r.Range(0.35, 0.5);
        double right = _u + _half * _r.Range(0.05, 0.25);
        // Strips step 0.004 but are 0.0045 wide, so they overlap and leave no seams.
        for (double x = left; x < right; x += 0.004)
        {
            // The wall stands 0.04·Scale above the hill, with a noise jag on top.
            double top = HillTop(x) - 0.04 * _scene.Scale - (_noise.Fbm1D(x * 80, 4) - 0.5) * 0.008;
            _canvas.FillRect(x, top, x + 0.0045, HillTop(x) + 0.01, (pu, pv) =>
                _scene.Shade(_mud, -0.05 + Grain(pu, pv)));
        }

        // Granary tower at one end of the wall.
        double center = _r.Chance(0.5) ? left : right;
        Block(center - 0.025 * _scene.Scale, center + 0.025 * _scene.Scale,
            HillTop(center) - 0.08 * _scene.Scale, HillTop(center) + 0.01, _mud, true, false);
    }

    private void PaintTerrace(int level)
    {
        // Level 0 spans 0.92 of _half and level 3 only 0.41; each level sits 20% of the hill
        // height higher.
        double half = _half * (0.92 - level * 0.17);
        double baseV = _baseV - level * _hillHeight * 0.2 + 0.005;
        double x = _u - half;
        while (x < _u + half)
        {
            double width = _r.Range(0.035, 0.07) * _scene.Scale;
            double right = Math.Min(x + width, _u + half);
            bool tower = _r.Chance(0.18);
            double height = (tower ? _r.Range(0.12, 0.16) : _r.Range(0.05, 0.09)) * _scene.Scale;
            double top = baseV + _r.Range(-0.008, 0.008);
            if (tower)
            {
                // Towers keep 70% of the rolled width, so they read narrow and tall.
                right = x + (right - x) * 0.7;
            }

            Block(x, right, top - height, top,
                _mud.Lerp(_rock, _r.Range(0, 0.25)), tower, windows: true);
            // The next block starts up to 0.008 back (overlap) or up to 0.004 ahead (gap).
            x = right + _r.Range(-0.008, 0.004);
        }
    }

    private void PlacePalms(Stage stage)
    {
        int count = 2 + _r.Next(3);
        for (int i = 0; i < count; i++)
        {
            // A random side at 0.5 to 1.2 half-widths from the centre, so some palms stand beyond
            // the hill.
            double pu = _u + (_r.Chance(0.5) ? -1 : 1) * _r.Range(_half * 0.5, _half * 1.2);
            double pv = _baseV + _r.Range(0.02, 0.07);
            double ph = _r.Range(0.14, 0.22) * _scene.Scale;
            double lean = _r.Range(-0.4, 0.4);
            // Palms that fail the land test are dropped, not moved, so fewer than count may
            // appear; their rolls are still spent.
            if (_scene.IsLandAt(pu, 0.02))
            {
                stage.PlaceFixed(PropKind.Standing, Footprint.Round(pu, pv, ph * 0.05 / _aspect, _aspect),
                    (canvas, scene) => JunglePlants.Palm(canvas, scene, pu, pv, ph, lean));
            }
        }
    }

    /// <summary>
    /// Sums a fine grain and a coarser mottling, each centred by subtracting 0.5.
    /// </summary>
    private double Grain(double u, double v) =>
        (_noise.Fbm(u * _aspect * 120, v * 90, 2) - 0.5) * 0.25 +
        (_noise.Fbm(u * _aspect * 18 + 40, v * 30, 2) - 0.5) * 0.2;

    private void Block(double left, double right, double top, double bottom, Rgb mud,
        bool tower, bool windows)
    {
        double width = right - left;
        // Towers narrow by 8% of the width on each side at the top, and the crenels follow that
        // taper.
        double taper = tower ? width * 0.08 : 0.0;
        // Walls are painted first, so crenels and windows land over them.
        PaintWalls(left, right, top, bottom, mud, taper);
        if (tower)
        {
            PaintCrenels(left, right, top, mud, taper);
        }

        if (windows)
        {
            PaintWindows(left, right, top, bottom, mud);
        }
    }

    /// <summary>The mud block's shaded side slab, lit top face and front wall.</summary>
    private void PaintWalls(double left, double right, double top, double bottom, Rgb mud,
        double taper)
    {
        double width = right - left;
        double light = _scene.LightSide;
        // The slab and the top face extend toward LightSide by 18% of the width. lift converts
        // width to v through the aspect, so the top face rises.
        double depthX = light * width * 0.18;
        double lift = width * _aspect * 0.12;
        double farEdge = light > 0 ? right : left;
        // nearEdge is the tapered top corner on that side, so the slab's inner edge follows the
        // front wall's slanted side.
        double nearEdge = farEdge - light * taper;
        _canvas.FillPolygon(new[]
        {
            new Vec(nearEdge, top), new Vec(nearEdge + depthX, top - lift),
            new Vec(farEdge + depthX, bottom - lift), new Vec(farEdge, bottom)
        }, (pu, pv) => _scene.Shade(mud, -0.55 + Grain(pu, pv)));
        _canvas.FillPolygon(new[]
        {
            new Vec(left + taper, top), new Vec(right - taper, top),
            new Vec(right - taper + depthX, top - lift), new Vec(left + taper + depthX, top - lift)
        }, _scene.Shade(mud, 0.3));
        // The front is painted last, covering the inner edges of the slab and top. It darkens by
        // 0.6 per unit of v below top.
        _canvas.FillPolygon(new[]
        {
            new Vec(left + taper, top), new Vec(right - taper, top),
            new Vec(right, bottom), new Vec(left, bottom)
        }, (pu, pv) => _scene.Shade(mud, 0.05 + Grain(pu, pv) - (pv - (top)) * 0.6));
    }

    /// <summary>Crenels: a few tooth blocks along the tower top plus muddy streaks under the crest.</summary>
    private void PaintCrenels(double left, double right, double top, Rgb mud, double taper)
    {
        double width = right - left;
        int count = 3 + _r.Next(2);
        // Sets count teeth with count − 1 equal gaps: for 3 teeth the width splits into 5 slots,
        // and teeth fill slots 0, 2 and 4.
        double toothWidth = (width - 2 * taper) / (count * 2 - 1);
        for (int i = 0; i < count; i++)
        {
            double x = left + taper + i * toothWidth * 2;
            _canvas.FillRect(x, top - toothWidth * _aspect * 0.9, x + toothWidth, top + 0.001,
                _scene.Shade(mud, 0.1));
        }

        // Streaks repeat every 20% of the width, each 7% wide, hanging from 0.15 to 0.35 widths
        // (times aspect) below the top.
        for (double x = left + taper + width * 0.15; x < right - taper - width * 0.1; x += width * 0.2)
        {
            _canvas.FillRect(x, top + width * _aspect * 0.15, x + width * 0.07,
                top + width * _aspect * 0.35, _scene.Shade(mud, -0.40));
        }
    }

    /// <summary>Oven windows in darkened mud, some alight in camp-glow orange.</summary>
    private void PaintWindows(double left, double right, double top, double bottom, Rgb mud)
    {
        double width = right - left;
        // The 0.004 floor keeps windows visible on narrow blocks.
        double winSize = Math.Max(0.004, width * 0.12);
        Rgb dark = _scene.Shade(mud, -0.92);
        // Rows start 2.2 sizes below the top, repeat every 3.2 and stop 1.5 above the bottom, so
        // short blocks get no windows.
        for (double v = top + winSize * 2.2; v < bottom - winSize * 1.5; v += winSize * 3.2)
        {
            double x = left + width * 0.18;
            while (x < right - width * 0.18)
            {
                if (_r.Chance(0.6))
                {
                    PaintWindow(x, v, winSize, dark);
                }

                x += width * _r.Range(0.25, 0.4);
            }
        }
    }

    private void PaintWindow(double wu, double wv, double winSize, Rgb dark)
    {
        Rgb glowColor = Swatches.Desert.CampGlow;
        // The lit roll is drawn only when LightsOn, so toggling lights changes the number of rolls
        // and every roll after it.
        bool lit = _scene.LightsOn && _r.Chance(0.35);
        // Dividing by aspect turns winSize into u units; 30% of windows are narrowed to 0.6 of
        // that.
        double len = winSize / _aspect * (_r.Chance(0.3) ? 0.6 : 1);
        _canvas.FillRect(wu, wv, wu + len, wv + winSize,
            lit ? Tint.Desert(_scene, glowColor).Lerp(glowColor, 0.7) : dark);
        if (_r.Chance(0.25))
        {
            // A quarter of windows get a round top: a circle centred on the upper edge.
            _canvas.FillCircle(new Vec(wu + len / 2, wv), len * _aspect / 2,
                lit ? glowColor : dark);
        }

        if (lit)
        {
            // The glow is centred on the window with reach 2.5·winSize.
            _canvas.AddGlow(new Vec(wu + len / 2, wv + winSize / 2), winSize * 2.5, glowColor, 0.35);
        }
    }
}
