/*
 * Holds the water pieces the open-sea layouts share. SeaColours and UnderSky give the two water
 * colours, the far one at the horizon and the near one at the bottom edge. Ocean shades everything
 * below the horizon from the far colour to the near one, with rollers, foam streaks, a path of light
 * under the sun or moon and scattered glints. Shallows and Sandbar fill a flat oval each, both
 * measured by SandbarShape, and SilkWater lays a milky sheen over the foreground water. Reflect
 * mirrors what a mask caught about a water line, through WaterBlur's masked mirror. Nothing here
 * draws from scene.Random, so these calls never shift the layouts' random sequence.
 */
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.OpenSea;

/// <summary>
/// The shared open-sea vocabulary: the sea's colours under the scene's sky, the ocean itself, the
/// flats and bars of sand in it, the silky water at a rock's foot, and the mirror images of what
/// stands in the water.
/// </summary>
internal static class Shore
{
    /// <summary>
    /// Where a bar's dry sand ends, as a SandbarShape value. The palm shadow in OpenSeaFeature
    /// changes its strength at the same value, so the two must agree.
    /// </summary>
    private const double DrySand = 0.75;

    /// <summary>
    /// How far out a halo of shallows keeps its full strength, as a SandbarShape value. The palm
    /// shadow on the water is clipped to the same value.
    /// </summary>
    private const double FullShallows = 0.6;

    /// <summary>
    /// The open sea's own far and near colours, deep cobalt hazed at the horizon and darker near
    /// at hand, already turned by the sky over them.
    /// </summary>
    public static (Rgb Far, Rgb Near) SeaColours(UniverseScene scene)
    {
        // The far water gets a lower depth, so Tint.Field mixes the haze into it.
        var far = Tint.Field(scene, Swatches.OpenSea.DeepSea, 0.6);
        var near = Tint.Field(scene, Swatches.OpenSea.DeepSea.Darken(0.25), 1.0);
        return UnderSky(scene, far, near);
    }

    /// <summary>
    /// Two water colours as the sky over them turns them: the far one toward the sky's horizon and
    /// the near one, less, toward the sky's top; more under cloud, when the sea turns grey.
    /// </summary>
    public static (Rgb Far, Rgb Near) UnderSky(UniverseScene scene, Rgb far, Rgb near)
    {
        var palette = scene.Palette;
        // Water mirrors the sky, so a grey sky greys the sea: 45% under cloud against 15% in the
        // open, and the near water, seen more steeply, takes only 60% of that.
        var mix = scene.IsOvercast ? 0.45 : 0.15;
        return (far.Lerp(palette.SkyHorizon, mix), near.Lerp(palette.SkyTop, mix * 0.6));
    }

