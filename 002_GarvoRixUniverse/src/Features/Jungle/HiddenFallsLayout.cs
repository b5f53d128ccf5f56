/*
 * Paints a waterfall scene from back to front: the cliff wall and the growth on its crest, then
 * the foot band, the falls, the pool with its splashes and mist, and finally the staged bank
 * growth and light beams. The constructor draws the notch position, lip height, pool surface and a
 * noise seed once from the scene's random source, so every later method shares the same geometry.
 * WallTop, InPool, BankV and PoolHalf depend only on that state, so painting and prop exclusion
 * agree on the same shapes. Every draw advances the shared random source, so reordering calls
 * changes the picture for a given seed.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Jungle;

/// <summary>
/// Hidden Falls: one waterfall spilling off a broad lip shelf in the jungle wall - over its brow stand the
/// forest line, trees and hanging vines; round the pool at its foot, trees and undergrowth on the banks.
/// A dedicated composition on top of the shared jungle vocabulary.
/// </summary>
internal sealed class HiddenFallsLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _lipU; // the notch centre on the lip
    private readonly double _lipV; // lip height at the notch (screen - smaller = higher)
    private readonly double _waterV; // the pool surface
    private readonly int _seed;

    private HiddenFallsLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        var h = scene.HorizonV;
        // Keeps the notch out of the outer thirds, so a FocusU of 0.8 puts it at 0.65.
        _lipU = Math.Clamp(scene.FocusU, 0.35, 0.65);
        // Screen v grows downward, so subtracting 0.1–0.16 of the scene scale lifts the lip above
        // the horizon.
        _lipV = h - _r.Range(0.1, 0.16) * scene.Scale;
        // The pool surface sits 25–32% of the way from the horizon down to 0.95. For example, a
        // horizon of 0.5 and a draw of 0.3 give 0.5 + 0.45 * 0.3 = 0.635.
        _waterV = h + (0.95 - h) * _r.Range(0.25, 0.32);
        // Offsets every noise lookup, so the wall edge, bank wobble and splashes vary per scene
        // yet stay consistent between calls.
        _seed = _r.Next(1000);
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new HiddenFallsLayout(canvas, scene).Paint();

    /// <summary>
    /// Later painters overdraw earlier ones. PaintFalls feeds its width and second fall into
    /// PaintPool, whose bank base feeds PlantBanks.
    /// </summary>
    private void Paint()
    {
        // --- the wall: rock with the lip shelf over the fall and moss down the face ---------------------
        PaintCliff();
        PlantCrest();
        HangWallVines();

        // --- at the foot: the greenery band, the fall, the pool with its splashes and mist ---------------
        PaintFootBand();
        var (width, second, secondU) = PaintFalls();
        var bankBase = PaintPool(width, second, secondU);

        // --- round the pool: trees and undergrowth on the banks, then light beams ------------------------
        PlantBanks(bankBase);
    }

    /// <summary>
    /// The screen-v height of the lip at screen u: the top edge of the wall - rising away from the
    /// notch and dipping slightly right over it, with a little noise.
    /// </summary>
    private double WallTop(double u) => _lipV
        - Math.Min(0.14, Math.Pow(Math.Abs(u - _lipU) * 2.2, 1.4) * 0.12)
        - _scene.Noise.Fbm1D(u * 18 + _seed, 3) * 0.025
        + (Math.Abs(u - _lipU) < 0.02 ? 0.006 : 0);

    private void PaintCliff()
    {
        var aspect = _canvas.Aspect;
        // The jungle rock tint is pulled 30% towards the palette stone.
        var rock = Tint.Field(_scene, Swatches.Jungle.FallsRock, 1.0).Lerp(_scene.Palette.Stone, 0.3);
        Rgb moss = Temples.MossOf(JungleScenery.Leaves(_scene, 1.0));
        // Shaded from the top edge down to the pool.
        _canvas.Shade((u, v, _) =>
        {
            var lip = WallTop(u);
            // Returning null leaves the pixel untouched. The band runs 0.01 past the pool surface,
            // under where the foot band and pool are painted later.
            if (v < lip || v > _waterV + 0.01) return null;
            // Two noise layers with different stretches, each centred on zero, give the block
            // texture. The horizontal frequency is multiplied by aspect.
            var blocks = (_scene.Noise.Fbm(u * aspect * 40, v * 6, octaves: 3) - 0.5) * 0.4
                + (_scene.Noise.Fbm(u * aspect * 90, v * 3, octaves: 2) - 0.5) * 0.3;
            // Depth runs from 0 at the lip to 1 at the pool surface, and the 0.01 floor avoids a
            // tiny divisor. With lip 0.3, water 0.6 and v 0.45, depth is 0.5, which subtracts 0.2
            // from the block term and lowers the last argument from 0.2 to 0.125.
            var depth = (v - lip) / Math.Max(0.01, _waterV - lip);
            return Temples.MossyStone(_scene, u, v, aspect, rock, moss, blocks - depth * 0.4 + 0.05, 0.2 - depth * 0.15);
        });
    }

    /// <summary>The forest over the brow: full trees either side of the notch, canopy masses along the top, with hanging vines.</summary>
    private void PlantCrest()
    {
        var leaves = JungleScenery.Leaves(_scene, 0.6);
        // Four trees, each on a coin-flipped side, always at least 0.1 from the notch.
        for (var n = 0; n < 4; n++)
        {
            var u = _r.Chance(0.5) ? _r.Range(0.04, _lipU - 0.1) : _r.Range(_lipU + 0.1, 0.96);
            // The base sits 0.01 below the wall top at that u, so the tree stands on the brow.
            JunglePlants.JungleTree(_canvas, _scene, u, WallTop(u) + 0.01, _r.Range(0.2, 0.28), leaves);
        }
        // Canopy masses step across -0.05 to 1.05 in random strides and skip within 0.05 of the
        // notch, leaving the spill open.
        for (var u = _r.Range(-0.05, 0.0); u < 1.05; u += _r.Range(0.05, 0.09))
            if (Math.Abs(u - _lipU) > 0.05)
                JunglePlants.CanopyMass(_canvas, _scene, new Vec(u, WallTop(u) + 0.012),
                    _r.Range(0.04, 0.07), _r.Range(0.02, 0.035), leaves);
        // Makes fourteen attempts, and those landing near the notch are dropped, so fewer vines
        // may hang.
        for (var i = 0; i < 14; i++)
        {
            var u = _r.Range(0.02, 0.98);
            if (Math.Abs(u - _lipU) > 0.05)
                JunglePlants.HangingVine(_canvas, _scene, u, WallTop(u) + 0.015, _r.Range(0.05, 0.2), leaves);
        }
    }

    /// <summary>Vine clusters hanging on the face, away from the notch.</summary>
    private void HangWallVines()
    {
        var leaves = JungleScenery.Leaves(_scene, 0.75);
        // Seven attempts, with a wider 0.08 exclusion around the notch than the crest uses.
        for (var i = 0; i < 7; i++)
        {
            var u = _r.Range(0.04, 0.96);
            if (Math.Abs(u - _lipU) < 0.08) continue;
            var top = WallTop(u);
            // The v handed to each rope lies 15–60% of the way from the wall top to the pool
            // surface.
            var bottom = top + (_waterV - top) * _r.Range(0.15, 0.6);
            var spread = _r.Range(0.02, 0.04);
            var ropes = 3 + _r.Next(4);
            for (var k = 0; k < ropes; k++)
                JunglePlants.HangingVine(_canvas, _scene, u + _r.Range(-spread, spread), bottom, _r.Range(0.04, 0.14), leaves);
        }
    }

    /// <summary>A slim band of greenery along the waterline, kept clear of the spill.</summary>
    private void PaintFootBand()
    {
        // Masses within 0.2 of the notch are skipped, so the band never covers the fall's foot or
        // its splash.
        for (var u = _r.Range(-0.05, 0.0); u < 1.05; u += _r.Range(0.04, 0.07))
            if (Math.Abs(u - _lipU) > 0.2)
                JunglePlants.CanopyMass(_canvas, _scene, new Vec(u, _waterV + 0.012),
                    _r.Range(0.04, 0.07), _r.Range(0.025, 0.045), JungleScenery.Leaves(_scene, 0.8));
    }

    /// <summary>The fall from the notch, sometimes with a slimmer second one beside it.</summary>
    private (double Width, bool Second, double SecondU) PaintFalls()
    {
        // The froth colour is halfway between the sky's horizon colour and white.
        var froth = _scene.Palette.SkyHorizon.Lerp(Rgb.White, 0.5);
        var width = _r.Range(0.04, 0.055) * _scene.Scale;
        Waterfall.Fall(_canvas, _scene, _lipU, WallTop(_lipU), _waterV, width, froth,
            outward: _r.Chance(0.5) ? 1 : -1, Liquid.Water, drift: 0, intoMist: false);
        var second = _r.Chance(0.5);
        // secondU is drawn whether or not the second fall is painted, so later draws don't shift
        // with that coin.
        var secondU = _lipU + (_r.Chance(0.5) ? -1 : 1) * _r.Range(0.09, 0.14);
        if (second)
            Waterfall.Fall(_canvas, _scene, secondU, WallTop(secondU) + 0.012, _waterV,
                width * 0.4, froth, outward: 0.3, Liquid.Water, drift: 0, intoMist: false);
        // The splash for each fall needs its width and position.
        return (width, second, secondU);
    }

    /// <summary>The pool first, then the splashes and the mist; returns the bank base v.</summary>
    private double PaintPool(double width, bool second, double secondU)
    {
        // Sets how far down the pool runs. The same value feeds InPool here and again when
        // PlantBanks reserves the water.
        var bankBase = _r.Range(0.87, 0.92); // how far down the pool runs
        Pools.StillWater(_canvas, _scene, _waterV, (u, v) => InPool(bankBase, u, v));
        // The splashes and mist come after the still water, so they lie over its surface. The
        // seeds differ so the two splashes differ.
        Waterfall.Splash(_canvas, _scene, _lipU, _waterV + 0.004, width, _seed);
        if (second)
            Waterfall.Splash(_canvas, _scene, secondU, _waterV + 0.003, width * 0.4, _seed + 1);
        Ambience.Mist(_canvas, _scene, _waterV, strength: 0.45);
        return bankBase;
    }

    /// <summary>The pool footprint: between the waterline and the bank line, inside the (wobbling) half-width.</summary>
    private bool InPool(double bankBase, double u, double v)
    {
        // A point is in the pool only between the surface and the bank line at that u.
        if (v < _waterV || v >= BankV(bankBase, u)) return false;
        // The half-width grows with depth and is scaled by a noise factor of 0.9 + 0.2 times the
        // noise, so the side edges wobble.
        return Math.Abs(u - _lipU) < PoolHalf(v) * (0.9 + _scene.Noise.Fbm1D(v * 25 + _seed, 2) * 0.2);
    }

    /// <summary>The bank line: banking off around the spill, wobbling with the noise field.</summary>
    private double BankV(double bankBase, double u)
        => bankBase - Math.Pow(Math.Abs(u - _lipU) * 2.0, 2) * 0.05
           + (_scene.Noise.Fbm1D(u * 10 + _seed + 5, 3) - 0.5) * 0.04;

    /// <summary>The pool half-width at a screen height: wider the further down.</summary>
    private double PoolHalf(double v) => 0.24 + (v - _waterV) * 1.7;

    /// <summary>
    /// Growth round the pool: jungle trees flanking the pool, undergrowth along the banks, placed through
    /// the stage's reserve/place pipeline with the pool reserved as water, then light beams.
    /// </summary>
    private void PlantBanks(double bankBase)
    {
        var aspect = _canvas.Aspect;
        var stage = new Stage(_canvas, _scene);
        // The pool is reserved before any Place call, using the same InPool test that painted the
        // water.
        stage.ReserveArea(PropKind.Water, (u, v) => InPool(bankBase, u, v));
        var leaves = JungleScenery.Leaves(_scene, 1.0);
        foreach (var side in new[] { -1.0, 1.0 })
            for (var k = 0; k < 2; k++)
            {
                // Tree bases fall between just below the pool surface and 0.86.
                var tv = _r.Range(_waterV + 0.03, 0.86);
                // Each tree stands outside the pool's half-width at its own v. With waterV 0.6 and
                // tv 0.7, PoolHalf is 0.24 + 0.1 * 1.7 = 0.41; an extra 0.05 and a lip at 0.5 put
                // the trees at 0.04 or 0.96.
                var tu = _lipU + side * (PoolHalf(tv) + _r.Range(0.03, 0.14));
                var scale = stage.Floor.Scale(tv);
                // The height is capped so that tv − th is never below 0.04.
                var th = Math.Min(_r.Range(0.4, 0.55) * scale, tv - 0.04);
                stage.Place(PropKind.Standing,
                    Footprint.Round(tu, tv, th * 0.05 / aspect, aspect),
                    (c, s) => JunglePlants.JungleTree(c, s, tu, tv, th, leaves));
            }
        // Forty attempts, starting just under the surface, skipping the pool and a 0.09 strip
        // either side of the notch below the fall.
        JungleScenery.Undergrowth(stage, _scene, 40, _waterV + 0.01,
            (u, v) => InPool(bankBase, u, v) || Math.Abs(u - _lipU) < 0.09);
        // Runs the draw callbacks queued by Place, so the trees and undergrowth appear only here.
        stage.Paint();
        // The beams come after the props, over the band from 0 down to the pool surface.
        Ambience.Beams(_canvas, _scene, 2 + _r.Next(2), 0, _waterV);
    }
}
