/*
 * Builds trees and bushes from a few shared painters. Clump draws a wavy round foliage blob,
 * LeafMass an oval one with a noisy rim, Trunk a flared bark column, Branches a recursive fork,
 * and Blossom scatters petal dots. RoundTree and BlossomTree paint back to front, so later fills
 * cover earlier ones. Every painter draws from scene.Random, so inserting or reordering a call
 * changes every later tree. Vertical positions grow downward, and horizontal distances are divided
 * by the canvas aspect so that radii are measured in canvas height.
 */

namespace GarvoRix.Universe.Detail;

public static class Flora
{
    /// <summary>
    /// A broad round tree on its hill. A flared bark trunk forks low under a dome of
    /// leaf clumps: back clumps, shaded, sit behind bare branches and front clumps
    /// cover them. Winter leaves only bare branches, autumn warms the clumps toward
    /// gold and rust, and spring scatters blossom over the front clumps.
    /// </summary>
    public static void RoundTree(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb leaves)
    {
        var random = scene.Random;
        // ClumpColor draws two random values only in autumn, so the season also changes which
        // random numbers later clumps receive.
        Rgb ClumpColor()
        {
            if (scene.Season != Season.Autumn)
            {
                return leaves;
            }
            double warmth = random.Range(0, 0.14);                                  // gold through amber to rust
            // The autumn value is the leaf colour's red channel plus 0.1, and the blend keeps
            // 30–80% of the original leaves.
            var autumn = Rgb.FromHsv(warmth, 0.8, leaves.R + 0.1);
            return leaves.Lerp(autumn, random.Range(0.2, 0.7));
        }

        double aspect = canvas.Aspect;
        double trunkHalf = height * 0.065 / aspect;
        // The fork sits 30–38% of the height above the base.
        double fork = baseV - height * random.Range(0.3, 0.38);
        var bark = scene.Palette.GroundBottom.Lerp(Swatches.Flora.Bark, 0.65);

        Trunk(canvas, scene, u, baseV, fork, trunkHalf, bark);

        // Winter skips the crown and draws only a depth-4 branch tree rising from the fork, with
        // 2–3 forks per level, which makes between 31 and 121 line segments.
        if (scene.IsWinter)
        {
            Branches(canvas, scene, new Vec(u, fork + height * 0.02), -Math.PI / 2, height * 0.3,
                     trunkHalf * aspect * 1.6, 4, bark);
            return;
        }

        // The crown centre is 64% of the height above the base, with a half-size of 36%.
        double crownV = baseV - height * 0.64;
        double crownHalf = height * 0.36;
        int clumpCount = 9 + random.Next(4);
        var clumps = new List<(Vec At, double Radius, bool Back)>();
        for (int i = 0; i < clumpCount; i++)
        {
            double angle = random.Range(0, 2 * Math.PI);
            double reach = crownHalf * Math.Sqrt(random.NextDouble()) * 0.8;      // even fill
            // Clumps fill an ellipse 1.25 half-sizes wide and 0.85 tall, reaching out to 80% of
            // crownHalf.
            var at = new Vec(u + Math.Cos(angle) * reach * 1.25 / aspect, crownV + Math.Sin(angle) * reach * 0.85);
            clumps.Add((at, crownHalf * random.Range(0.45, 0.62), random.Chance(0.4)));
        }
        // Three fixed clumps always cover the top and the lower left and right of the crown,
        // whatever the random draw; only the top one carries the Back flag.
        clumps.Add((new Vec(u, crownV - crownHalf * 0.25), crownHalf * 0.5, true));               // domed crown
        clumps.Add((new Vec(u - crownHalf * 0.3 / aspect, crownV + crownHalf * 0.3), crownHalf * 0.5, false));
        clumps.Add((new Vec(u + crownHalf * 0.3 / aspect, crownV + crownHalf * 0.25), crownHalf * 0.5, false));

        // A dark shadow mass behind the whole crown.
        Clump(canvas, scene, new Vec(u, crownV), crownHalf * 0.75, scene.Shade(leaves, -0.5));

        // Clumps flagged Back are drawn here as the back layer, before the branches and shaded
        // 0.3 darker; sorting by V paints higher clumps first so lower ones overlap them.
        foreach (var (at, radius, _) in clumps.Where(c => c.Back).OrderBy(c => c.At.V))
        {
            Clump(canvas, scene, at, radius, scene.Shade(ClumpColor(), -0.3));
        }

        // Bare bark branches between the back and the front clumps, so the crown reads as depth.
        int stems = 3 + random.Next(2);
        for (int i = 0; i < stems; i++)
        {
            // stems is 3 or 4, so stems - 1 is never zero; lean spreads evenly from -1 to 1, for
            // example -1, 0, 1 when there are three.
            double lean = (i / (double)(stems - 1) - 0.5) * 2;
            var tip = new Vec(u + lean * crownHalf * 0.45 / aspect + random.Range(-0.1, 0.1) * crownHalf / aspect, crownV + random.Range(0.05, 0.35) * crownHalf);
            // The elbow lies 35% of the way across and 45% of the way up from the fork to the tip.
            var elbow = new Vec(u + (tip.U - u) * 0.35, fork - (fork - tip.V) * 0.45);
            double thick = trunkHalf * aspect * 1.1;
            canvas.DrawLine(new Vec(u, fork + height * 0.03), elbow, thick, scene.Shade(bark, -0.15));
            canvas.DrawLine(elbow, tip, thick * 0.6, scene.Shade(bark, -0.25));
        }

        // Unflagged clumps form the front layer, drawn over the branches in the same top-to-bottom
        // order, each with its own colour in autumn.
        foreach (var (at, radius, _) in clumps.Where(c => !c.Back).OrderBy(c => c.At.V))
        {
            var leafColor = ClumpColor();
            Clump(canvas, scene, at, radius, leafColor);

            // In spring about half of the front clumps get blossom dots.
            if (scene.Season == Season.Spring && random.Chance(0.5))
            {
                Blossom(canvas, scene, at, radius);
            }
        }
    }