    /// <summary>
    /// The sea from <paramref name="horizonV" /> down to the bottom edge, shading from
    /// <paramref name="far" /> to <paramref name="near" />. <paramref name="swell" /> deepens the
    /// rollers, <paramref name="foam" /> lays more and paler streaks on them, and
    /// <paramref name="shimmer" /> scatters glints of light over the whole surface.
    /// </summary>
    public static void Ocean(Canvas canvas, UniverseScene scene, double horizonV, Rgb far, Rgb near,
        double swell = 0, double foam = 0, double shimmer = 0)
    {
        var palette = scene.Palette;
        var aspect = canvas.Aspect;
        var glitter = palette.Celestial.Lerp(Rgb.White, 0.3);
        var crest = Foam(scene);
        // As on the coast, the path of light only shows when its sun or moon is in the sky.
        var path = scene.Recipe.HasSky && !scene.IsOvercast && scene.SunInView;
        canvas.Shade((u, v, _) =>
        {
            // Everything below the horizon is covered, so whatever stood on it must overlap it.
            if (v < horizonV)
            {
                return null;
            }

            // Depth runs from 0 at the horizon to 1 at the bottom edge; the power brings the near
            // colour in early, as the far water is only a thin band.
            var depth = (v - horizonV) / (1 - horizonV);
            var water = far.Lerp(near, Math.Pow(depth, 0.6));
            // The rollers are noise stretched sideways whose frequency grows from 8 at the horizon
            // to 48 at the bottom, so the nearer waves show larger. Noise above 0.5 lightens and
            // below darkens; with swell 0.3 the extremes move the tone by about 0.15.
            var rows = 8 + depth * 40;
            var wave = scene.Noise.Fbm(u * aspect * rows * 0.35 + 40, v * rows * 6, 3);
            var lift = (wave - 0.5) * (0.1 + swell);
            water = lift > 0 ? water.Lighten(lift) : water.Darken(-lift);

            // Foam lies in thin streaks along the rollers. More foam lowers the bar a streak must
            // clear, from 0.78 with none to 0.6 at foam 0.6, so heavy foam pales the whole sea.
            var streak = scene.Noise.Fbm(u * aspect * rows * 0.5 + 90, v * rows * 10, 2);
            var bar = 0.78 - foam * 0.3;
            if (foam > 0 && streak > bar)
            {
                water = water.Lerp(crest, Math.Clamp((streak - bar) * 6, 0, 1) * 0.7);
            }

            if (path)
            {
                // A bright streak beneath the sun, widening toward the viewer; the threshold
                // drops by up to 0.15 at its centre, which breaks the path into dashes.
                var distance = (u - scene.Light.U) * aspect;
                var beam = Math.Exp(-Math.Pow(distance / (0.03 + depth * 0.1), 2));
                if (wave > 0.6 - beam * 0.15)
                {
                    water = water.Lerp(glitter, beam * 0.75);
                }
            }

            // Shimmer catches small flecks of light anywhere on the water, not only under the sun.
            if (shimmer > 0 && scene.Noise.Fbm(u * aspect * 90 + 7, v * 400, 2) > 0.7)
            {
                water = water.Lerp(glitter, shimmer);
            }

            // The first rows under the horizon are lightened, so the sea ends in a crisp line.
            return v - horizonV < 0.002 ? water.Lighten(0.12) : water;
        });
    }

    /// <summary>
    /// A halo of pale shallow water about a bar: full strength out to 0.6 of its half-extents, then
    /// fading into the sea by the edge, with faint ripple lines.
    /// </summary>
    public static void Shallows(Canvas canvas, UniverseScene scene, double u, double v,
        double halfU, double halfV, Rgb colour)
    {
        var aspect = canvas.Aspect;
        var ripple = colour.Lighten(0.25);
        canvas.FillRect(u - halfU, v - halfV, u + halfU, v + halfV, (pu, pv) =>
        {
            var shape = SandbarShape(pu, pv, u, v, halfU, halfV);
            if (shape >= 1)
            {
                return (null, 0.0);
            }

            // A smooth step from 1 at the cut to 0 at the edge, so the halo has no rim.
            var edge = Math.Clamp((1 - shape) / (1 - FullShallows), 0, 1);
            var lines = scene.Noise.Fbm(pu * aspect * 25, pv * 260, 2);
            return (lines > 0.62 ? ripple : colour, 0.85 * edge * edge * (3 - 2 * edge));
        });
    }

    /// <summary>
    /// A low bar of sand: dry and lit on top out to 0.75 of its half-extents, then a rim of wet sand
    /// that fades into the water around it.
    /// </summary>
    public static void Sandbar(Canvas canvas, UniverseScene scene, double u, double v,
        double halfU, double halfV, Rgb sand)
    {
        var aspect = canvas.Aspect;
        var wet = sand.Darken(0.3).Lerp(scene.Palette.SkyHorizon, 0.2);
        canvas.FillRect(u - halfU, v - halfV, u + halfU, v + halfV, (pu, pv) =>
        {
            var shape = SandbarShape(pu, pv, u, v, halfU, halfV);
            if (shape >= 1)
            {
                return (null, 0.0);
            }

            // The wet rim is 0.8 opaque at the dry edge and gone at the outer edge.
            if (shape >= DrySand)
            {
                return (wet, (1 - shape) / (1 - DrySand) * 0.8);
            }

            // across runs from -1 at the top of the bar to 1 at its foot, so the crown catches the
            // light and the side facing the viewer falls away toward the water.
            var across = (pv - v) / halfV;
            var grain = (scene.Noise.Fbm(pu * aspect * 120, pv * 240, 2) - 0.5) * 0.2;
            return (scene.Shade(sand, 0.2 - across * 0.25 + scene.Round(pu, u, halfU) * 0.15 + grain), 1.0);
        });
    }

