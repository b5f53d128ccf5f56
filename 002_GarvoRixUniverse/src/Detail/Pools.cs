/*
 * Paints the water features of a scene, each as a per-pixel fill. GlowPool and CavePool fill a
 * small flat ellipse: one shaded from a bright centre to a dark rim and then given a glow, the
 * other given a vertical shine band, ripples and a thin outline. StillWater takes over everything
 * below a waterline inside a caller-given region. It samples a mirror image that WaterBlur builds
 * once, shifting the sample sideways more the deeper it is, and in winter draws ice with cracks
 * instead. GlowStreams maps screen points back into a flat plane behind the horizon and lights the
 * narrow lines where warped noise forms ridges.
 */
namespace GarvoRix.Universe.Detail;


/// <summary>The pools of the cave (glowing, cool), and the still water
/// with its cached mirror image and its streams of glow.</summary>
public static class Pools
{
    //═════════════════════════════════════════════════════════════════
    //
    //  POOLS
    //
    //  A filled ellipse each: bright at the middle, through the hue's
    //  darker tone at the rim.
    //
    //═════════════════════════════════════════════════════════════════

    /// <summary>One glowing cave pool: an ellipse lit bright at the middle,
    /// darkening at the rim.</summary>
    public static void GlowPool(
        Canvas canvas,
        UniverseScene scene,
        double u,
        double v,
        double half)
    {
        // The hue is random from the scene's own generator, with fixed saturation and value.
        var glow = Rgb.FromHsv(scene.Random.NextDouble(), 0.75, 1.0);

        var path = new Vec[32];
        for (int i = 0; i < path.Length; i++)
        {
            double a = 2.0 * Math.PI * i / path.Length;

            // The vertical semi-axis is a quarter of the horizontal one, so the pool reads as a
            // flat ellipse seen at a low angle.
            path[i] = new Vec(u + Math.Cos(a) * half, v + Math.Sin(a) * half * 0.25);
        }

        canvas.FillPolygon(path, (pu, pv) =>
        {
            // d is the elliptical distance: 0 at the centre and 1 on the outline.
            double d =
                Math.Sqrt(Math.Pow((pu - u) / half, 2) + Math.Pow((pv - v) / (half * 0.25), 2));

            double rim = (scene.Noise.Fbm(pu * canvas.Aspect * 40, pv * 120, 2) - 0.5) * 0.4;
            // The blend weight 1 - d + rim gives full Lighten(0.45) at the centre and falls to
            // Darken(0.35) near the edge. The rim noise, centred by subtracting 0.5, makes that
            // edge ragged.
            return
                glow.Darken(0.35)
                    .Lerp(glow.Lighten(0.45), Math.Clamp(1.0 - d + rim, 0.0, 1.0));
        });

        // The glow goes on after the fill, reaching 1.2 times the half-width.
        canvas.AddGlow(new Vec(u, v), half * 1.2, glow, 0.3);
    }

