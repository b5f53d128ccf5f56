/*
 * Paints a river scene in a fixed order. First the distant castle and a background row of trees,
 * then the river is shaded over the canvas. Then one stage, with the river reserved as water,
 * receives the bridge, mill, cottages and bank greenery and paints them. The river's course
 * depends only on v, through a source point, a bend and a phase drawn once in the constructor.
 * CenterAt and HalfAt therefore drive the water shading, the reservation, the bridge search and
 * every bank placement alike. The bridge height feeds the mill and the cottages, and the mill's
 * side decides which bank each cottage takes.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Kingdom;

/// <summary>A river winding from the distance towards the viewer, a stone bridge across it, a
/// mill and cottages on its banks, and a castle far behind.</summary>
internal sealed class RiverBridgeLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly UniversePalette _p;
    private readonly double _aspect;
    private readonly double _sourceU;
    private readonly double _bend;
    private readonly double _phase;
    private readonly double _topV;
    private readonly bool _ice;

    private RiverBridgeLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _p = scene.Palette;
        _aspect = canvas.Aspect;
        // The source lies within 0.15 of the focus and is clamped to 0.2–0.8, so the river never
        // starts at an edge.
        _sourceU = Math.Clamp(scene.FocusU + _r.Range(-0.15, 0.15), 0.2, 0.8);
        // The size of the sideways swing is between 0.12 and 0.25, with a random sign.
        _bend = _r.Range(0.12, 0.25) * (_r.Chance(0.5) ? 1 : -1);
        _phase = _r.Range(0, Math.PI);
        // The river starts 0.004 below the ground line at its source.
        _topV = scene.GroundV(_sourceU) + 0.004;
        _ice = scene.IsWinter;
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new RiverBridgeLayout(canvas, scene).Paint();

    private void Paint()
    {
        // The far scenery and the river are painted before the stage exists, so every prop on the
        // stage is drawn over both.
        PaintFarScenery();
        PaintRiver();
        var props = new Stage(_canvas, _scene);
        // The water is reserved before any placement, so later props on this stage keep clear of
        // the river.
        props.ReserveArea(PropKind.Water, IsRiver);
        var bridgeV = PlaceBridge(props);
        var millSide = PlaceMill(props, bridgeV);
        PlaceCottages(props, bridgeV, millSide);
        PlaceBankGreenery(props);
        props.Paint();
    }

    /// <summary>
    /// T maps topV → 0 and the bottom edge → 1, and clamps everything above topV to 0.
    /// </summary>
    private double T(double v) => Math.Clamp((v - _topV) / (1 - _topV), 0, 1);

    /// <summary>
    /// Subtracting sin(_phase) makes the offset zero at the source, and the extra factor of T
    /// widens the swing downstream. For example, with phase 0, bend 0.2 and T = 0.5, the offset is
    /// sin(0.65π) × 0.2 × 0.5 ≈ 0.089.
    /// </summary>
    private double CenterAt(double v) =>
        _sourceU + (Math.Sin(T(v) * Math.PI * 1.3 + _phase) - Math.Sin(_phase)) * _bend * T(v);

    /// <summary>
    /// The half-width is 0.006 at the source and 0.206 at the bottom edge; at T = 0.5 it is about
    /// 0.006 + 0.435 × 0.2 ≈ 0.093.
    /// </summary>
    private double HalfAt(double v) => 0.006 + Math.Pow(T(v), 1.2) * 0.2;

    private bool IsRiver(double u, double v) =>
        v >= _topV && Math.Abs(u - CenterAt(v)) < HalfAt(v);

    private void PaintFarScenery()
    {
        // The castle stands 0.12–0.25 to one side of the source.
        var offset = (_r.Chance(0.5) ? 1 : -1) * _r.Range(0.12, 0.25);
        var castleU = _sourceU + offset;
        Castles.DistantCastle(_canvas, _scene, castleU, _scene.GroundV(castleU) + 0.002,
            _r.Range(0.07, 0.1) * _scene.Scale);
        // The trees get their own stage, painted at once, so they lie under the river shading and
        // under the later props.
        var trees = new Stage(_canvas, _scene);
        KingdomScenery.PlaceTrees(trees, _sourceU, 0.35, behind: true);
        trees.Paint();
    }

    private void PaintRiver()
    {
        var tint = _p.SkyHorizon.Lerp(_p.SkyTop, 0.4);
        var iceColor = Swatches.Ice.Lerp(_p.GroundBottom, 0.3);
        var bank = _p.GroundTop.Lerp(Swatches.Kingdom.RiverBank, 0.5);
        // A blurred reflection of the picture above the horizon.
        var mirror = WaterBlur.Build(_canvas, _scene.HorizonV, 0.8);
        var width = _canvas.Width;
        var height = _canvas.Height;
        // The pixel row of the horizon: reflection rows are counted down from it.
        var horizonRow = (int)(_scene.HorizonV * height);
        // Returning null leaves a pixel unchanged. This happens above the source, over the sea,
        // and beyond the bank strip.
        _canvas.Shade((u, v, current) =>
        {
            if (v < _topV || _scene.IsSea(u, v))
                return null;
            // dist is 0 on the centre line and 1 at the water's edge. Between 1 and 1.25 the pixel
            // is a bank strip, blended 70% towards the darkened bank colour.
            var dist = Math.Abs(u - CenterAt(v)) / HalfAt(v);
            if (dist > 1.25)
                return null;
            if (dist > 1)
                return current.Lerp(_scene.Shade(bank, -0.1), 0.7);
            var water = waterAt(u, v);
            // A darker rim along the banks.
            return dist > 0.92 ? water.Darken(0.25) : water;

            Rgb waterAt(double u, double v)
            {
                // A little ruffle in the reflection.
                var wobble = (_scene.Noise.Fbm(u * _aspect * 10, v * 140, 2) - 0.5) * 0.015;
                // The distance below the horizon picks the mirror row, clamped at 0; wobble shifts
                // the sample sideways.
                var smooth = WaterBlur.Sample(mirror, width, u, Math.Max(0, (int)(v * height) - horizonRow), wobble);
                // Ice is 75% ice colour with only 25% of the reflection showing through.
                if (_ice)
                    return iceColor.Lerp(smooth, 0.25);
                // The darkening grows from 0.1 at the source to 0.3 at the bottom edge.
                var water = smooth.Lerp(tint, 0.5).Darken(0.1 + T(v) * 0.2);
                // A bright band where the noise peaks.
                if (_scene.Noise.Fbm(u * _aspect * 40 + 3, v * 220, 2) > 0.64)
                    water = water.Lighten(0.2);
                return water;
            }
        });
    }

    /// <summary>
    /// The stone bridge across the river, placed near the middle of its course where it runs
    /// straightest.
    /// </summary>
    private double PlaceBridge(Stage stage)
    {
        // The first guess lies 50–62% of the way down the river's course.
        var start = _topV + (1 - _topV) * _r.Range(0.5, 0.62);
        // Eleven candidates are tried, at start ± 0.05 in steps of 0.01. Only those within 42–70%
        // of the course are kept, and the one with the least Bend wins. The k = 0 candidate is
        // start itself, which always lies in that window, so First always has a candidate.
        var bridgeV = Enumerable.Range(-5, 11)
            .Select(k => start + k * 0.01)
            .Where(v => v > _topV + (1 - _topV) * 0.42 && v < _topV + (1 - _topV) * 0.7)
            .OrderBy(Bend)
            .First();
        var bridgeU = CenterAt(bridgeV);
        // The bridge is 1.5 times as wide as the river at that height, so it reaches onto both
        // banks.
        var bridgeHalf = HalfAt(bridgeV) * 1.5;
        var riverHalf = HalfAt(bridgeV);
        // span grows with the river's width (converted by aspect) on top of a fixed 0.024.
        var span = riverHalf * _aspect * 0.55 + 0.024;
        var ice = _ice;

        stage.PlaceFixed(PropKind.Crossing, new Footprint(bridgeU, bridgeV, bridgeHalf + 0.03, span, 0.01),
            (c, s) => Bridges.Stone(c, s, bridgeU, bridgeV, bridgeHalf, riverHalf, ice, IsRiver));

        return bridgeV;
    }

    /// <summary>How sharply the river turns just above a height, relative to its width there.</summary>
    private double Bend(double v) =>
        Math.Abs(CenterAt(v - HalfAt(v) * _aspect * 0.42) - CenterAt(v)) / HalfAt(v);

    /// <summary>The water mill on the bank: a cottage with its wheel turning in the river beside it.</summary>
    private double PlaceMill(Stage stage, double bridgeV)
    {
        // The mill stands 15–25% of the remaining distance below the bridge.
        var millV = bridgeV + (1 - bridgeV) * _r.Range(0.15, 0.25);
        var millSide = _r.Chance(0.5) ? 1.0 : -1.0;
        // The house sits 0.05 × Scale beyond the water's edge on the chosen bank.
        var millU = CenterAt(millV) + millSide * (HalfAt(millV) + 0.05 * _scene.Scale);
        var millSize = 0.07 * _scene.Scale;
        // Too near a picture edge, no mill is placed. The side is still returned, so the cottages
        // still split around it.
        if (millU is <= 0.05 or >= 0.95)
            return millSide;
        // The wheel stands at 85% of the half-width, so it is inside the water.
        var wheelU = CenterAt(millV) + millSide * HalfAt(millV) * 0.85;
        var ice = _ice;
        stage.Place(PropKind.Structure, Cottage.FootprintOf(millU, millV, millSize, _aspect), (c, s) =>
        {
            // The wheel is painted before the house, so the house is drawn over it.
            Rural.WaterWheel(c, s, wheelU, millV - 0.02, 0.065 * s.Scale, ice);
            KingdomScenery.House(c, s, millU, millV, millSize, Swatches.Kingdom.MillHouse);
        });
        return millSide;
    }

    /// <summary>The rest of the town: cottages up the bank, either side of the mill.</summary>
    private void PlaceCottages(Stage stage, double bridgeV, double millSide)
    {
        var roof = Rgb.FromHsv(_r.Range(0, 0.07), 0.55, 0.55);
        for (var i = 0; i < 4; i++)
        {
            // The first cottage and every other one go to the bank opposite the mill.
            var side = i % 2 == 0 ? -millSide : millSide;
            // Each cottage gets up to four spots; after four failures that cottage is dropped.
            for (var tries = 0; tries < 4; tries++)
                if (TryPlaceCottage(stage, bridgeV, side, roof))
                    break;
        }
    }

    /// <summary>One cottage up the bank. False when the spot didn't fit and a retry is wanted.</summary>
    private bool TryPlaceCottage(Stage stage, double bridgeV, double side, Rgb roof)
    {
        // Cottages sit near the bridge's height: from 0.04 above it to 0.03 below it.
        var houseV = bridgeV + _r.Range(-0.04, 0.03);
        var houseU = CenterAt(houseV) + side * (HalfAt(houseV) + _r.Range(0.06, 0.18));
        var houseSize = _r.Range(0.035, 0.05) * _scene.Scale;
        var houseRoof = roof.Lerp(Swatches.Kingdom.Terracotta, _r.Range(0, 0.6));
        // The && means a spot off the picture never reaches Place; otherwise Place's result
        // decides whether to retry.
        return houseU is > 0.03 and < 0.97 &&
               stage.Place(PropKind.Standing, Cottage.FootprintOf(houseU, houseV, houseSize, _aspect),
                   (c, s) => KingdomScenery.House(c, s, houseU, houseV, houseSize, houseRoof));
    }

    /// <summary>Greenery along both banks, thinning towards the source: trees and a few reeds.</summary>
    private void PlaceBankGreenery(Stage stage)
    {
        for (var i = 0; i < 9; i++)
        {
            // Greenery falls between 20% and 95% of the way down the course.
            var v = _topV + (1 - _topV) * _r.Range(0.2, 0.95);
            var side = _r.Chance(0.5) ? 1.0 : -1.0;
            var t = T(v);
            // The gap from the water is scaled by 0.4 + t, so plants hug the river near its source
            // and stand further off downstream.
            var u = CenterAt(v) + side * (HalfAt(v) + _r.Range(0.03, 0.12) * (0.4 + t));
            if (u < 0.02 || u > 0.98)
                continue;
            // There is a 35% chance of a tree; otherwise reeds are placed, except on ice, where
            // that slot stays empty.
            if (_r.Chance(0.35))
                PlaceTree(stage, u, v, t);
            else if (!_ice)
                PlaceReeds(stage, v, side, t);
        }
    }

    /// <summary>One round tree on the bank, bigger down-stream.</summary>
    private void PlaceTree(Stage stage, double u, double v, double t)
    {
        // Tree size runs from half at the source to 1.5 times at the bottom edge.
        var treeHeight = _r.Range(0.08, 0.13) * (0.5 + t);
        var leaves = _p.Foliage;
        stage.Place(PropKind.Standing, Footprint.Round(u, v, treeHeight * 0.07 / _aspect, _aspect),
            (c, s) => Flora.RoundTree(c, s, u, v, treeHeight, leaves));
    }

    /// <summary>A clump of reeds at the water's edge.</summary>
    private void PlaceReeds(Stage stage, double v, double side, double t)
    {
        // Reeds take their own position at 95–110% of the half-width, straddling the water's edge;
        // the caller's u only served the edge check.
        var reedU = CenterAt(v) + side * HalfAt(v) * _r.Range(0.95, 1.1);
        var reedHeight = _r.Range(0.02, 0.04) * (0.5 + t);
        var reed = _p.Foliage.Lerp(Swatches.Kingdom.Reed, 0.4);
        stage.Place(PropKind.Cover, Footprint.Point(reedU, v),
            (c, s) => GroundPlants.GrassTuft(c, s, reedU, v, reedHeight, reed));
    }
}
