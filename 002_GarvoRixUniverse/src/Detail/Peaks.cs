/*
 * Paints one snow-capped peak with a single polygon fill. The outline comes from the Silhouette
 * profile sampled across the width and closed well below the foot. Each pixel is then mapped into
 * a fan of rib strips spreading from the summit, and its strip, its place across the strip and
 * several noise fields decide its light, creases, bare outcrops and whether it lies under snow.
 * The rib feet, folds and tones, the snow line and the shoulder are all drawn from scene.Random
 * before the fill, so every pixel shares one layout.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Snow Mountains — a high, snow-capped massif with ribbed, faceted flanks.
/// </summary>
public static class Peaks
{
    /// <summary>
    /// One great snow-capped peak.
    /// </summary>
    /// <param name="u">Horizontal center in frame space.</param>
    /// <param name="baseV">Vertical coordinate of the peak's foot.</param>
    /// <param name="height">Vertical rise from foot to summit.</param>
    /// <param name="halfWidth">Half the horizontal span at the foot.</param>
    /// <param name="rock">Main stone color, before snow.</param>
    /// <param name="snow">Snowcap color; always near white.</param>
    public static void Great(
        Canvas canvas, UniverseScene scene,
        double u, double baseV,
        double height, double halfWidth, Rgb rock, Rgb snow)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;

        var topV = baseV - height;

        // The summit sits a little off center.
        var cu = u + r.Range(-0.12, 0.12) * halfWidth;
        var seed = r.Next(1000);

        var shoulderSide = r.Chance(0.5) ? -1 : 1;
        var shoulderAt = r.Range(0.35, 0.55); // where along the slope the shoulder sits

        // The ridge profile: how far below the summit the skyline sits at `x`
        // (-1 left foot .. 1 right foot), as a fraction of the height.
        double Silhouette(double x)
        {
            const double steepness = 1.7;
            const double noise = 0.12;

            // 0 at the summit and 1 at either foot; steepness 1.7 makes it fall fast near the top:
            // x = 0.5 gives 1 - 0.5^1.7 ≈ 0.69.
            var rise = 1 - Math.Pow(1 - Math.Min(1, Math.Abs(x)), steepness);

            // A bump 0.17 deep and about 0.13 wide, on one side only, centred at shoulderAt, lifts
            // the skyline into a shoulder.
            var shoulder = Math.Sign(x) == shoulderSide
                ? 0.17 * Math.Exp(-Math.Pow((Math.Min(1, Math.Abs(x)) - shoulderAt) / 0.13, 2))
                : 0;
            // Ridge noise grows toward the feet, its scale running from 0.3 at the summit to 1.3
            // at the feet.
            var fbm = (scene.Noise.Fbm1D(x * 9 + seed, 4) - 0.5) * noise *
                (0.3 + Math.Min(1, Math.Abs(x)));
            var jitter = (scene.Noise.Fbm1D(x * 40 + seed, 2) - 0.5) * 0.025;

            // The floor of 0 keeps no point of the skyline above the summit.
            return Math.Max(0, rise - shoulder + fbm + jitter);
        }

        // The outer silhouette: a long ridge, a summit, a long flank.
        var outline = new List<Vec>();
        const int steps = 80;
        for (var i = 0; i <= steps; i++)
        {
            var x = -1 + 2.0 * i / steps; // -1 left foot .. 1 right foot
            // 81 skyline points run from cu - halfWidth to cu + halfWidth.
            outline.Add(new Vec(cu + x * halfWidth, topV + Silhouette(x) * height));
        }

        // Close the shape well below the foot.
        var footV = baseV + 0.3;
        outline.Add(new Vec(cu + halfWidth, footV));
        outline.Add(new Vec(cu - halfWidth, footV));

        // Rib boundaries across the flanks, with sentinels far past both
        // edges so every point falls between two of them.
        var ribs = 3 + r.Next(3);
        const double outpost = 3; // anything past the renderer's [0,1] clamp
        var feet = new double[ribs + 2];
        feet[0] = -outpost;
        feet[ribs + 1] = outpost;
        for (var i = 1; i <= ribs; i++)
        {
            // Inner feet sit at strip centres across -1.05..1.05 with ±0.08 jitter; for 3 ribs
            // they land near -0.7, 0 and 0.7.
            feet[i] = -1.05 + 2.1 * (i - 0.5) / ribs + r.Range(-0.08, 0.08);
        }

        var folds = new double[ribs + 1];
        var tone = new double[ribs + 1];
        for (var i = 0; i <= ribs; i++)
        {
            // Each strip's fold is where its light flips, 35–65% of the way across; tone offsets
            // the whole strip by up to 0.12.
            folds[i] = r.Range(0.35, 0.65);
            tone[i] = r.Range(-0.12, 0.12);
        }

        var haze = scene.Palette.Haze;

        // The base snow line sits 40–50% of the height below the summit, before folds and noise
        // move it.
        var snowLine = topV + height * r.Range(0.4, 0.5);

        canvas.FillPolygon(outline, (pu, pv) =>
        {
            // Local height-for-height frame — the ridge down the spine
            // fans its ribs out toward both edges, and the flanks step.
            var depth = Math.Max(0.0001, (pv - topV) / height);
            // Dividing by depth makes the strips a fan: the same t halfway down lies half as far
            // from cu as at the foot.
            var t = (pu - cu) / halfWidth / depth;

            // Spine bend — a slow jog along the ridge, breaking symmetry.
            t += (scene.Noise.Fbm(pu * aspect * 3 + seed, pv * 4, 3) - 0.5) * 0.5;

            // Which vertical strip this pixel sits in.
            var strip = 0;
            // The sentinels at ±3 guarantee feet[strip + 1] exists and strip stays within 0..ribs.
            while (strip < ribs && feet[strip + 1] <= t)
            {
                strip++;
            }
            var across = Math.Clamp(
                (t - feet[strip]) / (feet[strip + 1] - feet[strip]), 0, 1);

            // Which side of the spine this point is on, with a wobble.
            var wobble = (scene.Noise.Fbm1D(pv * 6 + seed + 500, 3) - 0.5) * 0.3 * depth;
            // Scaling by 30 and clamping turns the spine into a near-hard step from -1 to 1, so
            // each side of the ridge takes one flat light.
            var wander = Math.Clamp(
                ((pu - cu) / halfWidth / depth - wobble) * 30, -1, 1);

            // Light along an interior rib sweeps across the flank face
            // as it rises, turning one slope into a stack of angled facets.
            var sweep = -Math.Clamp((across - folds[strip]) * 40, -1, 1) * scene.LightSide;

            // The spine side gives ±0.45 and the fold ±0.18, plus the strip's tone, minus up to
            // 0.15 with depth.
            var brightness = (-wander * scene.LightSide * 0.45 + sweep * 0.18)
                + tone[strip] - depth * 0.15;

            // Interior crease lines down each visible scarp face — only
            // deep enough to ridge a real scarp wall, not every fine sliver.
            var rib = Math.Min(across, 1 - across) * (feet[strip + 1] - feet[strip]);
            // Creases widen with depth and noise, and the top 8% of the height stays uncreased so
            // the summit snow is unbroken.
            var creaseWidth = 0.004 + depth * 0.035;
            var creaseNoise = scene.Noise.Fbm(pu * aspect * 26 + seed, pv * 14, 3);
            var creased = rib < creaseWidth * (0.3 + creaseNoise * 1.5) &&
                          pv > topV + height * 0.08;

            // Bare rock outcrops only where peak noise spikes.
            var outcrop = scene.Noise.Fbm(
                pu * aspect * 12 + seed + 300, pv * 10, 3);
            // Outcrops appear only below 30% depth; their threshold falls with depth and is 0.06
            // higher on lit faces, so shaded lower slopes show more rock.
            var bareOutcrop = depth > 0.3 &&
                              outcrop > 0.84 - depth * 0.25 +
                                  (brightness > 0 ? 0.06 : 0);

            // 1 on the fold and 0 a third of a strip away; along folds the snow reaches up to a
            // further 25% of the height down.
            var crest = 1 - Math.Min(1, Math.Abs(across - folds[strip]) * 3);
            var boundary = snowLine + height * (crest * 0.25 +
                (scene.Noise.Fbm(pu * aspect * 30 + seed, pv * 8, 2) - 0.5) * 0.25);

            // Snow covers pixels above the boundary, except creases and outcrops, which stay rock.
            var isSnow = pv < boundary && !creased && !bareOutcrop;

            Rgb col;
            if (isSnow)
            {
                var texture = (scene.Noise.Fbm(
                    pu * aspect * 8 + seed + 700, pv * 8, 2) - 0.5) * 0.12;
                col = scene.Shade(snow, brightness * 1.1 + texture);
            }
            else
            {
                var texture = (creaseNoise - 0.5) * 0.3;
                // Rock is 0.25 darker than the same light on snow, textured by the crease noise.
                col = scene.Shade(rock, brightness - 0.25 + texture);
            }

            // Atmospheric perspective toward the horizon haze.
            return col.Lerp(haze, 0.08 + depth * 0.12);
        });
    }
}
