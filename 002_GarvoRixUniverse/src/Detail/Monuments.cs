/*
 * Paints standing monuments: a stele on a stepped foot, a cairn of stacked blocks, a carved disc
 * and a leaning shard. Each one builds its outline from a base point and a size. It then shades
 * every pixel through scene.Shade, with noise layers for grain, chips and tool marks, plus moss
 * outside winter on mossy profiles. Faces are drawn back to front so nearer fills cover farther
 * ones. Counts and placements come from scene.Random, so the number of draws each call makes
 * changes what later draws from that source return.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

public static class Monuments
{
    // --- Upright monument carved from one stone ----------------------------

    public enum SteleTop { Rounded, Pointed }

    /// <summary>An upright monument carved from one stone: a tapered shaft on a stepped
    /// foot, ending in a rounded or a pointed top. Moss and lichen weather it outside
    /// winter, cracks run in from its edges, and a framed panel carries an inscription
    /// that glows when the stele is given a glow colour and the lights are on.</summary>
    public static void Stele(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, Rgb stone, SteleTop top, Rgb? glow = null)
    {
        double aspect = canvas.Aspect;
        IRandomSource random = scene.Random;
        // side points away from scene.LightSide, and the stele's side faces and step sides are
        // drawn there as shadowed faces.
        double half = height * 0.17 / aspect, side = -scene.LightSide;
        double notch = half * 0.3;
        // A random offset added to every noise x coordinate, so each stele samples a different
        // patch of noise.
        int grain = random.Next(1000);
        bool mossy = !scene.IsWinter && scene.Recipe.Profile.Mossy;
        Rgb moss = scene.Palette.Foliage.Lerp(Swatches.Monuments.Moss, 0.4);
        Rgb lichen = Swatches.Monuments.Lichen;

        // Gives every face its stone shading: tone, plus broad noise and fine chips each centred
        // by subtracting 0.5. mossBias raises the cover value. Above 0.72, moss blends in at five
        // times the excess, capped at 0.8, so cover 0.82 gives 0.5. Otherwise, fine noise above
        // 0.8 adds lichen flecks at a fixed 0.4.
        Rgb Weathered(double pu, double pv, double tone, double mossBias)
        {
            double noise = (scene.Noise.Fbm(pu * aspect * 25 + grain, pv * 25, 3) - 0.5) * 0.35;
            double chip = (scene.Noise.Fbm(pu * aspect * 240 + grain, pv * 240, 2) - 0.5) * 0.3;
            Rgb shaped = scene.Shade(stone, tone + noise + chip);
            if (!mossy) return shaped;
            double cover = scene.Noise.Fbm(pu * aspect * 40 + grain + 50, pv * 40, 3) + mossBias;
            if (cover > 0.72)
                return shaped.Lerp(scene.Shade(moss, tone * 0.6), Math.Clamp((cover - 0.72) * 5, 0, 0.8));
            if (scene.Noise.Fbm(pu * aspect * 120 + grain + 90, pv * 120, 2) > 0.8)
                return shaped.Lerp(scene.Shade(lichen, tone * 0.5), 0.4);
            return shaped;
        }

        // A terraced socket the stele stands in.
        void Step(double halfWidth, double bottom, double blockTop, double mossBias)
        {
            // Draws the shadowed side face and the lit top face first, both pushed back by setBack
            // and raised by setBack·aspect·0.5. The front rectangle then covers their shared edge.
            double setBack = halfWidth * 0.3;
            canvas.FillPolygon(new[]
            {
                new Vec(u + side * halfWidth, bottom),
                new Vec(u + side * (halfWidth + setBack), bottom - setBack * aspect * 0.5),
                new Vec(u + side * (halfWidth + setBack), blockTop - setBack * aspect * 0.5),
                new Vec(u + side * halfWidth, blockTop),
            }, (pu, pv) => Weathered(pu, pv, -0.55, mossBias));
            canvas.FillPolygon(new[]
            {
                new Vec(u - halfWidth, blockTop), new Vec(u + halfWidth, blockTop),
                new Vec(u + halfWidth + side * setBack, blockTop - setBack * aspect * 0.5),
                new Vec(u - halfWidth + side * setBack, blockTop - setBack * aspect * 0.5),
            }, (pu, pv) => Weathered(pu, pv, 0.35, mossBias + 0.1));
            canvas.FillRect(u - halfWidth, blockTop, u + halfWidth, bottom,
                (pu, pv) => Weathered(pu, pv, scene.Round(pu, u, halfWidth) * 0.25 - 0.05, mossBias));
        }

        // The foot first — it frames the shaft — then the shaft's two sides.
        double step = height * 0.07;
        // The lower step is 1.7·half wide and 0.07·height tall; the upper step is 1.35·half wide
        // and 0.8 as tall. The lower step is mossier.
        Step(half * 1.7, baseV, baseV - step, 0.15);
        Step(half * 1.35, baseV - step, baseV - step * 1.8, 0.1);

        double footTop = baseV - step * 1.8;
        double shoulder = footTop - height * 0.72, head = half * 0.9;
        // capHeight is the top's height, found by turning head from u units into v units with
        // aspect: 0.9 of that for rounded tops and 1.5 for pointed ones. For height 0.4 and aspect
        // 1.5, head ≈ 0.0408 and capHeight ≈ 0.055 (rounded) or 0.092 (pointed).
        double capHeight = top == SteleTop.Rounded ? head * aspect * 0.9 : head * aspect * 1.5;
        double slabTop = shoulder - capHeight;

        var outline = new List<Vec>
        {
            new(u - half, footTop), new(u + half, footTop), new(u + head, shoulder),
        };
        if (top == SteleTop.Rounded)
        {
            const int arcSegments = 12;
            // Angles π/12 to 11π/12 trace the upper half-ellipse from right to left, with
            // horizontal radius head and vertical radius capHeight. The end angles are left out
            // because the shoulder points already supply them.
            for (var i = 1; i < arcSegments; i++)
            {
                double angle = Math.PI * i / arcSegments;
                outline.Add(new Vec(u + Math.Cos(angle) * head, shoulder - Math.Sin(angle) * capHeight));
            }
        }
        else
        {
            outline.Add(new Vec(u + head * 0.7, shoulder - capHeight * 0.35));
            outline.Add(new Vec(u, shoulder - capHeight));
            outline.Add(new Vec(u - head * 0.7, shoulder - capHeight * 0.35));
        }
        outline.Add(new Vec(u - head, shoulder));

        // The shadowed side face.
        canvas.FillPolygon(new[]
        {
            new Vec(u + side * half, footTop), new Vec(u + side * (half + notch), footTop - notch * aspect * 0.4),
            new Vec(u + side * (head + notch), shoulder - notch * aspect * 0.4), new Vec(u + side * head, shoulder),
        }, (pu, pv) => Weathered(pu, pv, -0.6, (pv - shoulder) / (footTop - shoulder) * 0.2));
        // The front face is drawn after the side face, which sits notch further toward side and
        // notch·aspect·0.4 higher, so only the side face's outer strip shows.
        canvas.FillPolygon(outline,
            (pu, pv) =>
            {
                double ledge = (pu - u) / half;
                double bevel = 0;
                // The outer 14% at each edge forms a bevel: the edge on the side half is lifted by
                // 0.25 and the other edge is darkened by 0.3.
                if (Math.Abs(ledge) > 0.86)
                    bevel = ledge * -scene.LightSide > 0 ? 0.25 : -0.3;
                // depth runs from 0 at the foot to 1 at the top. The face therefore brightens by
                // up to 0.1 upward while its moss bias falls from 0.25 to 0.
                double depth = (footTop - pv) / (footTop - slabTop);
                return Weathered(pu, pv, 0.1 + bevel + depth * 0.1, (1 - depth) * 0.25);
            });

        // The framed panel cut into the face for the inscription.
        double line = Math.Max(0.0015, height * 0.008);
        var groove = scene.Shade(stone, -0.6);
        var lip = scene.Shade(stone, 0.45);
        // Each panel edge is a dark groove with a thinner, lighter lip one line width lower, which
        // makes it read as cut in.
        void CutGroove(Vec a, Vec b)
        {
            canvas.DrawLine(a, b, line, groove, 0.85);
            canvas.DrawLine(new Vec(a.U, a.V + line), new Vec(b.U, b.V + line), line * 0.6, lip, 0.5);
        }
        double inset = half * 0.22;
        double slotTop = shoulder + height * 0.03, slotBottom = footTop - height * 0.06;
        // The panel is inset 0.22·half from the foot width, which still lies within the narrower
        // head (0.9·half) at the shoulder.
        double slotLeft = u - half + inset, slotRight = u + half - inset;
        CutGroove(new Vec(slotLeft, slotTop), new Vec(slotRight, slotTop));
        CutGroove(new Vec(slotLeft, slotBottom), new Vec(slotRight, slotBottom));
        CutGroove(new Vec(slotLeft, slotTop), new Vec(slotLeft, slotBottom));
        CutGroove(new Vec(slotRight, slotTop), new Vec(slotRight, slotBottom));

        // The inscription: short strokes down the panel's axis with branches off either
        // side, lit when the stele carries a glow.
        bool lit = glow != null && scene.LightsOn;
        Rgb ink = lit ? glow.Value : groove;
        int lines = 3 + random.Next(2); // 3 or 4 lines.
        // Rows split the panel into lines + 1 pitches. With 3 lines, the strokes start 0.15, 0.4
        // and 0.65 of the way down the panel, and each is 0.175 of its height long.
        double rowPitch = (slotBottom - slotTop) / (lines + 1);
        for (var i = 0; i < lines; i++)
        {
            double v = slotTop + rowPitch * (i + 0.6);
            double reach = (slotRight - slotLeft) * 0.28; // Each arm spans 28% of the slot.
            var apex = new Vec(u, v);
            var strokeEnd = new Vec(u, v + rowPitch * 0.7);
            canvas.DrawLine(apex, strokeEnd, line * 1.2, ink);
            int forks = 2 + random.Next(2);
            for (var f = 0; f < forks; f++) // Branches off either side of the stroke.
            {
                // Each branch leaves the stroke 10% to 90% of the way down it, goes left or right,
                // and slants by up to a quarter pitch.
                double jut = v + rowPitch * 0.7 * random.Range(0.1, 0.9);
                double sideways = random.Chance(0.5) ? 1 : -1;
                double rake = random.Range(-0.25, 0.25) * rowPitch;
                canvas.DrawLine(new Vec(u, jut), new Vec(u + sideways * reach, jut + rake), line, ink);
            }
            if (lit) canvas.AddGlow(new Vec(u, v + rowPitch * 0.35), rowPitch * 0.8, glow.Value, 0.35);
        }

        // Cracks running in from either edge.
        int cracks = 1 + random.Next(3);
        for (var i = 0; i < cracks; i++)
        {
            double direction = random.Chance(0.5) ? -1 : 1;
            // Each crack starts on the left or right foot-width edge, at a random height on the
            // shaft.
            var start = new Vec(u + direction * half, random.Range(shoulder, footTop));
            for (var s = 0; s < 4; s++)
            {
                // Four inward steps of 10–25% of half each carry a crack 40–100% of half in. The
                // vertical drift of −4% to +6% of height favours running downward.
                var next = new Vec(start.U - direction * random.Range(0.1, 0.25) * half, start.V + random.Range(-0.04, 0.06) * height);
                canvas.DrawLine(start, next, line * 0.8, scene.Shade(stone, -0.7), 0.8);
                start = next;
            }
        }
    }

    // --- Unshaped pile stone -----------------------------------------------

    /// <summary>An unshaped pile of blocks, each a touch narrower than the one below.</summary>
    public static void Cairn(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb stone)
    {
        IRandomSource random = scene.Random;
        double aspect = canvas.Aspect;
        // Five to seven blocks are drawn bottom-up, so each block covers the top of the one
        // beneath it.
        int blocks = 5 + random.Next(3);
        double bottom = baseV, center = u;

        for (var i = 0; i < blocks; i++)
        {
            double slab = height / blocks * random.Range(0.85, 1.25);
            // halfWidth narrows with the index. With 5 blocks, the top one (i = 4) keeps 1 −
            // 4/6·0.7 ≈ 0.53 of the base width before the random factor.
            double halfWidth = height * 0.3 * (1 - i / (double)(blocks + 1) * 0.7) * random.Range(0.85, 1.1) / aspect;
            // The sideways drift accumulates from block to block, so the pile leans gradually.
            center += random.Range(-0.12, 0.12) * halfWidth;
            // middleV is the block's vertical middle: the block spans from bottom up to bottom −
            // slab.
            double centreU = center, middleV = bottom - slab / 2;

            var polygon = new Vec[20];
            for (var k = 0; k < polygon.Length; k++)
            {
                double angle = Math.PI * 2 * k / polygon.Length;
                // The fractional powers flatten the ellipse toward a rounded rectangle, more
                // strongly at the left and right sides than at the top and bottom.
                double du = Math.Sign(Math.Cos(angle)) * Math.Pow(Math.Abs(Math.Cos(angle)), 0.5) * halfWidth;
                double dv = Math.Sign(Math.Sin(angle)) * Math.Pow(Math.Abs(Math.Sin(angle)), 0.8) * slab / 2;
                polygon[k] = new Vec(centreU + du, middleV + dv);
            }

            Rgb tone = stone.Lerp(stone.Lighten(0.2), random.NextDouble());
            int grain = random.Next(1000);
            canvas.FillPolygon(polygon, (pu, pv) =>
            {
                // litBias runs from +0.3 at the block's upper edge to −0.3 at its lower edge; the
                // contact darkening covers the lowest 18%.
                double litBias = (middleV - pv) / (slab / 2) * 0.3; // Tops catch the sun, sides fall away.
                double grainShade = (scene.Noise.Fbm(pu * aspect * 300 + grain, pv * 300, 2) - 0.5) * 0.35;
                double contact = pv > middleV + slab * 0.32 ? -0.35 : 0; // Shadowed underside where the block sits upon the next.
                return scene.Shade(tone, scene.Round(pu, centreU, halfWidth) * 0.7 + litBias + grainShade + contact);
            });

            bottom -= slab * 0.85; // Consecutive blocks overlap slightly, so the seam is implied rather than drawn.
        }
    }

    // --- Round carved disc --------------------------------------------------

    /// <summary>A round carved disc standing on the ground: a raised rim, a band of carved
    /// segments between two thin grooves, and a cross at the centre, with a shadow cast
    /// to the side away from the light.</summary>
    public static void CarvedDisc(Canvas canvas, UniverseScene scene, double u, double baseV, double radius, Rgb stone)
    {
        double aspect = canvas.Aspect;
        // The centre sits one radius above baseV, so the disc touches the ground.
        var centre = new Vec(u, baseV - radius);
        double litSide = -scene.LightSide; // The side away from the light.
        Rgb moss = scene.Palette.Foliage.Lerp(Swatches.Monuments.Moss, 0.4);
        // rimU is the radius in u units. du below stays in aspect-scaled units so it compares
        // directly with dv and radius.
        double rimU = radius / aspect;

        // Undercut shadow cast away from the light.
        canvas.FillCircle(new Vec(u + litSide * radius * 0.12 / aspect, centre.V), radius, scene.Shade(stone, -0.7));

        // Painted over the shadow disc, which is shifted 0.12·radius toward litSide, so only a
        // dark crescent shows on that side.
        canvas.FillCircle(centre, radius, (pu, pv) =>
        {
            double du = (pu - u) * aspect, dv = pv - centre.V;
            double distance = Math.Sqrt(du * du + dv * dv) / radius; // 0 at the centre, 1 at the rim.
            double angle = Math.Atan2(dv, du);
            double tone = scene.Round(pu, u, rimU) * 0.35;

            // Zones by distance, from outside in: the rim, a back band notched by 24 dark teeth,
            // the segment band, and a cross whose arms are 0.06·radius wide, reaching out to 0.3.
            // The rest is a boss that brightens toward the centre, ringed by a dark band from 0.38
            // to 0.42.
            if (distance > 0.86)
                tone += distance > 0.93 ? 0.3 : -0.25; // Rim wall and its dark inner edge.
            else if (distance > 0.72)
                tone += Math.Sin(angle * 24) > 0.4 ? -0.4 : 0.05; // The rim's chipped back band.
            else if (distance > 0.42)
            {
                // A band of twelve carved segments, each raised or sunk, between two thin grooves.
                double ring = (angle + Math.PI) / (Math.PI * 2) * 12;
                // ring maps the angle to 0–12. A segment fills the middle of each twelfth, where
                // the fraction is within 0.32 of 0.5, for distances 0.47 to 0.67. The gaps darken
                // by 0.1, and grooves at 0.44 and 0.7 darken by a further 0.4.
                if (Math.Abs(ring - Math.Floor(ring) - 0.5) < 0.32 && Math.Abs(distance - 0.57) < 0.1)
                    tone += Texture.Hash((int)ring, 7) > 0.5 ? 0.2 : -0.35;
                else tone -= 0.1;
                tone += Math.Abs(distance - 0.44) < 0.015 || Math.Abs(distance - 0.7) < 0.015 ? -0.4 : 0;
            }
            else if ((Math.Abs(du) < radius * 0.06 || Math.Abs(dv) < radius * 0.06) && distance < 0.3)
                tone -= 0.5; // The cross at the centre.
            else
                tone += distance > 0.38 ? -0.3 : 0.25 - distance * 0.4;

            // Fine tool marks, and grain everywhere.
            double toolMark = Math.Abs(scene.Noise.Fbm(pu * aspect * 16 + 3, pv * 16, 3) - 0.5) < 0.012 ? -0.4 : 0;
            double grain = (scene.Noise.Fbm(pu * aspect * 90, pv * 90, 2) - 0.5) * 0.3;
            // Tool marks are the thin contours where the noise passes within 0.012 of 0.5. Moss
            // below blends toward a tone without marks or grain.
            Rgb result = scene.Shade(stone, tone + toolMark + grain);

            // Moss clings mostly to the lower half.
            double cover = scene.Noise.Fbm(pu * aspect * 30 + 60, pv * 30, 3) + Math.Max(0, dv / radius) * 0.3;
            // Moss cover gains up to 0.3 toward the bottom edge. Above 0.68, moss blends in at
            // five times the excess, capped at 0.8.
            return !scene.IsWinter && scene.Recipe.Profile.Mossy && cover > 0.68
                ? result.Lerp(scene.Shade(moss, tone * 0.6), Math.Clamp((cover - 0.68) * 5, 0, 0.8))
                : result;
        });
    }

    // --- Leaning monolith ---------------------------------------------------

    /// <summary>A slab standing on end with a slanted head, leaning slightly off true, one
    /// face lit and one in shadow, with glowing lines of energy climbing its face.</summary>
    public static void Shard(Canvas canvas, UniverseScene scene, double u, double baseV,
        double half, double height, Rgb stone, Rgb glow)
    {
        double aspect = canvas.Aspect;
        IRandomSource random = scene.Random;
        double leanAway = -scene.LightSide; // Leans off true, toward what's unlit.
        // The head is 60–85% of the base half width. tilt (4–12% of height, random sign) slants
        // the head by lowering one corner and raising the other by half as much.
        double headHalf = half * random.Range(0.6, 0.85);
        double tilt = height * random.Range(0.04, 0.12) * (random.Chance(0.5) ? 1 : -1);
        double headTop = baseV - height;
        // foot and head mark the ridge where the two faces meet, shifted a quarter of each half
        // width toward leanAway. This makes the lit face the wider one.
        var foot = new Vec(u + leanAway * half * 0.25, baseV);
        var head = new Vec(u + leanAway * headHalf * 0.25, headTop);
        int grain = random.Next(1000);

        Rgb Chipped(double pu, double pv, double light)
        {
            double chip = (scene.Noise.Fbm(pu * aspect * 70 + grain, pv * 25, 2) - 0.5) * 0.3;
            return scene.Shade(stone, light + chip);
        }

        canvas.FillPolygon(new[]
        {
            new Vec(u - leanAway * half, baseV), foot, head,
            new Vec(u - leanAway * headHalf, headTop + tilt),
        }, (pu, pv) => Chipped(pu, pv, 0.15)); // The lit face.
        canvas.FillPolygon(new[]
        {
            foot, new Vec(u + leanAway * half, baseV),
            new Vec(u + leanAway * headHalf, headTop - tilt * 0.5), head,
        }, (pu, pv) => Chipped(pu, pv, -0.55)); // The shadow face.

        // The energy line climbing it, mote by mote.
        double ribbon = scene.LightsOn ? 0.95 : 0.55;
        double ribbonWidth = Math.Max(0.0012, half * aspect * 0.06);
        // Each line starts 5–30% of height above the base, within 0.6·half of the centre.
        int motes = 2 + random.Next(2);
        for (var m = 0; m < motes; m++)
        {
            var at = new Vec(u + random.Range(-0.6, 0.6) * half, baseV - height * random.Range(0.05, 0.3));
            double topAt = headTop + height * random.Range(0.1, 0.4);
            Vec end = at;
            // Up to seven climbs of 6–12% of height each, stopping once above topAt, which lies
            // 10–40% of height below the head. Each step's u is clamped to within 0.85·headHalf of
            // the centre.
            for (var s = 0; s < 7 && at.V > topAt; s++)
            {
                var next = new Vec(Math.Clamp(at.U + random.Range(-0.25, 0.25) * half, u - headHalf * 0.85, u + headHalf * 0.85),
                    at.V - height * random.Range(0.06, 0.12));
                canvas.DrawLine(at, next, ribbonWidth, glow, ribbon);
                at = next;
                if (s == 2) end = at; // The glow sits partway up the line.
            }
            // If the line stopped before its third step, end is still the start point, so the glow
            // sits there.
            if (scene.LightsOn) canvas.AddGlow(end, height * 0.12, glow, 0.2);
        }
    }
}
