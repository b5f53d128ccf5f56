/*
 * Paints the city district back to front: cobbles, three building ranks, then props that depend on
 * the front rank. Only the front rank's centre, top and half-width are collected, and the finial
 * and sky-bridges read that list. The market, wall and lanterns go on top.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Features.City;

/// <summary>
/// The city district: three ranks of buildings, a finial on the tallest front building,
/// sky-bridges between neighbours, the market, the wall and street lanterns.
/// </summary>
internal static class SkylineLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;

        var front = new List<(double Center, double Top, double Half)>();
        // Cobbled ground first, then the ranks from back to front; back ranks are smaller
        // and paler.
        Detail.Buildings.Cobbles(canvas, scene);
        for (var row = 0; row < 3; row++)
            PaintRow(canvas, scene, row, front);

        // MinBy throws on an empty list, so this needs at least one front building on land.
        var tallest = front.MinBy(building => building.Top);
        Detail.Crystals.Finial(canvas, scene, tallest.Center, tallest.Top);

        // Sky-bridges between neighbouring front-rank towers.
        for (var i = 0; i + 1 < front.Count; i++)
            if (r.Chance(0.3))
                Detail.Buildings.Skybridge(canvas, scene, front[i], front[i + 1]);

        // The market and the perimeter wall.
        CityScenery.Market(canvas, scene);
        CityScenery.CityWall(canvas, scene);

        // Street lanterns: more at night.
        var count = scene.LightsOn ? 8 : 3;
        for (var i = 0; i < count; i++)
        {
            // Lanterns fall between v 0.12 and 0.12 above the horizon.
            var p = new Vec(r.Range(0.05, 0.95), r.Range(0.12, scene.HorizonV - 0.12));
            Detail.Lights.Lantern(canvas, scene, p, r.Range(0.008, 0.013));
        }
    }

    private static void PaintRow(Canvas canvas, UniverseScene scene, int row, List<(double Center, double Top, double Half)> front)
    {
        var r = scene.Random;
        // Back ranks are paler and smaller: shades 0.6, 0.3, 0 and scales 0.7, 0.85, 1.0.
        var shade = row switch { 0 => 0.6, 1 => 0.3, _ => 0.0 };
        var scale = 0.7 + row * 0.15;
        for (var left = r.Range(-0.04, 0.0); left < 1.02;)
        {
            var width = r.Range(0.04, 0.08) * scale;
            var height = r.Range(0.12, 0.3) * scale * scene.Scale;
            var c = left + width / 2;
            // Buildings off land are skipped, but the cursor still advances.
            if (scene.IsLandAt(Math.Clamp(c, 0, 1), width / 2))
            {
                // Each rank stands 0.035 lower, so the front rank sits 0.07 below the ground.
                var baseV = scene.GroundV(Math.Clamp(c, 0, 1)) + row * 0.035; // recession
                var top = Detail.Buildings.Paint(canvas, scene, c, baseV, width, height, shade, detailed: row == 2);
                if (row == 2)
                    front.Add((c, top, width / 2));
            }
            left += width + r.Range(0.004, 0.02);
        }
    }
}
