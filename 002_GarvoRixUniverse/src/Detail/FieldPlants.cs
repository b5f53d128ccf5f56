/*
 * Paints one small ground plant rooted at (u, v), choosing its form from the Wildflower kind.
 * Every size, lean and hue is drawn from the scene's shared random stream, so the number and order
 * of draws decides how every later plant looks. The season sets dryness and the shorter winter
 * growth, and depth goes to Tint.Field for distance tinting. Horizontal offsets are divided by the
 * canvas aspect so shapes keep their proportions on screen.
 */

namespace GarvoRix.Universe.Detail;

public static class FieldPlants
{
    /// <summary>
    /// Winter is tested before dry, so winter grass wins even though dry is also true in winter;
    /// only spring and summer blend the ground-top colour toward foliage by the given fraction.
    /// </summary>
    private static Rgb GrassColour(UniverseScene scene, bool dry, Rgb straw, double foliage) =>
        scene.IsWinter ? Swatches.FieldPlants.WinterGrass : dry ? straw : scene.Palette.GroundTop.Lerp(scene.Palette.Foliage, foliage);

    public static void Paint(Canvas canvas, UniverseScene scene, Wildflower kind, double u, double v, double size, double depth)
    {
        var random = scene.Random;
        var palette = scene.Palette;
        double aspect = canvas.Aspect;
        bool dry = scene.Season is Season.Autumn or Season.Winter;
        var stemColor = Tint.Field(scene, dry ? Swatches.FieldPlants.DryStem : palette.Foliage.Darken(0.3), depth);
        double height = size * random.Range(1.5, 3.5);
        // Sway is up to a quarter of the stem height sideways; dividing by aspect keeps that lean
        // the same on screen at any canvas width.
        double sway = random.Range(-0.25, 0.25) * height / aspect;
        var top = new Vec(u + sway, v - height);
        double stemWidth = Math.Max(0.0018, size * 0.05);

        // Stem reads the captured top when it runs, so reassigning top before calling it would
        // draw to the new point; Clover and Buttercup draw their own shorter lines instead.
        void Stem() => canvas.DrawLine(new Vec(u, v), top, stemWidth, stemColor);

        switch (kind)
        {
            case Wildflower.Blade:
            {
                var grass = GrassColour(scene, dry, Swatches.FieldPlants.Straw, 0.4);
                var bladeColour = Tint.Field(scene,
                    grass.Lerp(Swatches.FieldPlants.DryBlade, random.Range(0, dry ? 0.3 : 0.25)), depth);
                // Winter halves the blade length.
                double leaf = size * random.Range(1.2, 3.0) * (scene.IsWinter ? 0.5 : 1);
                double half = Math.Max(0.0012, size * 0.05) / aspect;
                // The 0.12 bias gives a lean range of -0.13 to 0.37 of the blade length, so most
                // blades tip to the right.
                double lean = (0.12 + random.Range(-0.25, 0.25)) * leaf / aspect;
                var tip = new Vec(u + lean, v - leaf);
                // A thin triangle with a base 2 × half wide at the root and its apex at the
                // leaning tip.
                canvas.FillPolygon([ new Vec(u - half, v), new Vec(u + half, v), tip ],
                    scene.Shade(bladeColour, random.Range(-0.35, 0.25)));
                break;
            }
            case Wildflower.Grass:
            {
                var dried = GrassColour(scene, dry, Swatches.FieldPlants.PaleStraw, 0.5);
                GroundPlants.GrassTuft(canvas, scene, u, v,
                    size * (scene.IsWinter ? 1.2 : 2.4), Tint.Field(scene, dried, depth));
                break;
            }
            case Wildflower.Daisy:
            {
                Stem();
                double head = size * 0.28;
                var petal = Tint.Field(scene, Swatches.FieldPlants.Petal, depth);
                // Only a head whose radius, measured against canvas.Height, reaches 2.5 gets
                // separate petals; smaller heads fall back to two flat discs.
                if (head * canvas.Height >= 2.5)
                {
                    // Radiating petals seen from above, each shaded by its angle.
                    double petalSquash = random.Range(0.45, 0.8);
                    // Fourteen evenly spaced petals with up to a fifth of a step of jitter;
                    // squashing their vertical reach by 0.45–0.8 turns the ring into a tilted
                    // ellipse.
                    for (int i = 0; i < 14; i++)
                    {
                        double angle = (i + random.Range(-0.2, 0.2)) * (2 * Math.PI / 14);
                        var end = new Vec(top.U + Math.Cos(angle) * head / aspect,
                                          top.V + Math.Sin(angle) * head * petalSquash);
                        // Since v grows downward, petals pointing down have a positive sine and
                        // darken by up to 0.2, while upward ones brighten by the same amount.
                        canvas.DrawLine(top, end, head * 0.42, scene.Shade(petal, Math.Sin(angle) * -0.2));
                    }
                    // The heart's shade falls from 0.58 at its top edge to -0.18 at its bottom
                    // edge, because the vertical offset spans ±0.38 head.
                    canvas.FillCircle(top, head * 0.38, (_, pv) =>
                        scene.Shade(Tint.Field(scene, Swatches.FieldPlants.FlowerHeart, depth), 0.2 - (pv - top.V) / head));
                }
                else
                {
                    canvas.FillCircle(top, head, petal);
                    canvas.FillCircle(top, head * 0.4, Tint.Field(scene, Swatches.FieldPlants.FlowerEye, depth));
                }
                break;
            }
            case Wildflower.Spike:
            {
                Stem();
                var bloom = Tint.Field(scene, Rgb.FromHsv(random.Range(0.86, 0.95), dry ? 0.35 : 0.6, 0.85), depth);
                int buds = 7 + random.Next(5);
                for (int bud = 0; bud < buds; bud++)
                {
                    double t = 0.5 + 0.5 * bud / buds; // budding toward the tip
                    var pos = new Vec(u + sway * t + random.Range(-0.6, 0.6) * size * 0.06 / aspect,
                                      v - height * t);
                    // Bud radius shrinks from 0.09 × size at mid-stem toward about 0.04 × size
                    // near the tip, as t runs over the upper half.
                    canvas.FillCircle(pos, size * (0.09 - 0.05 * bud / buds),
                        scene.Shade(bloom, random.Range(-0.2, 0.3)));
                }
                break;
            }
            case Wildflower.Clover:
            {
                // Clover stands at 40% of the stem height and sway.
                top = new Vec(u + sway * 0.4, v - height * 0.4);
                canvas.DrawLine(new Vec(u, v), top, stemWidth, stemColor);
                // Six in ten heads take a hue of 0.78–0.85 and the rest 0.6–0.66.
                var bloom = Tint.Field(scene,
                    Rgb.FromHsv(random.Chance(0.6) ? random.Range(0.78, 0.85) : random.Range(0.6, 0.66), 0.55, 0.8), depth);
                double head = size * 0.16;
                // Shade adds half the Round value across the head, plus up to +0.3 at its top and
                // -0.3 at its bottom.
                canvas.FillCircle(top, head, (pu, pv) => scene.Shade(bloom,
                    scene.Round(pu, top.U, head / aspect) * 0.5 + (top.V - pv) / head * 0.3));
                break;
            }
            case Wildflower.Buttercup:
            {
                // Buttercup stands at 60% of the height on a slightly thinner stem.
                top = new Vec(u + sway * 0.6, v - height * 0.6);
                canvas.DrawLine(new Vec(u, v), top, stemWidth * 0.8, stemColor);
                double head = size * 0.11;
                canvas.FillCircle(top, head, Tint.Field(scene, Swatches.FieldPlants.Buttercup, depth));
                // A small shine disc sits up and to the left by 0.3 of the head radius.
                canvas.FillCircle(new Vec(top.U - head * 0.3 / aspect, top.V - head * 0.3), head * 0.35,
                    Tint.Field(scene, Swatches.FieldPlants.ButtercupShine, depth));
                break;
            }
            default:
            {
                Stem();
                var seeds = Tint.Field(scene, Swatches.FieldPlants.Seed, depth);
                int count = 6 + random.Next(5);
                for (int i = 0; i < count; i++)
                {
                    // Seed stalks cover the top 40% of the stem, with t running from 0.6 to just
                    // below 1.
                    double t = 0.6 + 0.4 * i / count;
                    var at = new Vec(u + sway * t, v - height * t);
                    // Stalks alternate sides, even indices to the right and odd to the left, each
                    // dipping 0.05 × size below its point on the stem.
                    double sideline = i % 2 == 0 ? 1 : -1;
                    var stalk = new Vec(at.U + sideline * size * 0.07 / aspect, at.V + size * 0.05);
                    canvas.DrawLine(at, stalk, Math.Max(0.0015, size * 0.035), seeds);
                }
                break;
            }
        }
    }
}
