/*
 * Paints a lava lake that spans the frame below the horizon. A far cone and plume are added first,
 * only where there is no sea. A per-point shader then fills the band between a wobbling surface
 * and a wobbling lower edge. It edges the lake with a cooled rim, keeps clear of the sea with a
 * gap of about 0.035, and fills the interior with crust split by bright cracks. Glows and embers
 * go on top.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Volcano;

/// <summary>
/// A lake of lava filling the ground from just below the horizon: a cooled rim along its edges and
/// against the sea, a crust cracked by bright seams that widen towards the beholder, a far cone on the
/// skyline, the lake's glow and embers.
/// </summary>
internal static class LavaLakeLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        UniversePalette palette = scene.Palette;
        IRandomSource r = scene.Random;
        double aspect = canvas.Aspect;

        // A far cone on the skyline, unless the sea is there.
        double farU = r.Range(0.2, 0.8);
        if (!scene.IsSea(farU, scene.HorizonV + 0.02))
        {
            Volcanoes.Cone(canvas, scene, farU, scene.HorizonV + 0.01, 0.16, 0.14,
                palette.FarRidge.Darken(0.2), far: true);
            // The plume's top sits 0.15 above the horizon, which makes its height match the cone's
            // height of 0.16.
            Volcanoes.Plume(canvas, scene, farU, scene.HorizonV - 0.15, 0.15);
        }

        double top = scene.HorizonV + 0.07;
        canvas.Shade((u, v, _) =>
        {
            double surface = top + (scene.Noise.Fbm1D(u * 4 + 7, 3) - 0.5) * 0.05;
            double bottom = 0.9 + (scene.Noise.Fbm1D(u * 3 + 21, 3) - 0.5) * 0.1;
            // Testing the sea at u and u ± 0.035 leaves a strip of about 0.035 of dry ground
            // between lava and water.
            if (v < surface || v > bottom || scene.IsSea(u - 0.035, v)
                    || scene.IsSea(u + 0.035, v) || scene.IsSea(u, v))
            {
                return null;
            }
            // depth is measured against the unwobbled top and the 0.9 line. It is about 0 at the
            // far shore and about 1 at the near edge.
            double depth = (v - top) / (0.9 - top);
            // Within 0.05 of the sea, bank is 0. That makes edge 0 as well, so every lava point
            // near water is drawn as cooled rim.
            double bank = scene.IsSea(u - 0.05, v) || scene.IsSea(u + 0.05, v) ? 0 : 1;
            double edge = Math.Min(Math.Min(v - surface, bottom - v), bank);
            if (edge < 0.008)
            {
                // As an example, an edge of 0.004 blends 30% from cooled rim towards lava.
                return Swatches.Volcano.CooledRim.Lerp(Swatches.Lava, edge / 0.008 * 0.6);
            }
            // The cracks stretch wider and further apart towards the beholder.
            double crack = Math.Abs(scene.Noise.Fbm(u * aspect * (6 + (1 - depth) * 10),
                v * (30 + (1 - depth) * 40), 3) - 0.5);
            Rgb crust = Swatches.Volcano.LakeCrust.Lerp(Swatches.Lava.Darken(0.6), (1 - depth) * 0.3);
            // A crack below 0.06 is a bright seam. Between 0.06 and 0.12 the crust fades into dark
            // lava around the seam, and above 0.12 the clamp gives plain crust.
            return crack < 0.06
                ? Swatches.HotLava.Lerp(Swatches.Lava, crack / 0.06)
                : crust.Lerp(Swatches.Lava.Darken(0.3), Math.Clamp((0.12 - crack) * 4, 0, 1));
        });

        canvas.AddGlow(new Vec(0.5, top + 0.1), 0.6, Swatches.Lava, 0.25);
        Ambience.Embers(canvas, scene);
    }
}
