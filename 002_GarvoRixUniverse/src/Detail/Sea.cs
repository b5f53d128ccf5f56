/*
 * Draws undersea details straight onto the canvas, each method standing alone and taking every
 * random choice from scene.Random in a fixed order, so adding, removing or reordering a draw
 * shifts every later value. U offsets are divided by canvas.Aspect so shapes keep their
 * proportions, and V grows downward, so subtracting from a base V moves up. Shading is passed as
 * tone offsets to scene.Shade, and several tones flip with scene.LightSide so shapes turned toward
 * the light read differently from those turned away.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class Sea
{
    /// <summary>A kelp frond: a sway from the bed, the blade's edge fringed with leaves set along its length.</summary>
    public static void Kelp(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb color)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        double phase = random.Range(0, double.Pi * 2);
        double bends = random.Range(1.0, 2.2);
        // Sway is the widest sideways swing. Point multiplies it by along, so the holdfast at
        // along 0 stays at u and the swing grows toward the top, running through bends half-waves.
        double sway = random.Range(0.08, 0.18) * height / aspect;
        Vec Point(double along) => new(
            u + Math.Sin(along * double.Pi * bends + phase) * sway * along,
            baseV - along * height);

        // Moves the frond up to 35% toward a random hue between 0.12 and 0.22 whose value is at
        // least 0.3, so fronds given one base colour still differ.
        color = color.Lerp(Rgb.FromHsv(random.Range(0.12, 0.22), 0.55, Math.Max(color.G, 0.3)),
            random.Range(0, 0.35));
        Rgb dark = scene.Shade(color, -0.25);
        const int steps = 28;
        for (int step = 0; step < steps; step++)
        {
            // The stem is 28 straight segments along Point, wider for taller fronds: height 0.5
            // gives width 0.0016 + 0.0015 = 0.0031.
            canvas.DrawLine(Point((double)step / steps), Point((double)(step + 1) / steps),
                0.0016 + height * 0.003, dark, 1);
        }
        // The first leaf sits 5 to 12 percent up and each step adds 5 to 11 percent, so the loop
        // always ends. Sides alternate, starting on the +1 side.
        double along0 = random.Range(0.05, 0.12);
        int side = 0;
        while (along0 < 0.97)
        {
            double along = along0;
            along0 += random.Range(0.05, 0.11);
            Vec stem = Point(along);
            double direction = side++ % 2 == 0 ? 1 : -1;
            // Leaves shrink upward: the factor is 1.1 at the base and 0.6 at the top, so at along
            // 0.5 it is 0.85.
            double length = height * random.Range(0.14, 0.26) * (1.1 - along * 0.5);
            double angle = direction * random.Range(0.25, 0.6);
            // The tip leans from vertical by angle toward direction. The two mid points bulge the
            // blade out, one by 15% of its length and the other by 60% of that, so the leaf is
            // lopsided.
            Vec tip = new(stem.U + Math.Sin(angle) * length / aspect, stem.V - Math.Cos(angle) * length);
            Vec mid = new((stem.U + tip.U) / 2, (stem.V + tip.V) / 2);
            double bulge = length * 0.15;
            Vec[] leaf = [stem,
                new Vec(mid.U + Math.Cos(angle) * bulge / aspect, mid.V + Math.Sin(angle) * bulge),
                tip,
                new Vec(mid.U - Math.Cos(angle) * bulge * 0.6 / aspect, mid.V - Math.Sin(angle) * bulge * 0.6)];
            double tone = direction == scene.LightSide ? 0.25 : -0.15;
            canvas.FillPolygon(leaf, scene.Shade(color, tone + random.Range(-0.1, 0.1)));
        }
    }

    /// <summary>A small coral bush: a trunk forking in two again and again, its tips pale.</summary>
    public static void Coral(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        void Branch(Vec from, double angle, double length, double width, int depth)
        {
            Vec to = new(from.U + Math.Cos(angle) * length / aspect, from.V + Math.Sin(angle) * length);
            // Facing is the segment's horizontal lean signed against LightSide, moving its tone by
            // up to 0.3. Calls nearer the trunk, with higher depth, lose a further 0.05 per level.
            double facing = Math.Cos(angle) * -scene.LightSide;
            canvas.DrawLine(from, to, width, scene.Shade(color, facing * 0.3 - depth * 0.05), 1);
            if (depth == 0)
            {
                canvas.FillCircle(to, width * 0.75, scene.Shade(color, 0.35), 1);
                return;
            }
            for (int turn = 0; turn < 2; turn++)
            {
                double deflection = (turn == 0 ? -1 : 1) * random.Range(0.3, 0.6);
                Branch(to, angle + deflection, length * random.Range(0.65, 0.8), width * 0.75, depth - 1);
            }
        }
        // Depth 3 gives 15 segments and 8 pale tips. An angle of minus half pi points straight up
        // because V grows downward.
        Branch(new Vec(u, baseV), double.Pi / -2 + random.Range(-0.15, 0.15), size * 0.38, size * 0.07, 3);
    }

    /// <summary>A starfish: five rays, lit at the centre and darkening toward the tips, with a fine grain.</summary>
    public static void Starfish(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color)
    {
        double aspect = canvas.Aspect;
        // With five-fold symmetry, a roll beyond one ray's spacing only repeats a pose.
        double roll = scene.Random.Range(0, double.Pi * 2 / 5);
        double centerV = baseV - size * 0.35;
        var points = new List<Vec>();
        for (int point = 0; point < 10; point++)
        {
            double angle = roll + point * double.Pi / 5;
            double reach = point % 2 == 0 ? size : size * 0.38;
            points.Add(new Vec(u + Math.Cos(angle) * reach / aspect, centerV + Math.Sin(angle) * reach * 0.35));
        }
        canvas.FillPolygon(points, (pu, pv) =>
        {
            // d undoes both the aspect and the 0.35 squash of the outline, so it is 0 at the
            // centre and 1 at a ray tip. The tone therefore runs from +0.3 down to -0.3 before the
            // grain is added.
            double d = Math.Sqrt(Math.Pow((pu - u) * aspect, 2) + Math.Pow((pv - centerV) / 0.35, 2)) / size;
            double texture = (scene.Noise.Fbm(pu * aspect * 400, pv * 400, 1) - 0.5) * 0.35;
            return scene.Shade(color, 0.3 - d * 0.6 + texture);
        });
    }

    /// <summary>A shoal of small fish: each body an almond with a forked tail, all facing one way.</summary>
    public static void FishSchool(Canvas canvas, UniverseScene scene, Vec center, int count, double spread,
        double size, double facing, Rgb color)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        for (int fish = 0; fish < count; fish++)
        {
            double angle = random.Range(0, double.Pi * 2);
            // The square root of a uniform draw spreads the fish evenly over the disc's area
            // instead of bunching them at the centre. The 0.45 on V flattens the disc to an
            // ellipse.
            double reach = Math.Sqrt(random.NextDouble());
            Vec body = new(center.U + Math.Cos(angle) * spread * reach / aspect,
                center.V + Math.Sin(angle) * spread * 0.45 * reach);
            double length = size * random.Range(0.8, 1.2);
            double halfU = length / 2 / aspect;
            double halfDepth = length * 0.28;
            // Facing multiplies every U offset, so its sign mirrors the fish. The outline runs
            // nose, back, tail notch, the two tail tips, notch, belly.
            Vec[] almond = [
                new Vec(body.U + facing * halfU, body.V),
                new Vec(body.U, body.V - halfDepth),
                new Vec(body.U - facing * halfU * 0.7, body.V - halfDepth * 0.25),
                new Vec(body.U - facing * halfU * 1.25, body.V - halfDepth * 0.8),
                new Vec(body.U - facing * halfU * 1.25, body.V + halfDepth * 0.8),
                new Vec(body.U - facing * halfU * 0.7, body.V + halfDepth * 0.25),
                new Vec(body.U, body.V + halfDepth)];
            canvas.FillPolygon(almond, (_, pv) => scene.Shade(color, pv < body.V ? 0.15 : -0.1));
            canvas.FillCircle(new Vec(body.U + facing * halfU * 0.55, body.V - halfDepth * 0.2),
                halfDepth * 0.22, scene.Shade(color, -0.8));
        }
    }

    /// <summary>Bubbles rising from a point on the bed: small spheres, each with a glint, that swell as they rise.</summary>
    public static void Bubbles(Canvas canvas, UniverseScene scene, double u, double fromV, int count)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        Rgb gleam = scene.Palette.SkyHorizon.Lighten(0.6);
        double v = fromV;
        for (int i = 0; i < count; i++)
        {
            // Each bubble is bigger and higher than the last. With i 0 the radius is 0.002 to
            // 0.0035, and with i 10 it is 0.008 to 0.0095. V climbs 0.02 to 0.05 per bubble.
            double r = 0.002 + i * 0.0006 + random.Range(0, 0.0015);
            v -= random.Range(0.02, 0.05);
            var center = new Vec(u + Math.Sin(i * 1.7 + random.Range(0, 1.0)) * 0.006 / aspect, v);
            canvas.FillCircle(center, r, gleam, 0.25);
            canvas.FillCircle(new Vec(center.U - r * 0.35 / aspect, center.V - r * 0.35), r * 0.35, Rgb.White, 0.7);
        }
    }

    /// <summary>Plankton drifting in the water, a few flecks sharp enough to catch a spot of light.</summary>
    public static void Plankton(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        Rgb speck = scene.Palette.SkyHorizon.Lighten(0.55);
        Rgb bright = Swatches.Sea.Plankton;
        for (int i = 0; i < 70; i++)
        {
            var center = new Vec(random.Range(0, 1.0), random.Range(0.05, 0.98));
            canvas.FillCircle(center, random.Range(0.0008, 0.0022), speck, random.Range(0.25, 0.6));
            // Chance is drawn only when lights are on, so lit and unlit scenes use scene.Random
            // differently from here on.
            if (scene.LightsOn && random.Chance(0.15))
                canvas.AddGlow(center, 0.01, bright, 0.3);
        }
    }

    /// <summary>Shafts of light slanting down through the water.</summary>
    public static void LightRays(Canvas canvas, UniverseScene scene)
    {
        var random = scene.Random;
        Rgb shaft = scene.Palette.Celestial.Lerp(Rgb.White, 0.5);
        double slant = -scene.LightSide * 0.25;
        double strength = scene.IsNight ? 0.025 : 0.07;
        int count = 5 + random.Next(4);
        for (int i = 0; i < count; i++)
        {
            // Tops may start just off either side. Each shaft widens to 2.2 times its top width
            // and ends at V bottomV, shifted by drift (slant times bottomV) away from LightSide. At
            // night it is drawn at about a third of the day strength.
            double topU = random.Range(-0.1, 1.1);
            double halfWidth = random.Range(0.02, 0.06);
            double bottomV = random.Range(0.75, 1.0);
            double drift = slant * bottomV;
            canvas.FillPolygon([
                new Vec(topU - halfWidth, 0), new Vec(topU + halfWidth, 0),
                new Vec(topU + halfWidth * 2.2 + drift, bottomV),
                new Vec(topU - halfWidth * 2.2 + drift, bottomV)],
                shaft, strength * random.Range(0.6, 1.2));
        }
    }
}
