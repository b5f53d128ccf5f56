/*
 * Paints a ruined castle at the focus. On a coast, the centre and width are first adjusted so the
 * wall stays on land. One stage then takes the walls as a fixed structure, a row of trees behind,
 * rubble, and trees in front, and paints them. The crows are drawn straight onto the canvas after
 * that, over everything. All the randomness comes from the scene's single random source, in call
 * order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Kingdom;

/// <summary>A castle long left to the weather: broken towers and a fallen outer wall, rubble at
/// its foot and crows overhead.</summary>
internal static class RuinedCastleLayout
{
    /// <summary>A coast shore at the focus moves the castle until its wall clears the water.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        var r = scene.Random;
        var center = scene.FocusU;
        var width = r.Range(0.28, 0.36) * scene.Scale;
        // The castle's foot is 0.01 below the ground line at the focus.
        var baseV = scene.GroundV(center) + 0.01;
        if (scene.Terrain == Terrain.Coast)
        {
            (center, width) = ClearOfTheSea(scene, center, width, baseV);
        }

        var stone = p.Stone.Lerp(p.GroundBottom, 0.25);
        var props = new Stage(canvas, scene);
        // The half-width covers the wall plus 6% of its width. This is exactly the half-width of
        // the end towers, which stand on the wall's ends.
        props.PlaceFixed(PropKind.Structure,
            new Footprint(center, baseV, width / 2 + width * 0.06, 0.03),
            (c, s) => RuinedWalls(c, s, stone, center, width, baseV));
        KingdomScenery.PlaceTrees(props, center, width, behind: true);
        PlaceRubble(props, stone, center, width, baseV);
        KingdomScenery.PlaceTrees(props, center, width, behind: false);
        props.Paint();

        PaintCrows(canvas, scene, center, baseV);
    }

    /// <summary>Nudges the castle off its column until its wall clears the shoreline with margin,
    /// then narrows the wall if the gap is still too short.</summary>
    private static (double Center, double Width) ClearOfTheSea(UniverseScene scene, double center,
        double width, double baseV)
    {
        var seaOnLeft = scene.Layout.SeaOnLeft;
        // The limit is the shoreline at the castle's base, pushed 0.04 inland.
        var limit = scene.Layout.ShoreAt(baseV) + (seaOnLeft ? 0.04 : -0.04);
        // Overlap is positive when the wall's seaward end crosses the limit.
        double Overlap(double c) => seaOnLeft
            ? limit - (c - width / 2)
            : c + width / 2 - limit;
        var over = Overlap(center);
        if (over <= 0)
            return (center, width);
        // The shift is capped so the landward end stays within 0.94 (or 0.06). For example, with
        // the sea on the left, a limit of 0.3, centre 0.35 and width 0.3, the overlap is 0.1. The
        // room is 0.94 − 0.5 = 0.44, so the centre moves to 0.45 and the overlap becomes 0.
        var shift = Math.Min(over, seaOnLeft ? 0.94 - (center + width / 2) : center - width / 2 - 0.06);
        center += seaOnLeft ? shift : -shift;
        over = Overlap(center);
        if (over > 0)
            width = Math.Max(0.16 * scene.Scale, width - 2 * over);
        return (center, width);
    }

    /// <summary>The stones toppled at the wall's foot: ten small shaded blocks on the ground.</summary>
    private static void PlaceRubble(Stage stage, Rgb stone, double center, double width, double baseV)
    {
        var r = stage.Scene.Random;
        var aspect = stage.Aspect;
        for (var i = 0; i < 10; i++)
        {
            // Rubble spreads up to 0.7 of the width either side, so it can land past the wall's
            // ends.
            var u = center + r.Range(-0.7, 0.7) * width;
            var v = baseV + r.Range(0, 0.06);
            var size = r.Range(0.006, 0.014);
            // Each block is a rectangle resting on v, with its width divided by aspect. The shade
            // goes from 0.2 at its top (pv = v − size) down to −0.3 at its bottom (pv = v).
            stage.Place(PropKind.Standing, Footprint.Round(u, v, size / aspect, aspect),
                (c, s) => c.FillRect(u - size / aspect, v - size, u + size / aspect, v,
                    (_, pv) => s.Shade(stone, 0.2 - (pv - v + size) / size * 0.5)));
        }
    }

    /// <summary>Little crows wheeling over the ruin.</summary>
    private static void PaintCrows(Canvas canvas, UniverseScene scene, double center, double baseV)
    {
        var r = scene.Random;
        var a = canvas.Aspect;
        var ink = scene.Palette.SkyTop.Darken(0.8);
        for (var i = 0; i < 5; i++)
        {
            // Crows fly about 0.3 × Scale above the castle's base, within 0.15 either side of the
            // centre.
            var p = new Vec(center + r.Range(-0.15, 0.15), baseV - 0.3 * scene.Scale + r.Range(-0.05, 0.05));
            var w = r.Range(0.006, 0.01);
            // Two strokes meet at p with their tips 0.6w higher, making a shallow V.
            canvas.DrawLine(new Vec(p.U - w * 1.5 / a, p.V - w * 0.6), p, 0.002, ink, 1);
            canvas.DrawLine(p, new Vec(p.U + w * 1.5 / a, p.V - w * 0.6), 0.002, ink, 1);
        }
    }

    /// <summary>The ruined walls: towers of brickwork standing to different heights with ragged
    /// tops and dark gaps in their faces, a broken wall between them, and ivy climbing both.</summary>
    private static void RuinedWalls(Canvas canvas, UniverseScene scene, Rgb stone, double center, double width,
        double baseV)
    {
        var r = scene.Random;
        var a = canvas.Aspect;
        var towers = 3 + r.Next(2);
        for (var i = 0; i < towers; i++)
        {
            // i / (towers − 1) runs from 0 to 1, so the first and last towers stand exactly on the
            // wall's ends.
            var u = center - width / 2 + width * i / (towers - 1);
            var half = width * 0.06;
            var height = r.Range(0.12, 0.24) * scene.Scale;
            var top = baseV - height;
            var outline = new List<Vec> { new(u - half, baseV), new(u + half, baseV) };
            // The top is added right to left so the outline closes. Each of its seven points drops
            // by up to 35% of the tower's height, which makes the top ragged.
            for (var k = 6; k >= 0; k--)
                outline.Add(new Vec(u - half + 2 * half * k / 6, top + r.Range(0, height * 0.35)));
            canvas.FillPolygon(outline, (pu, pv) =>
                scene.Shade(stone, scene.Round(pu, u, half) + Texture.Bricks(pu, pv, a, 0.011) * 0.8));
            // A dark gap is placed every 0.045, with a 60% chance each, from 40% down the tower to
            // 0.03 above its base.
            for (var b = top + height * 0.4; b < baseV - 0.03; b += 0.045)
                if (r.Chance(0.6))
                    canvas.FillRect(u - half * 0.25, b, u + half * 0.25, b + 0.022, scene.Shade(stone, -0.9));
            GroundPlants.Ivy(canvas, scene, u + r.Range(-0.6, 0.6) * half, baseV, height * r.Range(0.4, 0.8));
        }

        var outline2 = new List<Vec> { new(center - width / 2, baseV), new(center + width / 2, baseV) };
        for (var k = 18; k >= 0; k--)
        {
            var u = center - width / 2 + width * k / 18;
            // The wall's height at this point. With a 25% chance it is almost nothing (up
            // to 0.015), leaving a breach; otherwise it is 0.035–0.07.
            var wallHeight = r.Chance(0.25) ? r.Range(0, 0.015) : r.Range(0.035, 0.07);
            outline2.Add(new Vec(u, baseV - wallHeight * scene.Scale));
        }

        // The wall is shaded 0.1 darker than the towers and is not rounded.
        canvas.FillPolygon(outline2, (pu, pv) =>
            scene.Shade(stone, -0.1 + Texture.Bricks(pu, pv, a, 0.011) * 0.8));
        for (var i = 0; i < 4; i++)
            GroundPlants.Ivy(canvas, scene, center + r.Range(-0.5, 0.5) * width, baseV, r.Range(0.03, 0.06));
    }
}
