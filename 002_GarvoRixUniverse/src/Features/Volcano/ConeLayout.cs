/*
 * Paints a volcano scene back to front: a smaller far cone on the skyline, then the near cone's
 * plume, the near cone on the focus column, lava flows down its flanks and embers over the whole
 * frame. Every size and position is drawn from the scene's shared random source and scaled by
 * scene.Scale. Because of that, the order of the random calls fixes the layout for a given seed.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.Volcano;

/// <summary>
/// A volcanic cone on the focus column with its plume and lava flows down its flanks, a smaller cone
/// on the far skyline where there is no sea, and embers over it all.
/// </summary>
internal static class ConeLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        UniversePalette palette = scene.Palette;
        IRandomSource r = scene.Random;
        double u = scene.FocusU;
        // The cone's base sits 0.03 below the ground line at the focus column. The peak is at
        // ground - height, because v grows downward.
        double ground = scene.GroundV(u) + 0.03;

        // The cone never rises past a margin below the top of the frame.
        double height = Math.Min(r.Range(0.32, 0.42) * scene.Scale, ground - 0.1);
        double half = r.Range(0.25, 0.35) * scene.Scale;

        // The far cone sits on the side of the frame away from the near one.
        double farU = u < 0.5 ? r.Range(0.72, 0.9) : r.Range(0.1, 0.28);
        // The sea is tested just below the horizon. The far cone is skipped wherever its foot
        // would land on water.
        if (!scene.IsSea(farU, scene.HorizonV + 0.02))
        {
            // The far cone is drawn at 0.45 of the near cone's height and half-width, in a
            // darkened far-ridge colour.
            Volcanoes.Cone(canvas, scene, farU, scene.HorizonV + 0.01, height * 0.45, half * 0.45,
                palette.FarRidge.Darken(0.2), far: true);
        }

        // The plume is drawn before the cone, so the cone's outline covers the plume's base.
        Volcanoes.Plume(canvas, scene, u, ground - height, height);
        Volcanoes.Cone(canvas, scene, u, ground, height, half, palette.NearRidge.Darken(0.35), far: false);

        // One or two flows; a second one runs down the opposite flank.
        int direction = r.Chance(0.5) ? 1 : -1;
        int flows = 1 + r.Next(2);
        for (int i = 0; i < flows; i++)
        {
            // For i = 0 the flow takes the sign of direction; for i = 1 the sign flips, so with
            // direction 1 the offsets are +0.45..0.75 and then -0.45..-0.75.
            double offset = direction * (i == 0 ? 1 : -1) * r.Range(0.45, 0.75);
            LavaFlow.DownCone(canvas, scene, u, offset, ground, height, half, r.Range(0.016, 0.02) * scene.Scale);
        }

        // A wider flow near the middle of the cone.
        LavaFlow.DownCone(canvas, scene, u, r.Range(-0.2, 0.2), ground, height, half, r.Range(0.026, 0.032) * scene.Scale);

        // Embers come last, so they sit over every other layer.
        Ambience.Embers(canvas, scene);
    }
}
