/*
 * Paints a hill citadel at the focus: cobbles, the hill mass, four brick terraces with houses and
 * a palace on the highest, lower-city houses beside the hill, a small market at its foot and the
 * city wall. Paint works out the foot line, half-width and rise once and passes them to every
 * helper. Terraces are painted from the top down, so each lower, wider band is drawn over the
 * skirt of the one above.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// A fortified mound among hills: stepped terraces cut around it, the palace
/// and the richer houses on the upper hill, the crowd below, a market and a
/// wall at the foot.
/// </summary>
internal static class HillCitadelLayout
{
    private const int Terraces = 4;

    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        IRandomSource r = scene.Random;
        var u = scene.FocusU;
        // The foot lies 0.20 below the ground line at the focus, and never lower than 0.86.
        var footV = Math.Min(0.86, scene.GroundV(u) + 0.20);
        var half = r.Range(0.25, 0.32) * scene.Scale;
        // The rise is capped so that the summit, footV − rise, is never above 0.25.
        var rise = Math.Min(0.35 * scene.Scale, footV - 0.25);

        Buildings.Cobbles(canvas, scene);
        PaintHill(canvas, scene, u, footV, half, rise);
        for (var t = Terraces - 1; t >= 0; t--)
            PaintTerrace(canvas, scene, u, footV, half, rise, t);
        PaintLowerCity(canvas, scene, u, footV, half);
        // The market band starts just below the foot and ends at 0.905, with stalls at 45% size.
        CityScenery.Market(canvas, scene, footV + 0.026, 0.905, 0.45);
        CityScenery.CityWall(canvas, scene);
    }

    private static void PaintHill(Canvas canvas, UniverseScene scene, double u,
        double footV, double half, double rise)
    {
        UniversePalette p = scene.Palette;
        var aspect = canvas.Aspect;
        List<Vec> mass =
        [
            new(u - half * 1.4, footV + 0.02),
        ];
        // The hill spans 1.4 half-widths either side of the focus and starts 0.02 below the foot,
        // under the lowest terrace.
        mass.AddRange(Shapes.ArcTop(u, footV + 0.02, half * 1.4, rise + 0.02, 30));
        canvas.FillPolygon(mass, (pu, pv) => scene.Shade(
            p.NearRidge.Lerp(p.Stone, 0.3),
            scene.Round(pu, u, half * 1.4) * 0.5
            + (scene.Noise.Fbm(pu * aspect * 30, pv * 30, 3) - 0.5) * 0.4));
    }

    private static void PaintTerrace(Canvas canvas, UniverseScene scene, double u,
        double footV, double half, double rise, int t)
    {
        UniversePalette p = scene.Palette;
        var aspect = canvas.Aspect;
        // Terrace t sits (t + 0.6)/4 of the rise above the foot. With a rise of 0.3 that gives
        // 0.045, 0.12, 0.195 and 0.27.
        var v = footV - rise * (t + 0.6) / Terraces;
        // Half-widths are 1.25, 1.0, 0.75 and 0.5 times the hill's half-width.
        var tHalf = half * (1.25 - t * 0.25);
        // Each terrace is a band of brick with a bright lip along its top
        // edge, so the stair reads as a stair and not a crease.
        var bottomV = t == 0 ? footV + 0.02 : v + 0.025;
        canvas.FillRect(u - tHalf, v, u + tHalf, bottomV, (pu, pv) => scene.Shade(
            p.Stone.Darken(0.10), Texture.Bricks(pu, pv, aspect, 0.009) * 0.7));
        canvas.FillRect(u - tHalf, v - 0.003, u + tHalf, v + 0.002, scene.Shade(p.Stone, 0.5));
        // The top terrace carries only the palace.
        if (t == Terraces - 1)
        {
            PaintPalace(canvas, scene, u, footV, v, tHalf);
            return;
        }
        // Terraces 0, 1 and 2 get 5, 7 and 9 houses, centred in equal slots and each 70% of its
        // slot wide.
        var houses = 5 + t * 2;
        for (var i = 0; i < houses; i++)
        {
            var hu = u - tHalf + 2 * tHalf * (i + 0.5) / houses;
            Buildings.Paint(canvas, scene, hu, v, tHalf * 2 / houses * 0.7,
                scene.Random.Range(0.04, 0.07) * scene.Scale, far: 0, detailed: true);
        }
    }

    private static void PaintPalace(Canvas canvas, UniverseScene scene, double u,
        double footV, double terraceV, double terraceHalf)
    {
        var top = footV;
        // The two wings are painted before the central hall so the hall overlaps them. top starts
        // at the foot and keeps the smallest roof line, the highest point, for the finial.
        foreach (var offset in new[] { -0.6, 0.6, 0.0 })
        {
            var big = Math.Abs(offset) < 0.3;
            var roofTop = Buildings.Paint(canvas, scene, u + offset * terraceHalf * 0.6, terraceV,
                terraceHalf * (big ? 0.32 : 0.20), (big ? 0.13 : 0.08) * scene.Scale, far: 0, detailed: true);
            top = Math.Min(top, roofTop);
        }
        Crystals.Finial(canvas, scene, u, top);
    }

    private static void PaintLowerCity(Canvas canvas, UniverseScene scene, double u, double footV, double half)
    {
        var cu = -0.02;
        while (cu < 1.02)
        {
            var width = scene.Random.Range(0.04, 0.07);
            var centre = cu + width / 2;
            // Houses are skipped within 1.1 half-widths of the focus, where the hill stands, and
            // wherever their footprint is not land.
            if (Math.Abs(centre - u) > half * 1.1 && scene.IsLandAt(Math.Clamp(centre, 0, 1), width / 2))
            {
                Buildings.Paint(canvas, scene, centre, footV + 0.02, width,
                    scene.Random.Range(0.06, 0.14), far: 0, detailed: true);
            }
            cu += width + scene.Random.Range(0.004, 0.015);
        }
    }
}
