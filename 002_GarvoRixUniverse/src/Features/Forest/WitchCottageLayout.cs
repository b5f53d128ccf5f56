/*
 * Paints the cottage scene from back to front: the woods behind, the earth path, the house parts
 * inside one shadow pass, then the fence and the staged garden, with shadows applied last. Every
 * random choice for size, colours, door, window style, chimney and crop is drawn once in the
 * constructor, so the drawing methods all read the same geometry from shared fields. The path's
 * lean is the one value set later, in Path. The garden's path reservation reads it, so Path must
 * run before Garden.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Forest;

/// <summary>
/// A witch's cottage at the end of a winding earth path. The forest stands behind and beside it, and the
/// fenced plot in front is the witch's own: a pumpkin bed, a ring of toadstools or a posy of wild flowers.
/// An iron cauldron glows beside the house. When the lights are on, the windows glow too.
/// </summary>
internal sealed class WitchCottageLayout
{
    private enum WindowStyle { Round, Pair, Side }
    private enum Crop { Pumpkins, Toadstools, Flowers }

    private const double ChimneyBack = 0.5;

    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly UniversePalette _p;
    private readonly double _aspect;
    /// <summary>
    /// Horizontal centre of the house, the path's start and the reference for every offset measured
    /// in half-widths.
    /// </summary>
    private readonly double _u;
    /// <summary>
    /// Ground line of the front wall; v grows downward, so the wall top and ridge have smaller v
    /// than this.
    /// </summary>
    private readonly double _baseV;
    private readonly double _size;
    /// <summary>
    /// Half the front's width in u; dividing by the aspect makes the front as wide on screen as
    /// _size is in v units.
    /// </summary>
    private readonly double _half;
    private readonly double _wallTop;
    /// <summary>
    /// Opposite of the light side; the side wall, the back roof slope and the chimney are all set
    /// back toward it.
    /// </summary>
    private readonly double _shadowSide;
    /// <summary>
    /// Together with _depthV, the one offset that every receding surface (side wall, back slope,
    /// chimney foot) shifts by, so their edges stay parallel.
    /// </summary>
    private readonly double _depthU;
    private readonly double _depthV;
    private readonly double _fenceV;
    private readonly Rgb _plaster;
    private readonly Rgb _thatch;
    private readonly double _eaveSpread;
    private readonly double _sag;
    private readonly double _doorX;
    private readonly bool _archedDoor;
    private readonly WindowStyle _windows;
    private readonly double _chimneyAlong;
    private readonly double _chimneyRise;
    private readonly Crop _crop;
    private double _bend;                       // the path's sideways lean (−0.15…0.15), set in Path()

    /// <summary>
    /// Half the roof's span, 12 to 38 percent wider than the walls so the thatch overhangs them.
    /// </summary>
    private double ThatchEave => _half * _eaveSpread;
    /// <summary>
    /// With RoofV's extra 0.04, the peak lands 0.66 of _size above the wall top.
    /// </summary>
    private double RidgeV => _wallTop - _size * 0.7;

    private WitchCottageLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _p = scene.Palette;
        _aspect = canvas.Aspect;

        _u = scene.FocusU;
        // The cap keeps at least 0.14 of the picture below the base for the fence, garden and
        // path, which runs on to 1.02.
        _baseV = Math.Min(scene.GroundV(_u) + _r.Range(0.13, 0.17), 0.86); // sunk into the ground's rise
        _size = _r.Range(0.28, 0.34) * scene.Scale;
        _half = _size * 0.5 / _aspect;
        // Walls are 0.42 of _size tall.
        _wallTop = _baseV - _size * 0.42;
        _shadowSide = -scene.LightSide;
        _depthU = _half * 0.55;
        _depthV = _size * 0.06;
        _fenceV = _baseV + 0.035;      // the fence and the witch's plot stand just in front of the house

        _plaster = Swatches.Forest.PlasterBases[_r.Next(Swatches.Forest.PlasterBases.Length)]
            .Lerp(_p.Stone, 0.25); // mostly plaster face, stone only where it has shown through
        _thatch = Swatches.Forest.ThatchBases[_r.Next(Swatches.Forest.ThatchBases.Length)].Lerp(_p.GroundBottom, 0.2);
        _eaveSpread = _r.Range(1.12, 1.38);
        _sag = _r.Range(0.04, 0.1);

        _doorX = _r.Range(-0.12, 0.12);             // a little off-centre, as old houses are
        _archedDoor = _r.Next(10) < 7;              // most, but not all, have the pointed door
        _windows = _r.Next(3) switch { 0 => WindowStyle.Pair, 1 => WindowStyle.Side, _ => WindowStyle.Round };
        _chimneyAlong = _r.Range(0.3, 0.62);
        _chimneyRise = _r.Range(0.16, 0.28);
        _crop = _r.Next(3) switch { 0 => Crop.Toadstools, 1 => Crop.Flowers, _ => Crop.Pumpkins };
    }

    /// <summary>Paints a witch's cottage in <paramref name="scene"/> onto <paramref name="canvas"/>.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene) => new WitchCottageLayout(canvas, scene).Paint();

    private void Paint()
    {
        // One shadow pass for the cottage and its garden, so all their shadows fall the same way.
        ShadowPass shadows = new(_canvas, _scene);

        // The woods behind, kept clear of the cottage's footprint.
        Stage backdrop = new(_canvas, _scene);
        // Reserves the house's base, 1.6 half-widths either side of centre, so the backdrop woods
        // are kept off it.
        backdrop.Reserve(PropKind.Structure, new Footprint(_u, _baseV, _half * 1.6, _size * 0.1));
        ForestWoods.Background(_canvas, _scene, 3, backdrop);
        backdrop.Paint();
        // Drawn before the house so the walls cover its top end; it also sets _bend, which
        // Garden's path reservation reads.
        Path();

        // The order inside matters: the side wall first so the front covers its edge, door and
        // windows on the front, the thatch over the wall tops, and the chimney last so it stands
        // on the thatch.
        shadows.Paint(FootLine.Level(_baseV), new ShadowCast(0.3, null, _depthV), () =>
        {
            SideWall();
            FrontWall();
            DoorAndWindow();
            Thatch();
            Chimney();
        });

        Fence();
        Garden(shadows);
        Ambience.Motes(_canvas, _scene);
        // Applied after the garden, whose props cast into this same pass.
        shadows.Apply();
    }

    // The winding earth path: its centre drifts sideways as it comes down toward the viewer, and it widens
    // as it nears.
    private double PathCentre(double t) => _u + Math.Sin(t * Math.PI) * _bend * 0.5 + t * t * _bend;
    /// <summary>
    /// Half-width 0.02 at the house, 0.04 halfway and 0.1 at the bottom.
    /// </summary>
    private static double PathHalfWidth(double t) => 0.02 + t * t * 0.08;

    private void Path()
    {
        Rgb dirt = _p.GroundTop.Lerp(Swatches.Forest.Dirt, 0.65);
        _bend = _r.Range(-0.15, 0.15);

        List<Vec> outline = new(), back = new();
        // Seventeen samples from the house base to just past the picture's bottom edge.
        for (int t = 0; t <= 16; t++)
        {
            double depth = t / 16.0;
            double v = _baseV + (1.02 - _baseV) * depth;
            double c = PathCentre(depth), w = PathHalfWidth(depth);
            outline.Add(new Vec(c - w, v));
            // Inserting at the front reverses the right edge, so the joined polygon runs down the
            // left side and back up the right.
            back.Insert(0, new Vec(c + w, v));
        }
        _canvas.FillPolygon([.. outline, .. back], (pu, pv) => _scene.Shade(dirt,
            0.1 + (_scene.Noise.Fbm(pu * _aspect * 50.0, pv * 30.0, 3) - 0.5) * 0.5 - (pv - _baseV) * 0.3));
    }

    // The brick chimney: its foot follows the roof's slope, so it stands on the thatch rather than beside
    // it, and a thin trail of smoke rises from its top.
    private void Chimney()
    {
        double width = _half * 0.13;
        // Along the shadow-side slope by _chimneyAlong of the eave, plus half the set-back, so the
        // stack stands in the middle of the receding roof.
        double chimneyU = _u + _shadowSide * (_chimneyAlong * ThatchEave + _depthU * ChimneyBack);
        // The top of the stack: the higher of the two foot points (the smaller v) raised by
        // _chimneyRise of _size, so the top is level however steep the slope.
        double stackTopV = Math.Min(ChimneyFootV(chimneyU - width), ChimneyFootV(chimneyU + width)) - _size * _chimneyRise;
        _canvas.FillPolygon(
        [
            new Vec(chimneyU - width, ChimneyFootV(chimneyU - width)),
            new Vec(chimneyU + width, ChimneyFootV(chimneyU + width)),
            new Vec(chimneyU + width * 0.92, stackTopV),
            new Vec(chimneyU - width * 0.92, stackTopV),
        ], (pu, pv) => _scene.Shade(_p.Stone.Darken(0.1),
            _scene.Round(pu, chimneyU, width) * 0.5
            + Texture.Bricks(pu, pv, _aspect, 0.008) * 0.6));

        // The cap across the top of the stack.
        double lintelV = _size * 0.025;
        // The cap runs from one lintel depth above the top to 0.4 of one below, and is 15 percent
        // wider than the stack.
        _canvas.FillRect(chimneyU - width * 1.15, stackTopV - lintelV, chimneyU + width * 1.15, stackTopV + lintelV * 0.4,
            _scene.Shade(_p.Stone.Darken(0.25), _scene.Round(chimneyU, chimneyU, width) * 0.5));

        Rgb smoke = _p.Haze.Lighten(_scene.IsNight ? 0.0 : 0.3);
        // The smoke drifts toward the light side by a random 30 to 100 percent.
        double smokeDir = _scene.LightSide * _r.Range(0.3, 1.0);
        for (int i = 0; i < 9; i++)
        {
            double h = i / 8.0;
            // Nine puffs with h from 0 to 1 wobble by a sine and drift by h², rising 0.16 above
            // the cap in all.
            Vec at = new(chimneyU + Math.Sin(h * 5.0) * 0.012 + h * h * smokeDir * 0.08,
                stackTopV - lintelV - 0.008 - h * 0.16);
            // Radius grows from 0.008 to 0.026 while opacity falls from 0.45 to 0.09.
            _canvas.FillCircle(at, 0.008 + h * 0.018, smoke, 0.45 * (1 - h * 0.8), 0.6);
        }
    }

    private double ChimneyFootV(double u)
    {
        // Undoes the chimney's half set-back and divides by the eave span to get RoofV's −1…1
        // coordinate. The result is raised by half the depth and then lowered by 0.01 of _size, so
        // the foot sinks into the thatch.
        double x = (u - _shadowSide * _depthU * ChimneyBack - _u) / ThatchEave;
        return RoofV(x) - _depthV * ChimneyBack + _size * 0.01;
    }

    // The side wall in shade, set back from the front face toward the shadow side, with a timber post
    // down its middle.
    private void SideWall()
    {
        // The shadow-side edge of the front, and the same edge pushed back by the depth offset;
        // the far edge is also raised by _depthV, making a parallelogram.
        double faceU = _u + _shadowSide * _half;
        double backU = faceU + _shadowSide * _depthU;
        _canvas.FillPolygon(
        [
            new Vec(faceU, _baseV), new Vec(faceU, _wallTop),
            new Vec(backU, _wallTop - _depthV), new Vec(backU, _baseV - _depthV),
        ], (pu, pv) => _scene.Shade(_plaster, -0.5
            + (_scene.Noise.Fbm(pu * _aspect * 60.0, pv * 60.0, 2) - 0.5) * 0.3));

        // The post sits at half the set-back, so it is also raised by half of _depthV.
        double mid = faceU + _shadowSide * _depthU * 0.5;
        _canvas.DrawLine(new Vec(mid, _wallTop - _depthV * 0.5), new Vec(mid, _baseV - _depthV * 0.5),
            0.003, Swatches.Forest.Timber);
    }

    /// <summary>
    /// Maps x in −1…1 across the front's half-widths and y from 0 at the wall top to 1 at the base.
    /// </summary>
    private Vec At(double x, double y) => new(_u + x * _half, _wallTop + (_baseV - _wallTop) * y);

    // The plaster front wall with its timber frame.
    private void FrontWall()
    {
        Vec[] outline = [new(_u - _half, _baseV), new(_u + _half, _baseV), new(_u + _half, _wallTop), new(_u - _half, _wallTop)];
        // Plaster noise, darkening by up to 0.25 from the wall top down to the base.
        _canvas.FillPolygon(outline, (pu, pv) => _scene.Shade(_plaster,
            0.1 + (_scene.Noise.Fbm(pu * _aspect * 60.0, pv * 60.0, 2) - 0.5) * 0.35 - (pv - _wallTop) / (_baseV - _wallTop) * 0.25));

        // Uprights, the top rail, and the two diagonal braces.
        foreach (double x in new[] { -0.97, -0.35, 0.35, 0.97 })
        {
            // Uprights at the corners and at ±0.35; the door, at most 0.3 from centre, always
            // falls between the inner pair.
            _canvas.DrawLine(At(x, 0), At(x, 1), 0.004, Swatches.Forest.Timber);
        }
        _canvas.DrawLine(At(-1, 0.02), At(1, 0.02), 0.004, Swatches.Forest.Timber);
        _canvas.DrawLine(At(-0.35, 0.05), At(-0.97, 0.6), 0.003, Swatches.Forest.Timber);
        _canvas.DrawLine(At(0.35, 0.05), At(0.97, 0.6), 0.003, Swatches.Forest.Timber);
    }

    private void DoorAndWindow()
    {
        // The doorway: a clean wood door with a pointed or square head.
        List<Vec> doorway = [At(_doorX - 0.18, 1)];
        if (_archedDoor)
        {
            // The head springs at 0.32 of the wall height. Its v radius is its u radius times the
            // aspect, so it is round on screen and as wide as the 0.36-half-width door.
            Vec spring = At(_doorX, 0.32);
            doorway.AddRange(Shapes.ArcTop(spring.U, spring.V + _half * 0.18 * _aspect,
                _half * 0.18, _half * 0.18 * _aspect, 10));
        }
        else
        {
            doorway.Add(At(_doorX - 0.18, 0.34));
            doorway.Add(At(_doorX + 0.18, 0.34));
        }
        doorway.Add(At(_doorX + 0.18, 1));
        // Only the u term varies, so the sine draws vertical plank stripes.
        _canvas.FillPolygon(doorway,
            (pu, _) => _scene.Shade(Swatches.Forest.Timber.Lighten(0.15), Math.Sin((pu - _u) * _aspect * 900) * 0.15 - 0.1));

        bool lit = _scene.LightsOn;
        // Lit windows use the lamp colour and get a glow; unlit ones are dark slate.
        Rgb glass = lit ? Swatches.Forest.LitWindow : _scene.Shade(Swatches.SlateGlass, -0.4);
        switch (_windows)
        {
            case WindowStyle.Pair:
                // Windows at 0.6 either side of the door, each 0.12 half-widths wide, so they
                // never touch the door's ±0.18 edges.
                SquareWindow(At(_doorX - 0.6, 0.4), glass, lit);
                SquareWindow(At(_doorX + 0.6, 0.4), glass, lit);
                break;
            case WindowStyle.Side:
                // A single square window on the shadow side and a round one on the light side,
                // both at fixed positions off the centre line.
                SquareWindow(At(-_scene.LightSide * 0.62, 0.42), glass, lit);
                RoundWindow(At(_scene.LightSide * 0.62, 0.42), glass, lit);
                break;
            default:
                RoundWindow(At(_scene.LightSide * 0.66, 0.42), glass, lit);
                break;
        }
    }

    private void RoundWindow(Vec at, Rgb glass, bool lit)
    {
        double rim = _size * 0.055;
        _canvas.FillCircle(at, _size * 0.07, Swatches.Forest.Timber);
        _canvas.FillCircle(at, rim, glass);
        // The horizontal bar's half-length is divided by the aspect, so both bars match the
        // circle's screen radius.
        _canvas.DrawLine(new Vec(at.U - rim / _aspect, at.V), new Vec(at.U + rim / _aspect, at.V), 0.002, Swatches.Forest.Timber);
        _canvas.DrawLine(new Vec(at.U, at.V - rim), new Vec(at.U, at.V + rim), 0.002, Swatches.Forest.Timber);
        if (lit) _canvas.AddGlow(at, 0.06, glass, 0.35);
    }

    private void SquareWindow(Vec at, Rgb glass, bool lit)
    {
        // The u half-size is divided by the aspect, so the pane is square on screen.
        double du = _size * 0.06 / _aspect;
        double dv = _size * 0.06;
        _canvas.FillRect(at.U - du - 0.004, at.V - dv - 0.004, at.U + du + 0.004, at.V + dv + 0.004, Swatches.Forest.Timber);
        _canvas.FillRect(at.U - du, at.V - dv, at.U + du, at.V + dv, glass);
        _canvas.DrawLine(new Vec(at.U - du, at.V), new Vec(at.U + du, at.V), 0.002, Swatches.Forest.Timber);
        _canvas.DrawLine(new Vec(at.U, at.V - dv), new Vec(at.U, at.V + dv), 0.002, Swatches.Forest.Timber);
        if (lit) _canvas.AddGlow(at, 0.05, glass, 0.3);
    }

    // The thatch's profile: pinched to a peak at the ridge, with a sag in the slope.
    private double RoofV(double x)
    {
        // peak is 1 at the ridge (x = 0) and 0 at the eaves (x = ±1). The eaves sit 0.04 of _size
        // below the wall top. The sine sag is zero at both eaves and is also cancelled at the
        // ridge by 1 − peak. At x = ±0.5, peak ≈ 0.52, so with _sag = 0.1 each slope dips by about
        // 0.034 of _size.
        double peak = 1 - Math.Pow(Math.Abs(x), 1.05);
        double sag = Math.Sin((x + 1) * 0.5 * Math.PI) * _sag * _size;
        return _wallTop + _size * 0.04 - peak * (_wallTop - RidgeV) + sag * (1 - peak);
    }

    // The thatched roof seen from the front, from eave to eave over the ridge, with its shadow-side slope
    // drawn first behind it.
    private void Thatch()
    {
        double eave = ThatchEave, ridgeV = RidgeV;
        List<Vec> roof = new();
        // Twenty-one points from eave to eave; index 10 is the ridge, which ThatchSideSlope relies
        // on.
        for (int i = 0; i <= 20; i++)
        {
            double x = -1 + 2.0 * i / 20;
            roof.Add(new Vec(_u + x * eave, RoofV(x)));
        }
        // Two points 0.03 of _size below the eave line close the polygon as a thin band over the
        // wall heads.
        roof.Add(new Vec(_u + eave * 0.95, _wallTop + _size * 0.07));  // the eave box over the head
        roof.Add(new Vec(_u - eave * 0.95, _wallTop + _size * 0.07));

        // Painted before the front thatch so the front covers it.
        ThatchSideSlope(roof, eave);

        _canvas.FillPolygon(roof, (pu, pv) =>
        {
            // Combed straw, with patches gone green with moss.
            double straw = Math.Sin((pu - _u) * _aspect * 400.0 + _scene.Noise.Fbm(pu * _aspect * 20.0, pv * 20.0, 2) * 6.0) * 0.12;
            // Where the noise is above 0.62, the straw is blended 60 percent toward foliage as
            // moss.
            Rgb pile = _scene.Noise.Fbm(pu * _aspect * 18.0 + 40, pv * 18.0, 3) > 0.62
                ? _thatch.Lerp(_p.Foliage, 0.6)
                : _thatch;
            return _scene.Shade(pile,
                _scene.Round(pu, _u, eave) * 0.45 + straw - (pv - ridgeV) / (_wallTop - ridgeV) * 0.25);
        });
    }

    // The roof's slope on the shadow side: the run from the crown down to that eave, set back by the
    // wall's depth.
    private void ThatchSideSlope(List<Vec> roof, double eave)
    {
        // Walks from the ridge (index 10) to index 20 or 0, whichever eave is on the shadow side.
        // The loop stops one step past lastIndex, so the eave point is included.
        int first = 10, lastIndex = _shadowSide > 0 ? 20 : 0;                    // crown, then down to the far eave
        List<Vec> run = [];
        for (int i = first; i != lastIndex + Math.Sign(lastIndex - first); i += Math.Sign(lastIndex - first))
        {
            run.Add(roof[i]);
        }
        // The eave box point on the shadow side, matching the one added in Thatch.
        run.Add(new Vec(_u + _shadowSide * eave * 0.95, _wallTop + _size * 0.07));   // the eave box below it

        List<Vec> polygon = new(run);
        for (int i = run.Count - 1; i >= 0; i--)
        {
            // Uses the side wall's same depth offset, so the back slope's lower edge meets the top
            // of the side wall.
            polygon.Add(new Vec(run[i].U + _shadowSide * _depthU, run[i].V - _depthV));  // parallel by construction
        }

        _canvas.FillPolygon(polygon, (pu, pv) =>
        {
            double straw = Math.Sin(pv * 500.0 + _scene.Noise.Fbm(pu * _aspect * 20.0, pv * 20.0, 2) * 6.0) * 0.1;
            return _scene.Shade(_thatch, -0.45 + straw);
        });
    }

    private void Fence()
    {
        Rgb rail = Swatches.Forest.Timber.Lighten(0.1);
        // Pickets only outside the doorway, with a horizontal rail across the top.
        for (double u = -2.2; u <= 2.2; u += 0.35)
        {
            // Positions step from −2.2 by 0.35 half-widths, to −2.2 … −0.45 and 0.6 … 2.0. The
            // steps at −0.1 and 0.25 are skipped, leaving the gap where the path passes.
            if (Math.Abs(u) < 0.4) continue;
            double x = _u + u * _half;
            double lean = _r.Range(-0.004, 0.004);
            _canvas.DrawLine(new Vec(x, _fenceV), new Vec(x + lean, _fenceV - 0.035), 0.0035, rail);
        }
        foreach (double side in new[] { -1.0, 1.0 })
        {
            _canvas.DrawLine(new Vec(_u + side * _half * 0.4, _fenceV - 0.022),
                new Vec(_u + side * _half * 2.2, _fenceV - 0.02), 0.0025, rail);
        }
    }

    // The witch's plot on either side of the path — one of three crops — with the cauldron beside the
    // house, the framing trees and a few ferns.
    private void Garden(ShadowPass shadows)
    {
        Stage garden = new(_canvas, _scene, shadows: shadows);
        garden.ReserveArea(PropKind.Path,
            (pu, pv) => (pv - _baseV) / (1.02 - _baseV) is var depth && depth >= 0 && depth <= 1
                && Math.Abs(pu - PathCentre(depth)) < PathHalfWidth(depth));

        Crops(garden);
        Cauldron(garden);
        FramingTrees(garden);
        Ferns(garden);

        garden.Paint();
    }

    private void Crops(Stage garden)
    {
        switch (_crop)
        {
            case Crop.Toadstools: ToadstoolPatch(garden); break;
            case Crop.Flowers: FlowerPatch(garden); break;
            default: Pumpkins(garden); break;
        }
    }

    private void Pumpkins(Stage garden)
    {
        double aspect = _aspect;
        int pumpkins = 3 + _r.Next(3);
        for (int i = 0; i < pumpkins; i++)
        {
            // Left or right of the path, 0.6 to 2.0 half-widths out, and 0.01 to 0.05 in front of
            // the fence.
            double u = _u + (_r.Chance(0.5) ? 1 : -1) * _r.Range(0.6, 2.0) * _half;
            double v = _fenceV + _r.Range(0.010, 0.05);
            double radius = _r.Range(0.008, 0.014); // screen radius
            garden.Place(PropKind.Standing,
                Footprint.Round(u, v, radius / aspect, aspect),
                (canvas, scene) =>
                {
                    // The body is centred one radius above v so it rests on that ground point.
                    // Across its width the cosine's argument runs from −4 to 4, which draws the
                    // ribs.
                    canvas.FillCircle(new Vec(u, v - radius), radius,
                        (x, _) => scene.Shade(Swatches.Forest.Pumpkin,
                            Math.Cos((x - u) * aspect / radius * 4.0) * 0.2 + scene.Round(x, u, radius / aspect) * 0.4));
                    canvas.DrawLine(new Vec(u, v - radius * 2), new Vec(u + 0.002, v - radius * 2.5), 0.002, Swatches.Forest.PumpkinStalk);
                });
        }
    }

    private void ToadstoolPatch(Stage garden)
    {
        int toadstools = 3 + _r.Next(4);
        for (int i = 0; i < toadstools; i++)
        {
            double u = _u + (_r.Chance(0.5) ? 1 : -1) * _r.Range(0.6, 2.0) * _half;
            double v = _fenceV + _r.Range(0.010, 0.05);
            double height = _r.Range(0.020, 0.035) * garden.Floor.ScaleRelativeTo(v, 0.93);
            garden.Place(PropKind.Standing,
                Footprint.Round(u, v, height * 0.42 / _aspect, _aspect),
                (canvas, scene) => Fungi.Toadstool(canvas, scene, u, v, height));
        }
    }

    private void FlowerPatch(Stage garden)
    {
        // Field daisies, buttercups and clover.
        Wildflower[] kinds = [Wildflower.Daisy, Wildflower.Buttercup, Wildflower.Clover];
        int flowers = 8 + _r.Next(7);
        for (int i = 0; i < flowers; i++)
        {
            double u = _u + (_r.Chance(0.5) ? 1 : -1) * _r.Range(0.6, 2.0) * _half;
            double v = _fenceV + _r.Range(0.005, 0.05);
            Wildflower kind = kinds[_r.Next(kinds.Length)];
            garden.Place(PropKind.Cover,
                Footprint.Point(u, v),
                (canvas, scene) => FieldPlants.Paint(canvas, scene, kind, u, v, 0.012, 0.6));
        }
    }

    private void Cauldron(Stage garden)
    {
        // The cauldron on the lit side of the house, its brew glowing and steaming.
        double aspect = _aspect;
        // On the light side, 1.7 half-widths out, beyond the wall and away from the side wall and
        // chimney. It stands 0.06 below the base, just in front of the fence line.
        double potU = _u + _scene.LightSide * _half * 1.7;
        double potV = _baseV + 0.06;
        garden.PlaceFixed(PropKind.Standing,
            Footprint.Round(potU, potV, 0.022 / aspect, aspect),
            (canvas, scene) =>
            {
                IRandomSource r = scene.Random;
                Rgb brew = Swatches.Forest.Brew;
                canvas.FillCircle(new Vec(potU, potV - 0.018), 0.02, Swatches.Forest.Cauldron);
                canvas.FillRect(potU - 0.022 / aspect, potV - 0.03, potU + 0.022 / aspect, potV - 0.024, brew.Darken(0.2));
                for (int i = 0; i < 4; i++)
                {
                    // Four bubbles stacked 0.008 apart and growing upward. Their jitter is drawn
                    // from scene.Random when the stage paints them, not when they are placed.
                    canvas.FillCircle(new Vec(potU + r.Range(-0.008, 0.008), potV - 0.035 - i * 0.008),
                        0.003 + i * 0.0015, brew, 0.5);
                }
                canvas.AddGlow(new Vec(potU, potV - 0.03), 0.05, brew, scene.LightsOn ? 0.35 : 0.15);
            });
    }

    // Two tall, dark conifers at the picture's sides, framing the garden.
    private void FramingTrees(Stage garden)
    {
        double aspect = _aspect;
        foreach (double side in new[] { -1.0, 1.0 })
        {
            // One tree at each picture edge, allowed slightly past it.
            double u = side < 0 ? _r.Range(-0.02, 0.08) : _r.Range(0.92, 1.02);
            double v = _r.Range(0.95, 1.02);
            double height = _r.Range(0.55, 0.7);
            // All three values are drawn before this check, so a skipped side still uses up the
            // same draws.
            if (!_scene.IsLandAt(Math.Clamp(u, 0.0, 1.0), 0.02)) continue; // no land at that edge — nothing to frame
            Rgb dark = _p.Foliage.Darken(0.35);
            garden.PlaceFixed(PropKind.Standing,
                Footprint.Round(u, v, height * 0.07 / aspect, aspect),
                (canvas, scene) => NorthernTrees.Conifer(canvas, scene, u, v, height, dark));
        }
    }

    // A few ferns toward the garden's sides.
    private void Ferns(Stage garden)
    {
        double aspect = _aspect;
        int count = 4;
        for (int i = 0; i < count; i++)
        {
            // Kept to the outer bands of the picture, clear of the house and path.
            double u = _r.Chance(0.5) ? _r.Range(0.02, 0.3) : _r.Range(0.7, 0.98);
            double v = _r.Range(0.88, 0.98);
            double size = _r.Range(0.04, 0.07) * garden.Floor.ScaleRelativeTo(v, 0.93);
            Rgb fern = _p.Foliage.Lighten(0.05);
            garden.Place(PropKind.Cover,
                Footprint.Round(u, v, size / aspect, aspect),
                (canvas, scene) => GroundPlants.Fern(canvas, scene, u, v, size, fern));
        }
    }
}
