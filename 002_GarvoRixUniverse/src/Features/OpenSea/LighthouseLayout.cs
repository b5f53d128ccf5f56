/*
 * Paints a seaward cliff in a fixed order, each layer covering the last: open sea, distant ships,
 * the rock face and its grass cap, surf, staged props, the night beams, then gulls. The
 * constructor draws every shape parameter once from the scene's shared random generator. All
 * geometry is a distance d from the turn, positive inland and negative seaward, which U turns into
 * frame u and D turns back. The painting, the region tests and the prop placement all share TopV,
 * WaterD and BrinkD, so they agree on where the edges lie. The lantern is only known once the
 * props have painted, so Beam must run after Props.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.OpenSea;

// Grass on a headland over the sea: the cliff falls to the water with surf at its foot, and a
// lighthouse with its keeper's house stands near the turn, its beam crossing the water at night.
internal sealed class LighthouseLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly double _aspect, _h;
    /// <summary>
    /// _s is ±1 and says which way inland lies in u. _tipU and _tipV put the turn just below the
    /// horizon. _rise, _footV, _reach and _brinkReach shape the top edge, the cliff's foot, the
    /// water's edge and the brink.
    /// </summary>
    private readonly double _s, _tipU, _tipV, _rise, _footV, _reach, _brinkReach;
    private readonly int _seed;
    private readonly Rgb _green, _bloom;
    private readonly RockFacets _facets;
    /// <summary>
    /// Set inside the tower's paint callback when the stage paints, and read by Beam; it stays null
    /// until then.
    /// </summary>
    private Vec? _lantern;

    private LighthouseLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas; _scene = scene;
        _aspect = canvas.Aspect; _h = scene.HorizonV;
        var rng = scene.Random;
        // The draws come from the shared generator in a fixed order, so reordering them changes
        // every layout a given seed produces.
        _s = rng.Chance(.5) ? -1 : 1;
        _tipU = rng.Range(.44, .56);                              // the turn, nearly underfoot
        _tipV = _h + rng.Range(.02, .045);
        _rise = rng.Range(.02, .07);                              // where the slope meets the grass
        _footV = _tipV + rng.Range(.09, .13);                     // where the sea meets the cliff
        _reach = rng.Range(.16, .26);                             // how far the foot of it runs out
        _brinkReach = rng.Range(.1, .18);
        _seed = rng.Next(1000);
        _green = Tint.Field(scene, Swatches.OpenSea.Turf, 1);
        _bloom = Tint.Field(scene, Swatches.OpenSea.Gorse, 1);
        _facets = new RockFacets(scene.Noise, _aspect, _seed) { Size = .012, Grow = .16, FromV = _h };
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new LighthouseLayout(canvas, scene).Paint();

    private void Paint()
    {
        var (sea, deep) = Shore.SeaColours(_scene);
        // The sea still meets the horizon — it is only the bottom that turned into cliff.
        Shore.Ocean(_canvas, _scene, _h, sea, deep, shimmer: .3, swell: .3);
        FarShips();
        Cliff();
        Surf();
        Props();
        Beam();
        Birds();
    }

    /// <summary>
    /// U and D are inverses. With _tipU .5, d=.1 gives u=.6 when _s is 1 and u=.4 when it is -1,
    /// and D turns either back into .1.
    /// </summary>
    private double U(double d) => _tipU + _s * d;
    private double D(double u) => _s * (u - _tipU);                                   // inland gains

    // The top edge rises from the turn and levels off inland, with a slight roll.
    private double TopV(double d)
    {
        var roll = (_scene.Noise.Fbm1D(d * 14 + _seed, 3) - .5) * .012;
        // Seaward of the turn (negative d) there is no rise. Inland the rise approaches _rise:
        // d=.2 gives 1-e^-1, about 63% of it. The roll is the noise minus .5, times .012.
        return _tipV - _rise * (1 - Math.Exp(-Math.Max(d, 0) * 5)) + roll;
    }

    // The water's edge at the cliff's foot runs further out the lower it lies, with a waver that
    // grows as it goes.
    private double WaterD(double v)
    {
        // swell runs from 0 at the cliff's foot to 1 at v=1.02, just under the frame's bottom, and
        // is clamped to 0 above the foot.
        var swell = Math.Clamp((v - _footV) / (1.02 - _footV), 0, 1);
        var waver = (_scene.Noise.Fbm1D(v * 18 + _seed + 50, 4) - .5) * .07 * (.3 + swell);
        // The result is negative, on the seaward side of the turn. At the foot it is about -.012
        // plus waver; at the bottom it is -.012 - _reach, e.g. -.212 with _reach .2.
        return -.012 - _reach * Math.Pow(swell, .85) + waver;
    }

    private double BrinkD(double v)
    {
        // run goes from 0 at the turn's height to 1 at v=1.02, so the brink starts at the turn and
        // moves inland by up to _brinkReach. The 1.4 power keeps it near the turn high up.
        var run = Math.Clamp((v - _tipV) / (1.02 - _tipV), 0, 1);
        return _brinkReach * Math.Pow(run, 1.4) + (_scene.Noise.Fbm1D(v * 12 + _seed + 90, 3) - .5) * .06 * run;
    }

    /// <summary>
    /// Grass lies below the top edge and inland of the brink. Sea lies below the horizon band and
    /// is either above the cliff's foot or seaward of the water's edge.
    /// </summary>
    private bool InGrass(double u, double v) => v >= TopV(D(u)) && D(u) >= BrinkD(v);
    private bool InSea(double u, double v) => v > _h + .01 && (v < _footV || D(u) < WaterD(v));

    private void FarShips()
    {
        var rng = _scene.Random;
        // Ships sit at U(-d), on the seaward side. farD caps d so that u stays at least .04 inside
        // the frame's edge: with _tipU .5 and _s 1, u runs down to .04.
        var farD = _s > 0 ? _tipU - .04 : .96 - _tipU;            // stay inside the frame
        var ships = 1 + rng.Next(4);
        for (var i = 0; i < ships; i++)
        {
            // frac ties depth and size together. At frac 0 a ship sits .004 below the horizon with
            // size .025; at frac 1 it sits .034 below with size .06.
            var frac = rng.NextDouble();
            var v = _h + .004 + frac * .03;                       // out past the spit, tiny near the horizon
            var u = U(-rng.Range(.08, farD));
            var size = .025 + frac * .035;
            var rig = (ShipRig)rng.Next(3);
            var dir = rng.Chance(.5) ? -1.0 : 1.0;
            Ships.Ship(_canvas, _scene, u, v, size, rig, dir, (.35 + .1) * (1 - frac));
        }
    }

    private void Cliff()
    {
        // The outline runs along the top edge inland, then down to an inland corner, then up the
        // water's edge from the bottom to the foot, then up to just under the turn. Closing the
        // polygon brings it back to the turn.
        var outline = new List<Vec>();
        // Top edge from the tip underfoot out to the flank, where the slope meets the grass.
        AddTop(outline);
        // Down to the bottom edge inland, then back up along the water's edge.
        outline.Add(new Vec(U(1.2), 1.02));
        for (var i = 24; i >= 0; i--)
        {
            var v = _footV + (1.02 - _footV) * i / 24.0;
            outline.Add(new Vec(U(WaterD(v)), v));
        }
        outline.Add(new Vec(U(WaterD(_footV)), _tipV + .01));     // up to the top again
        var rock = Tint.Field(_scene, Swatches.OpenSea.CliffRock, 1).Lerp(_scene.Palette.Stone, .2);
        // facing is positive when the face turns toward the light; RockFace weights it by .3.
        var facing = -_s * _scene.LightSide;
        _canvas.FillPolygon(outline, (pu, pv) => RockFace(rock, facing, pu, pv));

        // The grass on top, from the top edge out to the brink.
        var top = new List<Vec>();
        // The grass is filled after the rock and over it, bounded by the same top edge and then by
        // the brink. The rock therefore shows only between the brink and the water's edge.
        AddTop(top);
        top.Add(new Vec(U(1.2), 1.02));
        for (var i = 24; i >= 0; i--)
        {
            var v = _tipV + (1.02 - _tipV) * i / 24.0;
            top.Add(new Vec(U(BrinkD(v)), v));
        }
        _canvas.FillPolygon(top, (pu, pv) => Grass(pu, pv));
    }

    private void AddTop(List<Vec> outline)
    {
        for (var i = 0; i <= 40; i++) { var d = 1.2 * i / 40; outline.Add(new Vec(U(d), TopV(d))); }
    }

    // Facets on the rock, patches of grass clinging high on the face, a darker band under the
    // grass and a pale band the spray keeps bare near the water.
    private Rgb RockFace(Rgb rock, double facing, double pu, double pv)
    {
        var f = _facets.At(pu, pv);
        // below is how far across the face a point lies: 0 at the water's edge and 1 at the brink.
        // The .01 floor keeps the division finite where the two edges meet or cross.
        var below = Math.Clamp((D(pu) - WaterD(pv)) / Math.Max(BrinkD(pv) - WaterD(pv), .01), 0, 1);
        // Noise plus a bias toward the upper face. At below .9 the bias is +.27; at .45 it is
        // -.135.
        var grassCover = _scene.Noise.Fbm(pu * _aspect * 16 + _seed, pv * 14, 3) + (below - .6) * .9;
        if (below > .45 && grassCover > .72)
            return _scene.Shade(_green.Lerp(_bloom, .2), .05 + f.Grain);
        // Example: below .95 gets scarf .2 and weathering -.0125; below .1 gets no scarf and
        // weathering -.45.
        var scarf = below > .92 ? .2 : 0.0;        // the under-grass overhang, where the two join
        var weathering = below < .15 ? -.45 : (1 - below) * -.25; // the band the spray keeps bare
        return _scene.Shade(rock, facing * .3 + f.Streaks + f.Veins + f.Turn + f.Gully + f.Cracks + f.Grain + scarf + weathering);
    }

    private Rgb Grass(double pu, double pv)
    {
        var noise = _scene.Noise;
        var patch = noise.Fbm(pu * _aspect * 8, pv * 8, 3);        // bloom in drifts, not noise
        // Gorse only mixes in where the patch noise tops .55, and it reaches its .6 cap at .75.
        var turf = _green.Lerp(_bloom, Math.Clamp((patch - .55) * 3, 0, .6));
        var grain = (noise.Fbm(pu * _aspect * 70, pv * 70, 2) - .5) * .4;
        // lip lowers the shade by up to .25 in a strip .02 wide inside the brink; further inland
        // it is 0.
        var lip = Math.Clamp(1 - (D(pu) - BrinkD(pv)) / .02, 0, 1) * .25;
        // bank starts at .35 on the top edge and falls by 1.2 per unit of depth below it.
        var bank = .35 - (pv - TopV(D(pu))) * 1.2;               // downhill catches light
        return _scene.Shade(turf, bank + grain - lip);
    }

    // A white line of surf along the cliff's foot, thickening toward the bottom.
    private void Surf()
    {
        var fold = Rgb.White.Lerp(_scene.Palette.SkyHorizon, .35);
        Vec? prev = null;
        for (var i = 0; i <= 30; i++)
        {
            var v = _footV + (1.02 - _footV) * i / 30.0;
            // The surf is set .004 seaward of the water's edge. Each segment joins a point to the
            // one before it and widens from .003 to .009 at the bottom.
            var point = new Vec(U(WaterD(v) - .004), v);
            if (prev is { } p)
                _canvas.DrawLine(p, point, .003 + i * .0002, fold, .55);
            prev = point;
        }
    }

    private void Props()
    {
        var rng = _scene.Random;
        // The shadow pass is given InGrass as its region test, and Apply must come after the stage
        // has painted.
        var castShadow = new ShadowPass(_canvas, _scene, InGrass);

        // Props may stand on the grass or in the water at the cliff's foot.
        var stage = new Stage(_canvas, _scene, (u, v) => InGrass(u, v) || InSea(u, v), castShadow);

        var towerD = rng.Range(.035, .06);
        // The tower stands .035 to .06 inland of the turn and .02 to .03 below the top edge there,
        // so its foot lands on the grass.
        var v = TopV(towerD) + rng.Range(.02, .03);
        var height = rng.Range(.32, .4) * _scene.Scale;
        var livery = (LighthouseLivery)rng.Next(3);
        var trim = livery == LighthouseLivery.BlackBands ? Swatches.OpenSea.BlackBand : Swatches.OpenSea.RedBand;
        var u = U(towerD);
        const double shadowAlpha = .28;
        // The footprint radius in u, corrected for aspect: a tower of height .36 gets .0306
        // divided by the aspect.
        var towerRadius = height * .085 / _aspect;
        // This callback only runs during stage.Paint, and that is when _lantern gets its value.
        stage.PlaceFixed(PropKind.Structure,
            Footprint.Round(u, v, towerRadius, _aspect),
            (canvas, scene) => _lantern = Lighthouse.Tower(canvas, scene, u, v, height, livery, trim),
            new ShadowCast(shadowAlpha));

        // The keeper's house stands on the inland side of the tower.
        var houseSize = height * rng.Range(.4, .5);
        // The house is offset inland by the tower's radius, the house's half-width and a .006 gap,
        // so the two footprints sit side by side.
        var houseU = u + _s * (towerRadius + houseSize * .5 / _aspect + .006);
        var houseV = v + rng.Range(.004, .012);
        stage.PlaceFixed(PropKind.Structure,
            new Footprint(houseU, houseV, houseSize * .5 / _aspect, .015),
            (canvas, scene) => Lighthouse.KeeperHouse(canvas, scene, houseU, houseV, houseSize),
            new ShadowCast(shadowAlpha, Deepest: .015));

        // Boulders in the water off the cliff's foot, each with a line of foam.
        var stone = Tint.Field(_scene, Swatches.OpenSea.LooseRock, 1);
        var pile = 2 + rng.Next(4);
        for (var i = 0; i < pile; i++)
        {
            // Boulders lie below the cliff's foot and .01 to .06 seaward of the water's edge,
            // where InSea admits them. A thin foam bar is drawn at each one's base.
            var rv = rng.Range(_footV + .03, .97);
            var ru = U(WaterD(rv) - rng.Range(.01, .06));
            var size = rng.Range(.04, .08) * stage.Floor.Scale(rv);
            stage.Place(PropKind.Standing,
                Footprint.Round(ru, rv, size * .6 / _aspect, _aspect),
                (canvas, scene) =>
                {
                    Rocks.Boulder(canvas, scene, ru, rv, size, stone);
                    canvas.FillRect(ru - size * .6 / _aspect, rv - .002, ru + size * .6 / _aspect, rv + .002,
                        Rgb.White.Lerp(scene.Palette.SkyHorizon, .4), .5);
                });
        }
        // Painting the stage runs the placed callbacks, so _lantern is set here, before Beam reads
        // it.
        stage.Paint();
        castShadow.Apply();
    }

    // At night, two beams from the lantern: a strong one over the water and a fainter one back.
    private void Beam()
    {
        var rng = _scene.Random;
        // Both values are drawn before the night check, so the generator advances the same way by
        // day and by night and Birds receives the same values either way.
        var angle = rng.Range(-.06, .16);
        var distance = rng.Range(.7, 1.05);
        if (!_scene.IsNight || _lantern is not { } lamp) return;
        var wet = _scene.Weather == Weather.Clear ? .5 : .65;
        // When _s is 1 the sea lies toward smaller u, so the beam is mirrored to π - angle; when
        // _s is -1 it uses angle as drawn.
        var crossing = _s > 0 ? Math.PI - angle : angle;
        LighthouseBeam.Paint(_canvas, _scene, lamp, crossing, distance, distance * .26, strength: wet);
        // The back beam points nearly opposite, turned a further 1.5 times angle, with .4 of the
        // distance and half the strength.
        LighthouseBeam.Paint(_canvas, _scene, lamp, crossing + Math.PI + angle * 1.5,
            distance * .4, distance * .1, strength: wet * .5);
    }

    // Gulls out over the water by day.
    private void Birds()
    {
        var rng = _scene.Random;
        var flocks = 1 + rng.Next(2);
        for (var i = 0; i < flocks; i++)
        {
            // Every flock makes these draws even at night, so the generator's sequence does not
            // change; only the painting is skipped.
            var p = new Vec(U(-rng.Range(.1, .4)), rng.Range(.12, _h - .18));
            var count = 2 + rng.Next(4);
            var span = rng.Range(.006, .010);
            if (!_scene.IsNight)
            {
                var ink = _scene.Recipe.Time == TimeOfDay.Dusk
                    ? Swatches.Seabird.Lerp(_scene.Palette.SkyTop, .15)
                    : _scene.Palette.SkyTop.Darken(.55);
                Creatures.Birds(_canvas, _scene, p, count, .05, span, ink);
            }
        }
    }
}