    /// <summary>
    /// How far a point lies from the centre of a bar or halo, in its own half-extents: 0 at the
    /// centre and 1 on its outer edge, an ellipse.
    /// </summary>
    public static double SandbarShape(double u, double v, double cu, double cv, double halfU, double halfV)
    {
        var x = (u - cu) / halfU;
        var y = (v - cv) / halfV;
        return Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Water run smooth and milky, as in a long look at the surf, from <paramref name="topV" />
    /// down wherever <paramref name="where" /> holds, at up to <paramref name="strength" />.
    /// </summary>
    public static void SilkWater(Canvas canvas, UniverseScene scene, double topV, double strength,
        Func<double, double, bool> where)
    {
        var aspect = canvas.Aspect;
        var silk = Foam(scene);
        canvas.Shade((u, v, current) =>
        {
            if (v < topV || !where(u, v))
            {
                return null;
            }

            var depth = v - topV;
            // Long streaks drawn out sideways: the noise is stretched 28 times as far across as
            // down, so the sheen reads as water in motion.
            var streak = scene.Noise.Fbm(u * aspect * 2.5 + 31, v * 70, 3);
            // The sheen comes in over 0.02 below topV and thins to half by 0.4 further down,
            // strongest where the water breaks on the rock.
            var soft = Math.Clamp(depth / 0.02, 0, 1);
            var thin = 1 - Math.Clamp(depth / 0.4, 0, 1) * 0.5;
            return current.Lerp(silk, strength * soft * thin * Math.Clamp(0.3 + (streak - 0.4) * 2, 0, 1));
        });
    }

    /// <summary>
    /// Mirrors what <paramref name="mask" /> caught in the water below <paramref name="axisV" />,
    /// blurred more the deeper it lies, rippled and fading, at up to
    /// <paramref name="strength" />, wherever <paramref name="where" /> holds.
    /// </summary>
    public static void Reflect(Canvas canvas, UniverseScene scene, bool[] mask, double axisV, double strength,
        Func<double, double, bool> where)
    {
        int width = canvas.Width, height = canvas.Height;
        var aspect = canvas.Aspect;
        // Mask rows run top down, so the first marked pixel gives the subject's top; a mask that
        // caught nothing has nothing to mirror.
        var first = Array.IndexOf(mask, true);
        if (first < 0)
        {
            return;
        }

        var topV = (double)(first / width) / height;
        // The image reaches as far below the axis as the subject stands above it, so the mirror
        // is built only that deep.
        var bottomV = Math.Min(1, 2 * axisV - topV + 0.01);
        // Only the masked pixels go into the mirror, so the sky and the sea behind the subject are
        // not mirrored with it; cells with no masked pixel come back null and are left alone.
        var mirror = WaterBlur.BuildMasked(canvas, axisV, 1.0, mask, bottomV);
        canvas.Shade((u, v, current) =>
        {
            if (v < axisV || v > bottomV || !where(u, v))
            {
                return null;
            }

            var depth = v - axisV;
            // The sideways ripple grows with depth: 0.002 of the width at the axis and 0.004 at
            // 0.1 below it, times the centred noise.
            var ripple = (scene.Noise.Fbm(u * aspect * 6, v * 220, 2) - 0.5) * (0.002 + depth * 0.02);
            var row = Math.Max(0, (int)(v * height) - (int)(axisV * height));
            if (WaterBlur.SampleMasked(mirror, width, u, row, ripple) is not { } image)
            {
                return null;
            }

            // The image fades to half by the mirrored top of the subject, and thin lines of open
            // water break across it where the noise runs high.
            var fade = 1 - Math.Clamp(depth / Math.Max(axisV - topV, 0.01), 0, 1) * 0.5;
            var breaks = scene.Noise.Fbm(u * aspect * 3 + 50, v * 240, 2) > 0.66 ? 0.45 : 1.0;
            return current.Lerp(image.Darken(0.12), strength * fade * breaks);
        });
    }

    /// <summary>The pale colour of foam and broken water, dimmer at night.</summary>
    private static Rgb Foam(UniverseScene scene)
        => Rgb.White.Lerp(scene.Palette.SkyHorizon, scene.IsNight ? 0.5 : 0.2);
}
