/*
 * Paints a receding aqueduct. Paint builds a one-shot instance that first plans the geometry from
 * the scene's random source and terrain, then paints the arcade inside a ShadowPass, then places
 * foreground props on a Stage. Every shape goes through Project, which maps a depth z (1 nearest,
 * growing away), a height in deck units and a lateral position onto the canvas by dividing offsets
 * from the vanishing point by z. Plan must run before anything calls Project, and CollectCypresses
 * after Plan because it reads the span count. All randomness comes from one source, so the order
 * of calls fixes the picture.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Ruins;

/// <summary>
/// A colonnade stepping off down the road to a vanishing point: square piers on high ground with
/// round arches between, their tops carrying the channel back out of the composition. The far end is
/// lost in the trees, the middle piers snapped off, and one span has fallen across its own deck.
/// </summary>
internal sealed class AqueductLayout
{
    /// <summary>
    /// Piers stand every 0.55 of depth, each 0.07 either side of its centre. Heights are in units
    /// where the deck top is 1: lower arches spring at 0.55 and meet the deck underside at 0.92,
    /// upper arches run 1.16–1.30, and the channel tops out at 1.36.
    /// </summary>
    private const double Span = 0.55;
    private const double PierHalf = 0.07;
    private const double Spring = 0.55;
    private const double DeckBottom = 0.92;
    private const double DeckTop = 1.00;
    private const double UpperSpring = 1.16;
    private const double UpperTop = 1.30;
    private const double ChannelTop = 1.36;
    /// <summary>
    /// Depth of the first pier's near face, 0.93, which Plan pushes past the frame edge.
    /// </summary>
    private const double FirstPierFront = 1 - PierHalf;

    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect;
    /// <summary>
    /// Cypress spots gathered during planning and placed only in the foreground pass.
    /// </summary>
    private readonly List<(double u, double v, double height)> _cypresses = new();

    private Rgb _stone;
    private double _nearU, _vanishU, _vanishV, _nearV, _rise;
    private double _size, _inward, _thickness;
    private int _spans, _broken;
    private bool _twoGaps;

    private AqueductLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
    }

    public static void Paint(Canvas canvas, UniverseScene scene) => new AqueductLayout(canvas, scene).Paint();

    private void Paint()
    {
        _stone = _scene.Palette.Stone.Lerp(Swatches.Ruins.AqueductStone, 0.35);
        Plan();
        CollectCypresses();

        var shadows = new ShadowPass(_canvas, _scene);
        // The shadow foot line runs from the mid-thickness foot at depth 1 to the vanishing point,
        // and PaintStands is the painter for the shadow-casting arcade.
        shadows.Paint(FootLine.Through(Project(1, 0, 0.5), new Vec(_vanishU, _vanishV)),
            cast: new ShadowCast(0.22, default, _thickness, default), PaintStands);
        // Foreground runs after the arcade so props and trees cover its base.
        PaintForeground(shadows);
    }

    private void Plan()
    {
        var onRight = _r.Chance(0.5);
        // On the coast the side is no longer random but follows the sea's side.
        if (_scene.Terrain == Terrain.Coast)
            onRight = !_scene.Layout.SeaOnLeft;
        // When onRight the near end sits at the left edge and the vanishing point lies 0.1–0.3
        // right of the focus, clamped to 0.15–0.85; the other case mirrors this.
        var nearU = onRight ? _r.Range(-0.04, 0.06) : _r.Range(0.94, 1.04);
        var vanishU = Math.Clamp(_scene.FocusU + (onRight ? 1 : -1) * _r.Range(0.1, 0.3), 0.15, 0.85);
        if (_scene.Terrain == Terrain.Coast)
        {
            // Keep this end inland of the shore, so the vanishing point never lands in the sea.
            var shore = _scene.Layout.ShoreAt(_scene.GroundV(vanishU));
            vanishU = onRight ? Math.Min(vanishU, shore - 0.08) : Math.Max(vanishU, shore + 0.08);
        }

        var vanishV = _scene.GroundV(vanishU);
        var nearV = _r.Range(0.90, 0.97);
        // Vertical reach from the near foot to just above the horizon; Project scales every height
        // by it.
        _rise = nearV - (_scene.HorizonV - 0.01);
        _size = _r.Range(0.55, 0.72) * _scene.Scale;
        _inward = onRight ? 1 : -1;
        _thickness = 0.045 * _size;
        // Pushes the near end outward until the first pier's front face lands beyond the frame: in
        // the onRight case nearU + thickness - vanishU ≤ 0.93·(-0.01 - vanishU), so Project(0.93,
        // 0).U ≤ -0.01; the other case gives at least 1.01.
        _nearU = onRight
            ? Math.Min(nearU, vanishU + (-0.01 - vanishU) * FirstPierFront - _thickness)
            : Math.Max(nearU, vanishU + (1.01 - vanishU) * FirstPierFront + _thickness);
        _vanishU = vanishU;
        _vanishV = vanishV;
        _nearV = nearV;

        // One more span than the spot shows, so the arch hides itself in the trees instead of ending
        // square on the edge.
        _spans = 2;
        // Ends with 2 to 7 spans; growth stops at the first span whose far pier face would leave
        // the ground or reach the sea.
        while (_spans < 7 && OnField(1 + (_spans + 1) * Span + PierHalf))
            _spans++;
        // The fallen index is 1, 2 or 3, never 0, so the nearest span always stands.
        _broken = 1 + _r.Next(3);
        // A second gap sits three spans further and is allowed only if it comes before the last
        // span: with _broken 1 that needs at least 6 spans.
        _twoGaps = _r.Chance(0.4) && _broken + 3 < _spans - 1;
    }

    private Vec Project(double z, double h, double lat = 1)
    {
        // Dividing by z pulls offsets toward the vanishing point, so depth 2 is halfway there. lat
        // 0 is the line through _nearU and lat 1 is shifted by the wall thickness on the _inward
        // side. At depth 1 a height h rises h·_size·_rise/0.4 above the foot, e.g. size 0.6 and
        // rise 0.4 put the deck top 0.6 above _nearV.
        var u = _vanishU + (_nearU + _inward * _thickness * lat - _vanishU) / z;
        var v = _vanishV + (_nearV - h * _size * _rise / 0.4 - _vanishV) / z;
        return new Vec(u, v);
    }

    private bool OnField(double z)
    {
        for (var side = 0; side <= 1; side++)
        {
            // Both faces of the wall must stand on land: a foot less than 0.012 below the ground
            // line, or in the sea, rejects the depth.
            var foot = Project(z, 0, side);
            if (foot.V < _scene.GroundV(Math.Clamp(foot.U, 0, 1)) + 0.012 || _scene.IsSea(foot.U, foot.V))
                return false;
        }

        return true;
    }

    private Rgb Face(double pu, double pv, double tone)
    {
        var weather = Texture.Bricks(pu, pv, _aspect, 0.011) * 0.45 +
                      (_scene.Noise.Fbm(pu * _aspect * 60, pv * 60, 2) - 0.5) * 0.35;
        // lit is 1 at the vanishing point's height and 0 at the near foot, so a pixel halfway
        // between loses 0.175 of shade.
        var lit = 1 - Math.Clamp((pv - _vanishV) / (_nearV - _vanishV), 0, 1);
        return _scene.Shade(_stone, 0.05 + tone + weather - (1 - lit) * 0.35);
    }

    private void Quad(double z0, double z1, double h0, double h1, double tone) =>
        _canvas.FillPolygon(new[] { Project(z0, h0), Project(z1, h0), Project(z1, h1), Project(z0, h1) },
            (pu, pv) => Face(pu, pv, tone));

    /// <summary>
    /// Wall above a round arch: cosine spacing in depth and a sine in height trace a half-ellipse
    /// whose crown reaches only 72% of the way to top, e.g. spring 0.55 and top 0.92 crest at about
    /// 0.816, and the polygon closes across the top corners. Only the curved edge gets the dark
    /// outline.
    /// </summary>
    private void Spandrel(double zLeft, double zRight, double spring, double top, double tone)
    {
        var polygon = new List<Vec>();
        const int steps = 14;
        for (var i = 0; i <= steps; i++)
        {
            var theta = (double)i / steps;
            var z = zLeft + (zRight - zLeft) * (1 - Math.Cos(theta * Math.PI)) / 2;
            polygon.Add(Project(z, spring + Math.Sin(theta * Math.PI) * (top - spring) * 0.72));
        }

        polygon.Add(Project(zRight, top));
        polygon.Add(Project(zLeft, top));
        _canvas.FillPolygon(polygon, (pu, pv) => Face(pu, pv, tone));

        for (var i = 0; i < steps; i++)
            _canvas.DrawLine(polygon[i], polygon[i + 1], 0.0015, _scene.Shade(_stone, -0.6), 0.5);
    }

    // The arch's own mouth: the ceiling curve across the pier's depth and the far jamb
    private void Inside(double zLeft, double zRight, double spring, double top, double tone, double bottom = 0)
    {
        const int steps = 14;
        var arch = new List<Vec>();
        for (var i = 0; i <= steps; i++)
        {
            var theta = (double)i / steps;
            var z = zLeft + (zRight - zLeft) * (1 - Math.Cos(theta * Math.PI)) / 2;
            arch.Add(Project(z, spring + Math.Sin(theta * Math.PI) * (top - spring) * 0.72, lat: 1));
        }

        // Returns along the back face (lat 0), so the two curves bound the arch's underside.
        for (var i = steps; i >= 0; i--)
        {
            var theta = (double)i / steps;
            var z = zLeft + (zRight - zLeft) * (1 - Math.Cos(theta * Math.PI)) / 2;
            arch.Add(Project(z, spring + Math.Sin(theta * Math.PI) * (top - spring) * 0.72, lat: 0));
        }

        // The far jamb spans the wall's depth from bottom to the springing at zRight; it is filled
        // before the underside, which is drawn over it, and both sit darker than the face.
        var jamb = new[] { Project(zRight, bottom, 1), Project(zRight, spring, 1), Project(zRight, spring, 0), Project(zRight, bottom, 0) };
        _canvas.FillPolygon(jamb, (pu, pv) => Face(pu, pv, tone - 0.55));
        _canvas.DrawLine(jamb[0], jamb[1], 0.0015, _scene.Shade(_stone, -0.85), 0.7);
        _canvas.FillPolygon(arch, (pu, pv) => Face(pu, pv, tone - 0.5));
    }

    // A pier broken off where it stands: the stem tapers unevenly and the cap is missing entirely
    private void Stump(double z, double height, double tone)
    {
        var leftZ = z - PierHalf;
        var rightZ = z + PierHalf;
        // Each shoulder drops to 75–100% of height while the centre keeps the full height, giving
        // an uneven break.
        var left = height * _r.Range(0.75, 1.0);
        var right = height * _r.Range(0.75, 1.0);
        _canvas.FillPolygon(new[]
        {
            Project(leftZ, 0), Project(rightZ, 0), Project(rightZ, right), Project(z, height), Project(leftZ, left),
        }, (pu, pv) => Face(pu, pv, tone));
        // Side face at leftZ from the back line to the front face, darker by 0.45, with its back
        // top corner lowered again by up to 20%.
        _canvas.FillPolygon(new[]
        {
            Project(leftZ, 0, 0), Project(leftZ, 0), Project(leftZ, left), Project(leftZ, left * _r.Range(0.8, 1.0), 0),
        }, (pu, pv) => Face(pu, pv, tone - 0.45));
    }

    private void CollectCypresses()
    {
        for (var i = 0; i < 4; i++)
        {
            // Groups sit near depths 2.2, 3.8, 5.4 and 7.0, each pushed up to 0.8 further.
            var z = 2.2 + i * 1.6 + _r.Range(0, 0.8);
            var at = Project(z, 0);
            var trees = 1 + _r.Next(3);
            for (var j = 0; j < trees; j++)
            {
                var u = at.U + _inward * _r.Range(0.03, 0.12);
                var v = at.V - _r.Range(0, 0.015);
                // A tree is kept only on land, out of the sea, at least 0.012 below the ground
                // line and nearer than depth 1.5 + spans·0.55, just past the arcade's far end.
                if (_scene.IsLandAt(u, margin: 0.02) && !_scene.IsSea(u, v)
                    && v > _scene.GroundV(Math.Clamp(u, 0, 1)) + 0.012
                    && z < 1.5 + _spans * Span)
                    _cypresses.Add((u, v, _r.Range(0.4, 0.6) * _size / Math.Sqrt(z)));
            }
        }
    }

    private void PaintStands()
    {
        // The ruined end lies beyond the arcade, so it is painted first and the spans overlap it.
        PaintRuinedEnd();
        PaintSpans();
    }

    // Past the arcade the colonnade does not just stop: it breaks apart into drums and rubble,
    // receding into the trees as the tapering line already promised
    private void PaintRuinedEnd()
    {
        var arcadeEnd = 1 + _spans * Span;
        // One or two ruined bays past the arcade, farthest first; bays whose far pier face leaves
        // the field are skipped.
        var count = 1 + _r.Next(2);
        for (var i = count; i >= 1; i--)
        {
            var z = arcadeEnd + i * Span;
            if (!OnField(z + PierHalf))
                continue;

            for (var j = 0; j < 3; j++)
            {
                var at = Project(z - Span * _r.Range(0.1, 0.9), 0);
                // Offsets and block size are divided by z so rubble shrinks with distance.
                Classical.StoneBlock(_canvas, _scene, at.U + _r.Range(-0.02, 0.02) / z, at.V + _r.Range(0, 0.015) / z, _r.Range(0.012, 0.025) * _size / z, _stone);
            }

            // Farther stumps are lower: with 2 bays the far one reaches at most 1/3 and the near
            // one 2/3 of the deck underside, each scaled again by 0.6–1.
            Stump(z, DeckBottom * (count + 1 - i) / (count + 1) * _r.Range(0.6, 1.0), (Texture.Hash(_spans + i, 3) - 0.5) * 0.15);
        }
    }

    private void PaintSpans()
    {
        // Far spans first, so each nearer piece overlaps its farther neighbour
        for (var i = _spans - 1; i >= 0; i--)
        {
            var zLeft = 1 + i * Span;
            var zRight = zLeft + Span;
            var tone = (Texture.Hash(i, 3) - 0.5) * 0.15;
            var fallen = i == _broken || (_twoGaps && i == _broken + 3);
            var screenU = Project(zRight, 0).U;
            // Spans whose far end projects more than 0.1 outside the frame are skipped.
            if (screenU < -0.1 || screenU > 1.1)
                continue;

            // The last span is always painted as the broken-off end, even when it is the fallen
            // index.
            if (i == _spans - 1)
                PaintLastSpan(zLeft, zRight, tone);
            else if (fallen)
                PaintFallenSpan(zLeft, zRight, tone);
            else
                PaintIntactSpan(zLeft, zRight, tone);
        }
    }

    private void PaintLastSpan(double z0, double z1, double tone)
    {
        Inside(z0 + PierHalf, z1 - PierHalf, Spring, DeckBottom, tone);
        // The far pier is a stump rising to 1.12–1.27, between the deck top and the upper arch
        // crown.
        Stump(z1, DeckTop + (UpperTop - DeckTop) * _r.Range(0.4, 0.9), tone);
        Spandrel(z0 + PierHalf, z1 - PierHalf, Spring, DeckBottom, tone);
        // The deck band is lighter by 0.15, and the near pier comes last so it covers the arch and
        // band.
        Quad(z0 - PierHalf, z1 + PierHalf, DeckBottom, DeckTop, tone + 0.15);
        Quad(z0 - PierHalf, z0 + PierHalf, 0, DeckTop, tone);
    }

    private void PaintFallenSpan(double z0, double z1, double tone)
    {
        // Lying across its own deck on the forest floor: the channel's end faces the viewer and the
        // broken voussoirs spill from the intrados
        var zEnd = z1 - PierHalf;
        // End profile of the toppled span at its far inner face: both feet, then 7 top points from
        // the front face back to lat 0, each up to 0.12 below the channel top on even steps and up
        // to 0.048 on odd ones, giving a jagged top.
        var profile = new List<Vec> { Project(zEnd, 0, 0), Project(zEnd, 0), };
        for (var i = 0; i <= 6; i++)
        {
            var lat = 1 - (double)i / 6;
            profile.Add(Project(zEnd, ChannelTop - _r.Range(0, 0.12) * (i % 2 == 0 ? 1 : 0.4), lat));
        }

        _canvas.FillPolygon(profile, (pu, pv) => Face(pu, pv, tone - 0.25));
        for (var i = 0; i < 5; i++)
        {
            // Five blocks scattered over the middle 60% of the span's depth, sized by its near
            // depth.
            var at = Project(z0 + Span * _r.Range(0.2, 0.8), 0);
            Classical.StoneBlock(_canvas, _scene, at.U + _r.Range(-0.02, 0.02) / z0, at.V + _r.Range(0, 0.02) / z0, _r.Range(0.012, 0.025) * _size / z0, _stone);
        }
    }

    private void PaintIntactSpan(double z0, double z1, double tone)
    {
        var mid = (z0 + z1) / 2;
        // Each bay has one lower arch and two upper arches split at mid, with 0.028 of pier either
        // side of mid and 0.035 at the bay ends.
        Inside(z0 + PierHalf, z1 - PierHalf, Spring, DeckBottom, tone);

        // Each deck height is drawn behind the arches that spring from it, so a slab backs every
        // spandrel instead of letting the curve float against the gap
        Inside(z0 + 0.035, mid - 0.028, UpperSpring, UpperTop, tone, bottom: DeckTop);
        Inside(mid + 0.028, z1 - 0.035, UpperSpring, UpperTop, tone, bottom: DeckTop);
        // Far pier before the lower spandrel and the near pier last, so nearer shapes cover
        // farther ones along the bay.
        Quad(z1 - PierHalf, z1 + PierHalf, 0, DeckTop, tone);
        Spandrel(z0 + PierHalf, z1 - PierHalf, Spring, DeckBottom, tone);

        Quad(z0 - PierHalf, z1 + PierHalf, DeckBottom, DeckTop, tone + 0.15);
        Spandrel(z0 + 0.035, mid - 0.028, UpperSpring, UpperTop, tone);
        Spandrel(mid + 0.028, z1 - 0.035, UpperSpring, UpperTop, tone);
        Quad(mid - 0.028, mid + 0.028, DeckTop, UpperTop, tone);
        Quad(z0 - 0.035, z0 + 0.035, DeckTop, UpperTop, tone);
        // Channel band from 1.30 to 1.36, the lightest face at tone +0.25, with a highlight line
        // along its top whose width thins as 1/z0.
        Quad(z0 - PierHalf, z1 + PierHalf, UpperTop, ChannelTop, tone + 0.25);
        _canvas.DrawLine(Project(z0 - PierHalf, ChannelTop), Project(z1 + PierHalf, ChannelTop), 0.002 / z0, _scene.Shade(_stone, 0.7), 0.8);

        Quad(z0 - PierHalf, z0 + PierHalf, 0, DeckTop, tone);

        // Ivy on some of the piers
        if (_r.Chance(0.35))
        {
            var pier = Project(z0, 0);
            // Ivy height is the screen height of the lower springing line at this pier, scaled by
            // 0.6–1.2.
            GroundPlants.DenseIvy(_canvas, _scene, pier.U, pier.V, (Project(z0, 0).V - Project(z0, Spring).V) * _r.Range(0.6, 1.2));
        }
    }

    private void PaintForeground(ShadowPass shadows)
    {
        var stage = new Stage(_canvas, _scene, raisedFloor: null, shadows);
        var railA = Project(1, 0);
        var railB = new Vec(_vanishU, _vanishV);
        // Cross product against the rail from the near foot to the vanishing point; its sign tells
        // which side of that line a point lies on.
        double Side(double pu, double pv) => (railB.U - railA.U) * (pv - railA.V) - (railB.V - railA.V) * (pu - railA.U);
        // The reference point sits 0.1 off the rail on the _inward side.
        var viewerSide = Math.Sign(Side(railA.U + _inward * 0.1, railA.V));

        // Everything below the vanishing height on the other side of the rail is claimed for the
        // structure, keeping stage props off it.
        stage.ReserveArea(PropKind.Structure, (pu, pv) => pv > _vanishV && Math.Sign(Side(pu, pv)) != viewerSide);

        var dark = _scene.Palette.Foliage.Darken(0.35);
        // Cypresses use PlaceFixed, so they keep their planned spots.
        foreach (var (u, v, height) in _cypresses)
            stage.PlaceFixed(PropKind.Standing, Footprint.Point(u, v),
                (_, _) => NorthernTrees.Conifer(_canvas, _scene, u, v, height, dark),
                shadow: new ShadowCast(0.28, default, default, default));

        for (var i = 0; i < 6; i++)
        {
            var u = _r.Range(0.05, 0.95);
            // Props sit at least 0.08 below the ground line and in the lower part of the frame.
            var v = Math.Max(_scene.GroundV(u) + 0.08, _r.Range(0.82, 0.97));
            if (_r.Chance(0.5))
            {
                var blockSize = _r.Range(0.015, 0.03);
                stage.Place(PropKind.Standing, Footprint.Round(u, v, blockSize / _aspect, _aspect),
                    (_, _) => Classical.StoneBlock(_canvas, _scene, u, v, blockSize, _stone), Classical.BlockShadow);
            }
            else
            {
                var bushSize = _r.Range(0.025, 0.045);
                var leaves = _scene.Palette.Foliage;
                stage.Place(PropKind.Standing, Footprint.Round(u, v, bushSize / _aspect, _aspect),
                    (_, _) => Flora.Bush(_canvas, _scene, u, v, bushSize, leaves), new ShadowCast(ShadowCast.DefaultAlpha, default, default, default));
            }
        }

        // The shadow pass is applied only after the stage has painted.
        stage.Paint();
        shadows.Apply();
    }
}
