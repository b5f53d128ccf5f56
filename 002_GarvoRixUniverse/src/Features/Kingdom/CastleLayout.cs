/*
 * Paints a hill, then stages the castle, a road, trees and a village, and finally draws bird
 * strokes straight onto the canvas above everything. The keep, towers, wall and two side returns
 * are one fixed prop whose callback draws them back to front. That callback also draws random
 * heights, so those draws happen when the stage paints, after the village's. The road helper
 * returns a function from depth to the road's centre and half-width. Village uses it to set houses
 * beside the road, and Street uses it to run each path to the road's edge.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Kingdom;

// A castle on a low hill: a keep behind a wall, round towers beside it and at the ends of the
// wall's returns, a road to the gate with trees, houses along the road, and a few distant birds.
internal static class CastleLayout
{
    /// <summary>
    /// The gap between the road's edge and a house's centre, in frame units. Street reuses it as a
    /// fraction of house size for the path's half-height.
    /// </summary>
    private const double RoadClearance = 0.05;

    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var rng = scene.Random;
        double center = scene.FocusU, width = rng.Range(.28, .38) * scene.Scale, baseV = scene.GroundV(center) + .01;
        // Tower roofs are red or blue, a little lighter with lighter stone.
        double wallHeight = rng.Range(.07, .095) * scene.Scale;
        Rgb stone = palette.Stone,
            roof = Rgb.FromHsv(rng.Chance(.5) ? 0 : .62, .55, palette.Stone.R * .2 + .5);

        var stage = new Stage(canvas, scene);
        KingdomScenery.Hill(canvas, scene, center, baseV + .012, width * .75, height: .016);

        // The keep, its towers, the wall and its returns with their end towers, as one fixed
        // structure whose footprint covers the wall and both returns.
        double wallHalf = width * .42, returnLen = width * .16, returnDrop = .014 * scene.Scale;
        // The footprint's half-width covers the wall, one return and a margin: width .3 gives .126
        // + .048 + .018 = .192.
        stage.PlaceFixed(PropKind.Structure,
            new Footprint(center, baseV + returnDrop, wallHalf + returnLen + width * .06, .04),
            (canvas, scene) =>
            {
                // The heights below are drawn from the generator when the stage paints this
                // structure, after the road, tree and village draws.
                double top = baseV - wallHeight - .016;
                Castles.Keep(canvas, scene, center, baseV - .02 * scene.Scale, width * .2,
                    wallHeight * scene.Random.Range(2.7, 3.3), stone, top);
                foreach (var side in new[] { -1.0, 1.0 })
                    Castles.RoundTower(canvas, scene, center + side * width * .24, baseV - .01 * scene.Scale, width * .1,
                        wallHeight * scene.Random.Range(1.8, 2.4), stone, roof, windowsAbove: top);
                // The wall is drawn after the keep and side towers so that it covers their bases.
                Castles.Wall(canvas, scene, center, wallHalf * 2, baseV, wallHeight, stone);
                foreach (var sign in new[] { -1.0, 1.0 })
                {
                    double ex = center + sign * wallHalf, near = ex + sign * returnLen; // the wall's outer face and the return's far end
                    // Each return runs out from the wall's end by returnLen and down by
                    // returnDrop, toward the viewer. Its top drops a little more than the wall
                    // height at the far end.
                    double innerTopV = baseV - wallHeight, outerTopV = baseV + returnDrop - wallHeight * 1.05; // the return's top at either end
                    // The lit side is shaded +.12, the other side -.35.
                    Rgb returnStone = scene.Shade(stone, sign * scene.LightSide > 0 ? .12 : -.35);
                    // The return wall, lit or shaded by which side faces the light.
                    canvas.FillPolygon(
                        [new Vec(ex, baseV), new Vec(near, baseV + returnDrop), new Vec(near, outerTopV), new Vec(ex, innerTopV)],
                        (pu, pv) => scene.Shade(returnStone, Texture.Bricks(pu, pv, canvas.Aspect, .011) * .8));
                    // Three lighter bands along the top of the return.
                    for (int band = 0; band < 3; band++)
                    {
                        // The bands start at 1/14, 5/14 and 9/14 of the return and each spans 1/7:
                        // .071–.214, .357–.5 and .643–.786. Each band is .010 tall.
                        double a = (band + .25) / (3 + .5), b = a + 1d / 7;
                        double x0 = ex + (near - ex) * a, x1 = ex + (near - ex) * b;
                        double y0 = innerTopV + (outerTopV - innerTopV) * a, y1 = innerTopV + (outerTopV - innerTopV) * b;
                        canvas.FillPolygon([new Vec(x0, y0), new Vec(x1, y1), new Vec(x1, y1 - .010), new Vec(x0, y0 - .010)],
                            scene.Shade(returnStone, .35));
                    }
                    // The end tower is drawn last so that it covers the return's far end.
                    Castles.RoundTower(canvas, scene, near, baseV + returnDrop, width * .11,
                        wallHeight * scene.Random.Range(2, 2.6), stone, roof, double.MaxValue);
                }
            },
            new ShadowCast(.16, Deepest: .04));

        // The road to the gate, trees on either side, and the village along the road.
        var road = KingdomScenery.Road(canvas, scene, center, baseV, stage);
        KingdomScenery.PlaceTrees(stage, center, width, behind: true);
        KingdomScenery.PlaceTrees(stage, center, width, behind: false);
        Village(stage, baseV, roof, road);
        // Paints every placed prop, the castle structure included, before the birds are drawn.
        stage.Paint();

        // A few distant birds above the castle.
        var ink = palette.SkyTop.Darken(.7);
        for (int i = 0; i < 3; i++)
        {
            double u = center + rng.Range(-.22, .22), v = scene.GroundV(u) - rng.Range(.3, .4);
            double s = rng.Range(.005, .009);
            // Each bird is two strokes meeting at (u,v). The wing tips sit s*1.5 to either side in
            // aspect-corrected u and s/2 higher.
            canvas.DrawLine(new Vec(u - s * 1.5 / canvas.Aspect, v - s * .5), new Vec(u, v), .0015, ink);
            canvas.DrawLine(new Vec(u, v), new Vec(u + s * 1.5 / canvas.Aspect, v - s * .5), .0015, ink);
        }
    }

    // Houses in rows alternating to either side of the road below the gate, each roof a mix of
    // the tower roof and red, each house tried a few times until it finds room.
    private static void Village(Stage stage, double baseV, Rgb roof, Func<double, (double, double)> road)
    {
        var scene = stage.Scene;
        var rng = scene.Random;
        // There are 5 or 6 rows: even rows go left of the road, odd rows go right.
        for (int row = 0, count = 5 + rng.Next(2); row < count; row++)
        {
            double side = row % 2 == 0 ? -1 : 1;
            for (int attempt = 0; attempt < 8; attempt++)
            {
                // Every random value is drawn before the land test, so a rejected attempt still
                // advances the generator.
                double v = baseV + rng.Range(.08, .15);
                var (roadU, roadHalf) = road(v); // the road's centre and half-width at this depth
                // The house centre sits beyond the road's edge by RoadClearance plus up to .08.
                // Its size is scaled by the floor relative to the depth baseV+.09.
                double u = roadU + side * (roadHalf + RoadClearance + rng.Range(0, .08)), size = rng.Range(.032, .046) * scene.Scale * stage.Floor.ScaleRelativeTo(v, baseV + .09);
                var houseRoof = roof.Lerp(Swatches.Kingdom.RedRoof, rng.Range(.3, .8));
                if (!scene.IsLandAt(u, 0.02)) continue;
                var footprint = new Footprint(u, v, size * 1.2 / stage.Aspect, size * 1.1);
                void PaintHouse(Canvas canvas, UniverseScene scene)
                {
                    Street(canvas, scene, u, v, size, road, side); // the yard, path and fence
                    KingdomScenery.House(canvas, scene, u, v, size, houseRoof);
                }
                // Place returning true ends the attempts; if all eight fail, the row gets no
                // house.
                if (stage.Place(PropKind.Standing, footprint, PaintHouse, KingdomScenery.TreeShadow))
                    break;
            }
        }
    }

    // A dirt yard round the house, a path across to the road's edge, and a fence in front.
    private static void Street(Canvas canvas, UniverseScene scene, double u, double v, double size,
        Func<double, (double, double)> road, double side)
    {
        double aspect = canvas.Aspect;
        var dirt = scene.Palette.GroundTop.Lerp(Swatches.Kingdom.RoadDirt, .55).Lerp(scene.Palette.Stone, .15);
        double yardHalf = size * 1.6 / aspect;
        canvas.FillRect(u - yardHalf, v - size * .16, u + yardHalf, v + size * .4,
            (pu, pv) =>
            {
                // nx and ny normalise to an ellipse centred .12 size below v, with semi-axes
                // yardHalf and .26 size. Pixels outside it return null instead of a colour.
                double nx = (pu - u) / yardHalf, ny = (pv - v - size * .12) / (size * .26);
                return nx * nx + ny * ny < 1 ? scene.Shade(dirt, -.12) : null;
            }, .45);
        var (roadU, roadHalf) = road(v);
        // Min and Max let the path run from the road's edge to the house on whichever side the
        // house stands. Its half-height is RoadClearance times size.
        double roadFace = roadU + side * roadHalf; // the road's edge at this depth
        canvas.FillRect(Math.Min(roadFace, u), v - size * RoadClearance, Math.Max(roadFace, u), v + size * RoadClearance,
            scene.Shade(dirt, -.2), .4);
        var rail = scene.Shade(Swatches.Wood, -.25);
        double half = size * 1.1 / aspect, railV = v + size * .42;
        for (int post = 0; post <= 4; post++)
        {
            // Five posts are spaced evenly across the fence's width, each .011 tall, with two
            // rails across them.
            double postU = u - half + 2 * half * post / 4;
            canvas.FillRect(postU - .0008, railV - .011, postU + .0008, railV, rail, 1);
        }
        canvas.FillRect(u - half, railV - .008, u + half, railV - .0065, rail, 1);
        canvas.FillRect(u - half, railV - .0045, u + half, railV - .003, rail, 1);
    }
}