    // A trunk flaring at its base and tapering up to the fork, each side with its own flare.
    private static void Trunk(Canvas canvas, UniverseScene scene, double u, double baseV, double forkV, double half, Rgb bark)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // Here height is the trunk's own length from base to fork.
        double height = baseV - forkV;
        var column = new List<Vec>();
        double flare = random.Range(1.7, 2.3), flareRight = random.Range(1.7, 2.3);
        for (int step = 0; step <= 10; step++)     // up the left side
        {
            double t = step / 10.0;
            // Width flares with the fourth power of the distance from the top: with flare 2 the
            // left side starts 2 half-widths out at the base and, after the 0.35 taper, ends 0.65
            // half-widths out at the fork.
            double width = 1 + (flare - 1) * Math.Pow(1 - t, 4);
            column.Add(new Vec(u - half * width * (1 - t * 0.35), baseV - t * height));
        }
        // The right side is walked top to bottom so the 22 points form one closed outline; its
        // separate flare makes the base uneven.
        for (int step = 10; step >= 0; step--)     // back down the right
        {
            double t = step / 10.0;
            double width = 1 + (flareRight - 1) * Math.Pow(1 - t, 4);
            column.Add(new Vec(u + half * width * (1 - t * 0.35), baseV - t * height));
        }
        // A random noise offset keeps the grain pattern different from trunk to trunk.
        int offset = random.Next(1000);
        canvas.FillPolygon(column, (pu, pv) =>
        {
            // The grain is stretched, with horizontal frequency 160 × aspect against 14
            // vertically, so streaks run up the trunk.
            double grain = (scene.Noise.Fbm((pu - u) * aspect * 160 + offset, pv * 14, 2) - 0.5) * 0.7;
            return scene.Shade(bark, scene.Round(pu, u, half * 1.3) * 0.75 + grain);
        });
    }

    private static void Branches(Canvas canvas, UniverseScene scene, Vec from, double angle, double length,
                                 double thickness, int depth, Rgb bark)
    {
        var random = scene.Random;
        // The angle is measured with v pointing downward, so -π/2 points straight up.
        var tip = new Vec(from.U + Math.Cos(angle) * length / canvas.Aspect, from.V + Math.Sin(angle) * length);
        canvas.DrawLine(from, tip, Math.Max(0.0012, thickness), scene.Shade(bark, -0.2));
        // depth counts the levels still to draw; at zero only this segment is drawn.
        if (depth == 0)
        {
            return;
        }
        int forks = 2 + (random.Chance(0.3) ? 1 : 0);
        for (int fork = 0; fork < forks; fork++)
        {
            // forks is 2 or 3, so forks - 1 is never zero; spread runs from -0.55 to 0.55 radians
            // across the children, plus ±0.2 of jitter.
            double spread = (fork / (double)(forks - 1) - 0.5) * 1.1;
            // Each level is 60–78% as long and 62% as thick as its parent, and the Math.Max above
            // keeps widths from going below 0.0012.
            Branches(canvas, scene, tip, angle + spread + random.Range(-0.2, 0.2), length * random.Range(0.6, 0.78), thickness * 0.62, depth - 1, bark);
        }
    }

    private static void Blossom(Canvas canvas, UniverseScene scene, Vec at, double radius)
    {
        var random = scene.Random;
        // Petals share hue 0.93 with a low saturation of 0.15–0.4; at night they blend halfway
        // toward the foliage colour.
        var petal = Rgb.FromHsv(0.93, random.Range(0.15, 0.4), 1).Lerp(scene.Palette.Foliage, scene.IsNight ? 0.5 : 0);
        for (int bud = 0; bud < 12; bud++)
        {
            double angle = random.Range(0, 2 * Math.PI);
            // The square root of a uniform draw spreads the dots evenly over the disc, within 85%
            // of the clump radius.
            double reach = radius * Math.Sqrt(random.NextDouble()) * 0.85;
            var position = new Vec(at.U + Math.Cos(angle) * reach / canvas.Aspect,
                                   at.V + Math.Sin(angle) * reach);
            // Dots above the clump centre brighten by 0.2 and those below darken by 0.1.
            canvas.FillCircle(position, radius * random.Range(0.06, 0.11),
                scene.Shade(petal, at.V - position.V > 0 ? 0.2 : -0.1));
        }
    }

    /// <summary>A low bush: three or four overlapping leaf clumps side by side.</summary>
    public static void Bush(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb leaves)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // lobes is 3 or 4, so lobes - 1 is never zero; the centres spread evenly over 1.4 × size
        // and are raised 0.8 radius so each clump sits near the base line.
        int lobes = 3 + random.Next(2);
        for (int lobe = 0; lobe < lobes; lobe++)
        {
            double spread = (lobe / (double)(lobes - 1) - 0.5) * size * 1.4 / aspect;
            double radius = size * random.Range(0.45, 0.6);
            Clump(canvas, scene, new Vec(u + spread, baseV - radius * 0.8), radius, leaves);
        }
    }

    /// <summary>A single oval leaf mass with a ragged rim: a dome on a slightly
    /// flatter base.</summary>
    public static void LeafMass(Canvas canvas, UniverseScene scene, Vec at, double radius, Rgb leaves)
    {
        double aspect = canvas.Aspect;
        double halfWidth = radius * 1.25 / aspect;
        // The bounds leave a 15% horizontal margin and cover 1.1 radii above and 0.95 below,
        // giving the noisy rim room.
        canvas.FillRect(at.U - halfWidth * 1.15, at.V - radius * 1.1,
                        at.U + halfWidth * 1.15, at.V + radius * 0.95, (pu, pv) =>
        {
            double x = (pu - at.U) / halfWidth;
            // Below the centre, y is normalised by 0.8 radius, so the base ends 0.8 radius down
            // and is flatter than the dome.
            double y = (pv - at.V) / (pv < at.V ? radius : radius * 0.8);
            double r = Math.Sqrt(x * x + y * y);
            // The rim threshold is 1 when the noise is 0.35 and shrinks as the noise rises, for
            // example to about 0.80 at 0.8; pixels beyond it get null instead of a colour.
            double rim = 1 - (scene.Noise.Fbm(pu * aspect * 45, pv * 45, 3) - 0.35) * 0.45;
            if (r > rim)                      // an uneven silhouette: bumpy rim, ragged patches in it
            {
                return null;
            }
            double mottle = (scene.Noise.Fbm(pu * aspect * 150 + 20, pv * 150, 2) - 0.5) * 0.55;
            // Noise below 0.42 opens dark gaps in the mass.
            double gap = scene.Noise.Fbm(pu * aspect * 30 + 70, pv * 30, 3) < 0.42 ? -0.3 : 0;
            // The tone is lit toward the top through -y, rounded across the width, and darkened by
            // 0.6 for each unit of radius past 0.75.
            return scene.Shade(leaves, scene.Round(pu, at.U, halfWidth) * 0.45 - y * 0.45
                - Math.Max(0, r - 0.75) * 0.6 + mottle + gap);
        });
    }

    /// <summary>
    /// One leaf clump: a round blob of foliage with a wavy rim, lit from above and
    /// darker underneath. Clumps that are broad on screen get individual leaf
    /// highlights and gaps; small ones a fine mottle.
    /// </summary>
    public static void Clump(Canvas canvas, UniverseScene scene, Vec at, double radius, Rgb leaves)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        double halfWidth = radius / aspect;
        int wave = 7 + random.Next(5);
        double phase = random.Range(0, 2 * Math.PI);
        var silhouette = new Vec[48];
        for (int i = 0; i < 48; i++)
        {
            double angle = 2 * Math.PI * i / 48;
            // |sin(angle·wave/2 + phase)| repeats every 2π/wave, so the rim has wave bumps (7–11)
            // that swing between 0.9 and 1.0 of the radius.
            double r = radius * (0.9 + 0.1 * Math.Abs(Math.Sin(angle * wave / 2 + phase)));
            silhouette[i] = new Vec(at.U + Math.Cos(angle) * r / aspect, at.V + Math.Sin(angle) * r);
        }
        // Scaling the noise frequency by 13 / radius gives every clump about the same number of
        // leaf highlights, whatever its size.
        double leafScale = 13 / radius;
        int offset = random.Next(1000);
        bool fine = radius * canvas.Height >= 6;                                // broad enough on screen for leaf detail
        canvas.FillPolygon(silhouette, (pu, pv) =>
        {
            double level = scene.Round(pu, at.U, halfWidth);
            double depth = Math.Clamp((pv - at.V) / radius, -1, 1);             // 0 widest, -1 top rim, 1 underside
            double dx = (pu - at.U) / halfWidth;
            // toFront starts past 0.75 of the radius: at the bottom edge (dx 0, depth 1) it is
            // 0.25 × 1.4 = 0.35, and at the top edge 0.1.
            double toFront = Math.Max(0, Math.Sqrt(dx * dx + depth * depth) - 0.75)
                             * (depth > 0 ? 1.4 : 0.4);                         // darken the rim, more underneath
            // The top rim gains 0.55 from -depth and the underside loses 0.55.
            double baseTone = level * 0.5 - depth * 0.55 - toFront;
            if (fine)
            {
                var leaf = scene.Noise.Fbm(pu * aspect * leafScale + offset, pv * leafScale * 1.3, 2);
                baseTone += leaf > 0.6 ? 0.3 * Math.Max(0.3, 1 - depth)         // lit leaves, brighter on top
                          : leaf < 0.38 ? -0.3                                  // gaps in the foliage
                          : 0;                                                  // the body stays a flat mass
            }
            else
            {
                // Small clumps get a plain fine mottle of up to ±0.35.
                baseTone += (scene.Noise.Fbm(pu * aspect * 70, pv * 70, 2) - 0.5) * 0.7;
            }
            return scene.Shade(leaves, baseTone);
        });
    }

    /// <summary>
    /// A tree in flower: a bark trunk with bare branches, an oval crown of blossom
    /// masses with smaller lighter clumps over it, and petals strewn on the ground below.
    /// </summary>
    public static void BlossomTree(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb blossom)
    {
        var random = scene.Random;
        double aspect = canvas.Aspect;
        // The trunk half-width is 9% of the height, wider than RoundTree's 6.5%.
        double trunkHalf = height * 0.09 / aspect;
        double fork = baseV - height * 0.66;
        double crownHalf = height * 0.34;
        var bark = scene.Palette.GroundBottom.Lerp(Swatches.Flora.BlossomTreeBark, 0.7);

        // Ground petals are drawn first so the trunk covers the ones behind it; they spread 1.7
        // crown half-widths either side and from 0.016 × height above to 0.04 × height below the
        // base.
        for (int petal = 0; petal < 40; petal++)
        {
            var at = new Vec(u + random.Range(-1, 1) * crownHalf * 1.7 / aspect,
                             baseV + random.Range(-0.004, 0.01) * height * 4);
            canvas.FillCircle(at, height * random.Range(0.006, 0.012),
                scene.Shade(blossom, random.Range(-0.1, 0.3)), 0.8);
        }

        // The trunk ends half a crown half-size below the fork, inside the crown, so the leaf
        // masses hide its top.
        Trunk(canvas, scene, u, baseV, fork + crownHalf * 0.5, trunkHalf, bark);
        // Two depth-2 branches leave at 1.05 radians either side of vertical.
        foreach (double lean in new[] { -1.0, 1.0 })
        {
            Branches(canvas, scene, new Vec(u, fork + crownHalf * 0.55), -Math.PI / 2 + lean * 1.05,
                     height * 0.17, trunkHalf * aspect * 1.1, 2, bark);
        }

        // Five leaf masses across an oval crown, left to right, larger and higher toward the middle.
        for (int clump = 0; clump < 5; clump++)
        {
            // span takes the values -1, -0.5, 0, 0.5 and 1 across the five masses.
            double span = clump / 4.0 * 2 - 1;
            // crownSide is 1 in the middle and √0.2 ≈ 0.45 at the ends; the middle mass therefore
            // sits 0.15 crownHalf above the fork with radius 0.75 crownHalf, and the end masses
            // about 0.02 below it with radius about 0.64.
            double crownSide = Math.Sqrt(1 - span * span * 0.8);
            var center = new Vec(u + span * crownHalf * 1.15 / aspect, fork + crownHalf * (0.15 - crownSide * 0.3));
            // Alternate masses are shaded 0.1 darker so that neighbours stand apart.
            LeafMass(canvas, scene, center, crownHalf * (0.55 + crownSide * 0.2), clump % 2 == 0 ? blossom : scene.Shade(blossom, -0.1));
        }

        int blossoms = 7 + random.Next(4);
        for (int i = 0; i < blossoms; i++)
        {
            // Smaller, lighter clumps follow the upper arc of the crown: side is the height of a
            // semicircle at span, which lifts the central clumps highest.
            double span = random.Range(-0.85, 0.85);
            double side = Math.Sqrt(1 - span * span);
            var at = new Vec(u + span * crownHalf * 1.7 / aspect * 0.9, fork - side * crownHalf * 0.55 + crownHalf * 0.1);
            Clump(canvas, scene, at, crownHalf * random.Range(0.22, 0.32), blossom.Lighten(0.08));
        }

        // Loose petals are drawn last, over the trunk and masses, between 0.3 crownHalf below the
        // fork and the base.
        for (int strewn = 0; strewn < 10; strewn++)
        {
            var at = new Vec(u + random.Range(-1.2, 1.2) * crownHalf * 1.7 / aspect,
                             random.Range(fork + crownHalf * 0.3, baseV));
            canvas.FillCircle(at, height * 0.007, blossom.Lighten(0.3), 0.85);
        }
    }
}
