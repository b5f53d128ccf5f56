/*
 * Paints a dune-sea scene: a camel caravan with a standing figure, scattered sand tufts, and a
 * wandering footprint trail. The caravan and tufts are queued on the Stage, but the footprints go
 * straight onto the canvas. As a result, whatever stage.Paint draws lands on top of the tracks.
 * All three take rolls from scene.Random, so their call order fixes every result.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Desert;

/// <summary>
/// Dune Sea: a small caravan of camels, big sand tufts in the foreground,
/// and footprints trailing off down the slope.
/// </summary>
internal static class DuneSeaLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        Stage stage = new Stage(canvas, scene);
        Caravan(canvas, scene, stage);
        SandTufts.Scatter(stage, 14);
        Footprints(canvas, scene);
        stage.Paint();
    }

    /// <summary>
    /// The caravan is a fixed block — 3-5 camels and a standing figure by the lead camel — with
    /// a round footprint reserved for each camel.
    /// </summary>
    private static void Caravan(Canvas canvas, UniverseScene scene, Stage stage)
    {
        IRandomSource random = scene.Random;
        // Keeps the lead camel within the middle 60% of the width.
        double u = Math.Clamp(scene.FocusU, 0.2, 0.8);
        double baseV = scene.GroundV(u) + random.Range(0.01, 0.03);
        double size = 0.022 * scene.Scale;
        double facing = random.Chance(0.5) ? 1.0 : -1.0;
        Rgb dark = Tint.Desert(scene, Swatches.Desert.DuneShadow);
        int count = 3 + random.Next(3);
        for (int i = 0; i < count; i++)
        {
            // Trailing behind the lead camel, each one a little lower and farther back.
            double cu = u - facing * i * size * 2.6 / canvas.Aspect;
            double cv = baseV + i * size * 0.12;
            // cu and cv are declared inside the loop, so each lambda captures its own camel's
            // position.
            stage.PlaceFixed(PropKind.Standing,
                Footprint.Round(cu, cv, size * 1.2 / canvas.Aspect, canvas.Aspect),
                (c, _) => Creatures.Camel(c, cu, cv, size, facing, dark, kneeling: false));
            if (i == 0)
            {
                // The figure stands 1.5 sizes ahead of the lead camel, on the side it faces.
                double pu = cu + facing * size * 1.5 / canvas.Aspect;
                stage.PlaceFixed(PropKind.Standing, Footprint.Point(pu, cv), (c, _) =>
                {
                    c.DrawLine(new Vec(pu, cv), new Vec(pu, cv - size * 1.1), size * 0.25, dark);
                    c.FillCircle(new Vec(pu, cv - size * 1.2), size * 0.16, dark);
                });
            }
        }
    }

    private static void Footprints(Canvas canvas, UniverseScene scene)
    {
        IRandomSource random = scene.Random;
        double u = random.Range(0.25, 0.75);
        double v = 1.0;
        double drift = random.Range(-0.5, 0.5);
        Rgb track = scene.Shade(Tint.Desert(scene, Swatches.Desert.RedSand), -0.7);
        double stopV = scene.GroundV(u) + 0.06;
        int step = 0;
        while (v > stopV)
        {
            // t is 1 at the bottom edge and 0 at the horizon. With horizon 0.4, v = 1 gives pitch
            // 0.034 and stamp 0.0052, while v = 0.7 gives 0.019 and 0.0032.
            double t = (v - scene.HorizonV) / (1.0 - scene.HorizonV);
            double pitch = 0.004 + t * 0.03;
            // Stamps alternate left and right of the path.
            double side = step % 2 == 0 ? 1.0 : -1.0;
            double stampSize = 0.0012 + t * 0.004;
            canvas.FillCircle(new Vec(u + side * stampSize * 1.2 / canvas.Aspect, v), stampSize, track,
                0.5, 0.5);
            u += drift * pitch * 0.6 / canvas.Aspect;
            // drift follows a random walk, so the trail bends as it climbs toward stopV.
            drift += random.Range(-0.15, 0.15);
            v -= pitch;
            step++;
        }
    }
}
