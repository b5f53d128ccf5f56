/*
 * Paints the river city back to front from one static entry point: a hazed far row of towers, a
 * near row whose highest crown gets a finial, low blocks, the embankment, then the river. Every
 * building goes through one routine that draws its shadow sliver, facade, optional ledge and light
 * strip and one of four crowns, then returns the highest point it painted. Each tower's colours
 * and window grid come from a look drawn from the scene's shared random source, so the order of
 * random calls fixes the picture. The river comes last because its mirror is built from the
 * canvas, so everything above the water must already be painted.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// The river city: two rows of towers fading into the haze, low blocks along a lamp-lit
/// embankment, and the whole skyline standing in the water. Windows glow warm or cool per
/// tower, and glass towers mirror the sky by day.
/// </summary>
internal sealed class MetropolisLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly UniversePalette _p;
    private readonly double _aspect;
    private readonly bool _lit;
    private readonly double _waterV;
    private readonly Rgb _warm;
    private readonly Rgb _cool;
    private readonly Rgb _glass;
    private readonly Rgb[] _materials;

    private MetropolisLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _p = scene.Palette;
        _aspect = canvas.Aspect;
        _lit = scene.LightsOn;
        // The water line stays at least 0.12 below the horizon: a horizon of 0.70 gives max(0.82,
        // roll in 0.74–0.80) = 0.82, while a horizon of 0.55 keeps the roll.
        _waterV = Math.Max(scene.HorizonV + 0.12, _r.Range(0.74, 0.80));
        _warm = Swatches.LampGlass;
        _cool = Swatches.City.CoolLight;
        // The midpoint of the two sky colours, darkened, tints unlit windows at night.
        _glass = _p.SkyTop.Lerp(_p.SkyHorizon, 0.5).Darken(0.3);
        _materials = Swatches.City.Materials;
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new MetropolisLayout(canvas, scene).Paint();

    private void Paint()
    {
        // The far row goes first so the near row overlaps it; its tops are not needed.
        PaintTowerRow(near: false);
        // v grows downward, so the smallest Top is the highest crown; the row always has at least
        // one tower because the loop starts below 1.02.
        var tallest = PaintTowerRow(near: true).MinBy(tower => tower.Top);
        Detail.Crystals.Finial(_canvas, _scene, tallest.Center, tallest.Top);
        PaintLowBlocks();
        PaintEmbankment();
        PaintRiver();
    }

    private List<(double Center, double Top)> PaintTowerRow(bool near)
    {
        var row = new List<(double Center, double Top)>();
        // Haze blend for far bodies; windows take only 0.6 of it.
        var far = near ? 0.0 : 0.35;
        // Starts just off the left edge so the first tower may be cut, and walks right until the
        // left edge passes 1.02.
        for (var left = _r.Range(-0.03, 0.0); left < 1.02;)
        {
            var width = _r.Range(0.035, 0.070) * (near ? 1.0 : 0.8);
            var height = _r.Range(0.15, 0.40) * (near ? 1.0 : 0.75) * _scene.Scale;
            // left is the tower's left edge and c its middle.
            var c = left + width / 2;
            // Far towers stand 0.035 above the water line, behind the embankment.
            var baseV = _waterV - (near ? 0.004 : 0.035);   // near towers stand on the embankment
            // Only near towers can get the accent strip, one in four.
            var top = Tower(c, baseV, width, height, far, near && _r.Chance(0.25));
            row.Add((c, top));
            left += width + _r.Range(0.002, 0.015);
        }
        return row;
    }

    private void PaintLowBlocks()
    {
        for (var left = _r.Range(-0.03, 0.0); left < 1.02;)
        {
            var width = _r.Range(0.06, 0.12);
            if (_r.Chance(0.7))
                Tower(left + width / 2, _waterV - 0.002, width, _r.Range(0.04, 0.08) * _scene.Scale, 0, strip: false);
            left += width + _r.Range(0.01, 0.05);
        }
    }

    /// <summary>
    /// Returns the v of the crown's highest point, which is smaller than the body top.
    /// </summary>
    private double Tower(double center, double baseV, double width, double height, double far, bool strip)
    {
        var half = width / 2;
        var top = baseV - height;
        var look = NewLook(height, far);
        var body = look.Body;

        // A thin shadowed sliver on the side away from the light.
        {
            // The sliver is drawn outside the face on the side opposite the light, 35% of the
            // half-width wide, with its top edge dropping 0.004.
            var dark = -_scene.LightSide;
            var slim = half * 0.35;
            var foot = center + dark * half;
            _canvas.FillPolygon(
                new[] { new Vec(foot, baseV), new Vec(foot, top), new Vec(foot + dark * slim, top + 0.004), new Vec(foot + dark * slim, baseV) },
                _scene.Shade(body, -0.55));
        }

        // The body, with a stepped upper section occasionally.
        var stepped = _r.Chance(0.35);
        // A stepped tower's lower body stops 25–40% of the height below the top: height 0.3 with
        // roll 0.3 gives stepTop = top + 0.09.
        var stepTop = stepped ? top + height * _r.Range(0.25, 0.4) : top;
        _canvas.FillRect(center - half, stepTop, center + half, baseV,
            (pu, pv) => Facade(look, pu, pv, center, half, top));
        if (stepped)
        {
            _canvas.FillRect(center - half, stepTop - 0.003, center + half, stepTop, _scene.Shade(body, 0.35)); // ledge
            var upperHalf = half * _r.Range(0.55, 0.75);
            _canvas.FillRect(center - upperHalf, top, center + upperHalf, stepTop - 0.003,
                (pu, pv) => Facade(look, pu, pv, center, upperHalf, top));
            // Narrowing half here makes the strip and crown fit the upper section.
            half = upperHalf;
        }

        // An accent light strip down the face of some near towers.
        if (strip && _lit)
        {
            // The strip is 16% of the current half-width wide and runs the full height.
            _canvas.FillRect(center - half * 0.08, top, center + half * 0.08, baseV, _p.Accent.Lighten(0.4), 0.8);
            _canvas.AddGlow(new Vec(center, top + height * 0.5), height * 0.4, _p.Accent, 0.12);
        }

        // Each crown returns its own top: setbacks add three tiers of 0.035 × height (0.105 in
        // all), spires 18–30% of the height, the cap width × aspect × 0.35, and the antenna 0.03.
        switch (_r.Next(4))
        {
            case 0: // setbacks
                for (var s = 1; s <= 3; s++)
                {
                    // Tier insets shrink to 78%, 56% and 34% of the half-width.
                    var inset = half * (1 - s * 0.22);
                    _canvas.FillRect(center - inset, top - s * height * 0.035, center + inset, top - (s - 1) * height * 0.035, _scene.Shade(body, 0.1));
                }
                return top - height * 0.105;
            case 1: // spire
                var spire = height * _r.Range(0.18, 0.3);
                _canvas.FillPolygon(Detail.Shapes.Triangle(center, top, half, spire), _scene.Shade(body, 0.2));
                if (_lit)
                    _canvas.FillCircle(new Vec(center, top - spire), 0.003, Swatches.City.SpireTip);
                return top - spire;
            case 2: // flat-topped diagonal cap
                _canvas.FillPolygon(new[] { new Vec(center - half, top), new Vec(center + half, top), new Vec(center + half, top - width * _aspect * 0.35) }, _scene.Shade(body, 0.15));
                return top - width * _aspect * 0.35;
            default: // slab with an antenna
                _canvas.FillRect(center - half * 0.4, top - 0.008, center + half * 0.3, top, _scene.Shade(body, -0.1));
                _canvas.DrawLine(new Vec(center + half * 0.1, top - 0.008), new Vec(center + half * 0.1, top - 0.03), 0.0012, _scene.Shade(body, -0.3));
                return top - 0.03;
        }
    }

    /// <summary>How a tower's face is cut, and how much of it is glass or lit.</summary>
    private readonly record struct TowerLook(Rgb Body, bool Glassy, int Style, double CellU, double CellV,
        double LitShare, Rgb Window, int Seed, double Height);

    private TowerLook NewLook(double height, double far)
    {
        var index = _r.Next(_materials.Length);
        // Relies on the material list keeping its two glass materials first.
        var glassy = index <= 1; // the first two materials are the glass ones
        var body = _materials[index].Lerp(_p.Haze, far);

        // A per-tower window module, set by the facade style.
        var style = _r.Next(3);
        double cellU, cellV;
        // Styles 0 and 2 share a cell size and differ only in the window test.
        switch (style)
        {
            case 1: cellU = 0.0062; cellV = 0.011; break;   // stacked, tall cells
            case 2: cellU = 0.0036; cellV = 0.0065; break;  // horizontal bands
            default: cellU = 0.0036; cellV = 0.0065; break; // separate windows
        }

        // By day the lit share is zero.
        var litShare = _lit ? _r.Range(0.35, 0.70) : 0.0;
        var window = (_r.Chance(0.5) ? _warm : _cool).Lerp(_p.Haze, far * 0.6); // warm or cool, per tower
        // The seed, below 100,000, varies which windows are lit between towers of the same style.
        return new TowerLook(body, glassy, style, cellU, cellV, litShare, window, _r.Next(100_000), height);
    }

    private Rgb? Facade(TowerLook look, double pu, double pv, double faceCenter, double faceHalf, double faceTop)
    {
        // Broad light/shadow across the face, plus a touch of plane-to-plane contrast.
        var shade = _scene.Round(pu, faceCenter, faceHalf) * 0.35 - (pv - faceTop) / look.Height * 0.20;
        var color = _scene.Shade(look.Body, shade);

        if (look.Glassy && !_lit)
        {
            // By day the glazed tower mirrors the sky, with a scatter of glints.
            var glint = Math.Sin((pu * _aspect + pv) * 30) > 0.7 ? 0.15 : 0.0;
            color = color.Lerp(_p.SkyHorizon.Lerp(_p.SkyTop, (pv - faceTop) / look.Height), 0.35).Lighten(glint);
        }

        // Cell indices count from the face's left edge and top; fu and fv are the 0–1 position
        // inside the cell.
        var cu = (int)Math.Floor((pu - faceCenter + faceHalf) / look.CellU);
        var cv = (int)Math.Floor((pv - faceTop) / look.CellV);
        var fu = (pu - faceCenter + faceHalf) / look.CellU - cu;
        var fv = (pv - faceTop) / look.CellV - cv;

        bool window;
        // Bands fill half of each cell row (0.3–0.8); separate windows fill 60% of the cell width
        // and 55% of its height.
        if (look.Style == 2) // horizontal window bands
            window = fv > 0.3 && fv < 0.8;
        else                 // separate windows
            window = fu > 0.2 && fu < 0.8 && fv > 0.2 && fv < 0.75;

        if (!window)
            return color; // wall simply continues

        // For bands, cu / 4 makes four neighbouring columns share one roll, so bands light in
        // stretches.
        var roll = Detail.Texture.Hash(look.Style == 2 ? cu / 4 + look.Seed : cu + look.Seed, cv);

        // An unlit pane catches the pale horizon by day; at night it takes a little of the glass tint.
        var pane = color.Lerp(_p.SkyHorizon.Lighten(0.2), look.Glassy ? 0.2 : 0.55).Darken(look.Glassy ? 0.1 : 0.25);
        // A pane is lit when roll < LitShare and darkens as roll grows: roll 0.4 under a share of
        // 0.6 darkens the window by 0.2. Otherwise night windows take 30% of the glass tint and
        // day windows the pane colour.
        return roll < look.LitShare ? look.Window.Darken(roll * 0.5) : (_lit ? color.Lerp(_glass, 0.3) : pane);
    }

    private void PaintEmbankment()
    {
        // The lip is 0.01 tall and straddles the water line.
        _canvas.FillRect(0, _waterV - 0.004, 1, _waterV + 0.006, _scene.Shade(_p.Stone.Darken(0.5), -0.3)); // lip
        if (_lit)
        {
            // Lamps every 0.018 make about 55 across the width, sitting on the lip.
            for (var u = 0.01; u < 1; u += 0.018)
            {
                _canvas.FillCircle(new Vec(u, _waterV - 0.006), 0.0025, _warm);
                _canvas.AddGlow(new Vec(u, _waterV - 0.006), 0.012, _warm, 0.25);
            }
        }
    }

    private void PaintRiver()
    {
        // The city standing in the water — the continuous-wiggle reflection.
        var widthPx = _canvas.Width;
        var heightPx = _canvas.Height;
        var deep = _p.SkyTop.Darken(0.45);
        var mirror = Detail.WaterBlur.Build(_canvas, _waterV, squeeze: 0.9);
        // Reflection rows are counted down from the water line's pixel row; the Max keeps them at
        // zero or more.
        var waterRow = (int)(_waterV * heightPx);
        _canvas.Shade((u, v, _) =>
        {
            // Nothing is returned above the lip's lower edge, so the river starts under the
            // embankment.
            if (v < _waterV + 0.006)
                return null;
            var depth = v - _waterV;
            // Noise is recentred on 0.5 and scaled so the reflection sways by up to about ±0.002.
            var wiggle = (_scene.Noise.Fbm(u * _aspect * 40, v * 50, 2) - 0.5) * 0.004;
            var standing = Detail.WaterBlur.Sample(mirror, widthPx, u, Math.Max(0, (int)(v * heightPx) - waterRow), wiggle);
            // Deeper water is darker: 0.35 at the water line, and 0.51 at depth 0.2.
            return standing.Lerp(deep, 0.35 + depth * 0.8);
        });
    }
}