    /// <summary>One cave pool in cold still water: a flat ellipse
    /// with a bright band through its middle and a thin lit rim.</summary>
    public static void CavePool(
        Canvas canvas,
        UniverseScene scene,
        double u,
        double v,
        double half)
    {
        double aspect = canvas.Aspect;
        // The vertical semi-axis is 0.18 of the horizontal one.
        double halfHeight = half * 0.18;

        // The outline of the pool.
        var path = new Vec[40];
        for (int i = 0; i < path.Length; i++)
        {
            double a = 2.0 * Math.PI * i / path.Length;
            path[i] = new Vec(u + Math.Cos(a) * half, v + Math.Sin(a) * halfHeight);
        }

        var water = scene.Palette.SkyTop.Darken(0.3).Lerp(scene.Palette.Accent, 0.15);
        var shine = scene.Palette.Accent.Lerp(Rgb.White, 0.5);

        canvas.FillPolygon(path, (pu, pv) =>
        {
            // dir runs from -1 at the left end to 1 at the right end.
            double dir = (pu - u)/ half;

            // A glassy level water: brightest on the band through
            // its middle, fading both ways away from it, with ripples.
            double ripple = Math.Sin((pv - v) * 900 + scene.Noise.Sample(pu * aspect * 30, pv * 5)* 6);
            // The shine band is vertical and centred on the pool. At dir = 0 it is 0.35; at dir =
            // 0.5 it is exp(-3) × 0.35, about 0.017, so it is nearly gone.
            double band = Math.Exp(-dir * dir * 12) * 0.35;
            var    lit  = water.Lerp(shine, band);
            return ripple > 0.85 ? lit.Lighten(0.2) : lit;
        });

        // A thin bright ring all round, brightest along the top.
        for (int i = 0; i < path.Length; i++)
        {
            // The modulo wraps the last segment back to path[0], which closes the outline.
            Vec from  = path[i],
                to    = path[(i + 1) % path.Length];
            // Only segments whose start angle has a negative sine, so their points lie at V less
            // than v, get extra opacity. This peaks at i = 30 of 40 (angle 3π/2) with 0.15 + 0.45
            // = 0.6. All other segments stay at 0.15.
            double lit = Math.Max(0.0, -Math.Sin(2.0 * Math.PI * i / path.Length));
            canvas.DrawLine(from, to, 0.002, shine, 0.15 + lit * 0.45);
        }
    }

    //═════════════════════════════════════════════════════════════════
    //
    //  STILL WATER & STREAMS OF GLOW
    //
    //  Water below a given level: a cached mirror image, with the ripples
    //  as a per-row horizontal distortion, growing deeper toward the bottom,
    //  or ice with cracks in winter.
    //  Then the streams of glow that run across the ground between fractal
    //  ridges, brighter toward the bottom and while the lights are on.
    //
    //═════════════════════════════════════════════════════════════════

    /// <summary>
    /// Still water (or ice) from <paramref name="waterV" /> down, wherever
    /// <paramref name="inside" /> holds.
    /// </summary>
    public static void StillWater(
        Canvas canvas,
        UniverseScene scene,
        double waterV,
        Func<double, double, bool> inside)
    {
        UniversePalette p      = scene.Palette;
        double          aspect = canvas.Aspect;
        int             width  = canvas.Width;
        int             height = canvas.Height;

        bool ice = scene.IsWinter;
        Rgb  deep = p.SkyTop.Lerp(p.Foliage, 0.25).Darken(0.35);
        Rgb  iceColor = Swatches.Pools.PoolIce.Lerp(p.GroundBottom, 0.25);

        // Both factors are fixed at 1.0 and are passed to WaterBlur.Build and used in the shading
        // below, so the two always agree.
        double waviness = 1.0;
        double depth    = 1.0;

        // The mirror is built once, before shading begins. Each point then only samples it.
        Rgb[] mirror = WaterBlur.Build(canvas, waterV, waviness, depth);

        canvas.Shade((u, v, _) =>
        {
            // Returns null for points above the waterline or outside the region. Every other point
            // gets a colour.
            if (v < waterV || !inside(u, v)) return null;

            // deepfade is 0 at the waterline and grows downward. It drives the ripple strength,
            // the blend toward the deep colour, and the bright edge.
            double deepfade = v - waterV;
            // The sideways shift grows with depth: its scale is 0.002 at the waterline and 0.004
            // at deepfade 0.1, times the noise offset, which is centred by subtracting 0.5.
            double waver =
                (scene.Noise.Fbm(u * aspect * 6, v * 220, 2) - 0.5)
                * (0.002 + deepfade * 0.02)
                * waviness;

            // src is the row below the waterline in pixels, clamped at 0. For example, with height
            // 1000, waterV 0.6 and v 0.65, it is 650 - 600 = 50.
            int    src        = Math.Max(0, (int)(v * height) - (int)(waterV * height));
            var    reflection = WaterBlur.Sample(mirror, width, u, src, waver);
            // Ice keeps a fixed 35% of the reflection. Water drifts toward the deep colour with
            // depth: by 0.12 at the waterline and 0.19 at deepfade 0.1.
            var    body       = ice
                ? iceColor.Lerp(reflection, 0.35)
                : reflection.Lerp(deep, (0.12 + deepfade * 0.7) * depth);

            double streak = scene.Noise.Fbm(u * aspect * 1.5 + 30, v * 260, 2);
            // Where the noise runs above 0.66, open water picks up faint horizontal streaks of the
            // horizon colour.
            if (!ice && streak > 0.66)
                body = body.Lerp(p.SkyHorizon, 0.15);

            if (ice)
            {
                // Cracks are the thin contours where the noise sits within 0.015 of 0.5.
                double crack = Math.Abs(
                    scene.Noise.Fbm(u * aspect * 12, v * 40, 3) - 0.5);

                if (crack < 0.015) body = body.Darken(0.25);
            }

            // The first 0.002 below the waterline is lightened, which draws a bright edge along
            // the shore.
            return deepfade < 0.002 ? body.Lighten(0.15) : body;
        });
    }

