/*
 * Paints a walled town in layers. Trees go on a background stage that is painted at once, then
 * come the hill and the road. A foreground stage then holds the house rows, the church, the town
 * wall with its towers and the front trees, and is painted last. Houses are set in four rows from
 * the back down, widest and fullest at the front, and the church takes a gap in the back row. The
 * roof colour drawn at the start is shared by the houses, the church and the wall towers.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Kingdom;

/// <summary>A walled village on its hill: many little roofs in a rough grid, a steeple among them,
/// the town wall in front.</summary>
internal static class WalledTownLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        var r = scene.Random;
        var a = canvas.Aspect;
        var center = scene.FocusU;
        var half = r.Range(0.18, 0.24) * scene.Scale;
        var baseV = scene.GroundV(center) + 0.04;
        var height = 0.09 * scene.Scale;
        var roof = Rgb.FromHsv(r.Range(0, 0.07), 0.6, 0.55);

        var trees = new Stage(canvas, scene);
        KingdomScenery.PlaceTrees(trees, center, half * 2.2, behind: true);
        trees.Paint();
        KingdomScenery.Hill(canvas, scene, center, baseV, half * 1.35, height);

        var foreground = new Stage(canvas, scene);
        // The road strip is reserved on the foreground stage before anything else is placed there.
        // It starts at the same 0.012 below baseV as the wall.
        KingdomScenery.Road(canvas, scene, center, baseV + 0.012, foreground);
        var churchU = center + r.Range(-0.3, 0.3) * half;

        for (var row = 3; row >= 0; row--)
        {
            // Row 3 sits highest, at baseV − height × 3.5/4.5, and row 0 sits lowest, at baseV −
            // height × 0.5/4.5.
            var rowV = baseV - height * (row + 0.5) / 4.5;
            // The back row is 0.4 of the full half-width and holds 2 houses; the front row is the
            // full half-width and holds 5.
            var rowHalf = half * (1 - row * 0.2);
            var houses = 5 - row;
            for (var i = 0; i < houses; i++)
            {
                var u = center - rowHalf + 2 * rowHalf * (i + 0.5) / houses + r.Range(-0.01, 0.01);
                // In the back row, a house within 0.03 of the church is left out to make room for
                // it.
                if (row == 3 && Math.Abs(u - churchU) < 0.03)
                    continue;
                var size = r.Range(0.035, 0.05) * scene.Scale;
                var houseRoof = roof.Lerp(Swatches.Kingdom.Terracotta, r.Range(0.0, 0.6));
                foreground.PlaceFixed(PropKind.Standing,
                    Cottage.FootprintOf(u, rowV, size, a),
                    (c, s) => KingdomScenery.House(c, s, u, rowV, size, houseRoof));
            }

            if (row != 3)
                continue;
            // The church is placed once, right after the back-row houses, and sits 0.004 lower
            // than them.
            var churchV = rowV + 0.004;
            var stone = p.Stone.Lighten(0.08);
            foreground.PlaceFixed(PropKind.Structure,
                new Footprint(churchU + 0.015, churchV, 0.05 * scene.Scale, 0.02),
                (c, s) =>
                {
                    Shapes.Block(c, churchU + 0.03, churchV, 0.06 * s.Scale, 0.04 * s.Scale,
                        s.Shade(stone, -0.1));
                    c.FillPolygon(Shapes.Triangle(churchU + 0.03, churchV - 0.04 * s.Scale,
                        0.066 * s.Scale, 0.025 * s.Scale), s.Shade(roof, 0.1));
                    Castles.RoundTower(c, s, churchU, churchV, 0.028 * s.Scale, 0.12 * s.Scale,
                        stone, roof.Darken(0.15), double.MaxValue);
                });
        }

        var wallV = baseV + 0.012;
        foreground.PlaceFixed(PropKind.Structure,
            new Footprint(center, wallV, half * 1.15 + 0.03 * scene.Scale / 2, 0.012),
            (c, s) =>
            {
                Castles.Wall(c, s, center, half * 2.3, wallV, 0.045 * s.Scale, p.Stone);
                Castles.RoundTower(c, s, center - half * 1.15, wallV, 0.03 * s.Scale, 0.08 * s.Scale,
                    p.Stone, roof, double.MaxValue);
                Castles.RoundTower(c, s, center + half * 1.15, wallV, 0.03 * s.Scale, 0.08 * s.Scale,
                    p.Stone, roof, double.MaxValue);
            });
        // Front trees spread over 2.6 × half, wider than the 2.2 × half used for the trees behind.
        KingdomScenery.PlaceTrees(foreground, center, half * 2.6, behind: false);
        foreground.Paint();
    }
}
