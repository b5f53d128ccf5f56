/*
 * Paints one amphora into a canvas region pixel by pixel, either whole or as either half of a jar
 * broken across. Paint builds an instance whose jar frame runs from y 0 at the toe to 1 at the rim
 * in units of size, rotated by tilt. Rest must run before Fill, because it sets the origin that
 * Fill's inverse mapping reads. Fill paints a ground shadow, then visits every pixel of a box
 * round the jar, rotates it back into the jar frame and lets Pixel pick a colour or null. Radius
 * gives the profile, Kept and Opening shape the break, and OnHandle adds the two handles.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>A storage jar, common in ruins. It is drawn whole, or as the base or
/// the top half of a jar broken across the middle, tilted and sunk a little into
/// the ground.</summary>
public sealed class Amphora
{
    const double Toe = 0.060;
    const double Shoulder = 0.72;
    const double Lip = 0.93;
    const double Belly = 0.21;

    const double NeckRadius = 0.055;
    static readonly (double X, double Y)[] Handle =
        [(0.05, 0.89), (0.12, 0.90), (0.145, 0.84), (0.15, 0.70)];
    /// <summary>
    /// Full width of a handle stroke; a point counts as handle when it lies within half of it,
    /// 0.012, of the handle polyline.
    /// </summary>
    const double HandleThickness = 0.024;

    /// <summary>
    /// How far, in units of size, the lowest kept point is pushed below baseV, so the jar reads as
    /// sunk into the ground.
    /// </summary>
    const double Sink = 0.035;

    readonly UniverseScene _scene;
    readonly double _aspect, _size;
    readonly Rgb _color;
    readonly AmphoraPiece _piece;
    readonly double _jag, _break;
    readonly (double X, double Y) _axis, _across;
    /// <summary>
    /// The origin is in aspect-scaled horizontal units (u times aspect) and plain v, and stays
    /// unset until Rest computes it.
    /// </summary>
    double _originX, _originY;

    Amphora(UniverseScene scene, double aspect, double size, double tilt, Rgb color, AmphoraPiece piece, double jag)
    {
        _scene = scene; _aspect = aspect; _size = size; _color = color;
        _piece = piece; _jag = jag;
        // Break height along the jar runs from 0.42 up to just under 0.52 and is picked by jag, so
        // different jags split at different heights; jag 0 gives 0.42.
        _break = 0.42 + 0.10 * Frac(jag * 7.3);
        // Unit vectors: _axis runs from toe to rim and _across lies at right angles to it. At tilt
        // 0 they are (0, -1) and (1, 0), an upright jar, since v grows downward.
        _axis   = (Math.Sin(tilt), -Math.Cos(tilt));
        _across = (Math.Cos(tilt), Math.Sin(tilt));
    }

    public static void Paint(Canvas canvas, UniverseScene scene,
        double u, double baseV, double size, double tilt, Rgb color,
        AmphoraPiece piece = AmphoraPiece.Whole, double jag = 0)
    {
        var a = new Amphora(scene, canvas.Aspect, size, tilt, color, piece, jag);
        a.Rest(u, baseV);
        a.Fill(canvas, baseV);
    }

    static double Radius(double y)
    {
        // The profile is continuous: the toe widens from 0.025 to 0.04, the body swells to 0.21 at
        // t 0.85, the shoulder narrows back to NeckRadius at Shoulder, and above Lip the rim steps
        // out to 0.07.
        if (y < Toe) return 0.025 + 0.015 * y / Toe;
        if (y < Shoulder)
        {
            var t = (y - Toe) / (Shoulder - Toe);
            return t < 0.85
                ? 0.04 + 0.17 * Math.Pow(Math.Sin(t / 0.85 * Math.PI / 2), 0.7)
                : NeckRadius + 0.155 * Math.Cos((t - 0.85) / 0.15 * Math.PI / 2);
        }
        return y < Lip ? NeckRadius : 0.07;
    }

    static double Frac(double x) => x - Math.Floor(x);

    /// <summary>The span of the jar this part keeps. Each half overlaps the break a
    /// little, so nothing of the jar is lost between them.</summary>
    (double Low, double High) KeptRange() => _piece switch
    {
        AmphoraPiece.Base => (0, _break + 0.04),
        AmphoraPiece.Top => (_break - 0.04, 1),
        _ => (0, 1),
    };

    /// <summary>Where a broken jar splits. Not flat: it slants, and the edge is
    /// ragged, a different bite each time it falls.</summary>
    double BreakAt(double x) =>
        _break + 0.05 * (_scene.Noise.Fbm(x * 9 + _jag, _jag * 3.1, 2) - 0.5)
               + 0.025 * Math.Abs(Frac(x * 14 + _jag) - 0.5);

    void Rest(double u, double baseV)
    {
        var (low, high) = KeptRange();
        double maxBottom = double.MinValue;
        // Samples 41 heights over the kept span on both sides of the profile and keeps the largest
        // screen v, which is the lowest point after tilting. At tilt 0 on a whole jar that is the
        // toe at y 0, giving _originY = baseV + 0.035 size.
        for (var i = 0; i <= 40; i++)
        {
            var y = low + (high - low) * i / 40;
            var r = Radius(y);
            maxBottom = Math.Max(maxBottom, Math.Max(Offset(r, y).Y, Offset(-r, y).Y));
        }

        // Centres the kept span's midpoint, not the toe, over u, so a tilted or broken piece still
        // sits where it was placed.
        var centreU = Offset(0, (low + high) / 2).X;
        _originX = u * _aspect - centreU;
        _originY = baseV + Sink * _size - maxBottom;
    }

    (double X, double Y) Offset(double x, double y) =>
        (((_axis.X * y + _across.X * x) * _size),
         ((_axis.Y * y + _across.Y * x) * _size));

    void Fill(Canvas canvas, double baseV)
    {
        Shadows.Under(canvas, _scene,
            (_originX + Offset(0, KeptRange().Low + 0.30).X) / _aspect,
            baseV, _size * 0.32 / _aspect, _size * 0.05, 0.35);

        // The box reaches 1.05 sizes each way from the origin. Its bottom stops 0.6 of the sink
        // below baseV, so the buried part of the jar is not drawn.
        var margin = _size * 1.05;
        var cu = _originX / _aspect;
        canvas.FillRect(
            cu - margin / _aspect, _originY - margin,
            cu + margin / _aspect, Math.Min(_originY + margin, baseV + Sink * _size * 0.6),
            (pu, pv) =>
            {
                // The two axes are orthonormal, so projecting onto them undoes Offset's rotation.
                var x = (pu * _aspect - _originX) / _size;
                var y = (pv - _originY) / _size;
                var along = x * _axis.X + y * _axis.Y;
                var across = x * _across.X + y * _across.Y;
                return Pixel(across, along, pu, pv);
            });
    }

    Rgb? Pixel(double x, double y, double pu, double pv)
    {
        // Opening is checked before Kept, so the dark mouth still shows where the ragged edge has
        // cut the body away; at the mouth's centre the shade is -0.9.
        if (Opening(x, y) is { } hole)
            return _scene.Shade(_color.Lerp(Rgb.Black, 0.55), -0.6 - 0.3 * hole);
        if (!Kept(x, y)) return null;
        if (y < 0 || y > 1) return null;

        var r = Radius(y);
        if (Math.Abs(x) <= r) return Body(x / r, y, pu, pv);
        // Handles are tested only outside the body's radius, so they never paint over it.
        if (!OnHandle(x, y)) return null;
        return _scene.Shade(_color, Light(Math.Sign(x) * 0.6) - 0.1);
    }

    bool Kept(double x, double y) => _piece switch
    {
        AmphoraPiece.Base => y <= BreakAt(x),
        AmphoraPiece.Top => y >= BreakAt(x),
        _ => true,
    };

    /// <summary>The dark mouth of a broken jar — which is what it is drawn as. The end
    /// is a plate seen edge on, so what the eye reads at the break is its thickness:
    /// a hollow, not a silhouette.</summary>
    double? Opening(double x, double y)
    {
        if (_piece == AmphoraPiece.Whole) return null;

        // The mouth is an ellipse centred on the mean break height, 0.88 of the radius there wide
        // and 0.30 of that tall. Only its part on the kept side of the break, plus 0.4 of its half
        // height past it, is returned.
        var r = Radius(_break) * 0.88;
        var halfHeight = r * 0.30;
        var u = x / r;
        var v = (y - _break) / halfHeight;
        var w = u * u + v * v;
        if (w > 1) return null;

        var visible = _piece == AmphoraPiece.Base ? v < 0.4 : v > -0.4;
        return visible ? 1 - w : null;
    }

    static bool OnHandle(double x, double y)
    {
        var u = Math.Abs(x);
        // Handle points are stored for the right side only; taking the absolute x mirrors them
        // onto the left.
        for (var i = 1; i < Handle.Length; i++)
        {
            if (Distance(u, y, Handle[i - 1], Handle[i]) < HandleThickness / 2) return true;
        }
        return false;
    }

    static double Distance(double px, double py, (double X, double Y) a, (double X, double Y) b)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        // Projects the point onto segment a–b and clamps the parameter to 0..1, so a point beyond
        // either end is measured to that end.
        var t = Math.Clamp(((px - a.X) * dx + (py - a.Y) * dy) / (dx * dx + dy * dy), 0.0, 1.0);
        var ex = px - (a.X + t * dx);
        var ey = py - (a.Y + t * dy);
        return Math.Sqrt(ex * ex + ey * ey);
    }

    double Light(double across)
    {
        var s = _scene.LightSide;
        // At tilt 0 the side whose across sign is opposite to LightSide's sign gets brighter. On a
        // tilted jar the up term also lifts the upward-facing edge, and the sum is clamped to
        // -1..1.
        var side = (-across * _across.X * s) * 0.7;
        var up = (-across * _across.Y) * 0.45;
        return Math.Clamp(side + up + 0.1, -1.0, 1.0);
    }

    Rgb Body(double across, double y, double pu, double pv)
    {
        var noise = (_scene.Noise.Fbm(pu * 160, pv * 160, 2) - 0.5) * 0.18;
        // Thin dark bands mark the shoulder and lip rings. The curve term darkens only near the
        // silhouette, reaching -0.25 at the body's edge.
        var edge = Math.Abs(y - Shoulder) < 0.012 || Math.Abs(y - Lip) < 0.010 ? -0.18 : 0;
        var curve = Math.Pow(Math.Abs(across), 6) * -0.25;

        var weathered = _color;
        var patch = _scene.Noise.Fbm(pu * 40 + _jag, pv * 40 - _jag, 3);
        // Patches above 0.6 take algae, at most 0.7 from 0.85 up; patches below 0.28 take pale
        // crust, at most 0.5 at about 0.113 and below.
        if (patch > 0.6)
        {
            weathered = weathered.Lerp(Swatches.Amphora.Algae, Math.Min(1, (patch - 0.6) * 4) * 0.7);
        }
        if (patch < 0.28)
        {
            weathered = weathered.Lerp(Swatches.Amphora.PaleCrust, Math.Min(1, (0.28 - patch) * 6) * 0.5);
        }

        return _scene.Shade(weathered, Light(across) + noise + edge + curve);
    }
}
