/*
 * Paints small light sources: a banded lantern with its glow, a row of gas lamps along a ground
 * line, and a torch. Each glow is added next to its shape. Lanterns and gas lamps brighten when
 * scene.LightsOn; the torch always glows.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class Lights
{
    public static void Lantern(Canvas canvas, UniverseScene scene, Vec at, double size)
    {
        Rgb body = scene.Palette.Accent.Lerp(Swatches.Firelight, 0.5);
        canvas.AddGlow(at, size * 4, body, scene.LightsOn ? 0.45 : 0.2);
        canvas.FillCircle(at, size, (_, pv) =>
        {
            // Thin dark stripes fall where |sin| is below 0.25, about every π/6·size down the
            // body; the rest of the body is lifted by 0.3.
            double band = Math.Abs(Math.Sin((pv - at.V) / size * 6)) < 0.25 ? -0.3 : 0.3;
            return scene.Shade(body, band);
        });
        canvas.FillRect(at.U - size * 0.3 / canvas.Aspect, at.V + size * 0.9,
            at.U + size * 0.3 / canvas.Aspect, at.V + size * 1.2, body.Darken(0.5));
    }

    public static void GasLamps(Canvas canvas, UniverseScene scene, double baseV)
    {
        // Steps of 0.21 from 0.08 place posts at 0.08, 0.29, 0.50, 0.71 and 0.92, skipping any
        // over sea. All sizes are fixed in canvas units.
        for (double u = 0.08; u < 0.95; u += 0.21)
        {
            if (scene.IsSea(u, baseV)) continue;
            canvas.DrawLine(new Vec(u, baseV), new Vec(u, baseV - 0.09), 0.003, scene.Shade(Swatches.Iron, 0.1));
            canvas.FillRect(u - 0.006, baseV - 0.105, u + 0.006, baseV - 0.088,
                scene.LightsOn ? Swatches.GasLight : scene.Shade(Swatches.Lights.UnlitLampGlass, 0.1));
            canvas.FillRect(u - 0.008, baseV - 0.108, u + 0.008, baseV - 0.104, scene.Shade(Swatches.Iron, 0.2));
            if (scene.LightsOn)
                canvas.AddGlow(new Vec(u, baseV - 0.097), 0.07, Swatches.GasLight, 0.35);
        }
    }

    public static void Torch(Canvas canvas, double u, double baseV, double height)
    {
        canvas.DrawLine(new Vec(u, baseV), new Vec(u, baseV - height), 0.003, Swatches.Lights.TorchPole);
        // The flame's centre sits one flame radius above the pole top, so the flame rests on the
        // pole.
        var flame = new Vec(u, baseV - height - height * 0.12);
        canvas.FillCircle(flame, height * 0.12, Swatches.HotLava);
        canvas.AddGlow(flame, height * 0.9, Swatches.Lava, 0.4);
    }
}
