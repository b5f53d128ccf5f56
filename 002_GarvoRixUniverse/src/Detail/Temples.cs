/*
 * Paints two overgrown ruin buildings onto a Canvas and returns the v of each building's top;
 * MossyStone supplies the per-pixel stone colour that nearly every stone fill in both builders
 * uses. Each builder maps x in units of height (corrected by the canvas aspect) and height
 * fractions measured up from baseV to canvas coordinates. It then paints back to front: masonry,
 * details, doorway and glow, and finally vegetation. side is the negated scene.LightSide, so depth
 * faces and the darker cheek wall or balustrade fall away from the light. Plant placement comes
 * from scene.Random and is skipped in winter.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Overgrown jungle ruins: a tiered temple hall and a step pyramid, hung with foliage,
/// ivy and vines, with a lit doorway at night.
/// </summary>
public static class Temples
{
    #region Mossy stone

    /// <summary>
    /// Mottled stone tone with dark flecks; where the profile is mossy (and it is not winter)
    /// ragged moss patches grow over it, pushed up or down by <paramref name="mossBias"/>.
    /// </summary>
    public static Rgb MossyStone(UniverseScene scene, double pu, double pv, double aspect,
        Rgb stone, Rgb moss, double tone, double mossBias)
    {
        // Low-frequency mottle; subtracting 0.5 before scaling by 0.35 lets the noise both lighten
        // and darken the given tone.
        double mottle = (scene.Noise.Fbm(pu * aspect * 30, pv * 30, 3) - 0.5) * 0.35;
        // A pixel becomes a dark fleck only where a second noise field lies within 0.005 of 0.5,
        // which traces thin vein-like lines rather than blotches; everywhere else this term is
        // zero.
        double fleck = Math.Abs(scene.Noise.Fbm(pu * aspect * 14 + 7, pv * 14, 3) - 0.5) < 0.005 ? -0.3 : 0;
        Rgb result = scene.Shade(stone, tone + mottle + fleck);
        // Winter scenes and non-mossy profiles get bare stone and skip the moss noise entirely.
        if (scene.IsWinter || !scene.Recipe.Profile.Mossy) return result;

        // moss patches with ragged edges — a high band of fbm
        double growth = scene.Noise.Fbm(pu * aspect * 22 + 40, pv * 22, 3) + mossBias;
        // Only growth above 0.62 carries moss; a positive mossBias lowers the noise needed to
        // reach it, and a negative one raises it.
        if (growth <= 0.62) return result;
        // Noise at 120 against the patch noise's 22 shifts the moss tone at fine scale, so patch
        // edges look ragged.
        double edge = (scene.Noise.Fbm(pu * aspect * 120, pv * 120, 2) - 0.5) * 0.5;
        // The blend weight rises six times as fast as growth passes 0.62 and is capped at 0.9, so
        // stone always shows through: growth 0.70 gives 0.48, and anything from about 0.77 up
        // gives 0.9.
        return result.Lerp(scene.Shade(moss, tone * 0.7 + edge),
            Math.Clamp((growth - 0.62) * 6, 0, 0.9));
    }

    /// <summary>Moss colour derived from the foliage colour.</summary>
    public static Rgb MossOf(Rgb leaves) => leaves.Lerp(Swatches.Temples.Moss, 0.3);

    #endregion

    #region Sanctum

    /// <summary>
    /// A columned temple hall on a plinth with front steps, a central doorway, an upper story
    /// and a stepped crown topped by a bud finial. Unless it is winter, ivy, hanging vines and
    /// foliage masses are added according to <paramref name="overgrowth"/>.
    /// </summary>
    /// <returns>The v coordinate of the top of the temple.</returns>
    public static double Sanctum(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, Rgb stone, Rgb leaves, double overgrowth = 0.7)
    {
        // Only the sign of side is used to pick the edge that gets the foreshortened depth face,
        // and it also sets the direction of the depth offset.
        double aspect = canvas.Aspect, side = -scene.LightSide;
        double backU = side * 0.07 * height / aspect, backV = 0.035 * height;    // foreshortened depth
        Rgb moss = MossOf(leaves);
        // Half-width of the plinth (0.42 of the height), used as the span for Round's shading
        // across the whole front.
        double halfAt = 0.42 * height / aspect;
        // X maps x (0 is the centre u) to canvas u; Y maps a height fraction to canvas v,
        // decreasing upward, so Y(h1) is the top edge whenever h1 > h0.
        double X(double x) => u + x * height / aspect;
        double Y(double h) => baseV - h * height;
        // Front-face stone: the base tone plus Round's shading over the full plinth width, plus a
        // brick pattern whose courses are 4.5% of the height.
        Rgb StoneAt(double pu, double pv, double tone, double mossBias) =>
            MossyStone(scene, pu, pv, aspect, stone, moss,
                tone + scene.Round(pu, u, halfAt) * 0.25 + Texture.Bricks(pu, pv, aspect, height * 0.045) * 0.35, mossBias);
        // Box draws one block: the dark depth face on the side edge, the receding top face, then
        // the front rectangle last so it covers the inner edges of both.
        void Box(double x0, double x1, double h0, double h1, double tone, double mossBias)
        {
            double eu = side > 0 ? X(x1) : X(x0);
            canvas.FillPolygon(
            [
                new Vec(eu, Y(h1)), new Vec(eu + backU, Y(h1) - backV),
                new Vec(eu + backU, Y(h0) - backV), new Vec(eu, Y(h0)),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, -0.55, mossBias));
            canvas.FillPolygon(
            [
                new Vec(X(x0), Y(h1)), new Vec(X(x1), Y(h1)),
                new Vec(X(x1) + backU, Y(h1) - backV), new Vec(X(x0) + backU, Y(h1) - backV),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.35, mossBias - 0.05));
            canvas.FillRect(X(x0), Y(h1), X(x1), Y(h0), (pu, pv) => StoneAt(pu, pv, tone, mossBias));
        }
        // Ledge is a flat band with no depth faces, followed by a shadow strip 0.008 of the height
        // tall painted just below it on screen.
        void Ledge(double x0, double x1, double h0, double h1)
        {
            canvas.FillRect(X(x0), Y(h1), X(x1), Y(h0),
                (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.25 + scene.Round(pu, u, halfAt) * 0.2, 0.05));
            canvas.FillRect(X(x0), Y(h0), X(x1), Y(h0) + height * 0.008, scene.Shade(stone, -0.7), 0.6);   // shadow under the ledge
        }

        // Blocks are painted bottom-up, so each higher block's front covers part of the top face
        // of the block beneath.
        Box(-0.42, 0.42, 0, 0.1, -0.1, 0.15);                                       // plinth

        // front steps, narrowing as they rise
        for (int k = 0; k < 6; k++)
        {
            // Six steps 0.024 high run from 0.04 below baseV up to 0.104, just above the plinth
            // top at 0.10.
            double h0 = -0.04 + k * 0.024, h1 = h0 + 0.024;
            // Each step is 0.004 narrower per side: half-width 0.10 at the bottom, 0.08 on the
            // sixth.
            double far = k * 0.004;
            canvas.FillRect(X(-0.1 + far), Y(h1), X(0.1 - far), Y(h0),
                (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, MossOf(leaves),
                    0.1, 0), 1);
            // A light strip along the top 0.006 of each step's face forms the nosing highlight.
            canvas.FillRect(X(-0.1 + far), Y(h1), X(0.1 - far), Y(h1) + height * 0.006,
                scene.Shade(stone, 0.5), 1);
        }

        // cheek walls on either side of the steps
        foreach (var cheek in new[] { -1.0, 1.0 })
        {
            // The left wall spans -0.13..-0.10 and the right 0.10..0.13, framing the bottom step's
            // 0.10 half-width; the wall on the side edge gets the darker tone.
            double x0 = cheek < 0 ? -0.13 : 0.10, x1 = x0 + 0.03;
            canvas.FillPolygon(
            [
                new Vec(X(x0), Y(-0.04)), new Vec(X(x1), Y(-0.04)),
                new Vec(X(x1), Y(0.11)), new Vec(X(x0), Y(0.11)),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, MossOf(leaves), cheek == side ? -0.35 : 0.15, 0.2));
        }

        Box(-0.33, 0.33, 0.10, 0.55, -0.05, 0);
        // rounded columns along the facade, each with a capital
        foreach (double x in new[] { -0.29, -0.14, 0.14, 0.29 })
        {
            // Shafts stop at 0.53, and the capital spans 0.52..0.55 at 1.4 times the shaft
            // half-width, overlapping the shaft top.
            double half = 0.022 * height / aspect;
            canvas.FillRect(X(x) - half, Y(0.53), X(x) + half, Y(0.10),
                (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, MossOf(leaves),
                    scene.Round(pu, X(x), half) * 0.6, 0.05));
            canvas.FillRect(X(x) - half * 1.4, Y(0.55), X(x) + half * 1.4, Y(0.52), scene.Shade(stone, 0.4));
        }

        // central doorway (dark — or lit from inside at night)
        canvas.FillRect(X(-0.085), Y(0.44), X(0.085), Y(0.10), scene.Shade(stone, 0.2));
        // At night the colour mixes the palette accent with the doorway-fire swatch; by day it is
        // near-black stone. The same colour feeds the window and the glow.
        Rgb doorway = scene.LightsOn ? scene.Palette.Accent.Lerp(Swatches.Temples.DoorwayFire, 0.6) : scene.Shade(stone, -0.92);
        // The opening is 0.02 narrower per side and 0.02 lower than the frame behind it, leaving a
        // light surround; when lit it darkens linearly from 0 at the top to 0.35 at the floor,
        // e.g. 0.175 halfway down.
        canvas.FillRect(X(-0.065), Y(0.42), X(0.065), Y(0.10),
            (pu, pv) => scene.LightsOn
                ? doorway.Darken(Math.Clamp((pv - Y(0.42)) / (Y(0.1) - Y(0.42)), 0, 1) * 0.35) : doorway);
        // The sine argument is pu scaled by aspect/height, so the groove count stays the same
        // whatever the temple's size.
        canvas.FillRect(X(-0.10), Y(0.47), X(0.10), Y(0.42),
            (pu, pv) => scene.Shade(stone, 0.3 + Math.Sin(pu * aspect / height * 260) * 0.15));   // lintel
        if (scene.LightsOn)
        {
            canvas.AddGlow(new Vec(u, Y(0.25)), height * 0.25, doorway, 0.45);
        }

        // Wider than the hall (±0.38 against ±0.33), so it overhangs; its shadow strip falls
        // across the column capitals below.
        Ledge(-0.38, 0.38, 0.55, 0.59);                                             // entablature

        // upper story with a barred window, then the stepped crown
        Box(-0.25, 0.25, 0.59, 0.76, 0, 0.1);
        canvas.FillRect(X(-0.08), Y(0.73), X(0.08), Y(0.62), scene.LightsOn ? doorway.Darken(0.3) : scene.Shade(stone, -0.85));
        // Six bars at x -0.075..0.075, 0.03 apart, fill only the lower part of the window
        // (0.62..0.66) beneath a crossbar at 0.655..0.665.
        for (int k = 0; k <= 5; k++)
        {
            double x = -0.075 + k * 0.03;
            canvas.FillRect(X(x) - 0.006 * height / aspect, Y(0.66), X(x) + 0.006 * height / aspect, Y(0.62),
                scene.Shade(stone, 0.25));
        }
        canvas.FillRect(X(-0.09), Y(0.665), X(0.09), Y(0.655), scene.Shade(stone, 0.45));
        Ledge(-0.29, 0.29, 0.76, 0.79);
        // c is the half-width and d the base height of the current crown tier.
        double c = 0.21, d = 0.79;
        // Three tiers with half-widths 0.21, 0.155 and 0.10 at bases 0.79, 0.865 and 0.94; after
        // the loop d is 1.015.
        for (int k = 0; k < 3; k++)
        {
            Box(-c, c, d, d + 0.06, 0.05, 0.2);
            Ledge(-c - 0.02, c + 0.02, d + 0.06, d + 0.075);    // step risers
            d += 0.075;
            c -= 0.055;
        }

        // bud finial on the crown
        var bud = new Vec(u, Y(d + 0.045));
        // The bud's shading is Round across its width plus a vertical term running from +0.27 at
        // the top of the circle to -0.27 at the bottom.
        canvas.FillCircle(bud, height * 0.045,
            (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, MossOf(leaves),
                scene.Round(pu, u, height * 0.045 / aspect) * 0.6 + (bud.V - pv) / height * 6, 0));
        canvas.FillPolygon(Shapes.Triangle(u, bud.V - height * 0.03, height * 0.03 / aspect, height * 0.06),
            scene.Shade(stone, 0.1));
        // The returned top is 0.12 above the last crown base, 1.135 of the height above baseV.
        double topV = Y(d + 0.12);
        // Winter or non-positive overgrowth returns here, without drawing plants or making any
        // scene.Random calls in this method.
        if (overgrowth <= 0 || scene.IsWinter) return topV;

        // overgrowth: ivy climbing from the base, vines hanging from the entablature, foliage on the ledges and roof
        {
            // Counts scale with overgrowth and round to the nearest integer: the default 0.7 gives
            // 4 ivy clusters, 5 vines and 5 foliage masses.
            int ivyClusters = (int)Math.Round(6 * overgrowth);
            for (int k = 0; k < ivyClusters; k++)
            {
                double x = scene.Random.Chance(0.5) ? scene.Random.Range(-0.4, -0.12) : scene.Random.Range(0.12, 0.4);
                GroundPlants.DenseIvy(canvas, scene, X(x), Y(0.02), height * scene.Random.Range(0.2, 0.5));
            }
            int hangers = (int)Math.Round(7 * overgrowth);
            for (int k = 0; k < hangers; k++)
            {
                // Vines start just below the entablature, at -0.38..-0.10 or 0.10..0.38, outside
                // the doorway frame at ±0.085.
                double x = scene.Random.Chance(0.5) ? -0.38 + scene.Random.Range(0, 0.28) : 0.10 + scene.Random.Range(0, 0.28);
                JunglePlants.HangingVine(canvas, scene, X(x), Y(0.56), height * scene.Random.Range(0.10, 0.38), leaves);
            }
            int canopy = (int)Math.Round(7 * overgrowth);
            for (int k = 0; k < canopy; k++)
            {
                // The layer picks the ledge a mass sits on and how far out it may go: entablature
                // top 0.59 (±0.36), crown base 0.79 (±0.27) or plinth top 0.10.
                var (layer, xmax) = scene.Random.Next(3) switch
                {
                    0 => (0.59, 0.36),
                    1 => (0.79, 0.27),
                    _ => (0.10, 0.40),
                };
                // Comparing with == works because layer is assigned the same literal 0.10 in the
                // switch; plinth masses go 0.20..0.40 to either side so they stay off the steps.
                double x = layer == 0.10
                    ? (scene.Random.Chance(0.5) ? -1 : 1) * scene.Random.Range(0.20, xmax)    // on the plinth: to either side of the steps
                    : scene.Random.Range(-xmax, xmax);
                // The centre sits 0.02 of the height below the ledge line on screen, so the mass
                // overlaps the stone it grows from.
                JunglePlants.CanopyMass(canvas, scene, new Vec(X(x), Y(layer) + height * 0.02),
                    height * scene.Random.Range(0.05, 0.09) / aspect, height * scene.Random.Range(0.045, 0.07), leaves);
            }
            // A large roof mass appears with chance 0.75 at the default overgrowth and 0.9 at 1;
            // it sits among the crown tiers between 0.86 and d - 0.03 (0.985).
            if (scene.Random.Chance(0.4 + overgrowth * 0.5))
            {
                JunglePlants.CanopyMass(canvas, scene, new Vec(X(scene.Random.Range(-0.08, 0.08)), Y(scene.Random.Range(0.86, d - 0.03))),
                    height * scene.Random.Range(0.14, 0.22) / aspect, height * scene.Random.Range(0.06, 0.1), leaves);
            }
        }
        return topV;
    }

    #endregion

    #region Step pyramid

    /// <summary>
    /// Step pyramid: tiers that shrink toward a flat summit, each drawn with a foreshortened side,
    /// a tread and a sloped front face; a central stairway narrowing toward the top between two
    /// balustrades, and a small shrine on the summit. Unless it is winter, foliage, ivy and vines
    /// are added.
    /// </summary>
    /// <returns>The v coordinate of the top of the pyramid.</returns>
    public static double StepPyramid(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, Rgb stone, Rgb leaves, int tiers = 8)
    {
        // Same conventions as Sanctum: side is the negated LightSide and picks the edge that shows
        // the depth faces.
        double aspect = canvas.Aspect, side = -scene.LightSide;
        Rgb moss = MossOf(leaves);
        // Half-width falls linearly from 0.13 at the base to 0.09 at the summit height 0.70.
        double StairHalf(double fh) => 0.13 - fh / 0.70 * 0.04;            // stair half-width, narrowing toward the summit
        double X(double x) => u + x * height / aspect;
        double Y(double h) => baseV - h * height;
        // The tiers always fill heights 0..0.7 whatever their count; the shrine sits on top of
        // them.
        double tierHeight = 0.7 / tiers;
        double halfAt = 0.72 * height / aspect;
        // Moss bias goes from 0 at the summit to 0.2 at baseV and is clamped outside that band;
        // halfway up it gives 0.1.
        double mossBias(double pv) => Math.Clamp((pv - Y(0.7)) / (baseV - Y(0.7)), 0, 1) * 0.2; // more moss toward the base

        // tiers: each one narrower and higher than the one below
        for (int k = 0; k < tiers; k++)
        {
            // Each tier paints its depth face, tread, sloped front and edge line in order, and the
            // next tier's front then covers the back of this tread.
            double h0 = k * tierHeight, h1 = h0 + tierHeight;
            // With 8 tiers, tier 0 runs from half-width 0.72 to 0.695 and tier 1 starts at 0.655,
            // so 0.04 of each tread stays visible in front of the next tier.
            double w0 = 0.72 - 0.52 * k / tiers, w1 = w0 - 0.025;       // slight inward slope per tier
            double d = side * 0.06 * height / aspect;
            // The depth of the side and tread faces is 35% of one tier's height.
            double dv = tierHeight * height * 0.35;                      // constant visual depth
            double xb = X(side * w0), xt = X(side * w1);
            canvas.FillPolygon(
            [
                new Vec(xt, Y(h1)), new Vec(xt + d, Y(h1) - dv), new Vec(xb + d, Y(h0) - dv), new Vec(xb, Y(h0)),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, -0.6 + Texture.Bricks(pu, pv, aspect, tierHeight * height / 3) * 0.3, mossBias(pv)));
            // top of the tier (tread)
            canvas.FillPolygon(
            [
                new Vec(X(-w1), Y(h1)), new Vec(X(w1), Y(h1)), new Vec(X(w1) + d, Y(h1) - dv), new Vec(X(-w1) + d, Y(h1) - dv),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.3, mossBias(pv) + 0.15));
            // sloped front face of the tier
            canvas.FillPolygon(
            [
                new Vec(X(-w0), Y(h0)), new Vec(X(w0), Y(h0)), new Vec(X(w1), Y(h1)), new Vec(X(-w1), Y(h1)),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, -0.1 + scene.Round(pu, u, halfAt) * 0.25
                    + Texture.Bricks(pu, pv, aspect, tierHeight * height / 3) * 0.45, mossBias(pv)));
            // edge line along the top of the tier
            canvas.DrawLine(new Vec(X(-w1), Y(h1)), new Vec(X(w1), Y(h1)), 0.0015, scene.Shade(stone, 0.55));
        }

        // central stairway: three steps per tier
        {
            // The stairway is painted after the tiers so it covers their fronts; with 8 tiers each
            // of the 24 steps is about 0.029 of the height.
            int count = tiers * 3;
            for (int k = 0; k < count; k++)
            {
                double fh0 = k * 0.7 / count, fh1 = (k + 1) * 0.7 / count;
                // Each step uses the width at its lower edge, so the stair narrows in small jumps.
                double s0 = StairHalf(fh0);
                canvas.FillRect(X(-s0), Y(fh1), X(s0), Y(fh0),
                    (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.05, mossBias(pv) - 0.1));   // tread
                // The step edge covers the top 30% of each step's face as a lighter band with less
                // moss.
                canvas.FillRect(X(-s0), Y(fh1), X(s0), Y(fh1) + height * 0.7 / count * 0.3,
                    (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.5, -0.2));                  // step edge
            }
        }
        // balustrades flanking the stairway
        foreach (var s in new[] { -1.0, 1.0 })
        {
            // The inner edge follows the stair edge from base to summit; the outer edge is 0.035
            // wider at the base and 0.030 at the top. The balustrade on the side edge is the
            // darker one.
            double x0 = s * StairHalf(0), x1 = s * StairHalf(0.70);
            double x2 = s * (StairHalf(0) + 0.035), x3 = s * (StairHalf(0.70) + 0.030);
            canvas.FillPolygon(
            [
                new Vec(X(x0), Y(0)), new Vec(X(x2), Y(0)), new Vec(X(x3), Y(0.7)), new Vec(X(x1), Y(0.7)),
            ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, s == side ? -0.3 : 0.2, mossBias(pv)));
        }

        // shrine on the summit: walls, doorway, side windows, lintel, roof with a pierced crest
        canvas.FillRect(X(-0.17), Y(0.85), X(0.17), Y(0.7),
            (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, scene.Round(pu, u, 0.17 * height / aspect) * 0.5
                + Texture.Bricks(pu, pv, aspect, height * 0.03) * 0.4, 0.05));
        // As in Sanctum, but mixed with the firelight swatch; here the doorway is a flat fill
        // without a gradient.
        Rgb doorway = scene.LightsOn ? scene.Palette.Accent.Lerp(Swatches.Firelight, 0.6) : scene.Shade(stone, -0.92);
        canvas.FillRect(X(-0.05), Y(0.81), X(0.05), Y(0.7), doorway);
        foreach (var s in new[] { -1.0, 1.0 })
        {
            canvas.FillRect(X(s * 0.12) - 0.018 * height / aspect, Y(0.79), X(s * 0.12) + 0.018 * height / aspect, Y(0.74),
                scene.LightsOn ? doorway.Darken(0.3) : scene.Shade(stone, -0.85));
        }
        canvas.FillRect(X(-0.195), Y(0.875), X(0.195), Y(0.85),
            (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, 0.35, 0.1));           // lintel
        // The roof is a trapezoid narrowing from ±0.10 to ±0.08 between 0.875 and the summit at
        // 1.0.
        canvas.FillPolygon(
        [
            new Vec(X(-0.1), Y(0.875)), new Vec(X(0.1), Y(0.875)), new Vec(X(0.08), Y(1.00)), new Vec(X(-0.08), Y(1.00)),
        ], (pu, pv) => MossyStone(scene, pu, pv, aspect, stone, moss, scene.Round(pu, u, 0.10 * height / aspect) * 0.5, 0));
        // Openings at x -0.05, 0 and 0.05 use dark stone tinted 40% toward the sky horizon so they
        // read as gaps.
        for (int k = -1; k <= 1; k++)                                       // openings in the roof crest
        {
            double x = k * 0.05;
            canvas.FillRect(X(x - 0.012), Y(0.97), X(x + 0.012), Y(0.90),
                scene.Shade(stone, -0.8).Lerp(scene.Palette.SkyHorizon, 0.4));
        }
        if (scene.LightsOn)
        {
            // Smaller than Sanctum's glow: radius 0.14 of the height, centred low in the shrine at
            // 0.75.
            canvas.AddGlow(new Vec(u, Y(0.75)), height * 0.14, doorway, 0.45);
        }

        // The returned top is the roof top, exactly one height above baseV.
        double topV = Y(1.0);
        if (scene.IsWinter) return topV;
        // foliage on the tier treads, away from the stairway
        for (int k = 0; k < tiers * 2; k++)
        {
            int tier = scene.Random.Next(tiers);
            // The range uses w0 of the tier above, so the mass stays within that tier's footprint;
            // for the top tier this is 0.20, just above the 0.19 minimum offset, so the range is
            // never empty.
            double w0 = 0.72 - 0.52 * (tier + 1) / tiers;
            double xOff = (scene.Random.Chance(0.5) ? -1 : 1) * scene.Random.Range(StairHalf(0) + 0.06, w0);   // on the tiers, not on the stairway
            JunglePlants.CanopyMass(canvas, scene, new Vec(X(xOff), Y((tier + 1) * tierHeight) + height * 0.008),
                height * scene.Random.Range(0.04, 0.08) / aspect, height * scene.Random.Range(0.02, 0.035), leaves);
        }
        // ivy climbing from the base, vines hanging from the shrine's lintel
        for (int k = 0; k < 6; k++)
        {
            // Ivy roots at 0.20..0.65 to either side, outside the stair and balustrade, whose
            // outer edge reaches 0.165 at the base.
            double x = (scene.Random.Chance(0.5) ? -1 : 1) * scene.Random.Range(0.20, 0.65);
            GroundPlants.DenseIvy(canvas, scene, X(x), baseV, height * scene.Random.Range(0.15, 0.4));
        }
        for (int k = 0; k < 4; k++)
        {
            // Vines hang from the lintel's lower edge at 0.85 and are at most 0.14 of the height
            // long, so they end at or above 0.71, on the shrine wall.
            JunglePlants.HangingVine(canvas, scene, X(scene.Random.Range(-0.17, 0.17)), Y(0.85),
                height * scene.Random.Range(0.05, 0.14), leaves);
        }
        return topV;
    }

    #endregion
}
