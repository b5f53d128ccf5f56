/*
 * Builds wet reflections by reading back pixels already painted above a mirror line. MirrorLights
 * averages eight samples taken from the mirrored point and returns that light both scaled by its
 * brightness and unscaled; Add lays a share of a light over a colour. Street uses both for a
 * full-width flat road whose mirror line is one fixed v, so everything above it must be painted
 * first.
 */
using GarvoRix.Core;
using System;

namespace GarvoRix.Universe.Features.Cyberpunk;

/// <summary>
/// A wet horizontal surface: mirrors below a horizontal reflect what is above them. The road
/// mirrors strongly; a pavement barely glints.
/// </summary>
internal static class WetSurfaces
{
	/// <summary>How strongly the road reflects.</summary>
	public const double RoadReflection = 0.9;

	/// <summary>
	/// A mean brightness of 0.25 or less gives no scaled light; 0.70 or more gives it in full.
	/// </summary>
	private const double Lightness = 0.25, Span = 0.45;

	/// <summary>The light mirrored onto a wet surface at this point: an eight-sample smear of
	/// what lies above the mirror axis, once scaled by how bright it is and once as it is.</summary>
	public static (Rgb Dark, Rgb Bright) MirrorLights(Canvas canvas, UniverseScene scene, double u, double v, Func<double, double> axisAt, double smear)
	{
		var axis = axisAt(u);
		// E.g. axis 0.6 and v 0.7 mirror to 0.5.
		var mirrorV = axis - (v - axis); // the point this one reflects, smeared down into the wet

		// The smear drifts sideways as well as down, which is what breaks the strips into the
		// ragged slick a stationary sample cannot give.
		var drift = (scene.Noise.Fbm(u * canvas.Aspect * 70, v * 3, 2) - 0.5) * 0.008;
		var px = Math.Clamp((int)((u + drift) * canvas.Width), 0, canvas.Width - 1);
		// The samples stay above the mirror axis, both here and at the drifted point, so the
		// surface never reflects itself.
		var horizon = Math.Min(axis, axisAt(u + drift)) - 0.002;
		var sum = (r: 0f, g: 0f, b: 0f);
		const int steps = 8;
		for (var i = 0; i < steps; i++)
		{
			// Samples step upward from the mirrored point, evenly over smear, and are held at or
			// above the horizon.
			var y = Math.Clamp(mirrorV - i * smear / (steps - 1), 0, Math.Max(0, horizon));
			var c = canvas.Get(px, Math.Clamp((int)(y * canvas.Height), 0, canvas.Height - 1));
			sum.r += c.R / steps; sum.g += c.G / steps; sum.b += c.B / steps;
		}
		var bright = new Rgb(sum.r, sum.g, sum.b);
		// E.g. a mean of 0.475 gives level 0.5, halving the scaled result.
		var level = Math.Clamp(((sum.r + sum.g + sum.b) / 3f - Lightness) / Span, 0, 1);
		return (bright.Scale(level), bright);
	}

	/// <summary>
	/// Adds a mirrored light to a colour, clamped so no channel goes past full.
	/// </summary>
	public static Rgb Add(Rgb colour, Rgb light, double amount)
	{
		// Each channel is capped at 1; no lower bound is applied.
		return new Rgb(
			Math.Min(1f, colour.R + (float)(light.R * amount)),
			Math.Min(1f, colour.G + (float)(light.G * amount)),
			Math.Min(1f, colour.B + (float)(light.B * amount)));
	}

	/// <summary>
	/// A flat street filling the frame below <paramref name="topV"/> — pavements and road, with
	/// lane markings. Flat geometry, so the mirror is exact.
	/// </summary>
	public static void Street(Canvas canvas, UniverseScene scene, double topV)
	{
		var aspect = canvas.Aspect;
		var asphalt = Swatches.Asphalt;
		var smog = Smog.Glow(scene);

		canvas.FillRect(0, topV - 0.004, 1, topV + 0.004, Swatches.Cyberpunk.RoadEdge);
		canvas.Shade((u, v, _) =>
		{
			if (v < topV + 0.004) return null;     // the mirror axis's own line
			var below = (v - topV) / (1 - topV);
			var lane = 0.0;
			if (below is > 0.13 and < 0.145 || below is > 0.93 and < 0.95) lane = 0.5; // solid edge lines
			else if (below is > 0.52 and < 0.545 && u * aspect * 7 % 1 < 0.5) lane = 0.45; // dashed centre line
			// Depth bands: pavement below 0.10, kerb up to 0.115, asphalt beyond.
			var colour = below < 0.10 ? Swatches.Cyberpunk.Pavement :
			             below < 0.115 ? Swatches.Cyberpunk.Kerb :
			             asphalt.Lerp(Swatches.RoadPaint, lane * (scene.LightsOn ? 0.7 : 1.0));

			// The first value is the brightness-scaled light, the second the plain average; the
			// axis is one fixed v at the band's top edge.
			var (dark, bright) = MirrorLights(canvas, scene, u, v, _ => topV - 0.004, 0.03 + 0.12 * below);
			var amount = below < 0.115 ? 0.3 : (scene.Noise.Fbm(u * aspect * 5, v * 14, 3) > 0.52 ? 0.85 : 0.3) * RoadReflection;
			colour = Add(colour.Lerp(bright, below < 0.115 ? 0.08 : 0.08 * RoadReflection), dark, amount);
			// Smog is strongest, 0.3, at the line and fades with the fourth power of depth.
			return colour.Lerp(smog, Math.Pow(1 - below, 4) * 0.3);
		});
	}
}
