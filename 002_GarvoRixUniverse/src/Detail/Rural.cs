/*
 * Paints small rural props onto a Canvas as filled polygons, rectangles, lines and circles, in U/V
 * space where V grows downward from the given base. Horizontal sizes are divided by canvas.Aspect
 * so shapes keep their proportions. Colours come from Swatches entries passed through scene.Shade,
 * and scene.LightsOn switches on lit openings. Several props draw from scene.Random, which moves
 * the scene's shared random sequence along. FenceStretch links to the previous post passed in, so
 * a fence is built by calling it once per post in order, with null for the first post.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

public static class Rural
{
    /// <summary>
    /// A tent: a striped canvas outline with an entrance that glows when the lights are on.
    /// </summary>
    public static void Tent(Canvas canvas, UniverseScene scene, double u, double baseV, double size)
    {
        var aspect = canvas.Aspect;
        var cloth = Tint.Desert(scene, Swatches.Rural.TentCloth);
        // w is the tent's half-width in U: 1.6 times size, divided by aspect.
        var w = size * 1.6 / aspect;

        // Seven points: two peaks at 0.75 and 0.78 of size with a dip to 0.6 in the middle, and
        // both ends on baseV.
        var outline = new[]
        {
            new Vec(u - w, baseV), new Vec(u - w * 0.75, baseV - size * 0.55),
            new Vec(u - w * 0.35, baseV - size * 0.75), new Vec(u, baseV - size * 0.6),
            new Vec(u + w * 0.35, baseV - size * 0.78), new Vec(u + w * 0.75, baseV - size * 0.55),
            new Vec(u + w, baseV)
        };

        // Stripes come from a sine of aspect-scaled U at frequency 900; wherever it exceeds 0.6,
        // about 30% of each period, the cloth darkens by 0.15.
        canvas.FillPolygon(outline, (pu, _) =>
            scene.Shade(cloth, scene.Round(pu, u, w) * 0.4 + (Math.Sin(pu * aspect * 900) > 0.6 ? -0.15 : 0)));

        // the entrance gap, warm and lit when the lights are on
        var flap = new[]
        {
            new Vec(u - w * 0.3, baseV), new Vec(u - w * 0.25, baseV - size * 0.45),
            new Vec(u + w * 0.25, baseV - size * 0.45), new Vec(u + w * 0.3, baseV)
        };

        // The entrance is painted after the cloth so it covers it; with the lights off, it is the
        // cloth shaded 0.8 darker.
        canvas.FillPolygon(flap, scene.LightsOn ? Swatches.Rural.TentGlow : scene.Shade(cloth, -0.8));
    }

    /// <summary>
    /// A fence stretch from the previous post (if any) up to the one at hand: the new post and two rails.
    /// </summary>
    public static void FenceStretch(
        Canvas canvas, UniverseScene scene, Vec? from, double fromHeight, Vec to, double toHeight, Rgb wood)
    {
        // Each call makes one random draw, before the early return, so the first post also uses a
        // draw.
        var random = scene.Random;

        // the newly raised post first, so the stretch joins it cleanly
        canvas.DrawLine(to, new Vec(to.U, to.V - toHeight), toHeight * 0.11, scene.Shade(wood, random.Range(-0.25, 0.05)));

        // With no previous post, only the post is drawn.
        if (from is not { } a)
        {
            return;
        }

        // Rails sit at 45% and 85% of each post's own height, so they slope between posts of
        // different heights. Rails are 7% as wide as the shorter post is tall, against 11% for
        // posts.
        foreach (var height in new[] { 0.45, 0.85 })
        {
            canvas.DrawLine(
                new Vec(a.U, a.V - fromHeight * height),
                new Vec(to.U, to.V - toHeight * height),
                Math.Min(fromHeight, toHeight) * 0.07, scene.Shade(wood, 0.1));
        }
    }

    /// <summary>
    /// A windmill with four sails on a braced hub.
    /// </summary>
    public static void Windmill(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        var aspect = canvas.Aspect;
        var bottomHalf = height * 0.18 / aspect;
        var topHalf = height * 0.11 / aspect;
        var top = baseV - height;
        var plaster = Swatches.Rural.WindmillPlaster.Lerp(scene.Palette.Stone, 0.2);

        // The tower is a trapezoid. The callback narrows the width passed to scene.Round linearly
        // with height; halfway up, for example, it passes (bottomHalf + topHalf) / 2.
        canvas.FillPolygon(new[]
        {
            new Vec(u - bottomHalf, baseV), new Vec(u + bottomHalf, baseV),
            new Vec(u + topHalf, top), new Vec(u - topHalf, top)
        }, (pu, pv) => scene.Shade(
            plaster, scene.Round(pu, u, bottomHalf - (baseV - pv) / height * (bottomHalf - topHalf))));

        // The cap arc starts 0.004 below top so it overlaps the tower, and is 1.3 times the top's
        // half-width.
        canvas.FillPolygon(
            [.. Shapes.ArcTop(u, top + 0.004, topHalf * 1.3, height * 0.12, 12)],
            scene.Shade(Swatches.Rural.WindmillCap, 0.1));

        // The door rises from the base to 22% of the height.
        canvas.FillRect(u - topHalf * 0.35, baseV - height * 0.22, u + topHalf * 0.35, baseV,
            scene.Shade(Swatches.DarkWood, -0.3));

        // The window spans 25% to 35% of the height below the top.
        canvas.FillRect(u - topHalf * 0.3, top + height * 0.25, u + topHalf * 0.3, top + height * 0.35,
            scene.LightsOn ? Swatches.WindowLight : scene.Shade(plaster, -0.7));

        // the sails: four boards at right angles around the hub, each with crossing bars,
        // turned to a rolled angle
        var hub = new Vec(u, top + height * 0.06);
        // The four sails repeat every quarter turn, so a phase in 0..π/2 covers every orientation.
        var phase = scene.Random.Range(0, Math.PI / 2);
        var bar = scene.Shade(Swatches.Rural.WindmillWood, 0.1);

        // At rotates the local point (t along the sail, side across it) by angle a, scales it by
        // length, and divides U by aspect.
        Vec At(double t, double side, double length, double a) => new(
            hub.U + (Math.Cos(a) * t - Math.Sin(a) * side) * length / aspect,
            hub.V + (Math.Sin(a) * t + Math.Cos(a) * side) * length);

        for (var blade = 0; blade < 4; blade++)
        {
            var a = phase + blade * Math.PI / 2;
            var length = height * 0.62;

            // the sail boards: rotated rectangles from just off the hub out to the tip
            canvas.FillPolygon(
                [At(0.2, 0, length, a), At(1, 0, length, a), At(1, 0.16, length, a), At(0.2, 0.16, length, a)],
                scene.Shade(Swatches.Rural.WindmillSail, 0.1), 0.85);

            // Crossbars are placed every 0.14 along the board, starting at 0.3.
            for (var t = 0.3; t <= 1.0; t += 0.14)
            {
                canvas.DrawLine(At(t, 0, length, a), At(t, 0.16, length, a), 0.0012, bar);
            }

            canvas.DrawLine(hub, At(1, 0, length, a), 0.0025, bar);
        }

        canvas.FillCircle(hub, 0.005, bar);
    }

    /// <summary>
    /// A haystack: a dome of straw with a grain of noise in its shading.
    /// </summary>
    public static void Haystack(Canvas canvas, UniverseScene scene, double u, double baseV, double size)
    {
        // The outline starts at the left base corner and follows the arc: 1.2 size/aspect to each
        // side and 1.3 size tall. Noise frequency is 120 across against 60 down, so the straw
        // grain is finer horizontally.
        var hay = Swatches.Hay;

        canvas.FillPolygon(
            [new Vec(u - size / canvas.Aspect * 1.2, baseV), .. Shapes.ArcTop(
                u, baseV, size / canvas.Aspect * 1.2, size * 1.3, 12)],
            (pu, pv) => scene.Shade(
                hay, scene.Round(pu, u, size / canvas.Aspect * 1.2) * 0.6
                     + (scene.Noise.Fbm(pu * canvas.Aspect * 120, pv * 60, 2) - 0.5) * 0.4));
    }

    /// <summary>
    /// A water wheel: spokes, paddles, a rim and a hub.
    /// </summary>
    public static void WaterWheel(Canvas canvas, UniverseScene scene, double u, double v, double radius, bool ice)
    {
        var aspect = canvas.Aspect;
        // wood is shaded once here; spokes, paddles and the hub darken or shade it again.
        var wood = scene.Shade(Swatches.Rural.WaterWheelWood, 0);
        var centre = new Vec(u, v);

        // a rolled angle per wheel
        var angle = scene.Random.Range(0, Math.PI);

        // twelve radial spokes to the paddles
        for (var spoke = 0; spoke < 12; spoke++)
        {
            // Twelve spokes are spaced 30° apart, and each paddle extends from the radius out to
            // 1.15 times it.
            var a = angle + spoke * Math.PI / 6;
            var tip = new Vec(
                u + Math.Cos(a) * radius / aspect,
                v + Math.Sin(a) * radius);

            canvas.DrawLine(centre, tip, 0.0018, wood.Darken(0.2));

            var paddleTip = new Vec(
                u + Math.Cos(a) * radius * 1.15 / aspect,
                v + Math.Sin(a) * radius * 1.15);

            canvas.DrawLine(tip, paddleTip, 0.004, scene.Shade(wood, 0.2));
        }

        // the rim
        for (var i = 0; i < 24; i++)
        {
            // Twenty-four straight chords approximate the rim circle.
            var a = i * Math.Tau / 24;
            var b = (i + 1) * Math.Tau / 24;

            canvas.DrawLine(
                new Vec(u + Math.Cos(a) * radius / aspect, v + Math.Sin(a) * radius),
                new Vec(u + Math.Cos(b) * radius / aspect, v + Math.Sin(b) * radius),
                0.0025, wood);
        }

        // The hub's radius is 12% of the wheel's radius.
        canvas.FillCircle(centre, radius * 0.12, wood.Darken(0.3));

        // a pale band across the lower wheel, unless it is iced
        if (!ice)
        {
            // The band runs from 0.55 to 0.75 of the radius below the centre and reaches 1.3 radii
            // to each side.
            canvas.FillRect(u - radius * 1.3 / aspect, v + radius * 0.55, u + radius * 1.3 / aspect, v + radius * 0.75,
                Swatches.ColdWhite, 0.35);
        }
    }
}
