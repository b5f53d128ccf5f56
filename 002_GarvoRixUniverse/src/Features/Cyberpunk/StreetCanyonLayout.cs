/*
 * Paints the street canyon back to front onto one canvas, because later passes read back what is
 * already painted. The private constructor fixes the vanishing point, wall spread, palette, smog
 * and glow for the whole picture. Every step draws from the scene's one random source, so
 * reordering calls changes every later random value. Walls are painted building by building while
 * their hanging signs are queued with a depth, and the queue is replayed in two passes split at an
 * optional sky bridge. The pavements and road mirror the canvas above them, so only what is
 * painted before them shows in the wet.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Cyberpunk;

/// A night street canyon, the low-angle sibling of the tower ledge: walls of flats rise on
/// both sides, storefronts go right down to the pavement, and neon signs drop from the wires
/// crossing overhead.
internal sealed class StreetCanyonLayout
{
	/// <summary>
	/// Share of the near street half-width given to the road; the lamps at 0.72 and the lighter
	/// pavement band up to 0.68 sit just outside it.
	/// </summary>
	private const double RoadShare = 0.66;

	private readonly Canvas _canvas;
	private readonly UniverseScene _scene;
	private readonly IRandomSource _r;
	/// <summary>
	/// _vu is kept within 0.4–0.6 so both walls stay in frame.
	/// </summary>
	private readonly double _aspect, _vu, _vv;
	/// <summary>
	/// At t = 1 each wall foot lies _streetHalfNear from _vu, 0.04 past the farther frame edge, so
	/// both walls run off the picture; e.g. _vu 0.45 gives 0.59.
	/// </summary>
	private readonly double _streetHalfNear, _roadHalf;
	private readonly Rgb _concrete, _smog;
	private readonly double _glow;
	/// <summary>
	/// Draws are deferred so they can be split around the bridge; Depth is the t down the street,
	/// small near the horizon.
	/// </summary>
	private readonly List<(double Depth, Action Draw)> _signs = [];

	private StreetCanyonLayout(Canvas canvas, UniverseScene scene)
	{
		_canvas = canvas; _scene = scene; _r = scene.Random;
		_aspect = canvas.Aspect;
		_vu = Math.Clamp(scene.FocusU, 0.4, 0.6);
		_vv = scene.HorizonV;
		_streetHalfNear = Math.Max(_vu, 1 - _vu) + 0.04;
		_roadHalf = _streetHalfNear * RoadShare;
		_concrete = scene.Palette.Stone.Lerp(Swatches.Cyberpunk.Concrete, 0.8);
		_smog = Smog.Glow(scene);
		_glow = Neon.GlowStrength(scene);
	}

	public static void Paint(Canvas canvas, UniverseScene scene) => new StreetCanyonLayout(canvas, scene).Paint();

	private void Paint()
	{
		FarCity();
		foreach (var side in new[] { -1.0, 1.0 }) Wall(side);

		// A sky bridge spanning the canyon covers the signs past it — or it is not there at all.
		var bridgeT = _r.Chance(0.65) ? _r.Range(0.3, 0.5) : (double?)null;
		// With no bridge the cut-off is 0 and every sign depth is at least 0.06, so all signs wait
		// for the second pass.
		PaintSigns(s => s.Depth < (bridgeT ?? 0));
		if (bridgeT is double t) Skybridge(t);

		Pavements();
		Road();
		Traffic();
		StreetLamps();
		// These come after the road, so they are painted over it rather than mirrored in it.
		PaintSigns(s => s.Depth >= (bridgeT ?? 0));
		Cables();
	}

	/// A point on one side's wall, `t` down the street, `height` above the pavement edge.
	private Vec WallPoint(double side, double t, double height)
	{
		// t runs from 0 at the horizon to 1 at the frame bottom (v 1.02), and height shrinks with
		// t like the spread; e.g. _vu 0.5, _vv 0.4, half-width 0.54, t 0.5, height 1 on side +1
		// gives (0.774, 0.21).
		var u = _vu + side * (_streetHalfNear * t + 0.004);
		var footV = _vv + (1.02 - _vv) * t;
		return new Vec(u, footV - height * t);
	}

	/// <summary>
	/// Smog share: 0.75 at the horizon, about 0.09 at t 0.5, none at t 1 or beyond.
	/// </summary>
	private static double Fog(double t) => Math.Pow(1 - Math.Clamp(t, 0, 1), 3) * 0.75;

	private void FarCity()
	{
		Smog.Sky(_canvas, _scene, _vv + 0.01);
		for (var i = 0; i < 16; i++)
		{
			var w = _r.Range(0.012, 0.035);
			Neon.Tower(_canvas, _scene, _vu + _r.Range(-0.16, 0.16), _vv + 0.004, w, _r.Range(0.06, 0.3) * _scene.Scale,
				_r.Range(0.55, 0.85), false, fog: _smog);
		}
		Neon.Tower(_canvas, _scene, _vu + _r.Range(-0.03, 0.03), _vv + 0.01, 0.05, 0.42 * _scene.Scale, 0.4, true, fog: _smog);
		_canvas.AddGlow(new Vec(_vu, _vv - 0.02), 0.3, _smog, 0.3 * _glow);
		Neon.FlyingCars(_canvas, _scene, 2 + _r.Next(3), 0.10, _vv - 0.12);
	}

	private void Wall(double side)
	{
		// Each building ends a random 1.2–1.5 times deeper than it starts, so buildings shrink
		// toward the horizon; 8 to 16 fit before 1.05.
		for (var start = 0.06; start < 1.05;)
		{
			var next = start * _r.Range(1.2, 1.5);
			Building(side, start, next);
			WallSigns(side, start, next);
			start = next;
		}
	}

	private void Building(double side, double start, double next)
	{
		var height = _r.Range(0.9, 1.7);
		var body = _concrete.Lerp(Rgb.FromHsv(_r.NextDouble(), 0.35, 0.30), 0.25);
		var shop = Neon.Color(_r).Lerp(Swatches.ShopLight, _r.Range(0.2, 0.6));
		var litShare = _scene.LightsOn ? _r.Range(0.12, 0.3) : 0.04;
		// Per-building values are packed here so the per-pixel callback makes no random draws;
		// Floors is rows per unit of height.
		var facade = new Facade(side, start, next, body, shop, litShare, _r.Range(30, 42), _r.Next(100000));

		var quad = new[] { WallPoint(side, start, 0), WallPoint(side, next, 0), WallPoint(side, next, height), WallPoint(side, start, height) };
		_canvas.FillPolygon(quad, (pu, pv) => FacadeColour(in facade, pu, pv));
	}

	private Rgb FacadeColour(in Facade f, double pu, double pv)
	{
		// Distance down the street at this point on the wall, and how high up it sits.
		var tt = Math.Clamp((pu - _vu) * f.Side / _streetHalfNear, 0.005, 1.4);
		// Recovers the height that WallPoint would have been given.
		var height = (_vv + (1.02 - _vv) * tt - pv) / tt;

		var wall = _scene.Shade(f.Body, f.Side == _scene.LightSide ? 0 : -0.35);

		// Within 1.2% in log depth of either building edge the wall darkens into a seam between
		// neighbours.
		if (Math.Min(Math.Log(tt / f.Start), Math.Log(f.Next / tt)) < 0.012)
			wall = wall.Darken(0.5);
		Rgb base_;
		// Height bands: shopfront below 0.075, awning up to 0.095, flats above.
		if (height < 0.075)
			base_ = Shopfront(in f, wall, tt, height);
		else if (height < 0.095)
			base_ = Swatches.Cyberpunk.Awning.Lerp(f.Shop, 0.25);
		else
			base_ = Storeys(in f, wall, tt, height);
		return base_.Lerp(_smog, Fog(tt));
	}

	/// Glass front between dark pillars, blending into the wall higher up.
	private Rgb Shopfront(in Facade f, Rgb wall, double tt, double height)
	{
		// Pillars repeat every 1/25 of log depth, so they crowd toward the horizon; a strip under
		// 0.008 high forms the base.
		var pillar = Math.Log(tt) * 25;
		if (pillar - Math.Floor(pillar) < 0.08 || height < 0.008) return wall.Darken(0.4);
		var glass = f.Shop.Darken(_scene.LightsOn ? 0.1 : 0.55);
		return glass.Lerp(wall, height / 0.075 * 0.35);
	}

	private static Rgb Storeys(in Facade f, Rgb wall, double tt, double height)
	{
		// Only the part of each cell with row fraction above 0.35 and column fraction above 0.30
		// is glass.
		var row = height * f.Floors;
		var col = Math.Log(tt) * 30;
		int r = (int)Math.Floor(row), c = (int)Math.Floor(col);
		if (r % 5 == 0 && row - r < 0.30) return wall.Lighten(0.04); // a concrete floor-slab line
		if (row - r <= 0.35 || col - c <= 0.30) return wall;        // the window's mullion
		// At or above LitShare the window is dark; below 12% of LitShare it takes a neon colour,
		// otherwise shop light, dimming by up to 45% as the hash nears LitShare.
		var h = Texture.Hash(r + f.Seed, c);
		if (h >= f.LitShare) return wall.Darken(0.25);
		var lit = h < f.LitShare * 0.12 ? Swatches.Neon.Colors[(int)(h * 1000) % Swatches.Neon.Colors.Length] : Swatches.Cyberpunk.ShopWindow;
		return lit.Darken(h / f.LitShare * 0.45);
	}

	/// Vertical neon signs hanging out from the facade.
	private void WallSigns(double side, double start, double next)
	{
		// 85% of buildings get one or two signs, and none are placed past depth 0.95.
		var n = _r.Chance(0.85) ? 1 + _r.Next(2) : 0;
		for (var i = 0; i < n && start < 0.95; i++)
		{
			var t = Math.Min(_r.Range(start, next), 0.95);
			var anchor = WallPoint(side, t, _r.Range(0.2, 0.65));
			var w = 0.022 * t; // scales with the wall so it reads as strip-mounted at every depth
			var h = _r.Range(0.12, 0.22) * t;
			// Shifted 1.3 widths toward the street centre so the sign hangs out from the wall.
			var x = anchor.U - side * w * 1.3;
			var colour = Neon.Color(_r);
			// The captured values are locals of this iteration, so each queued draw keeps its own
			// sign.
			_signs.Add((t, () => Neon.Sign(_canvas, _scene, x - w, anchor.V - h, x + w, anchor.V, colour, true)));
		}
	}

	/// Draws the queued signs that pass the filter.
	private void PaintSigns(Func<(double Depth, Action Draw), bool> which)
	{
		// Queue order is left wall then right, each from far to near.
		foreach (var (_, d) in _signs.Where(which)) d();
	}

	private void Skybridge(double bridgeT)
	{
		var atBuildings = _r.Range(0.35, 0.6);
		var lift = 0.09;
		// Both ends share one depth, so the 0.09 lift only sets the slab's thickness, 0.09 ×
		// bridgeT; e.g. 0.4 gives 0.036.
		var left = WallPoint(-1, bridgeT, atBuildings + lift);
		var right = WallPoint(+1, bridgeT, atBuildings);
		var lit = Neon.Color(_r);
		var seed = _r.Next(100000);
		var stripLight = lit.Darken(_scene.LightsOn ? 0 : 0.5);
		var litShare = _scene.LightsOn ? 0.6 : 0.1;

		_canvas.FillRect(left.U, left.V, right.U, right.V, (pu, pv) =>
		{
			// t runs from 0 at the top edge to 1 at the bottom: the bottom 12% is the lit strip,
			// the middle band holds windows 0.006 wide.
			var t = (pv - left.V) / (right.V - left.V);
			var along = (int)Math.Floor((pu - left.U) / 0.006);
			var c = t > 0.88 ? stripLight :
				t > 0.35 && t < 0.7 && Texture.Hash(along + seed, 3) < litShare ? Swatches.Cyberpunk.SkybridgeLight :
				_scene.Shade(_concrete, -0.3 + t * 0.2);
			return c.Lerp(_smog, Fog(bridgeT));
		});
		_canvas.AddGlow(new Vec(_vu, right.V), (right.U - left.U) * 0.4, lit, 0.15 * _glow);
	}

	// The line the wet surfaces mirror about: the foot of the walls at this distance across.
	private double MirrorAxis(double pu) =>
		_vv + (1.02 - _vv) * Math.Clamp((Math.Abs(pu - _vu) - 0.006) / _streetHalfNear, 0, 1);

	private void Pavements()
	{
		var paving = _concrete.Darken(0.3);
		var quad = new[] { new Vec(_vu - 0.004, _vv), new Vec(_vu + 0.004, _vv),
			new Vec(_vu + _streetHalfNear + 0.004, 1.02), new Vec(_vu - _streetHalfNear - 0.004, 1.02) };
		_canvas.FillPolygon(quad, (pu, pv) =>
		{
			// Normalised depth, floored at 0.001 so the divisions stay finite.
			var below = Math.Max(0.001, (pv - _vv) / (1.02 - _vv));
			var ax = Math.Abs(pu - _vu) / (_streetHalfNear * below);
			var pitch = 1 / below;
			// The road later covers ax below 0.66, leaving 0.66–0.68 as a lighter kerb; joints
			// fall where 1.5/below crosses a whole number, so they crowd toward the horizon.
			var c = ax < 0.68 ? paving.Lighten(0.12) :
				pitch * 1.5 % 1 < 0.06 ? paving.Darken(0.3) : paving;
			// The smear grows from 0.03 at the horizon to 0.13 at the bottom.
			var (dark, bright) = WetSurfaces.MirrorLights(_canvas, _scene, pu, pv, MirrorAxis, 0.03 + 0.10 * below);
			return WetSurfaces.Add(c.Lerp(bright, 0.08), dark, 0.30).Lerp(_smog, Fog(below));
		});
	}

	private void Road()
	{
		var quad = new[] { new Vec(_vu - 0.003, _vv), new Vec(_vu + 0.003, _vv),
			new Vec(_vu + _roadHalf, 1.02), new Vec(_vu - _roadHalf, 1.02) };
		_canvas.FillPolygon(quad, (pu, pv) =>
		{
			var below = Math.Max(0.001, (pv - _vv) / (1.02 - _vv));
			var ax = Math.Abs((pu - _vu) / (_roadHalf * below));

			var c = LaneMarkings(ax, below);
			var (dark, bright) = WetSurfaces.MirrorLights(_canvas, _scene, pu, pv, MirrorAxis, 0.03 + 0.12 * below);
			// Noise above 0.52 marks puddles that take 0.85 of the scaled light, the rest 0.30,
			// both then scaled by 0.9.
			var wet = _scene.Noise.Fbm(pu * _aspect * 5, pv * 14, 3) > 0.52 ? 0.85 : 0.30;
			return WetSurfaces.Add(c.Lerp(bright, 0.08 * 0.9), dark, wet * 0.9).Lerp(_smog, Fog(below));
		});
	}

	private Rgb LaneMarkings(double ax, double below)
	{
		// ax is 0 at the centreline and 1 at the road edge; dashes sit halfway out and repeat
		// where 0.6/below crosses whole numbers.
		var onDash = Math.Abs(ax - 0.5) < 0.012 && 1 / below * 0.6 % 1 < 0.45;
		var edge = Math.Abs(ax - 0.025) < 0.008 || Math.Abs(ax - 0.95) < 0.01;
		// Markings fade in between below 0.04 and 0.16; e.g. below 0.1 with lights on gives 0.5 ×
		// 0.35 = 0.175.
		var strength = (onDash || edge) ? Math.Clamp((below - 0.04) / 0.12, 0, 1) * (_scene.LightsOn ? 0.35 : 0.6) : 0.0;
		return Swatches.Asphalt.Lerp(ax < 0.1 ? Swatches.Cyberpunk.YellowLine : Swatches.RoadPaint, strength);
	}

	private void Traffic()
	{
		var n = 3 + _r.Next(4);
		// Sorted by depth so farther cars are drawn first and nearer ones overlap them.
		foreach (var (below, lane) in Enumerable.Range(0, n).Select(_ => (_r.Range(0.10, 0.7), _r.Next(4))).OrderBy(c => c.Item1))
		{
			var x = new[] { -0.72, -0.25, 0.25, 0.72 }[lane];
			Car(below, x);
		}
	}

	private void Car(double below, double x)
	{
		var u = _vu + x * _roadHalf * below;
		var v = _vv + (1.02 - _vv) * below;
		var body = Rgb.FromHsv(_r.NextDouble(), 0.3, 0.12).Lerp(_smog, Fog(below));
		Vehicles.Car(_canvas, _scene, u, v, 0.36 * _roadHalf * below, body, x > 0);
	}

	private void StreetLamps()
	{
		var sodium = Swatches.Cyberpunk.Sodium;
		foreach (var side in new[] { -1.0, 1.0 })
		{
			// Depths grow by 1.5, e.g. 0.12, 0.18, 0.27, 0.405, 0.61, 0.91: six lamps a side.
			for (var lt = _r.Range(0.10, 0.14); lt < 1.2; lt *= 1.5)
			{
				var x = _vu + side * _streetHalfNear * 0.72 * lt;
				var baseV = _vv + (1.02 - _vv) * lt;
				var armV = baseV - 0.32 * lt;           // top of the pole, where the arm starts
				// The arm reaches back toward the street centre.
				var headU = x - side * 0.05 * _streetHalfNear * lt;
				var w = 0.0008 + 0.002 * lt;
				var pole = Swatches.Cyberpunk.Pole.Lerp(_smog, Fog(lt));
				_canvas.DrawLine(new Vec(x, baseV), new Vec(x, armV), w, pole);
				_canvas.DrawLine(new Vec(x, armV), new Vec(headU, armV), w, pole);
				if (_scene.LightsOn)
				{
					// Sodium bulb under the arm, its glow, and a fading pool of light below.
					_canvas.FillCircle(new Vec(headU, armV + w), w * 1.2, sodium);
					_canvas.AddGlow(new Vec(headU, armV), 0.01 + 0.04 * lt, sodium, 0.55 * _glow);
					// A pool under the lamp, 0.2 × lt long, darkening to black at its far end.
					_canvas.FillRect(headU - 0.004 * lt, baseV, headU + 0.004 * lt, baseV + 0.2 * lt,
						(_, pv) => sodium.Darken((pv - baseV) / (0.2 * lt)), 0.3);
				}
			}
		}
	}

	private void Cables()
	{
		var wire = Swatches.Cyberpunk.Cable;
		for (var i = 0; i < 10; i++)
		{
			var t = _r.Range(0.15, 0.95);
			var a = WallPoint(-1, t, _r.Range(0.25, 1));
			// The far end's depth varies by ±10%, so the wires cross at a slant.
			var b = WallPoint(+1, t * _r.Range(0.9, 1.1), _r.Range(0.25, 1));
			// Larger V is lower on screen, so the midpoint sags below the lower end by 0.02–0.06 ×
			// t.
			var midV = Math.Max(a.V, b.V) + _r.Range(0.02, 0.06) * t;
			var mid = new Vec((a.U + b.U) / 2, midV);
			var w = 0.0008 + 0.0015 * t;
			_canvas.DrawLine(a, mid, w, wire);
			_canvas.DrawLine(mid, b, w, wire);
		}
	}

	/// One wall's geometry and colouring, resolved once per building rather than per pixel.
	private readonly record struct Facade(
		double Side, double Start, double Next, Rgb Body, Rgb Shop, double LitShare, double Floors, int Seed);
}
