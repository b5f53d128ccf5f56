/*
 * Paints the split-arch scene. The constructor picks rock, strata and portal colours from the
 * scene's random source. Paint draws a second sun and a far mesa straight onto the canvas, then
 * gathers pools, the arch, hoodoos and bulbs on a Stage, paints them together, applies the fallen
 * blocks' shadows and adds floating rocks. PaintArch runs inside the arch's stage callback and
 * stores the arch's geometry in fields that Split, Lift, Window, Face and the portal, mote, shard
 * and block painters all read, so those work only after it has run. The upper part is drawn
 * raised, so its pixels add the lift back to find which stone point they show.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Alien;

/// <summary>
/// Rift arch — a stone arch split across, its upper half lifted so the gap glows, with a ragged window through it onto
/// another sky. Around it stand a second sun, a far mesa, hoodoos, pools and fallen blocks.
/// </summary>
internal sealed class RiftArchLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly double _aspect;
    private readonly Rgb _rock;
    private readonly Rgb _band;
    private readonly Rgb _portal;
    private readonly Rgb _otherSkyTop;
    private readonly Rgb _otherSkyLow;
    private double _c;
    private double _baseV;
    private double _height;
    private double _half;
    private double _windowU;
    private double _windowV;
    private double _windowA;
    private double _windowB;
    private double _splitV;
    private double _lift;
    private double _shear;

    private RiftArchLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _aspect = canvas.Aspect;
        var rng = scene.Random;
        // Rock hue stays between 0 and 0.08, then is pulled a fifth of the way toward the palette
        // accent.
        _rock = Rgb.FromHsv(rng.Range(0.0, 0.08), 0.55, 0.72).Lerp(scene.Palette.Accent, 0.2);
        _band = _rock.Lerp(Swatches.Alien.RockBand, 0.5);
        // The other sky's hues are offsets of the portal hue: for 0.13, its top sits at 0.21 and
        // its low part at 0.10, so the window's sky and the rift glow stay related.
        var hue = new[] { 0.13, 0.33, 0.48, 0.55 }[rng.Next(4)];
        _portal = Rgb.FromHsv(hue, 0.55, 1.0);
        _otherSkyTop = Rgb.FromHsv(hue + 0.08, 0.75, 0.28);
        _otherSkyLow = Rgb.FromHsv(hue - 0.03, 0.45, 0.95);
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new RiftArchLayout(canvas, scene).Paint();

    private void Paint()
    {
        var rng = _scene.Random;
        SecondSun();
        FarMesa();
        // Fallen blocks register their shadows on this pass while the arch is staged; Apply runs
        // only after stage.Paint, so those shadows are laid after every staged prop is painted.
        var blockShadows = new ShadowPass(_canvas, _scene);
        var stage = new Stage(_canvas, _scene);
        for (var i = 0; i < 3; i++)
        {
            var u = rng.Range(0.05, 0.95);
            // Pools need land near the column and sit at least 0.1 below the ground line there.
            if (_scene.IsLandAt(u, 0.08))
                AlienStage.PlacePool(_canvas, _scene, stage, u, rng.Range(_scene.GroundV(u) + 0.1, 0.94), rng.Range(0.03, 0.06));
        }

        // the arch, at the focus
        var mainU = _scene.FocusU;
        // The arch's foot sits 0.1 to 0.16 below the ground line at the focus column, but never
        // lower than 0.9.
        var mainV = Math.Min(_scene.GroundV(mainU) + rng.Range(0.1, 0.16), 0.9);
        var mainHeight = rng.Range(0.40, 0.48) * _scene.Scale;
        var mainWidth = rng.Range(0.24, 0.30) * _scene.Scale;
        // Only the base is given as the footprint, 60% of the arch's width and 0.04 deep; the arch
        // itself is drawn through PaintArch when the stage paints.
        stage.PlaceFixed(PropKind.Structure, new Footprint(mainU, mainV, mainWidth * 0.6, 0.04, 0.0),
                         (_, _) => PaintArch(mainU, mainV, mainHeight, mainWidth, blockShadows),
                         new ShadowCast(ShadowCast.DefaultAlpha, Deepest: 0.05));

        var hoodoos = 3 + rng.Next(3);
        for (var i = 0; i < hoodoos; i++) // the hoodoos
        {
            var u = rng.Range(0.04, 0.96);
            if (!_scene.IsLandAt(u, 0.02))
                continue;
            // depth, from 0 to 1, moves the hoodoo down by up to 0.15 and scales its size from 0.6
            // to 1.6 times; at depth 0.5 it stands 0.095 below the ground line at 1.1 times its
            // drawn size.
            var depth = rng.NextDouble();
            var hv = _scene.GroundV(u) + 0.02 + depth * 0.15;
            var hh = rng.Range(0.12, 0.22) * (0.6 + depth);
            var hw = rng.Range(0.008, 0.015) * (0.6 + depth);
            stage.Place(PropKind.Standing, Footprint.Round(u, hv, hw * 1.5, _aspect),
                        (_, _) => Hoodoo(u, hv, hh, hw), ShadowCast.Soft);
        }

        for (var i = 0; i < 8; i++)
            AlienStage.PlaceBulb(stage, rng.Range(0.0, 1.0), rng.Range(0.08, 0.30),
                                 rng.Range(0.04, 0.08), true);
        stage.Paint();
        blockShadows.Apply();

        // Kept between 0.12 and 0.08 above the horizon, so they stay in the sky.
        for (var i = 0; i < 3; i++) // a few rocks floating in the sky
            FloatingRock.Veined(_canvas, _scene,
                new Vec(rng.NextDouble(), rng.Range(0.12, _scene.HorizonV - 0.08)),
                rng.Range(0.010, 0.022));
    }

    private void SecondSun()
    {
        var rng = _scene.Random;
        // The second sun goes on the half of the sky away from the main light: with the light left
        // of centre it lands at 0.62 to 0.85.
        var sun = new Vec(_scene.Light.U < 0.5 ? rng.Range(0.62, 0.85) : rng.Range(0.15, 0.38),
                          rng.Range(0.1, 0.2));
        var colour = Rgb.FromHsv(rng.Chance(0.5) ? 0.58 : 0.97, 0.45, 1.0);
        // Its halo is dimmer at night, 0.25 against 0.45, and the disc over it is a lighter tint.
        _canvas.AddGlow(sun, 0.12, colour, _scene.IsNight ? 0.25 : 0.45);
        _canvas.FillCircle(sun, 0.028, colour.Lighten(0.4), 1.0, 0.15);
    }

    /// <summary>Two mineral colourings bled across each other in wavy strata, shaded round the given centre.</summary>
    private Rgb Layered(double pu, double pv, double centerU, double halfWidth)
    {
        var drift = _scene.Noise.Fbm(pu * _aspect * 5.0, pv * 5.0, 3);
        // Fine horizontal strata (pv × 150) are bent sideways by the low-frequency drift noise, so
        // the bands wander instead of running straight; the sine's −1 to 1 is mapped to 0 to 1 to
        // mix rock into band colour.
        var wave = Math.Sin((pv * 150.0) + (pu * _aspect * 8.0 * (drift - 0.5)) + (drift * 10.0));
        var colour = _rock.Lerp(_band, (wave * 0.5) + 0.5);
        // Fine grain adds up to ±0.175 of shading on top of the rounding term.
        var grain = (_scene.Noise.Fbm(pu * _aspect * 70.0, pv * 70.0, 2) - 0.5) * 0.35;
        return _scene.Shade(colour, ((_scene.Round(pu, centerU, halfWidth) * 0.6) + grain));
    }

    // ---- the mesa behind, faded toward violet and haze ----
    private void FarMesa()
    {
        var rng = _scene.Random;
        // The mesa goes to the side opposite the focus and is skipped when there is no land there.
        var farU = _scene.FocusU < 0.5 ? rng.Range(0.68, 0.88) : rng.Range(0.12, 0.32);
        if (!_scene.IsLandAt(farU, 0.10))
            return;
        var foot = _scene.GroundV(farU) + 0.02;
        var half = rng.Range(0.06, 0.10) * _scene.Scale;
        var crest = foot - (rng.Range(0.07, 0.11) * _scene.Scale);
        var cool = Swatches.Alien.VioletShade;
        // A six-point flat-topped outline whose foot flares to 1.3 half-widths, with the crest
        // slightly uneven at its ends.
        var poly = new List<Vec>
        {
            new(farU - (half * 1.3), foot),
            new(farU - half, crest + 0.01),
            new(farU - (half * 0.9), crest),
            new(farU + (half * 0.85), crest),
            new(farU + half, crest + 0.012),
            new(farU + (half * 1.3), foot),
        };
        _canvas.FillPolygon(poly, (pu, pv) =>
        {
            var colour = Layered(pu, pv, farU, half);
            // The strata are kept but pulled 70% toward violet and then 30% toward haze, so the
            // mesa reads as distant.
            return colour.Lerp(cool, 0.7).Lerp(_scene.Palette.Haze, 0.3);
        });
    }

    // ---- the arch: the upper part lifted off the lower ----
    private void PaintArch(double c, double baseV, double height, double width, ShadowPass blockShadows)
    {
        var rng = _scene.Random;
        _c = c;
        _baseV = baseV;
        _height = height;
        _half = width / 2.0;
        // The window centre strays at most 15% of the half-width from the arch's centre and sits
        // 66 to 72% of the way up.
        _windowU = c + (_half * rng.Range(-0.15, 0.15));
        _windowV = baseV - (height * rng.Range(0.66, 0.72));
        _windowA = _half * rng.Range(0.28, 0.34);
        _windowB = height * rng.Range(0.11, 0.14);
        // The split is 34 to 40% up, while the window's lowest point stays above 50% even with its
        // ragged rim, so the window lies in the upper part and shares its lift.
        _splitV = baseV - (height * rng.Range(0.34, 0.40));
        _lift = height * rng.Range(0.15, 0.20);
        // _shear tilts the lift across the width: with 0.4, one edge rises 1.4 times the lift and
        // the other only 0.6 times.
        _shear = rng.Range(0.25, 0.45) * (rng.Chance(0.5) ? 1 : -1);
        var tilt = rng.Range(-1.0, 1.0);
        var outline = Outline(tilt);
        // Order matters: the rift glow goes down before the stone, so only the gap shows it; the
        // upper part covers the lower, then the portal, shards and fallen blocks go over the
        // stone.
        _canvas.OnFloor(GroundShadow);
        RiftGlow();
        PaintPart(outline, upper: false);
        PaintPart(outline, upper: true);
        PaintPortal();
        Shards();
        FallenBlocks(blockShadows);
    }

    /// <summary>The arch's outline — steep sides and a flat, rippled crown.</summary>
    private List<Vec> Outline(double tilt)
    {
        var outline = new List<Vec> { new(_c - (_half * 1.12), _baseV + 0.004) };
        // 49 samples across x from −1 to 1. Before tilt, the profile d = (1−|x|⁴)^0.45 stays near
        // 1 over most of the width and drops fast at the ends: 0.97 at x = 0.5 and 0.62 at x =
        // 0.9.
        for (var step = 0; step <= 48; step++)
        {
            var x = -1.0 + (2.0 * step / 48);
            // Tilt changes the height between the two sides, from 0.8 to 1.0 of full at the ends
            // when tilt is ±1.
            var d = Math.Pow(Math.Max(0.0, 1.0 - Math.Pow(Math.Abs(x), 4.0)), 0.45) * (0.9 + (0.10 * tilt * x));
            // The ripple is scaled by d, so it fades out toward the feet.
            var ripple = (_scene.Noise.Fbm(((x + 1.0) / 2.0 * 9.0) + 3.0, 5.1, 3) - 0.5) * _height * 0.11 * d;
            // The span grows as d falls, from 0.72 half-widths at the crown to 1.12 at the foot,
            // matching the two end points.
            var span = _half * (0.72 + (0.4 * (1.0 - d)));
            outline.Add(new Vec(_c + (x * span), (_baseV - (_height * d)) + ripple));
        }
        outline.Add(new Vec(_c + (_half * 1.12), _baseV + 0.004));
        return outline;
    }

    /// <summary>Where the upper tongue meets the lower one at a column — sloped across, no straight seam.</summary>
    private double Split(double pu) => _splitV + ((_scene.Noise.Fbm(pu * _aspect * 30.0, 9.3, 4) - 0.5) * _height * 0.09);

    /// <summary>How far the upper part has slid at a column.</summary>
    private double Lift(double pu) => _lift * (1.0 + (_shear * (pu - _c) / _half));

    /// <summary>How far a point sits inside the window ellipse — 1 is the rim; the edge is ragged.</summary>
    private double Window(double pu, double pv)
    {
        // Coordinates are normalised by the two axes, then the squared radius is divided by 1 plus
        // an angle-keyed wobble of ±0.2, so the rim moves in and out around the ellipse; values
        // under 1 are inside. It works in the unlifted stone frame, so callers add the lift back.
        var nx = (pu - _windowU) / _windowA;
        var ny = (pv - _windowV) / _windowB;
        var wobble = (_scene.Noise.Fbm((Math.Atan2(ny, nx) * 2.0) + 40.0, 5.5, 2) - 0.5) * 0.4;
        return ((nx * nx) + (ny * ny)) / (1.0 + wobble);
    }

    /// <summary>A soft shadow the stone casts on the ground at its foot, nudged toward the light side.</summary>
    private void GroundShadow()
    {
        // LightSide shifts the shadow's centre by a fifth of the half-width.
        var shadowU = _c + (_scene.LightSide * _half * 0.2);
        _canvas.Shade((pu, pv, current) =>
        {
            // An ellipse 1.5 half-widths across and 0.018 deep, centred just under the foot;
            // darkening falls as (1−d)², from 0.35 at its centre to nothing at its rim.
            var nx = (pu - shadowU) / (_half * 1.5);
            var ny = (pv - _baseV - 0.004) / 0.018;
            var d = (nx * nx) + (ny * ny);
            return d >= 1.0 ? null : current.Darken(0.35 * (1.0 - d) * (1.0 - d));
        });
    }

    private void RiftGlow()
    {
        // The middle of the gap at the centre column, between the lower part's top at _splitV and
        // the upper part's raised bottom at _splitV − _lift.
        var gap = _splitV - (_lift / 2.0);
        // Seven glows from −0.9 to +0.9 half-widths, each 1.2 lifts in radius, then one wide faint
        // glow over them.
        for (var i = -3; i <= 3; i++)
            _canvas.AddGlow(new Vec(_c + (i * _half * 0.3), gap), _lift * 1.2, _portal, 0.30);
        _canvas.AddGlow(new Vec(_c, gap), _half * 1.1, _portal, 0.15);
    }

    /// <summary>One part of the arch: its darker underside, then its face, both cut by the split and the window.</summary>
    private void PaintPart(List<Vec> outline, bool upper)
    {
        var shift = _scene.LightSide * -1.0; // the underside shows away from the light
        var faceU = _half * 0.08;
        var faceV = _height * 0.03;

        // The upper part is drawn raised by Lift; the lower part stays where it is.
        double LiftAt(double pu) => upper ? Lift(pu) : 0.0;
        // Both parts read the same stone frame: the upper keeps what lies above the split (smaller
        // v) and the lower keeps the rest; neither keeps the window's inside.
        bool InPart(double pu, double rv) => (upper ? rv < Split(pu) : rv >= Split(pu)) && Window(pu, rv) >= 1.0;

        // The underside is the same outline moved toward the shadow side and up by faceV, and it
        // is darkened by half. It is painted first, so once the face covers it only a thin dark
        // edge shows.
        var underside = outline.Select(pt => new Vec(pt.U + (shift * faceU), pt.V - faceV - LiftAt(pt.U))).ToList();
        _canvas.FillPolygon(underside, (pu0, pv) =>
        {
            // Undo the offset and the lift to find which stone point this pixel shows.
            var pu = pu0 - (shift * faceU);
            var rv = pv + faceV + LiftAt(pu);
            if (!InPart(pu, rv))
                return null;
            return Face(pu, rv, darken: 0.5);
        });

        var top = outline.Select(pt => pt with { V = pt.V - LiftAt(pt.U) }).ToList();
        // The same test and colour as the underside, without the offset or darkening.
        _canvas.FillPolygon(top, (pu, pv) => InPart(pu, pv + LiftAt(pu)) ? Face(pu, pv + LiftAt(pu), 0.0) : null);
    }

    /// <summary>The stone's face, darkened toward its foot and glowing with the portal near the split and the window rim.</summary>
    private Rgb Face(double pu, double rv, double darken)
    {
        // Dark patches appear where the noise exceeds 0.62, at most about 0.42 darker.
        var shadow = Math.Max(0.0, _scene.Noise.Fbm(pu * _aspect * 70.0, rv * 9.0, 3) - 0.62) * 1.1;
        // Darkening ramps from 0 to 0.2 over the bottom 12% of the height.
        var lowering = Math.Clamp((rv - (_baseV - (_height * 0.12))) / (_height * 0.12), 0.0, 1.0) * 0.2;
        var rock = Layered(pu, rv, _c, _half).Darken(Math.Clamp(shadow + lowering + darken, 0.0, 0.85));
        // band and rim measure nearness to the split, in units of 3% of the height, and to the
        // window's rim, in units of 0.5 past 1. The portal tint reaches 0.55 right at the seam and
        // 0.4 at the rim, and never exceeds 0.75 where both meet.
        var band = Math.Abs(rv - Split(pu)) / (_height * 0.03);
        var rim = (Window(pu, rv) - 1.0) / 0.5;
        var glow = (Math.Max(0.0, 1.0 - band) * 0.55) + (Math.Max(0.0, 1.0 - rim) * 0.4);
        return rock.Lerp(_portal, Math.Clamp(glow, 0.0, 0.75));
    }

    // ---- the window, and the other sky behind it ----
    private void PaintPortal()
    {
        // The top of the window in the raised picture; the sky gradient runs down from there over
        // twice the half-height.
        var far = _windowV - _windowB - Lift(_windowU);
        var span = _windowB * 2.0;
        var planet = new Vec(_windowU + (_windowA * 0.35), _windowV - Lift(_windowU) - (_windowB * 0.3));
        var planetR = _windowB * 0.32;
        // The polygon is 1.3 times the axes because the wobble lets the rim reach about 1.1 times
        // (√1.2); the Window test drops pixels outside the ragged rim.
        _canvas.FillPolygon(Ellipse(_windowU, _windowV - Lift(_windowU), _windowA * 1.3, _windowB * 1.3), (pu, pv) =>
        {
            // Lift is added back because the window is cut in the stone frame.
            var rim = Window(pu, pv + Lift(pu));
            if (rim >= 1.0)
                return null;
            var grain = (_scene.Noise.Fbm(pu * _aspect * 30.0, pv * 30.0, 3) - 0.5) * 0.25;
            var colour = _otherSkyTop.Lerp(_otherSkyLow, Math.Clamp(((pv - far) / span) + grain, 0.0, 1.0));
            // dx is scaled by the aspect so the planet stays round, and the planet's shading
            // varies across the disc with dx.
            var dx = (pu - planet.U) * _aspect;
            var dy = pv - planet.V;
            if (Math.Sqrt((dx * dx) + (dy * dy)) / planetR < 1.0)
                colour = _otherSkyLow.Lerp(_portal.Darken(0.4), 0.5).Darken(Math.Clamp(dx / planetR * 0.5, -0.2, 0.5));
            else if (_scene.Noise.Fbm(pu * _aspect * 260.0, pv * 260.0, 1) > 0.84)
                colour = colour.Lerp(Rgb.White, 0.8);
            // The portal tint rises sharply toward the rim: 0.52 at 0.9 and nothing at the centre.
            return colour.Lerp(_portal, Math.Pow(rim, 4) * 0.8);
        });
        _canvas.AddGlow(new Vec(_windowU, _windowV - Lift(_windowU)), _windowB * 2.0, _portal, 0.2);
        Motes();
    }

    /// <summary>
    /// 32 points around an ellipse, with axes a and b used as given and no aspect scaling.
    /// </summary>
    private static List<Vec> Ellipse(double u, double v, double a, double b)
    {
        var poly = new List<Vec>();
        for (var k = 0; k < 32; k++)
        {
            var angle = 2 * Math.PI * k / 32.0;
            poly.Add(new Vec(u + (Math.Cos(angle) * a), v + (Math.Sin(angle) * b)));
        }

        return poly;
    }

    private void Motes()
    {
        var rng = _scene.Random;
        var drift = rng.Chance(0.5) ? 1 : -1; // which way the motes drift as they rise
        for (var i = 0; i < 14; i++)
        {
            // rise carries each mote up to 1.6 half-widths sideways and 0.35 of the height upward
            // from the window, and dims its glow from 0.5 to 0.2.
            var rise = rng.NextDouble();
            var at = new Vec(_windowU + (drift * rise * _half * 1.6) + (rng.Range(-1.0, 1.0) * _windowA * 0.5),
                             _windowV - Lift(_windowU) - (rise * _height * 0.35) + (rng.Range(-1.0, 1.0) * _windowB));
            _canvas.AddGlow(at, rng.Range(0.008, 0.016), _portal, 0.5 * (1.0 - (rise * 0.6)));
            _canvas.FillCircle(at, rng.Range(0.002, 0.004), _portal.Lighten(0.6), 0.9);
        }
    }

    // ---- shards hanging in the rift ----
    private void Shards()
    {
        var rng = _scene.Random;
        var shards = 5 + rng.Next(4);
        for (var i = 0; i < shards; i++) // a few, scattered along the gap
        {
            // Shards spread to 1.3 half-widths either side of the centre, between 20% and 80% of
            // the lift above the split, with a little vertical jitter.
            var at = new Vec(_c + (rng.Range(-1.3, 1.3) * _half),
                             (_splitV - (_lift * rng.Range(0.2, 0.8))) + (rng.Range(-1.0, 1.0) * _height * 0.05));
            var r = rng.Range(0.006, 0.014) * _scene.Scale;
            FloatingRock.Veined(_canvas, _scene, at, r);
            // The glow sits one radius below the shard.
            _canvas.AddGlow(new Vec(at.U, at.V + r), r * 2.0, _portal, 0.25);
        }
    }

    // ---- blocks fallen off the arch, lying by its feet with their shadows ----
    private void FallenBlocks(ShadowPass shadows)
    {
        var rng = _scene.Random;
        var blocks = 3 + rng.Next(3);
        for (var i = 0; i < blocks; i++)
        {
            // Each block lands on a random side, 0.85 to 1.3 half-widths out and just below the
            // base.
            var bu = _c + ((rng.Chance(0.5) ? -1 : 1) * _half * rng.Range(0.85, 1.3));
            var bv = _baseV + rng.Range(0.004, 0.02);
            var size = _height * rng.Range(0.05, 0.10);
            var color = _rock.Darken(0.25);
            // The boulder is drawn through the shadow pass with a soft shadow on a level foot line
            // at its base.
            shadows.Paint(FootLine.Level(bv), ShadowCast.Soft, () =>
                Rocks.Boulder(_canvas, _scene, bu, bv, size, color, false));
        }
    }

    // ---- a hoodoo: a tapering, waisted pillar under a cap stone ----
    private void Hoodoo(double u, double baseV, double height, double half)
    {
        var poly = new List<Vec>();
        // Thirteen points a side; the width halves from foot to top, with a ±14% sine waist.
        for (var i = 0; i <= 12; i++) // one side going up, tapering and waisting
            poly.Add(new Vec(u - (half * Width(i / 12.0, 0.0)), baseV - (i / 12.0 * height)));
        // The right side uses phase 1.0, so the two sides are not mirror images.
        for (var i = 12; i >= 0; i--) // the other side coming back down
            poly.Add(new Vec(u + (half * Width(i / 12.0, 1.0)), baseV - (i / 12.0 * height)));

        _canvas.FillPolygon(poly, (pu, pv) => Layered(pu, pv, u, half));

        double Width(double t, double phase) =>
            (1.0 - (t * 0.5)) * (1.0 + (Math.Sin((t * 11.0) + phase) * 0.14));

        // The cap is two ellipses above the pillar, a darker one with a lighter one raised on it;
        // vertical sizes are the half-width scaled by the aspect.
        var top = new Vec(u, baseV - height - (half * _aspect * 0.25));
        _canvas.FillEllipse(top, half * 1.1, half * _aspect * 0.4, _rock.Darken(0.45));
        _canvas.FillEllipse(top with { V = top.V - (half * _aspect * 0.12) }, half * 0.9, half * _aspect * 0.22, _scene.Shade(_rock.Darken(0.3), 0.3));
    }
}
