/*
 * Paints rock props onto a Canvas. Each method builds an outline polygon and passes FillPolygon a
 * per-pixel callback that turns the pixel's position into a shade value for scene.Shade. Boulder
 * and Crag place jittered points inside the shape and shade each pixel by the nearest one,
 * darkening pixels whose nearest and second-nearest points are almost equally close. Boulder's
 * callback also calls RadiusAt to find how far the ragged outline reaches in the pixel's
 * direction. Boulder, Stalagmite and BoneSpire draw from the shared scene.Random, while Crag uses
 * only a source built from its seed argument.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class Rocks
{
    /// <summary>
    /// A round boulder with a ragged outline and a few randomly placed facets. Every pixel
    /// finds the nearest facet centre, so the whole rock reads as faceted stone with dark
    /// seams between the facets.
    /// </summary>
    public static void Boulder(
        Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color, bool moss = true)
    {
        const int rays = 11;

        var random = scene.Random;
        var aspect = canvas.Aspect;
        // wide stretches the boulder horizontally by 15–60%; the pixel callback divides by the
        // same factor, so the facet seeds stay in a round unit space.
        var wide = random.Range(1.15, 1.6);
        var radius = size * 0.55;
        // The centre sits half a size above baseV, but a ray can reach 0.55 × 1.08 ≈ 0.59 of size,
        // which is below the ground line; the Math.Min below clamps those points, flattening the
        // rock's foot onto baseV.
        var center = new Vec(u, baseV - size * 0.5);

        // the outline: eleven rays with a little ragged noise on each
        var angles = new double[rays];
        var radii = new double[rays];
        var outline = new Vec[rays];

        for (var i = 0; i < rays; i++)
        {
            // The base spacing is Tau/11 ≈ 0.571 and each ray moves at most 0.15, so neighbouring
            // angles always stay in increasing order, which RadiusAt relies on; the first angle
            // can fall slightly below zero.
            angles[i] = Math.Tau * i / rays + random.Range(-0.15, 0.15);
            radii[i] = random.Range(0.85, 1.08);

            var dy = Math.Sin(angles[i]) * radius * radii[i];
            // Only the horizontal offset is divided by aspect, so the rock keeps its proportions
            // on a wide canvas.
            var dx = Math.Cos(angles[i]) * radius * radii[i] * wide / aspect;

            outline[i] = new Vec(center.U + dx, Math.Min(baseV, center.V + dy));
        }

        // and the facets inside it: jitter around the middle plus a light direction each,
        // so every panel shades differently
        var faces = 4 + random.Next(3);
        var seeds = new (double U, double V, double Light, bool Upper)[faces];

        for (var i = 0; i < faces; i++)
        {
            var du = random.Range(-0.8, 0.8);
            var dv = random.Range(-0.8, 0.7);

            // V grows downward, so a seed above the middle has a negative dv and gets a positive
            // light, and du adds a side term signed by scene.LightSide. For example, du 0 and dv
            // -0.5 give 0.2 plus up to ±0.12 of noise, and the flag is true because -0.5 < -0.15;
            // only seeds with that flag can take moss.
            seeds[i] = (du, dv, -dv * 0.4 + -du * scene.LightSide * 0.35 + random.Range(-0.12, 0.12), dv < -0.15);
        }

        // A rock under 7 pixels of size skips the facet pass and returns a plain two-way gradient;
        // for example, size 0.01 on a 500-pixel-high canvas gives 5 pixels.
        var detailed = size * canvas.Height >= 7;
        var mossy = moss && !scene.IsWinter && scene.Recipe.Profile.Mossy;
        var mossColor = scene.Palette.Foliage.Lerp(Swatches.Rocks.Moss, 0.4);
        // A random offset into the noise field gives each boulder its own grain and moss pattern.
        var offset = random.Next(1000);

        canvas.FillPolygon(outline, (pu, pv) =>
        {
            // x and y undo the outline's scaling, so a point on an unjittered ray lands at
            // distance 1 from the origin and the seeds' ±0.8 range lies inside the rock.
            var x = (pu - center.U) * aspect / (radius * wide);
            var y = (pv - center.V) / radius;

            if (!detailed)
            {
                return scene.Shade(color, -x * scene.LightSide * 0.5 - y * 0.4);
            }

            // faces and seams, voronoi style
            var best = double.MaxValue;
            var runnerUp = double.MaxValue;
            var index = 0;

            // Keeps the nearest and second-nearest squared distances in one pass; a new nearest
            // pushes the old one down to runnerUp.
            for (var i = 0; i < faces; i++)
            {
                var dx = x - seeds[i].U;
                var dy = y - seeds[i].V;
                var distance = dx * dx + dy * dy;

                if (distance < best)
                {
                    runnerUp = best;
                    best = distance;
                    index = i;
                }
                else if (distance < runnerUp)
                {
                    runnerUp = distance;
                }
            }

            // A pixel whose two nearest seeds are almost equally far lies on the border between
            // facets. For example, squared distances 0.30 and 0.33 have roots 0.548 and 0.574, a
            // gap of 0.026, which is under 0.045, so the pixel is a seam.
            var seam = Math.Sqrt(runnerUp) - Math.Sqrt(best) < 0.045 ? -0.45 : 0.0;

            // how far this pixel is from the outline in its own direction gives the bevel,
            // and a little value noise gives the stone its grain
            var angle = Math.Atan2(y, x);

            // Atan2 returns values from -π to π; shifting negatives by Tau gives 0..Tau, the range
            // RadiusAt compares against.
            if (angle < 0)
            {
                angle += Math.Tau;
            }

            var reach = RadiusAt(angles, radii, angle);
            // bevel is 0 inside 82% of the local reach and climbs to 1 at the edge. For reach 1, a
            // pixel at distance 0.91 gets 0.5, which takes 0.325 off its shade.
            var bevel = Math.Clamp((Math.Sqrt(x * x + y * y) - reach * 0.82) / (reach * 0.18), 0, 1);
            // Only pixels below y 0.35 darken; at y 0.85 belly is 0.35.
            var belly = Math.Max(0, y - 0.35) * 0.7;
            var grain = (scene.Noise.Fbm(pu * aspect * 220 + offset, pv * 220, 2) - 0.5) * 0.35;
            var shade = seeds[index].Light + seam + grain - belly - bevel * 0.65;

            var pixel = scene.Shade(color, shade);

            // a little moss creeps onto the upper faces, away from the seams
            if (mossy && seeds[index].Upper && seam == 0)
            {
                var patch = scene.Noise.Fbm(pu * aspect * 35 + offset, pv * 35, 3);

                if (patch > 0.52)
                {
                    // Moss blends in from patch 0.52 up to a cap of 85%; for example, patch 0.6
                    // gives (0.08 × 6) = 0.48.
                    pixel = pixel.Lerp(scene.Shade(mossColor, shade * 0.6), Math.Clamp((patch - 0.52) * 6, 0, 0.85));
                }
            }

            return pixel;
        });
    }

    /// <summary>
    /// Interpolates the radius factor linearly between the two outline rays on either side of
    /// angle. The segment after the last ray wraps round to the first ray plus Tau, and t is lifted
    /// by Tau when angle lies below a segment's start and lowered by Tau when it lies above the
    /// segment's end, so wrapped angles still compare. Returns 1,
    /// the unjittered radius, when no segment contains the angle.
    /// </summary>
    private static double RadiusAt(double[] angles, double[] radii, double angle)
    {
        var n = angles.Length;

        for (var i = 0; i < n; i++)
        {
            var a = angles[i];
            var b = i + 1 < n ? angles[i + 1] : angles[0] + Math.Tau;
            var t = angle < a ? angle + Math.Tau : angle > b ? angle - Math.Tau : angle;

            if (t >= a && t <= b)
            {
                var f = (t - a) / (b - a);
                // (i + 1) % n pairs the last ray with the first.
                return radii[i] * (1 - f) + radii[(i + 1) % n] * f;
            }
        }

        return 1;
    }

    /// <summary>
    /// A crag is a large outcrop: a craggy top edge, blocky jointed faces shaded by their
    /// tilt, and optionally a darkened reflection and a water line along its feet.
    /// </summary>
    public static void Crag(
        Canvas canvas,
        UniverseScene scene,
        double u,
        double baseV,
        double width,
        double height,
        Rgb color,
        Func<double, double, bool> water,
        int seed)
    {
        // Crag takes every random value from this source built from seed and never touches
        // scene.Random, so its shape does not depend on earlier draws in the scene.
        var random = new SeededRandomSource(seed);
        var aspect = canvas.Aspect;
        // width is given in vertical units; half is the half-width in canvas U after dividing by
        // aspect.
        var half = width / 2 / aspect;

        // the top edge: fifteen points along the width with an occasional step for a stratum
        var bias = random.Range(-0.35, 0.35);
        var raw = new double[15];

        for (var i = 0; i <= 14; i++)
        {
            var x = -1 + 2 * i / 14.0;
            // The peak sits at x = bias, and dividing by 1 + |bias| keeps the normalised distance
            // at most 1, so heightAt stays within 0..1. With bias 0.2, the far end x = -1 gives
            // 1.2 / 1.2 = 1 and a heightAt of 0.
            var heightAt = 1 - Math.Pow(Math.Abs(x - bias) / (1 + Math.Abs(bias)), 1.8);
            // Rounding a value from 0..3 gives 0, 1, 2 or 3, so a top point drops by 0, 0.06, 0.12
            // or 0.18 of the height.
            var step = Math.Round(random.Range(0, 3)) / 3 * 0.18;

            // The clamp keeps every top point at least 8% of the height above the base and never
            // above full height.
            raw[i] = baseV - height * Math.Clamp(heightAt - step + random.Range(-0.05, 0.05), 0.08, 1);
        }

        // the outline: the top points, with a craggy in-between vertex after each of them
        var outline = new List<Vec> { new(u - half, baseV) };

        for (var i = 0; i <= 14; i++)
        {
            var x = -1 + 2 * i / 14.0;

            outline.Add(new Vec(u + x * half, raw[i]));

            if (i < 14)
            {
                var next = -1 + 2 * (i + 1) / 14.0;
                // The in-between vertex starts at the higher neighbour (the smaller V) and drops
                // toward the lower one by up to 30% of their difference. With neighbours at 0.50
                // and 0.60 it lands between 0.50 and 0.53, so each step reads as a shoulder.
                outline.Add(new Vec(u + (x + next) / 2 * half, Math.Min(raw[i], raw[i + 1]) + Math.Abs(raw[i] - raw[i + 1]) * random.Range(0, 0.3)));
            }
        }

        // Starting and ending on baseV closes the polygon along a flat base, giving 31 points in
        // all.
        outline.Add(new Vec(u + half, baseV));

        // the rock's own jumbled joint lines: four rows of five offset blocks,
        // each with its own tilt, so a cliff reads as quarried stone, not a sheet
        var cells = new (double U, double V, double Sign, double Grain)[20];

        for (var row = 0; row < 4; row++)
        {
            for (var column = 0; column < 5; column++)
            {
                // The outer loop picks the band in height (cv in 0..1) and the inner loop the slot
                // across (cu in -1..1), each jittered within its slot; the index row * 5 + column
                // fills all 20 entries exactly once.
                var cu = (column + random.Range(0.15, 0.85)) / 5 * 2 - 1;
                var cv = (row + random.Range(0.15, 0.85)) / 4;
                // The cu * 0.8 term pushes cells on the same side of the crag toward the same
                // tilt, and multiplying by -scene.LightSide makes that tilt follow the light side.
                var sign = Math.Clamp(random.Range(-1.0, 1.0) + cu * 0.8, -1, 1) * -scene.LightSide;

                cells[row * 5 + column] = (cu, cv, sign, random.Range(0, 1.0));
            }
        }

        Rgb Shade(double pu, double pv)
        {
            var x = (pu - u) / half;
            // y runs upward from 0 at the base to 1 at full height, the same space the cells were
            // placed in.
            var y = (baseV - pv) / height;

            // each pixel takes the tilt of its nearest cell; seams between cells go dark,
            // some upper cells get a rim of light, and the whole thing darkens as it falls
            var best = double.MaxValue;
            var runnerUp = double.MaxValue;
            var index = 0;

            for (var i = 0; i < cells.Length; i++)
            {
                var dx = x - cells[i].U;
                // Stretching vertical distance by 2.2 makes the cells wider than they are tall,
                // like laid blocks.
                var dy = (y - cells[i].V) * 2.2;
                var distance = dx * dx + dy * dy;

                if (distance < best)
                {
                    runnerUp = best;
                    best = distance;
                    index = i;
                }
                else if (distance < runnerUp)
                {
                    runnerUp = distance;
                }
            }

            var cell = cells[index];
            var seam = Math.Sqrt(runnerUp) - Math.Sqrt(best) < 0.035 ? -0.45 : 0.0;
            // Grain also decides the lit rim: about two fifths of the cells get it, and only in
            // the upper half.
            var rim = cell.Grain > 0.6 && y > 0.5 ? 0.35 : 0.0;
            var grain = (scene.Noise.Fbm(pu * aspect * 90, pv * 90, 2) - 0.5) * 0.3;

            return scene.Shade(color, cell.Sign * 0.7 + rim + seam + grain - (1 - y) * 0.3);
        }

        // optional water at the feet, mirrored down and tinted dark
        if (water != null)
        {
            // Mirrors each outline point about baseV and squeezes it to 90% of the height.
            var mirrored = outline.ConvertAll(
                p => new Vec(p.U, baseV + (baseV - p.V) * 0.9));

            canvas.FillPolygon(mirrored, (pu, pv) =>
                water(pu, pv) ? Shade(pu, baseV - (pv - baseV) / 0.9).Darken(0.35) : null, 0.45);
        }

        canvas.FillPolygon(outline, (pu, pv) => Shade(pu, pv));

        // the waterline is a thin lit sheet just touching the base
        if (water != null)
        {
            // Drawn last so it lies over both the rock and its reflection, reaching 5% past each
            // side and straddling baseV.
            canvas.FillRect(u - half * 1.05, baseV - 0.002, u + half * 1.05, baseV + 0.003,
                Rgb.White.Lerp(scene.Palette.SkyHorizon, 0.4), 0.45);
        }
    }

    /// <summary>
    /// A stalagmite: a tapering stone cone, round-shaded with fine horizontal banding and
    /// grain, darkening toward its foot.
    /// </summary>
    public static void Stalagmite(
        Canvas canvas, UniverseScene scene, double u, double baseV, double half, double height, Rgb rock)
    {
        var top = baseV - height;
        var cone = new[] { new Vec(u - half, baseV), new Vec(u + half, baseV), new Vec(u + half * 0.15, top), new Vec(u - half * 0.15, top) };

        canvas.FillPolygon(cone, (pu, pv) =>
        {
            // t is 0 at the tip and 1 at the foot, and halfAt matches the cone's width at that
            // height, so scene.Round shades across the current width.
            var t = (pv - top) / height;
            var halfAt = half * (0.15 + 0.85 * t);
            // A sine of V at frequency 160 repeats about every 0.039 in V, which gives the fine
            // horizontal bands.
            var grain = Math.Sin((pv - top) * 160) * 0.04;
            var wear = (scene.Noise.Fbm(pu * canvas.Aspect * 80, pv * 80, 2) - 0.5) * 0.3;

            // The shade loses 0.4 from tip to foot, plus up to 0.3 more over the lowest fifth, so
            // the foot ends 0.7 below the tip.
            return scene.Shade(rock, scene.Round(pu, u, halfAt) * 0.6 + grain + wear + 0.1 - t * 0.4 - Math.Max(0, t - 0.8) * 1.5);
        });
    }

    /// <summary>
    /// A bone spire: a leaning, tapering column of pale stone with rippled joints and an
    /// arched cap, fluted lengthwise, often with a round socket in its face. Its shape is
    /// rolled once per spire, so no two look alike.
    /// </summary>
    public static void BoneSpire(
        Canvas canvas, UniverseScene scene, double u, double baseV, double half, double height, Rgb bone)
    {
        var random = scene.Random;
        var aspect = canvas.Aspect;
        // lean is at most 60% of the base half-width, and Centre grows with t², so the foot stays
        // upright and the lean builds toward the top.
        var lean = random.Range(-0.6, 0.6) * half;
        var joints = random.Range(3.0, 5.5);
        var phase = random.Range(0.0, Math.Tau);
        // topShare is the fraction of the base width left at the top.
        var topShare = random.Range(0.38, 0.5);

        // where the centre line is and how wide the spire is at height t: a leaning centre,
        // a straight taper rippled by the joints, and a flare at the foot
        double Centre(double t) => u + lean * t * t;

        double Ripple(double t) => Math.Sin(t * Math.PI * 2 * joints + phase);

        // The half width tapers straight from half at t 0 to half × topShare at t 1 and is scaled
        // ±20% by the ripple. Below t 0.08 it flares, reaching ×1.32 at the foot.
        double HalfWidth(double t) =>
            half * (1 - (1 - topShare) * t) * (1 + 0.2 * Ripple(t)) * (t < 0.08 ? 1 + (0.08 - t) * 4 : 1);

        // the outline: up one edge, over the cap, and back down the other edge, in fine steps
        var outline = new List<Vec>();
        var other = new List<Vec>();

        // Samples 41 points up each edge.
        for (var i = 0; i <= 40; i++)
        {
            var t = i / 40.0;

            outline.Add(new Vec(Centre(t) - HalfWidth(t), baseV - t * height));
            other.Add(new Vec(Centre(t) + HalfWidth(t), baseV - t * height));
        }

        // the top of the spire: an arched cap over the last width closes the outline
        var top = baseV - height;
        // capHeight is in V units; multiplying the width by aspect makes the cap about 0.9 times
        // as tall as it is wide.
        var capHeight = HalfWidth(1) * aspect * 0.9;

        var profile = new List<Vec>(outline);
        // Dropping the arc's first and last points, then reversing the right edge, makes the
        // points run up the left edge, over the cap and down the right edge as one closed loop.
        profile.AddRange(Shapes.ArcTop(Centre(1), top, HalfWidth(1), capHeight, 12).Skip(1).SkipLast(1));
        other.Reverse();
        profile.AddRange(other);

        var seed = random.Next(1000);

        canvas.FillPolygon(profile, (pu, pv) =>
        {
            // The clamp makes cap pixels above top use t = 1 and the top's width.
            var t = Math.Clamp((baseV - pv) / height, 0, 1);
            var grain = (scene.Noise.Fbm(pu * aspect * 140 + seed, pv * 10, 2) - 0.5) * 0.25;
            // across runs from -1 to 1 within the width at that height; outside that range, the
            // clamp in the next step keeps Asin defined.
            var across = (Centre(t) - pu) / HalfWidth(t);

            // the lengthwise flutes across the width, and dark bands where the ripple narrows
            var hollow = Math.Cos(Math.Asin(Math.Clamp(across, -1.0, 1)) * 5) * 0.08;
            // Ripple drops below -0.6 only where the spire is narrowest, and the darkening reaches
            // 0.24 at the ripple's minimum of -1.
            var shadow = Ripple(t) < -0.6 ? (-0.6 - Ripple(t)) * 0.6 : 0;

            // darkened toward the base, lifted a little in the cap above the top
            var rim = Math.Max(0, 0.12 - t) * 2.5;
            // lift rises from 0 at top to 0.2 at the cap's peak, and rim takes up to 0.3 off at
            // the very foot.
            var lift = pv < top ? (top - pv) / capHeight * 0.2 : 0;

            return scene.Shade(bone, scene.Round(pu, Centre(t), HalfWidth(t)) * 0.75 + grain + hollow - shadow - rim + lift);
        });

        // often a hollow socket in the face: a dark bowl, lighter toward its lower rim
        // and on the light side
        var sockets = random.Chance(0.7) ? 1 : 0;

        // sockets is 0 or 1, so at most one socket is drawn. It sits between 30% and 75% of the
        // height, within a quarter width of the centre line.
        for (var i = 0; i < sockets; i++)
        {
            var st = random.Range(0.3, 0.75);
            var hu = Centre(st) + random.Range(-0.25, 0.25) * HalfWidth(st);
            var hv = baseV - st * height;
            // radius is in V units, 28–45% of the local width, and tall stretches the socket
            // vertically by up to 1.6 times.
            var radius = HalfWidth(st) * aspect * random.Range(0.28, 0.45);
            var tall = random.Range(1.0, 1.6);
            var ellipse = new Vec[20];

            for (var k = 0; k < ellipse.Length; k++)
            {
                var angle = Math.Tau * k / ellipse.Length;

                // Dividing the horizontal term by aspect keeps the ellipse's proportions.
                ellipse[k] = new Vec(hu + Math.Cos(angle) * radius / aspect, hv + Math.Sin(angle) * radius * tall);
            }

            var inside = bone.Darken(0.25);

            canvas.FillPolygon(ellipse, (pu, pv) =>
            {
                var y = (pv - hv) / (radius * tall);
                var x = (pu - hu) * aspect / radius;

                // y grows downward, so the part below 0.4 gains up to 0.84 of shade at its lower
                // rim, and the outer part on the light side gains 0.25, both on top of the -0.8
                // base.
                var dark = y > 0.4 ? (y - 0.4) * 1.4 : 0;
                var litSide = x * scene.LightSide > 0.5 ? 0.25 : 0;

                return scene.Shade(inside, -0.8 + dark + litSide);
            });
        }
    }
}