    /// <summary>
    /// The streams of glow themselves: between fractal ridges, blended over
    /// <paramref name="deep" />, brighter toward the bottom.
    /// </summary>
    public static void GlowStreams(
        Canvas canvas,
        UniverseScene scene,
        double fromV,
        Rgb glow,
        Rgb deep)
    {
        double aspect   = canvas.Aspect;
        double horizon  = scene.HorizonV;
        // With the lights off, both the stream brightness and the sparkle are scaled by 0.7.
        double strength   = scene.LightsOn ? 1.0 : 0.7;

        canvas.Shade((u, v, current) =>
        {
            // Each column starts at whichever is lower on screen (the larger V) of fromV and the
            // ground line there.
            if (v < Math.Max(fromV, scene.GroundV(u))) return null;

            // Perspective back into the stream's own flat space: x scaled by the
            // distance, y standing for how far back it is.
            double depth = Math.Max(0.02, v - horizon);
            double x     = (u - 0.5) * aspect / depth;
            // For example, at v - horizon = 0.25, y = 4 and x = (u - 0.5) × aspect × 4. Rows
            // nearer the horizon map to larger y, so the pattern bunches up with distance.
            double y     = 1.0 / depth;

            // Domain-warped fractal noise: the x-origin swims in y (so the ridges
            // drift side to side), and the y coordinate itself is warped slowly
            // (so two ridges swell apart and close together).
            double swim   = scene.Noise.Fbm(x * 0.12 + 7, y * 0.35, 3) * 6;
            double swell  = scene.Noise.Fbm(x * 0.08 + swim * 0.3, y * 0.25 + swim * 0.2, 3);
            // ridge is 0 wherever swell × 7 is a whole number, which traces the centre lines of
            // the streams.
            double ridge  = Math.Abs(Math.Sin(swell * Math.PI * 7));

            // depthFade is 0 at the horizon and 1 at v = 1.
            double depthFade  = Math.Clamp((v - horizon) / (1.0 - horizon), 0.0, 1.0);
            // The existing colour moves 60% toward deep. Where swell is above 0.4 it lightens
            // further, reaching the full Lighten(0.18) at swell 0.8.
            var    dying      = current.Lerp(deep, 0.6).Lerp(deep.Lighten(0.18),
                Math.Clamp((swell - 0.4) * 2.5, 0.0, 1.0));

            // Light appears only where ridge < 0.16, which keeps the streams narrow. For example,
            // ridge 0.08 at the bottom with the lights on gives 0.5 × 0.85 × 1 = 0.425.
            double radiance = Math.Clamp(1.0 - ridge / 0.16, 0.0, 1.0) * (0.35 + depthFade * 0.5) * strength;
            var    lit      = dying.Lerp(glow, radiance);

            // The odd sparkle, dimmer while the lights are off.
            return Texture.Hash((int)(u*997), (int)(v*991)) > 0.996
                ? lit.Lerp(Rgb.White, 0.5 * strength)
                : lit;
        });
    }
}
