/*
 * Paints the foot of a standing stone in two stages: a weathered base polygon with a shadowed half
 * and two small highlight and shadow dots, then a row of five rounded plinth blocks. Every point
 * is built through a local mapper from stone-relative offsets, x scaled by inner and aspect and y
 * measured upward from the ground line.
 */

namespace GarvoRix.Universe.Detail;

/// <summary>The foot of a standing stone: a weathered base that spreads into the ground, with a run of stepped plinth courses beside it.</summary>
public static class StoneFoot
{
    /// <summary>Paints the weathered base outline with its shaded side and highlights, then five plinth courses, each narrower than the last, stepping in from the foot.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb stone, double centerU, double groundV, double size, double inner)
    {
        // x is scaled by inner and divided by aspect; y is subtracted from groundV, so positive y
        // rises above the ground. A negative inner would mirror the whole foot.
        Vec At(double x, double y) => new(centerU + x * inner / canvas.Aspect, groundV - y);
        double wallWidth = size * 0.058, wallDepth = size * 0.1;
        double innerHalf = size * 0.12;

        // Eight points, wallWidth wide at wallDepth, flaring out to about ±innerHalf at ground
        // level, slightly wider on the positive side.
        var baseEdge = new List<Vec> { At(wallWidth, wallDepth), At(wallWidth * 1.15, wallDepth * 0.6), At(innerHalf, wallDepth * 0.3), At(innerHalf * 1.02, 0), At(-innerHalf * 0.95, 0), At(-innerHalf * 0.9, wallDepth * 0.32), At(-wallWidth * 1.2, wallDepth * 0.62), At(-wallWidth, wallDepth) };
        canvas.FillPolygon(baseEdge, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, centerU, innerHalf / canvas.Aspect, canvas.Aspect), 1);
        // Overlays the negative-x half of the base with a darkened, partly transparent fill to
        // shade one side.
        canvas.FillPolygon([At(0, wallDepth), At(-wallWidth, wallDepth), At(-wallWidth * 1.2, wallDepth * 0.62), At(-innerHalf * 0.9, wallDepth * 0.32), At(-innerHalf * 0.95, 0), At(0, 0)], scene.Shade(stone, -0.3), 0.35);
        canvas.FillCircle(At(wallWidth * 0.95, wallDepth * 0.72), size * 0.012, scene.Shade(stone, 0.35), 0.6, 0.6);
        canvas.FillCircle(At(-wallWidth * 1.05, wallDepth * 0.62), size * 0.011, scene.Shade(stone, -0.4), 0.5, 0.6);
        var jointColour = scene.Shade(stone, -0.6);

        // The plinth: five block courses set into the ground, each one narrower than the
        // last, stepping in from the foot's outer edge. Each course is a rounded block
        // with a highlight and a dark joint line at its inner side.
        double[] coursePitch = [.26, .21, .19, .17, .15];
        // Starts at the base's outer ground edge on the positive side. Each course is placed with
        // its outer edge on foot, after which foot moves inward by the course's width.
        double foot = innerHalf * 1.02;
        foreach (double pitch in coursePitch)
        {
            // Course width is 2·innerHalf·pitch. The pitches sum to 0.98, so the five courses span
            // 1.96·innerHalf and step from +1.02 to −0.94 innerHalf, nearly the full base.
            double courseWidth = innerHalf * 2 * pitch, courseHalf = courseWidth * .5, drop = courseHalf * .7;
            var toe = new Vec(centerU + (foot - courseHalf) * inner / canvas.Aspect, groundV - drop);
            canvas.FillCircle(toe, courseHalf, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, toe.U, courseHalf / canvas.Aspect, canvas.Aspect), 1);
            // The circle, with its centre raised by drop, plus this rectangle down to the ground
            // form one block with a rounded top.
            canvas.FillRect(toe.U - courseHalf / canvas.Aspect, toe.V, toe.U + courseHalf / canvas.Aspect, groundV, (pu, pv) => Classical.Weathered(scene, pu, pv, stone, toe.U, courseHalf / canvas.Aspect, canvas.Aspect), 1);
            canvas.FillCircle(new Vec(toe.U, toe.V + drop * .25), courseHalf * .4, scene.Shade(stone, .4), .45, .5);
            // The dark joint line sits at the course's inner edge, foot − courseWidth, and rises to
            // 0.28 of wallDepth.
            canvas.DrawLine(At(foot - courseWidth, wallDepth * .28), At(foot - courseWidth, 0), size * .004, jointColour, .6);
            foot -= courseWidth;
        }
    }
}
