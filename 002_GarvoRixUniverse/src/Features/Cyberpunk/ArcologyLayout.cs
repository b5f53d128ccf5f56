/*
 * Paints the arcology scene back to front directly on the canvas: smog sky, searchlight beams,
 * background towers, six tiers from the bottom up, spire, neon sign, wet street, maglev and drones
 * last. The constructor fixes the layout. The base is at least 0.78 and 0.14 below the horizon,
 * the tower is centred on the focus, and its top is 0.62·Scale above the base. One neon band
 * colour drawn there is reused for the tier strips, the maglev strip, the train trim and their
 * glows. Every random draw shares scene.Random in call order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Cyberpunk;

/// <summary>
/// One stepped arcology tower over a smoggy skyline of lesser towers, with searchlights,
/// a neon sign, a wet street, an elevated maglev line and drones.
/// </summary>
internal sealed class ArcologyLayout
{
    private const int Tiers = 6;
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _baseV, _u, _topV, _bottomHalf;
    private readonly Rgb _body, _band;
    private readonly double _glow;

    private ArcologyLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas; _scene = scene; _r = scene.Random;
        _baseV = Math.Max(scene.HorizonV + 0.14, 0.78);
        _u = scene.FocusU;
        _body = scene.Palette.Stone.Lerp(Swatches.Cyberpunk.ArcologyBody, 0.7);
        _band = Neon.Color(_r);
        _glow = Neon.GlowStrength(scene);
        // For example, with Scale 1 and a base at 0.78, the top is at 0.16.
        _topV = _baseV - 0.62 * scene.Scale;
        _bottomHalf = 0.17 * scene.Scale;
    }

    public static void Paint(Canvas canvas, UniverseScene scene)
        => new ArcologyLayout(canvas, scene).Paint();

    private void Paint()
    {
        Smog.Sky(_canvas, _scene, _baseV);
        Searchlights();
        LesserTowers();
        for (int i = 0; i < Tiers; i++)
        {
            Tier(i);
        }
        Spire();
        // The sign spans the middle half of the bottom tier, between 0.12 and 0.08 above the base.
        Neon.Sign(_canvas, _scene, _u - _bottomHalf * 0.5, _baseV - 0.12, _u + _bottomHalf * 0.5, _baseV - 0.08, Neon.Color(_r), vertical: false);
        WetSurfaces.Street(_canvas, _scene, _baseV);
        Maglev();
        Drones();
    }

    /// <summary>Two searchlight beams fanning up from the tower top to the top of the picture.</summary>
    private void Searchlights()
    {
        // One beam swings left and one swings right, each at least 0.1 off the tower's centre.
        foreach (double offset in new[] { _r.Range(-0.35, -0.1), _r.Range(0.1, 0.35) })
        {
            Vec source = new(_u, _topV + 0.02), aim = new(_u + offset, 0);
            // Each beam is a triangle from just below the tower top to a 0.1-wide base on the
            // picture's top edge, drawn at 0.08 times the glow strength.
            _canvas.FillPolygon([source, new Vec(aim.U - 0.05, aim.V), new Vec(aim.U + 0.05, aim.V)],
                Swatches.ColdWhite, 0.08 * _glow);
        }
    }

    /// <summary>Lit background towers along the street, leaving the arcology's span free.</summary>
    private void LesserTowers()
    {
        // The row starts up to 0.03 left of the edge and runs past 1.02, so both sides are
        // covered.
        double left = _r.Range(-0.03, 0.0);
        while (left < 1.02)
        {
            double width = _r.Range(0.035, 0.07);
            // The test uses a tower's left edge. Towers are skipped near the arcology but the
            // cursor still advances, which leaves a gap around it.
            if (Math.Abs(left - _u) > 0.2)
            {
                Neon.Tower(_canvas, _scene, left + width / 2, _baseV, width, _r.Range(0.15, 0.35) * _scene.Scale, 0.3, signs: true);
            }
            left += width + _r.Range(0.004, 0.02);
        }
    }

    /// <summary>One tier, narrowing with height, with a ledge plate on the side away from the light.</summary>
    private void Tier(int tier)
    {
        // For tier 2, t0 is 1/3, so half is 0.75 of _bottomHalf. For the top tier it is 0.375 of
        // _bottomHalf. Adjacent tiers share their boundary line.
        double t0 = tier / (double)Tiers, t1 = (tier + 1) / (double)Tiers;
        double half = _bottomHalf * (1 - t0 * 0.75);
        double tierBottom = _baseV - (_baseV - _topV) * t0;
        double tierTop = _baseV - (_baseV - _topV) * t1;
        double ledge = half * 0.25;
        // The ledge is drawn on the side opposite LightSide, which is why it is shaded by -0.6.
        double face = -_scene.LightSide;

        // The ledge plate, in shade.
        _canvas.FillPolygon([
            new Vec(_u + face * half, tierBottom), new Vec(_u + face * (half + ledge), tierBottom - 0.006),
            new Vec(_u + face * (half + ledge), tierTop - 0.006), new Vec(_u + face * half, tierTop)], _scene.Shade(_body, -0.6));

        // The window grid: more panes lit when the lights are on.
        double litShare = _scene.LightsOn ? 0.55 : 0.15;
        _canvas.FillRect(_u - half, tierTop, _u + half, tierBottom, (pu, pv) =>
        {
            const double v0 = 0.008, u0 = 0.005, thresh = 0.4, thin = 0.35;
            // The windows form a grid of cells 0.008 tall and 0.005 wide. Only the lower 60% and
            // right 65% of each cell count as a pane, which leaves frames between them.
            int row = (int)Math.Floor((pv - tierTop) / v0), col = (int)Math.Floor((pu - _u + half) / u0);
            bool bay = (pv - tierTop) / v0 - row > thresh && (pu - _u + half) / u0 - col > thin;
            Rgb paint = _scene.Shade(_body, _scene.Round(pu, _u, half) * 0.4);
            // Adding tier * 50 to the row keeps tiers from repeating the same lit pattern. A pane
            // is lit when its hash is below litShare.
            return bay && Texture.Hash(row + tier * 50, col) < litShare ? Swatches.Cyberpunk.LitPane.Lerp(_band, 0.2) : paint;
        });

        // Strip lighting along the tier's top edge, with its glow.
        _canvas.FillRect(_u - half, tierTop, _u + half, tierTop + 0.004, _band);
        _canvas.AddGlow(new Vec(_u, tierTop), half * 1.2, _band, 0.12 * _glow);
    }

    private void Spire()
    {
        // The spire rises 0.08·Scale above the top, with a beacon and its glow at the tip.
        _canvas.DrawLine(new Vec(_u, _topV), new Vec(_u, _topV - 0.08 * _scene.Scale), 0.003, _scene.Shade(_body, 0.2));
        _canvas.FillCircle(new Vec(_u, _topV - 0.08 * _scene.Scale), 0.005, Swatches.Cyberpunk.Beacon);
        _canvas.AddGlow(new Vec(_u, _topV - 0.08 * _scene.Scale), 0.04, Swatches.Cyberpunk.Beacon, 0.5 * _glow);
    }

    /// <summary>The elevated maglev line on its pillars, with a neon strip and a train.</summary>
    private void Maglev()
    {
        double railV = _baseV - _r.Range(0.05, 0.09);
        Rgb pillar = Swatches.Cyberpunk.Steel;
        // Pillars repeat every 0.22 from a random start and reach 0.05 below the base, over the
        // street painted before them.
        for (double u = _r.Range(0.02, 0.1); u < 1; u += 0.22)
        {
            _canvas.FillRect(u - 0.006, railV, u + 0.006, _baseV + 0.05, _scene.Shade(pillar, -0.2));
        }
        _canvas.FillRect(0, railV, 1, railV + 0.012, _scene.Shade(pillar, 0.1));
        // A 0.002-tall neon strip sits under the 0.012-thick deck.
        _canvas.FillRect(0, railV + 0.012, 1, railV + 0.014, _band, 0.9);

        // Since the start is up to 0.55 and the length up to 0.45, the train stays within the
        // picture width.
        double trainU = _r.Range(0.05, 0.55), trainLength = _r.Range(0.3, 0.45);
        Train(trainU, trainLength, railV);
        _canvas.AddGlow(new Vec(trainU + trainLength / 2, railV - 0.01), trainLength * 0.6, _band, 0.1 * _glow);
    }

    /// <summary>A train on the rail: rounded ends, a window band and a glowing trim strip.</summary>
    private void Train(double u, double length, double railV)
    {
        _canvas.FillRect(u, railV - 0.022, u + length, railV, (pu, pv) =>
        {
            const double bodyHeight = 0.022, windowTop = 0.01, windowBottom = 0.017, repeat = 900, slit = 0.2, trim = 0.004;
            const double trimV = 0.006, endLength = 0.02;
            // across is the distance to the nearer end in units of 0.02. At an end, across = 0, so
            // pixels in the top 0.0183 of the 0.022-tall body get no colour. This slopes the
            // corners.
            double across = Math.Min(pu - u, u + length - pu) / endLength;
            if (across < 1 && (1 - across) * bodyHeight > (pv - (railV - bodyHeight)) * 1.2)
            {
                return null; // the rounded ends
            }
            // The sine has a period of about 0.007 in u, and sin > -0.2 holds about 56% of the
            // time. This gives panes separated by thin slits, between 0.010 and 0.017 above the
            // rail.
            bool window = pv < railV - windowTop && pv > railV - windowBottom && Math.Sin((pu - u) * repeat) > -slit;
            var paint = _scene.LightsOn ? Swatches.Cyberpunk.LitTrainPane.Lerp(_band, 0.3) : Swatches.Cyberpunk.DarkTrainPane;
            bool trimGlow = pv > railV - trimV && pv < railV - trim;
            // Windows take priority over the trim. The body darkens toward the rail, since its
            // shade falls by 15 per unit down from the roof.
            return window
                ? paint
                : trimGlow ? _band : _scene.Shade(Swatches.Cyberpunk.TrainBody, 0.2 - (pv - (railV - bodyHeight)) * 15);
        });
    }

    /// <summary>Drones with blinking lights in the sky above the horizon.</summary>
    private void Drones()
    {
        for (int i = 0; i < 8; i++)
        {
            // Drones are placed anywhere across the picture, between v 0.1 and 0.05 above the
            // horizon.
            Vec d = new(_r.NextDouble(), _r.Range(0.1, _scene.HorizonV - 0.05));
            _canvas.FillCircle(d, 0.003, Swatches.Cyberpunk.Drone);
            Rgb blink = _r.Chance(0.5) ? Swatches.Cyberpunk.RedBlink : Swatches.Cyberpunk.GreenBlink;
            // The blink light sits just under the drone body and takes a randomly chosen colour.
            _canvas.FillCircle(new Vec(d.U, d.V + 0.003), 0.0015, blink);
            _canvas.AddGlow(d, 0.012, blink, 0.4 * _glow);
        }
    }
}
