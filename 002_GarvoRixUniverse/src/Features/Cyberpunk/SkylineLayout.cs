/*
 * Paints a two-row neon skyline. The smog sky is laid down to the street line first, then a
 * shorter, narrower, unlit back row. The lit front row follows, and its tower with the smallest
 * top value anchors the hologram. Flying cars and the wet street come last. TowerRow collects the
 * top returned by Neon.Tower for each tower.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Cyberpunk;

/// <summary>
/// Two rows of neon towers over a smoggy sky, a hologram beside the tallest front tower,
/// flying cars and a wet street.
/// </summary>
internal static class SkylineLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        IRandomSource r = scene.Random;
        // The street is at least 0.12 below the horizon; otherwise it sits between 0.74 and 0.8.
        double streetV = Math.Max(scene.HorizonV + 0.12, r.Range(0.74, 0.8));

        Smog.Sky(canvas, scene, streetV);
        TowerRow(canvas, scene, streetV, row: 0);
        // The hologram hangs beside the tallest tower of the front row.
        (double towerU, double topV, double half) = TowerRow(canvas, scene, streetV, row: 1)
            .MinBy(t => t.TopV);

        // The hologram is offset 1.6 half-widths toward the picture centre and 0.08 below the
        // tower top. For example, a tower at 0.3 with a half-width of 0.03 puts it at 0.348.
        Neon.Hologram(canvas, scene, towerU + half * 1.6 * (towerU < 0.5 ? 1 : -1), topV + 0.08, 0.06 * scene.Scale);
        Neon.FlyingCars(canvas, scene, 4 + r.Next(4), 0.15, streetV - 0.2);
        WetSurfaces.Street(canvas, scene, streetV);
    }

    /// <summary>Paints one row of towers across the picture and returns each tower's centre, top and half width.</summary>
    private static List<(double U, double TopV, double HalfWidth)> TowerRow(Canvas canvas, UniverseScene scene, double streetV, int row)
    {
        IRandomSource r = scene.Random;
        var towers = new List<(double, double, double)>();
        // The back row gets far 0.45, sits 0.03 higher and is unlit. Its widths are 0.8 and
        // its heights 0.7 of the front row's.
        double far = row == 0 ? 0.45 : 0.0;
        double u = r.Range(-0.03, 0.0);
        // Towers are laid edge to edge with gaps of 0.002 to 0.012, from just left of 0 to past
        // 1.02.
        while (u < 1.02)
        {
            double width = r.Range(0.04, 0.085) * (row == 0 ? 0.8 : 1.0);
            double height = r.Range(0.18, 0.50) * (row == 0 ? 0.7 : 1.0) * scene.Scale;
            double pu = u + width / 2;
            double top = Neon.Tower(canvas, scene, pu, streetV - (row == 0 ? 0.03 : 0.0), width, height, far, signs: row == 1);
            towers.Add((pu, top, width / 2));
            u += width + r.Range(0.002, 0.012);
        }

        return towers;
    }
}

/// <summary>Smog over the sky down to the street.</summary>
internal static class Smog
{
    /// <summary>Smog colour: the palette haze when the lights are off, else one of three colours picked by the seed.</summary>
    public static Rgb Glow(UniverseScene scene)
    {
        if (!scene.LightsOn)
        {
            return scene.Palette.Haze.Lerp(Swatches.Cyberpunk.DaySmog, 0.5);
        }
        // For example, seed 40 shifted right by 3 gives 5, and 5 mod 3 is 2, which picks violet.
        return ((scene.Recipe.Seed >>> 3) % 3) switch
        {
            0 => Swatches.Cyberpunk.MagentaSmog,
            1 => Swatches.Cyberpunk.AmberSmog,
            _ => Swatches.Cyberpunk.VioletSmog,
        };
    }

    /// <summary>
    /// Blends the smog over the sky down to <paramref name="bottomV"/>, shifting toward the glow
    /// colour lower down; strongest at night, weaker with the lights on, weakest by day.
    /// </summary>
    public static void Sky(Canvas canvas, UniverseScene scene, double bottomV)
    {
        var glow = Glow(scene);
        var top = scene.LightsOn ? Swatches.Cyberpunk.NightSmogTop.Lerp(glow, 0.15) : glow.Darken(0.2);
        // The blend strength is 1 at night, 0.85 with the lights on and 0.55 otherwise.
        double strength = scene.IsNight ? 1.0 : scene.LightsOn ? 0.85 : 0.55;
        // The colour moves toward the glow by (v/bottomV)^1.8, so it is about 0.29 of the way
        // there at half depth. Pixels below bottomV return null and keep their colour.
        canvas.Shade((_, v, current) =>
            v <= bottomV ? current.Lerp(top.Lerp(glow, Math.Pow(v / bottomV, 1.8)), strength) : null);
    }
}
