/*
 * Paints a giant tree at the scene's focus, in front of two staged rows of background woods. The
 * constructor fixes the geometry from the ground line (base, height, trunk half-width and trunk
 * top). Paint reserves ground around the trunk, paints the woods, then draws roots, limbs, trunk,
 * crown, door, windows and lanterns inside one shadow pass. Limbs must run before Crown because
 * Limb fills _tips, which Lobes and CrownHeart read. _sway must be set before Limbs and Trunk,
 * which both bend the trunk's centreline with it. Bark gives the trunk, roots and limb bases one
 * shared grooved texture.
 */
namespace GarvoRix.Universe.Features.Forest;

using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

/// <summary>
/// The giant tree of the stop: a large old tree with roots, limbs, a leafy
/// crown, a door, windows and lanterns, painted in one shadow pass in front
/// of the wood.
/// </summary>
internal sealed class GiantTreeLayout
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly IRandomSource _r;
    private readonly double _aspect, _u, _baseV, _height, _trunkHalf, _trunkTop;
    private readonly Rgb _bark;
    private double _sway;
    private readonly List<Vec> _tips = new();

    private GiantTreeLayout(Canvas canvas, UniverseScene scene)
    {
        _canvas = canvas;
        _scene = scene;
        _r = scene.Random;
        _aspect = canvas.Aspect;
        _u = scene.FocusU;
        // The base sits 0.15 below the ground at the focus, capped at 0.92.
        _baseV = Math.Min(0.92, scene.GroundV(_u) + 0.15);
        // The cap keeps the tree's top at v ≥ 0.08; for example, Scale 1 and _baseV 0.8 give
        // min(0.6, 0.72) = 0.6.
        _height = Math.Min(0.6 * scene.Scale, _baseV - 0.08);
        // The half-width is 12% of the height, divided by the aspect ratio so the trunk keeps its
        // proportions on wide canvases.
        _trunkHalf = _height * 0.12 / _aspect;
        // The trunk takes the lower half of the height; the limbs and crown fill the upper half.
        _trunkTop = _baseV - _height * 0.5;
        _bark = Swatches.Forest.Bark.Lerp(scene.Palette.GroundBottom, 0.3);
    }

    /// <summary>Paints the stop's giant old tree — back woods, roots, slanted
    /// trunk with bark noise and grooves, branching limbs, leaf-blob crown (not in
    /// winter), an arched door and round windows that glow when the lights are on,
    /// and hanging lanterns.</summary>
    /// <param name="canvas">Canvas to draw onto.</param>
    /// <param name="scene">Shared scene parameters.</param>
    public static void Paint(Canvas canvas, UniverseScene scene)
        => new GiantTreeLayout(canvas, scene).Paint();

    private void Paint()
    {
        var pass = new ShadowPass(_canvas, _scene);
        var stage = new Stage(_canvas, _scene, null, pass);
        stage.Reserve(PropKind.Structure,
            new Footprint(_u, _baseV, _trunkHalf * 3.5, 0.06, 0));
        ForestWoods.Background(_canvas, _scene, 2, stage);
        // Back wood trees first, then the giant tree on top (explicit layer order).
        stage.Paint();
        // _sway is drawn only after the background has used its draws. Through sin(tπ) it moves
        // the trunk's middle sideways while the base and top stay at _u.
        _sway = _r.Range(-0.4, 0.4) * _trunkHalf;
        // Trunk, limbs, and crown cast as one shadow set.
        pass.Paint(FootLine.Level(_baseV), ShadowCast.Soft, () =>
        {
            // Roots and limbs are drawn before the trunk, so the trunk covers their inner ends;
            // the door, windows and lanterns come after and sit on top.
            Roots();
            Limbs();
            Trunk();
            // In winter the crown is skipped, but Limbs has still collected the tips.
            if (!_scene.IsWinter) Crown();
            DoorAndWindows();
            Lanterns();
        });
        // The shadows gathered by pass.Paint are applied to the canvas here.
        pass.Apply();
        Ambience.Motes(_canvas, _scene);
    }

    /// <summary>Bark pattern at a painted position, shared by trunk and limbs.</summary>
    private Rgb Bark(double pu, double pv, double centerU, double half)
    {
        // The grooves follow the offset across the trunk (×7) and the height (×18) and are warped
        // by noise, with an amplitude of 0.1; the 1e-4 floor guards against a zero half-width.
        double groove = Math.Sin((((pu - centerU) / Math.Max(1e-4, half)) * 7 + pv * 18)
            + _scene.Noise.Fbm(pu * _aspect * 30, pv * 30, 2) * 3) * 0.1;
        // The roundness across the trunk (weighted 0.8), the grooves and the grain are added to
        // one shade offset.
        return _scene.Shade(_bark, _scene.Round(pu, centerU, half) * 0.8 + groove + Texture.Grain(_scene.Noise, pu, pv, _aspect));
    }

    /// <summary>Several roots splaying from the base onto the ground beside the
    /// trunk: each curves down from the trunk and runs out along the ground.</summary>
    private void Roots()
    {
        // At t = 0 the half-width is about 1.37 × _trunkHalf, the widest point of the flare.
        double footHalf = TrunkHalfAt(0);
        // There are two roots on each side; |side| scales the spread, so the inner roots are
        // shorter.
        foreach (double side in new[] { -1.0, -0.45, 0.45, 1.0 })
        {
            double spread = _trunkHalf * _r.Range(1.8, 2.8) * Math.Abs(side);
            var outline = new List<Vec>();
            for (int i = 0; i <= 8; i++)
            {
                double k = i / 8.0;
                // Each root starts 0.7 half-widths from the centre, 0.16 × height above the base,
                // and falls quadratically to 0.012 below the base at its tip; for example, k = 0.5
                // gives _baseV − 0.04·height + 0.006.
                outline.Add(new Vec(_u + Math.Sign(side) * (_trunkHalf * 0.7 + spread * k),
                    _baseV - _height * 0.16 * Math.Pow(1 - k, 2) + k * 0.012));
            }
            // These two points close the root under the ground line, back near the trunk.
            outline.Add(new Vec(_u + Math.Sign(side) * (_trunkHalf * 0.7 + spread), _baseV + 0.014));
            outline.Add(new Vec(_u + Math.Sign(side) * _trunkHalf * 0.2, _baseV + 0.01));
            _canvas.FillPolygon(outline, (pu, pv) => Bark(pu, pv, _u, footHalf));
        }
    }

    private void Trunk()
    {
        var left = new List<Vec>();
        var right = new List<Vec>();
        const int segments = 16;
        for (int i = 0; i <= segments; i++)
        {
            double t = i / (double)segments;
            double v = _baseV - (_baseV - _trunkTop) * t;
            double half = TrunkHalfAt(t);
            double cu = _u + Math.Sin(t * Math.PI) * _sway;
            left.Add(new Vec(cu - half, v));
            // Inserting at the front reverses the right edge, so left bottom-to-top followed by
            // right top-to-bottom forms one closed outline.
            right.Insert(0, new Vec(cu + half, v));
        }
        left.AddRange(right);
        _canvas.FillPolygon(left, (pu, pv) =>
        {
            // Vertical position keys the bark and tracks the slanted centerline.
            double t = Math.Clamp((_baseV - pv) / (_baseV - _trunkTop), 0, 1);
            double cu = _u + Math.Sin(t * Math.PI) * _sway;
            return Bark(pu, pv, cu, TrunkHalfAt(t));
        });
    }

    private double TrunkHalfAt(double t)
        => _trunkHalf * (0.72 + 0.65 * Math.Pow(1 - t, 3))
                      * (1 + (_scene.Noise.Fbm(t * 6, 3.3, 2) - 0.5) * 0.15);

    private void Limbs()
    {
        // The whole fan leaves from one point on the centerline at the trunk's top.
        double cu = _u + Math.Sin(Math.PI) * _sway;
        // All limbs fan upward.
        foreach (double angle in new[] { -Math.PI / 2 - 1.0, -Math.PI / 2 - 0.35, -Math.PI / 2 + 0.3, -Math.PI / 2 + 0.95 })
            Limb(new Vec(cu, _trunkTop + _height * 0.03),
                angle + _r.Range(-0.12, 0.12), _height * _r.Range(0.2, 0.27),
                _trunkHalf * _aspect * 0.42, 2);
    }

    private void Limb(Vec from, double angle, double length, double width, int depth)
    {
        // Lengths are in v units, so the u step is divided by the aspect ratio.
        var tip = new Vec(from.U + Math.Cos(angle) * length / _aspect,
            from.V + Math.Sin(angle) * length);
        double nx = -Math.Sin(angle), ny = Math.Cos(angle);   // unit normal to the axis
        // Each segment narrows to 62% of its start width at the tip.
        double w0 = width, w1 = width * 0.62;
        // A slight bend on the middle control point.
        var bend = new Vec((from.U + tip.U) / 2 + _r.Range(-0.15, 0.15) * length / _aspect,
                          (from.V + tip.V) / 2 + _r.Range(-0.1, 0.1) * length);
        // The outline runs up one side from the base through the bend to the tip, then back down
        // the other side.
        var limb = new[] {
            new Vec(from.U + nx * w0 / _aspect, from.V + ny * w0),
            new Vec(bend.U + nx * (w0 + w1) / 2 / _aspect, bend.V + ny * (w0 + w1) / 2),
            new Vec(tip.U + nx * w1 / _aspect, tip.V + ny * w1),
            new Vec(tip.U - nx * w1 / _aspect, tip.V - ny * w1),
            new Vec(bend.U - nx * (w0 + w1) / 2 / _aspect, bend.V - ny * (w0 + w1) / 2),
            new Vec(from.U - nx * w0 / _aspect, from.V - ny * w0),
        };
        PaintLimb(limb, from, angle, length, nx, ny, w0, w1, depth == 2);
        if (depth == 0) { _tips.Add(tip); return; }
        int forks = 2 + (_r.Chance(0.35) ? 1 : 0);
        for (int i = 0; i < forks; i++)
        {
            // The forks spread evenly over 1.1 rad: two forks at ±0.55, three at −0.55, 0 and
            // +0.55. forks − 1 is always at least 1.
            double fan = (i / (double)(forks - 1) - 0.5) * 1.1;
            // A child starts at 0.8 of its parent's tip width, so each level is about half as wide
            // as the one before (0.62 × 0.8).
            Limb(tip, angle + fan + _r.Range(-0.2, 0.2), length * _r.Range(0.62, 0.78), w1 * 0.8, depth - 1);
        }
    }

    /// <summary>One limb segment in the trunk's bark: a twist across its grain
    /// plus shading by its normal against the light.</summary>
    private void PaintLimb(Vec[] limb, Vec from, double angle, double length,
        double nx, double ny, double w0, double w1, bool fromTrunk)
    {
        // The light comes from the side opposite LightSide and from above; facing is the cosine
        // between the limb's normal and that direction.
        double ldu = -_scene.LightSide, ldv = -0.6;               // screen-light
        double ll = Math.Sqrt(ldu * ldu + ldv * ldv);
        double facing = (nx * ldu + ny * ldv) / ll;
        // Position along the limb (0..1) and across it (-1..1).
        _canvas.FillPolygon(limb, (pu, pv) =>
        {
            double dxpx = (pu - from.U) * _aspect, dypx = pv - from.V;
            // along projects the pixel onto the limb's axis relative to its length; across
            // measures the offset against the local width there.
            double along = Math.Clamp((dxpx * Math.Cos(angle) + dypx * Math.Sin(angle)) / Math.Max(1e-6, length), 0, 1);
            double width = w0 + (w1 - w0) * along;
            double across = Math.Clamp((dxpx * nx + dypx * ny) / Math.Max(1e-6, width), -1, 1);
            double groove = Math.Sin(across * 7 + along * 3
                + _scene.Noise.Fbm(pu * _aspect * 30, pv * 30, 2) * 3) * 0.1;
            // The side turned toward the light shades lighter; the 0.15 bias lifts the whole limb
            // slightly.
            Rgb limbShade = _scene.Shade(_bark, Math.Clamp(across * facing * 0.9 + 0.15, -1, 1) * 0.8 + groove
                + Texture.Grain(_scene.Noise, pu, pv, _aspect));
            // Over their first 35%, trunk limbs blend from the trunk's bark at its top width, so
            // the joint shows no seam.
            return fromTrunk && along < 0.35
                ? Bark(pu, pv, from.U, TrunkHalfAt(1)).Lerp(limbShade, along / 0.35)
                : limbShade;
        }, 1);
    }

    /// <summary>Crown: a dark heart and overlapping leaf lobes at the limb tips,
    /// shaded by their side of the tree and tinted in autumn.</summary>
    private void Crown()
    {
        Rgb leaves = _scene.Palette.Foliage.Lighten(0.05);
        // Lobes carry their own colour; the season sets the hue.
        var lobes = Lobes(leaves);
        // Heart first: a cluster of overlapping pockets makes a continuous
        // shaded mass behind the lobes.
        CrownHeart(leaves);
        // A horizontal span; Round measures each lobe's offset from _u against it to lean the
        // shade by side.
        double crownSpan = _height * 0.45 / _aspect;

        foreach ((Vec c, double r, double a, Rgb colour) lobe in lobes.OrderBy(q => q.Alpha))
        {
            Vec c = lobe.c;
            double r = lobe.r;
            double alpha = lobe.a;
            Rgb pocket = lobe.colour;
            double lean = _scene.Round(c.U, _u, crownSpan) * 0.25;
            // Lower alpha sits darker and is painted first, deeper in the crown.
            Flora.LeafMass(_canvas, _scene, c, r, _scene.Shade(pocket, lean - (1 - alpha) * 0.35));
        }
    }

    private List<(Vec C, double R, double Alpha, Rgb Colour)> Lobes(Rgb leaves)
    {
        var lobes = new List<(Vec C, double R, double Alpha, Rgb Colour)>();
        foreach (Vec t in _tips)
        {
            // Autumn tints each tip's lobes toward red and gold.
            Rgb head = _scene.Season == Season.Autumn
                ? leaves.Lerp(Rgb.FromHsv(_r.Range(0.02, 0.11), 0.75, 0.75), _r.Range(0.35, 0.6))
                : leaves.Lerp(leaves.Lighten(0.1), _r.Range(0, 0.5));
            // One alpha per tip is shared by its satellite lobes within ±0.2; the crown sorts on
            // it.
            double alpha = _r.NextDouble();
            // The main lobe is raised 0.02 × height above the tip.
            lobes.Add((new Vec(t.U, t.V - _height * 0.02), _height * _r.Range(0.085, 0.11), alpha, head));
            int satellites = 1 + _r.Next(2);
            for (int i = 0; i < satellites; i++)
            {
                // Bearings from π to 2π give sin ≤ 0, so the satellites sit beside or above the
                // tip, within an ellipse 0.08 × height wide and 0.05 × height tall.
                double bearing = _r.Range(Math.PI, 2 * Math.PI);
                var at = new Vec(t.U + Math.Cos(bearing) * _height * 0.08 / _aspect,
                    t.V + Math.Sin(bearing) * _height * 0.05);
                lobes.Add((at, _height * _r.Range(0.05, 0.075),
                    Math.Clamp(alpha + _r.Range(-0.2, 0.2), 0, 1), head));
            }
        }
        return lobes;
    }

    private void CrownHeart(Rgb leaves)
    {
        // Min and Max need a non-empty _tips, which Limbs always provides.
        double left = _tips.Min(t => t.U), right = _tips.Max(t => t.U);
        double top = _tips.Min(t => t.V), bottom = _tips.Max(t => t.V);
        double midU = (left + right) / 2, midV = (top + bottom) / 2 - _height * 0.02;
        double rx = (right - left) * 0.42, ry = (bottom - top) * 0.5 + _height * 0.04;
        Rgb deep = _scene.Shade(leaves, -0.55);
        // The 3 × 5 lattice is spaced at 0.45·rx and 0.55·ry. The corners give 0.81 + 0.3025 >
        // 1.05 and are dropped; col ±2 on the middle row gives 0.81 and is kept, leaving 11
        // pockets.
        for (int row = -1; row <= 1; row++)
            for (int col = -2; col <= 2; col++)
            {
                var at = new Vec(midU + col * rx * 0.45, midV + row * ry * 0.55);
                // Ellipse, not circle: the rectangular lattice stays hidden.
                double nx = (at.U - midU) / Math.Max(1e-6, rx);
                double ny = (at.V - midV) / Math.Max(1e-6, ry);
                if (nx * nx + ny * ny <= 1.05)
                    Flora.LeafMass(_canvas, _scene, at, _height * 0.1, deep);
            }
    }

    private void DoorAndWindows()
    {
        bool lit = _scene.LightsOn;
        // The door's half-width is 0.38 of the trunk's; the arch's top edge is 8% of the height
        // above the base.
        double doorHalf = _trunkHalf * 0.38;
        var door = new List<Vec> { new(_u - doorHalf, _baseV) };
        door.AddRange(Shapes.ArcTop(_u, _baseV - _height * 0.08, doorHalf, doorHalf * _aspect, 12));
        door.Add(new Vec(_u + doorHalf, _baseV));
        _canvas.FillPolygon(door, lit ? Swatches.GasLight : _scene.Shade(Swatches.Forest.Door, -0.2), 1);

        foreach (double f in new[] { 0.25, 0.4 })
        {
            // Windows are placed at 25% and 40% of the height, within ±0.4 half-widths of the
            // centre.
            Vec at = new(_u + _r.Range(-0.4, 0.4) * _trunkHalf, _baseV - _height * f);
            _canvas.FillCircle(at, _height * 0.018, lit ? Swatches.GasLight : _scene.Shade(_bark, -0.8));
            if (lit) _canvas.AddGlow(at, 0.03, Swatches.GasLight, 0.25);
        }
        // A broader glow around the door's lower part appears only when the lights are on.
        if (lit) _canvas.AddGlow(new Vec(_u, _baseV - _height * 0.05), 0.08, Swatches.GasLight, 0.35);
    }

    private void Lanterns()
    {
        for (int i = 0; i < 4; i++)
        {
            // Four lanterns are spaced symmetrically about _u at −1.5 to 1.5 steps of 0.22 ×
            // height, hanging 5–12% of the height below the trunk's top.
            var at = new Vec(_u + (i - 1.5) * _height * 0.22 / _aspect,
                _trunkTop + _height * _r.Range(0.05, 0.12));
            // Each lantern hangs from a cord 0.02 long above it.
            _canvas.DrawLine(new Vec(at.U, at.V - 0.02), at, 0.0012, _scene.Shade(_bark, -0.5));
            _canvas.FillCircle(at, 0.006, _scene.LightsOn ? Swatches.GasLight : _scene.Shade(Swatches.GasLight, -0.4));
            if (_scene.LightsOn) _canvas.AddGlow(at, 0.035, Swatches.GasLight, 0.35);
        }
    }
}
