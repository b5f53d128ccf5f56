/*
 * Paints the distant relief of an outdoor scene as a back-to-front stack of ridge bands. Each
 * Ridge call shades only the pixels below its own crest, so later calls cover the lower parts of
 * earlier ones. PaintRidges chooses the bands from the layout's ridge style, the terrain and the
 * theme flags. Ridge builds a crest height for every column from seeded noise, or from a Summits
 * or LonePeak outline, and precomputes crest slopes at several blur scales. It then shades each
 * pixel below the crest with light, rock texture, snow, forest and haze. Every noise is seeded
 * from the recipe seed plus a fixed offset.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;
using System;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// Скалистые хребты дальних планов: несколько слоев гребней, у дальних сильнее примесь дымки.
/// </summary>
internal static class RidgePainter
{
    /// <summary>
    /// The order of the Ridge calls is the depth order. The Open style, mesas and FarRidgeOnly stop
    /// after the first band.
    /// </summary>
    public static void PaintRidges(Canvas canvas, UniverseScene scene)
    {
        UniversePalette p = scene.Palette;

        // Sky and underwater settings get no ridges at all. Caverns draw walls instead and skip
        // everything below.
        if (scene.Recipe.Profile.Setting == ThemeSetting.Sky) return;
        if (scene.Recipe.Profile.Setting == ThemeSetting.Underwater) return;
        if (scene.Recipe.Profile.Setting == ThemeSetting.Cavern)
        {
            CaveWalls.PaintCaveWalls(canvas, scene);
            return;
        }

        // scene.Random is drawn only when the theme allows snowy peaks, so this line shifts later
        // draws from it only in those themes. A successful 60% roll adds snow to the near chain of
        // the default style.
        bool hasSnow = scene.Recipe.Profile.SnowyPeaks && scene.Random.Chance(0.6);
        bool winter = scene.IsWinter;
        // middle lies halfway between the far and near ridge colours. It is used only for the
        // middle band of the non-forest branch.
        Rgb middle = p.FarRidge.Lerp(p.NearRidge, 0.5);
        bool snowOnPeaks = scene.Recipe.Profile.SnowOnPeaks;
        bool greens = scene.Recipe.Profile.GreenPeaks;
        // With green peaks the main silhouette becomes darkened foliage mixed half into the
        // far-ridge colour. Open and mesas keep plain FarRidge.
        Rgb silhouette = greens ? p.Foliage.Darken(0.2).Lerp(p.FarRidge, 0.5) : p.FarRidge;

        switch (scene.Layout.Ridges)
        {
            // Open draws one very low band hugging the horizon and returns, so none of the closer
            // bands are drawn.
            case RidgeStyle.Open:
                Ridge(canvas, scene, scene.HorizonV - 0.005, 0.025, 2.0, p.FarRidge,
                      11, false, 0.55, winterCover: winter);
                return;
            case RidgeStyle.Alpine:
                // Winter drops snowFrom to 0.3, which lowers the snow line. With baseV 0.4 and
                // height 0.30, the line moves from 0.4 − 0.30·0.55 = 0.235 down to 0.31, so more
                // columns count as snowy.
                Ridge(canvas, scene, scene.HorizonV - 0.16, 0.30, 2.8, silhouette,
                      11, snowOnPeaks || winter, 0.3, winter ? 0.3 : 0.55, peaks: 1.0, forest: greens);
                break;
            case RidgeStyle.Rolling:
                Ridge(canvas, scene, scene.HorizonV - 0.06, 0.10, 1.4, silhouette,
                      11, false, 0.35, 0.72, winter, forest: greens);
                break;
            case RidgeStyle.LonePeak:
                // The outline replaces the generated summits, so this band is one large mountain
                // placed on the side away from the focus point.
                Ridge(canvas, scene, scene.HorizonV - 0.03, 0.46, 1.0, silhouette,
                      11, snowOnPeaks || winter, 0.28, winter ? 0.3 : 0.6, peaks: 1.0, outline: LonePeak(scene.Recipe.Seed + 18, scene.FocusU, new ValueNoise(scene.Recipe.Seed + 11)), forest: greens);
                break;
            default: // горы большой сцены
                // Mesas draw a single band just below the horizon line, from which the Plateau
                // steps rise.
                if (scene.Terrain == Terrain.Mesas)
                {
                    Ridge(canvas, scene, scene.HorizonV + 0.005, 0.26, 2.2, p.FarRidge,
                          11, false, 0.30);
                    return; // второй хребет здесь мешает - у плато уже свое основание
                }

                bool snowy = scene.Recipe.Profile.SnowyPeaks;
                // Snowy themes first draw a broader far range with snow switched on. The near
                // chain drawn next partly hides it.
                if (snowy)
                {
                    Ridge(canvas, scene, scene.HorizonV - 0.15, 0.20, 4.6, p.FarRidge,
                          7, true, 0.38, winter ? 0.3 : 0.55, peaks: 1.0);
                }

                // nearFrom is the near chain's snowFrom. Snowy themes whiten more of the chain
                // than other themes do, and winter overrides both with 0.3.
                double nearFrom = snowy ? 0.55 : 0.72;
                if (winter) nearFrom = 0.3;
                Ridge(canvas, scene, scene.HorizonV - 0.12,
                      snowy ? 0.21 : 0.17, snowy ? 3.6 : 2.5,
                      silhouette,
                      11, snowy || hasSnow || winter, snowy ? 0.14 : 0.30, nearFrom, peaks: 1.0, forest: greens);
                break;
        }

        // Winter suppresses the forested-hill variant, so winter scenes fall back to the bare
        // chains.
        bool forestedHills = scene.Recipe.Profile.ForestedHills && !winter;

        // FarRidgeOnly stops after the style's main bands and before the closer bands.
        if (scene.Recipe.Profile.FarRidgeOnly) return;

        // горы шире - следующие планы снижены и уходят дальше назад, чтобы глубина сохранилась
        double recess = scene.Layout.Ridges == RidgeStyle.Alpine ? 1.25
                      : scene.Layout.Ridges == RidgeStyle.Rolling || scene.Layout.Ridges == RidgeStyle.LonePeak ? 0.55 : 1.0;
        // Rolling scenes use 0.6 of the usual frequency for the closer bands, which gives fewer
        // and broader swells.
        double chainWide = scene.Layout.Ridges == RidgeStyle.Rolling ? 0.6 : 1.0;

        if (forestedHills)
        {
            // темные лесистые холмы вместо горных цепей
            var forestColour = scene.Palette.Foliage.Darken(0.25).Lerp(p.FarRidge, 0.25);
            // Each forest band is followed by a mist band laid just above its base line, so haze
            // separates the two tree lines.
            Ridge(canvas, scene, scene.HorizonV - 0.05 * recess, 0.14 * recess, 2.2, forestColour, 17,
                  false, 0.10, forest: true);
            Mist(canvas, scene, scene.HorizonV - 0.05 * recess, 0.022);
            Ridge(canvas, scene, scene.HorizonV - 0.015, 0.06, 3.4, scene.Palette.Foliage.Lerp(scene.Palette.NearRidge, 0.4), 23,
                  false, 0.0, forest: true);
            Mist(canvas, scene, scene.HorizonV - 0.012, 0.014);
        }
        else
        {
            // The middle band is scaled down and pushed back by recess. Rolling gets rounded hills
            // (peaks 0); other styles blend 60% toward Summits.
            Ridge(canvas, scene, scene.HorizonV - 0.06 * recess, 0.11 * recess, 3.5 * chainWide, middle,
                  17, false, 0.18, winterCover: winter, peaks: scene.Layout.Ridges == RidgeStyle.Rolling ? 0.0 : 0.6);
            // The nearest band sits just above the horizon. Math.Min keeps the Alpine recess of
            // 1.25 from making it taller than 0.07.
            Ridge(canvas, scene, scene.HorizonV - 0.02, 0.07 * System.Math.Min(recess, 1.0),
                  5.0 * chainWide, p.NearRidge, 23, false, 0.0, winterCover: winter);
        }
    }

    /// <summary>Переливающийся в небо туман между ближними и дальним рельефом.</summary>
    private static void Mist(Canvas canvas, UniverseScene scene, double v, double thickness)
    {
        // Seeding with the band position gives each mist band its own pattern; v 0.38 adds 380 to
        // the seed.
        var noise = new ValueNoise(scene.Recipe.Seed + 4242 + (int)(v * 1000));
        Rgb mist = scene.Palette.Haze.Lighten(0.45);
        double aspect = canvas.Aspect;

        canvas.Shade((u, pv, current) =>
        {
            // a is the distance from the band measured in thicknesses, positive below it. Only the
            // range −2.5 to 1.5 is touched, so mist reaches further up than down, and null leaves
            // a pixel as it was.
            double a = (pv - v) / thickness; // 0 - у хребта
            if (a < -2.5 || a > 1.5) return null;
            double f = noise.Fbm(u * aspect * 5, pv * 25, 3);
            // The strength is a Gaussian falloff times thresholded noise. Noise at or below 0.3
            // leaves clear gaps, and strength never exceeds 0.6. At a = 0 and f = 0.65, the weight
            // is 0.35·1.4·0.6 ≈ 0.29.
            double strength = Math.Exp(-a * a) * Math.Clamp((f - 0.3) * 1.4, 0, 1) * 0.6;
            return current.Lerp(mist, strength);
        });
    }

    /// <summary>Самостоятельный пик с одной из сторон: главный склон и подчиненные пики.</summary>
    private static Func<double, double> LonePeak(int seed, double focusU, ValueNoise noise)
    {
        // All the draws below come in a fixed order from their own seeded source. Reordering them
        // changes every mountain built by this outline.
        var random = new SeededRandomSource(seed);
        // The summit goes to the half of the frame opposite focusU. A focus at 0.7 puts the summit
        // between 0.18 and 0.36.
        double center = focusU > 0.5 ? random.Range(0.18, 0.36) : random.Range(0.64, 0.82);
        double half = random.Range(0.30, 0.40);
        // skew widens one flank and narrows the other, because the half width is multiplied by 1 ±
        // skew.
        double skew = random.Range(0.15, 0.40) * (random.Chance(0.5) ? 1 : -1);
        double side = random.Chance(0.5) ? 1 : -1;
        // Each lesser peak is a tuple of side sign, position along the normalized flank, extra
        // height and width. The first lies on side; the second lies on the opposite side 60% of
        // the time.
        var lesser = new[]
        {
            (side, random.Range(0.28, 0.42), random.Range(0.04, 0.08), random.Range(0.18, 0.26)),
            ((random.Chance(0.6) ? -side : side), random.Range(0.55, 0.72), random.Range(0.03, 0.06), random.Range(0.14, 0.22)),
        };

        return u =>
        {
            // A noise shift of up to ±0.02 in u wobbles the flanks so that they are not straight.
            double d = u + (noise.Fbm1D(u * 5 + 31, 2) - 0.5) * 0.04;
            double x = d - center;
            // m is 0 at the summit and 1 at the foot of the flank on that side.
            double m = Math.Abs(x) / (half * (1 + Math.Sign(x) * skew));
            // MountainFlank gives 1 at m = 0 and about 0.147 + 0.225 ≈ 0.37 at m = 0.5. Both of
            // its terms reach 0 at m = 1, so the foot meets the cut-off without a jump. The slope
            // is about three times steeper at the summit than at the foot.
            double height = MountainFlank(m);
            foreach (var (sm, dm, hm, wm) in lesser)
                if (x * sm > 0) height = SoftMax(height, (MountainFlank(dm) + hm) * MountainFlank(Math.Abs(m - dm) / wm), 0.04);

            // shaped is height^0.6, so rise and ripple fade toward the foot and are strongest on
            // the summit.
            double shaped = Math.Pow(Math.Max(height, 0), 0.6);
            double rise = (noise.Fbm1D(u * 7 + 5, 3) - 0.5) * 0.12;
            // ripple is largest where the noise is near 0.5, which gives sharp small crests rather
            // than smooth bumps.
            double ripple = (0.25 - Math.Abs(noise.Fbm1D(u * 22 + 17, 2) - 0.5)) * 0.14;
            // The 0.06 floor keeps a thin strip of mountain across the whole width.
            return Math.Max(height + (rise + ripple) * shaped, 0.06);
        };
    }

    /// <summary>Профиль горного склона: наибольший у вершины, ноль у подножия.</summary>
    private static double MountainFlank(double x) => x >= 1 ? 0 : 0.55 * Math.Pow(1 - x, 1.9) + 0.45 * (1 - x);

    /// <summary>Плавный максимум двух профилей.</summary>
    private static double SoftMax(double a, double b, double k) => (a + b + Math.Sqrt((a - b) * (a - b) + k * k)) / 2;

    /// <summary>Цепь неповторяющихся пиков - перекрывающиеся пики разной высоты и наклона, а не единая синусоида.</summary>
    private static Func<double, double> Summits(int seed, double frequency, ValueNoise noise)
    {
        var random = new SeededRandomSource(seed);
        // The peak count grows with frequency. A frequency of 2.8 gives Math.Round(3.36) + 2 = 5
        // main peaks, 10 in total, spaced span = 0.24 apart.
        int count = (int)Math.Round(frequency * 1.2) + 2;
        int total = count * 2; // главные пики и поменьше между ними
        var centers = new double[total];
        var heights = new double[total];
        var halves = new double[total];
        var skews = new double[total];
        // The slots cover −0.1 to 1.1, so the outermost peaks hang past the frame edges instead of
        // ending at them.
        double span = 1.2 / count;

        for (int i = 0; i < count; i++)
        {
            centers[i] = -0.1 + (i + random.Range(0.2, 0.8)) * span;
            heights[i] = random.Range(0.5, 0.95);
            // Taller peaks get wider bases, because the width scales with 0.7 + 0.5·height.
            halves[i] = span * random.Range(0.75, 1.25) * (0.7 + heights[i] * 0.5);
            skews[i] = random.Range(-0.35, 0.35);

            int j = count + i;
            double side = random.Chance(0.5) ? 1 : -1;
            // Each secondary peak sits on a random side of its main peak, 30–55% of the main half
            // width away. It is lower and narrower, so the summits read as shouldered.
            centers[j] = centers[i] + side * halves[i] * random.Range(0.3, 0.55);
            heights[j] = heights[i] * random.Range(0.6, 0.85);
            halves[j] = halves[i] * random.Range(0.4, 0.6);
            skews[j] = random.Range(-0.3, 0.3);
        }

        return u =>
        {
            double top = 0;
            for (int i = 0; i < total; i++)
            {
                double x = u - centers[i];
                double m = Math.Abs(x) / (halves[i] * (1 + Math.Sign(x) * skews[i]));
                // Only the highest peak covering u counts, and the 1.5 power sharpens each tip.
                if (m < 1) top = Math.Max(top, heights[i] * Math.Pow(1 - m, 1.5));
            }

            // foothills fill the gaps between peaks with low-frequency hills up to 0.4 high.
            double foothills = noise.Fbm1D(u * frequency * 1.5 + 31, 3) * 0.4;
            // The detail amplitude grows with top, so summits are rugged and low ground stays
            // smoother.
            double detail = (noise.Fbm1D(u * frequency * 10 + 77, 4) - 0.5) * (0.06 + top * 0.16)
                          + (noise.Fbm1D(u * frequency * 40 + 13, 2) - 0.5) * top * 0.06;
            return Math.Max(top, foothills) + detail;
        };
    }

    /// <summary>Ступенчатое плато: крутой уступ и ровный верх.</summary>
    private static double Plateau(double n)
    {
        // levels spans 0 to 1.998, which gives two tiers. Each tier stays flat for its first 0.55,
        // then climbs: quadratically up to frac 0.65, then easing by square root into the next
        // level. Example: n = 0.5 gives levels 0.84, frac ≈ 0.64 and r ≈ 0.39, for a result of ≈
        // 0.20.
        double levels = Math.Clamp(0.42 + (n - 0.5) * 3.6, 0, 0.999) * 2;
        double level = Math.Floor(levels);
        double frac = Math.Clamp((levels - level - 0.55) / 0.45, 0, 1);
        double r = frac < 0.65 ? 0.4 * Math.Pow(frac / 0.65, 2) : 0.4 + 0.6 * Math.Sqrt((frac - 0.65) / 0.35);
        return (level + r) / 2;
    }

    /// <param name="outline">Готовый профиль (полоска вдоль оси), обойдя общий.</param>
    /// <param name="forest">Верхушки хребта порублены деревьями.</param>
    private static void Ridge(Canvas canvas, UniverseScene scene, double baseV, double height,
                              double frequency, Rgb color, int seedOffset, bool snow, double haze,
                              double snowFrom = 0.72, bool winterCover = false, double peaks = 0,
                              Func<double, double>? outline = null, bool forest = false)
    {
        // noise drives the crest line and texture drives the surface. Both depend on seedOffset,
        // so each band gets its own pattern.
        var noise = new ValueNoise(scene.Recipe.Seed + seedOffset);
        var texture = new ValueNoise(scene.Recipe.Seed + seedOffset + 1);
        double aspect = canvas.Aspect;
        // distance is the colour that the haze blends toward at the very end.
        Rgb distance = scene.Palette.Haze.Lerp(scene.Palette.SkyHorizon.Lerp(scene.Palette.SkyTop, 0.35), 0.5);

        // Ночью и в сумерки снег подсвечен цветом неба.
        double frost = scene.Recipe.Time == TimeOfDay.Night ? 0.7 : scene.Recipe.Time == TimeOfDay.Dusk ? 0.2 : 0;
        // The snow base is white tinted a quarter toward the horizon sky. frost then pulls it
        // toward the lightened zenith colour, by 70% at night.
        Rgb snowColor = scene.Shade(Rgb.White.Lerp(scene.Palette.SkyHorizon, 0.25), 0.2).Lerp(scene.Palette.SkyTop.Lighten(0.2), frost);
        // Непогода: рассеянный свет, более серые тона и сильнее дымка.
        var (diffuse, weatherLight) =
            scene.Weather == Weather.Storm ? (0.35, 0.6) :
            scene.Weather is Weather.Snow ? (0.6, 0.3) : (1.0, 0.0);
        // Bad weather greys the snow toward the sky mix and multiplies the haze by 1 +
        // weatherLight, capped at 0.8. A storm turns haze 0.55 into 0.88, which is clamped to 0.8.
        snowColor = snowColor.Lerp(scene.Palette.SkyHorizon.Lerp(scene.Palette.SkyTop, 0.5), weatherLight * 0.6);
        haze = Math.Min(0.8, haze * (1 + weatherLight));

        float gray = (color.R + color.G + color.B) / 3;
        // The band is desaturated toward its mean channel value and darkened in proportion to
        // weatherLight. Clear weather leaves the colour unchanged.
        color = color.Lerp(new Rgb(gray, gray, gray), weatherLight * 0.8).Darken(weatherLight * 0.2);

        var layout = scene.Layout;
        double horizon = scene.HorizonV;
        if (layout.Terrain is Terrain.Plains or Terrain.Mesas || !scene.Recipe.Profile.HasSky)
        {
            // Plains, mesas and skyless themes never get summits. This also turns off the facet
            // and snow-streak branches, which test peaks.
            peaks = 0;
        }

        // When peaks is above 0, a supplied outline takes precedence over generated Summits.
        // Otherwise the summit function returns 0 and is not consulted.
        Func<double, double> summits = peaks > 0 ? outline ?? Summits(scene.Recipe.Seed + seedOffset + 7, frequency, noise) : _ => 0;
        // snowLine is a v position, and snow shows in columns whose crest rises above it. baseV
        // 0.4, height 0.2 and snowFrom 0.55 give 0.29.
        double snowLine = baseV - height * snowFrom;

        double topOf(double u)
        {
            double chain = noise.Fbm1D(u * frequency, 5);
            // peaks blends the noise chain toward the summit outline. A value of 1 uses only the
            // outline; 0.6 mixes 60% of it in.
            if (peaks > 0) chain += (summits(u) - chain) * peaks;

            // A valley scales the chain from 0.45 in the middle to 1.95 at both edges. A LonePeak
            // outline is exempt, so its mountain keeps its shape.
            double shape = layout.Terrain switch
            {
                Terrain.Plains => chain * 0.35,                            // ровная цепь
                Terrain.Valley when outline == null => chain * (0.45 + 1.5 * Math.Pow(Math.Abs(u - 0.5) * 2, 1.6)), // долина: края выше середины
                Terrain.Mesas => Plateau(noise.Fbm1D(u * frequency, 2)) * 0.8 + (chain - 0.5) * 0.06,
                _ => chain,
            };

            // v grows downward, so a larger shape lifts the crest higher in the frame.
            double v = baseV - shape * height;

            // у берега хребет опускается к горизонту
            if (layout.Terrain == Terrain.Coast)
            {
                // toShore is positive on the land side. Within 0.12 of the shore, a smoothstep
                // pulls the crest down to the horizon, and on the sea side the crest lies on it.
                // At 0.06 inland, t = 0.5 and the crest keeps half its rise.
                double toShore = layout.SeaOnLeft ? u - layout.ShoreU : layout.ShoreU - u;
                double t = Math.Clamp(toShore / 0.12, 0, 1);
                v = horizon + (v - horizon) * t * t * (3 - 2 * t);
            }

            // The clamp keeps every crest at least 0.04 below the top edge.
            return Math.Max(0.04, v);
        }

        var tops = new double[canvas.Width];
        var slopes = new double[canvas.Width];
        for (int i = 0; i < canvas.Width; i++)
        {
            // Columns are sampled at pixel centres. The slope is a central difference over ±0.012
            // in u and is positive where the crest drops toward the right.
            double u = (i + 0.5) / canvas.Width;
            tops[i] = topOf(u);
            slopes[i] = (topOf(u + 0.012) - topOf(u - 0.012)) / 0.024;
        }

        // Наклоны профиля, сглаженного в нескольких масштабах: чем глубже под гребнем, тем шире сглаживание.
        var blurRadii = new[] { 0.004, 0.009, 0.018, 0.035, 0.07, 0.14 };
        var levelSlopes = new double[blurRadii.Length][];
        var prefix = new double[canvas.Width + 1];
        // Prefix sums make every box blur cost one subtraction per column, whatever the radius.
        for (int i = 0; i < canvas.Width; i++) prefix[i + 1] = prefix[i] + tops[i];
        for (int level = 0; level < blurRadii.Length; level++)
        {
            int radius = Math.Max(1, (int)(blurRadii[level] * canvas.Width));
            var blurred = new double[canvas.Width];

            for (int i = 0; i < canvas.Width; i++)
            {
                int left = Math.Max(0, i - radius), right = Math.Min(canvas.Width, i + radius + 1);
                // Windows are clipped at the frame edges and divided by their real length, so the
                // edge columns are not darkened.
                blurred[i] = (prefix[right] - prefix[left]) / (right - left);
            }

            levelSlopes[level] = new double[canvas.Width];
            int half = Math.Max(1, radius / 2);
            for (int i = 0; i < canvas.Width; i++)
            {
                int left = Math.Max(0, i - half), right = Math.Min(canvas.Width - 1, i + half);
                // The slope of the blurred profile is taken over ±half the radius and converted
                // back to units per u.
                levelSlopes[level][i] = (blurred[right] - blurred[left]) / ((double)(right - left) / canvas.Width);
            }
        }

        bool sharp = layout.Terrain != Terrain.Mesas && scene.Recipe.Profile.HasSky;
        // Facet size grows with band height, and detail shrinks with it inside 1–3. A height of
        // 0.1 gives detail 3; 0.3 gives 1.
        var facets = new RockFacets(texture, aspect, seedOffset * 131)
        {
            Size = 0.002 + height * 0.022,
            Tall = 3.4,
            Detail = Math.Clamp(0.3 / Math.Max(height, 0.01), 1.0, 3.0),
        };
        bool mesa = layout.Terrain == Terrain.Mesas && scene.Recipe.Profile.HasSky;

        // Hazier and farther bands get stronger face contrast, so their relief still reads through
        // the haze.
        double faceStrength = haze >= 0.3 ? 0.75 : haze >= 0.1 ? 0.6 : 0.45;

        var treeNoise = new ValueNoise(scene.Recipe.Seed + seedOffset + 3);

        double SlopeAt(int column, double depth)
        {
            // The blur level is chosen by depth below the crest, and the two bracketing levels are
            // interpolated. Depth 0.02 gives a reach of 0.024, which lies between 0.018 and 0.035,
            // so t ≈ 0.35 from level 2 toward level 3. At a reach of 0.14 or more, t clamps to the
            // coarsest level.
            double reach = Math.Max(blurRadii[0], depth * 1.2);
            int blur = 0;
            while (blur < blurRadii.Length - 2 && blurRadii[blur + 1] < reach) blur++;
            double t = Math.Clamp((reach - blurRadii[blur]) / (blurRadii[blur + 1] - blurRadii[blur]), 0, 1);
            return levelSlopes[blur][column] * (1 - t) + levelSlopes[blur + 1][column] * t;
        }

        double ForestProfile(double u)
        {
            // This is a triangle wave with 180·aspect teeth per frame width, squared into pointed
            // treetops about 0.007 tall.
            double x = u * aspect * 180;
            double tooth = 1 - Math.Abs((x - Math.Floor(x)) * 2 - 1);
            return tooth * tooth * 0.007 * (0.5 + treeNoise.Fbm1D(u * 40, 2));
        }

        canvas.Shade((u, v, current) =>
        {
            int i = Math.Min(canvas.Width - 1, (int)(u * canvas.Width));
            double top = tops[i];
            double forestMass = forest ? ForestProfile(u) : 0;

            // Pixels above the crest, or above the treetops, return null and keep what the earlier
            // layers painted.
            if (v < top - forestMass) return null;

            // depth runs from 0 at the crest to 1 at one band height below it.
            double depth = Math.Clamp((v - top) / height, 0, 1);
            // horizontal lights soft bands from the crest slope. face lights sharp bands from the
            // blurred slope matched to depth. LightSide flips which slope counts as lit.
            double horizontal = Math.Clamp(slopes[i] * 2.5 * -scene.LightSide, -1, 1);
            double hillSlope = SlopeAt(i, v - top);
            double face = Math.Tanh(hillSlope * 3.0 * -scene.LightSide);

            // diffuse flattens both lighting terms under storm and snow weather.
            double sunFacing = (sharp ? face * faceStrength : horizontal * 0.6 * (1 - depth * 0.7)) * diffuse;

            // Тень там, где сглаженный наклон резко меняется по соседним столбцам.
            double shade = sharp
                ? Math.Clamp(Math.Abs(SlopeAt(Math.Min(canvas.Width - 1, i + 2), v - top) - SlopeAt(Math.Max(0, i - 2), v - top)) * 2.5, 0, 1) * 0.5
                : 0;

            double coarse = (texture.Fbm(u * aspect * 9, v * 12, 3) - 0.5) * 0.30;
            double fine = (texture.Fbm(u * aspect * 34 + 50, v * 30, 2) - 0.5) * 0.20;
            double micro = (texture.Fbm(u * aspect * 90 + 140, v * 70, 2) - 0.5) * 0.16 * (0.4 + peaks * 0.6);
            double snowCurvature = peaks > 0 ? texture.Fbm(u * aspect * 28 + 90, v * 3.5, 3) - 0.5 : 0;
            double grain = coarse + fine + micro + snowCurvature * 0.45 * peaks * (1 - depth * 0.6);

            double albedo = 0.5;
            double sceneLighting = 0;
            // ridgeWeight is 0 for bands up to 0.12 tall and 1 from 0.32, so streaked snow texture
            // appears only on tall bands.
            double ridgeWeight = Math.Clamp((height - 0.12) / 0.2, 0, 1);

            bool winterHere = winterCover || (snow && top < snowLine);
            if (peaks > 0 && sharp && !mesa && !winterHere)
            {
                // голые пики: грани скалы
                RockLight r = facets.At(u, v);
                // Bare summits take their grain from the rock facets instead of from noise, damped
                // by the haze.
                grain = (r.Turn * 0.9 + r.Streaks * 0.6 + r.Gully * 0.35 + r.Veins * 0.3 + r.Cracks * 0.35 + r.Grain * 0.6) * (1 - haze * 0.6);
            }
            else if (peaks > 0 && sharp && !mesa && ridgeWeight > 0)
            {
                // On snowy summits the texture is sheared along the slope so that streaks follow
                // the fall line. The difference between samples three pixels to the left and right
                // acts as a light direction that fades with depth.
                double warp = Math.Tanh(hillSlope * 0.8) * (v - top) * 0.9;
                double xw = (u - warp) * aspect * 7 + 640;
                double yw = v * 2;
                double step = 3.0 / canvas.Width * aspect * 7;
                albedo = 1 - Math.Abs(texture.Fbm(xw, yw, 3) * 2 - 1);
                double left = 1 - Math.Abs(texture.Fbm(xw - step, yw, 3) * 2 - 1);
                double right = 1 - Math.Abs(texture.Fbm(xw + step, yw, 3) * 2 - 1);
                double depthFade = Math.Pow(1 - depth, 1.5);
                sceneLighting = Math.Tanh((right - left) * (canvas.Width / 6.0) * 0.12) * scene.LightSide * diffuse * depthFade;
                grain += (sceneLighting * 0.4 + (albedo - 0.5) * 0.12 * depthFade) * ridgeWeight;
            }

            if (mesa)
            {
                // Mesa strata are sine bands along v, plus a bright cap in the top 7% of the band
                // and streaks that fade with depth.
                grain += Math.Sin(v * 110 + texture.Fbm(u * aspect * 3, v * 3, 2) * 4) * 0.08
                       + (v - top < height * 0.07 ? 0.14 : 0)
                       + (texture.Fbm(u * aspect * 40 + 20, v * 2.5, 3) - 0.5) * 0.35 * (1 - depth);
            }

            // All terms fold into one brightness offset for scene.Shade, and depth darkens the
            // band toward its base.
            Rgb rock = scene.Shade(color, sunFacing + grain - depth * 0.2 - shade * 0.35);

            if (forest)
            {
                // Forest replaces the rock shading with fine canopy noise. With peaks the sun term
                // stays stronger.
                double canopy = (texture.Fbm(u * aspect * 150, v * 120, 2) - 0.5) * 0.7;
                rock = peaks > 0
                    ? scene.Shade(color, sunFacing * 0.85 + canopy - depth * 0.25 - shade * 0.3)
                    : scene.Shade(color, sunFacing * 0.5 + canopy - depth * 0.25);
            }

            if (winterCover)
            {
                // Winter cover keeps 80–92% snow, thinner where the coarse noise is dark or the
                // shade is strong.
                double coverage = Math.Clamp(0.92 - Math.Max(0, -coarse) * 2 - shade * 0.2, 0.8, 0.92);
                rock = rock.Lerp(scene.Shade(snowColor, sunFacing * 0.7 - depth * 0.2), coverage);
            }
            else if (snow && !mesa && top < snowLine)
            {
                double sparkle = texture.Fbm(u * aspect * 60, v * 9, 2);
                double snowFace = 1 - Math.Abs(texture.Fbm(u * aspect * 40 + 210, v * 10, 3) * 2 - 1);
                double chisel = 1 - Math.Abs(texture.Fbm(u * aspect * 10 + 320, v * 26, 2) * 2 - 1);
                double line = snowFace * 0.55 + chisel * 0.45;
                // snowIn pushes the local snow line down with noise and shade, scaled by how far
                // the crest rises above snowLine. High crests get long tongues of snow; crests
                // that barely reach it get only a fringe.
                double snowIn = (snowLine - top) * (0.35 + sparkle * 0.8 + shade * 1.3) * (0.35 + line * 0.95);
                snowIn += height * peaks * Math.Max(0, -snowCurvature) * 1.2 * line;
                snowIn += (0.5 - albedo) * height * 0.12;
                double dist = snowLine + snowIn - v;
                if (dist > 0)
                {
                    Rgb bright = scene.Shade(snowColor, sunFacing * 1.5 - shade * 0.5 - depth * 0.3 + (line - 0.5) * 0.8 + micro + sceneLighting * 0.3);
                    // support fades the snow in over 4% of the band height below its edge and
                    // thins it where the streak pattern is weak. It is capped at 0.92, so some
                    // rock shows through.
                    double support = Math.Clamp(dist / (height * 0.04), 0, 1) * (0.92 - Math.Max(0, 0.55 - line) * 1.9 - Math.Max(0, fine) * 1.4 - Math.Max(0, -micro) * 1.2);
                    rock = rock.Lerp(bright, Math.Clamp(support, 0, 0.92));
                }
                else if (dist > -height * 0.025)
                {
                    // A dark rim lies just under the snow edge, within 2.5% of the band height.
                    // Its shading is −0.28 at the edge and fades to 0 at the far side.
                    rock = scene.Shade(rock, -0.28 * (1 + dist / (height * 0.025)));
                }
            }
            else if (snow && mesa && scene.IsWinter && v - top < height * 0.035 * (0.6 + texture.Fbm(u * aspect * 50, 3, 2)))
                rock = rock.Lerp(scene.Shade(snowColor, sunFacing * 0.8), 0.85);

            // Haze is applied last, so every effect above fades equally toward the distance
            // colour.
            return rock.Lerp(distance, haze);
        });
    }
}
