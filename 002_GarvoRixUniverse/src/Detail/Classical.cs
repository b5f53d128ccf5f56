/*
 * Draws ruined classical buildings onto a Canvas from a few shared pieces. Step courses and Column
 * shafts are the building blocks: Temple stacks three Steps under a row of Columns joined by one
 * lintel, Colonnade and Rotunda set Columns in front of a dark wall, and Rotunda passes its upper
 * half to Dome. Heights are measured in v, which grows downward (top = base − height), so a
 * smaller v is higher, and the builders return the v of their highest point. All randomness comes
 * from the shared scene.Random, so the number and order of draws here shape every later random
 * choice in the scene. Rubble draws nothing itself; it registers StoneBlock props on a Stage,
 * which draws them later.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Greco–Roman structure made of cut stone rather than masonry: stepped platforms,
/// round columns, an arch, a domed rotunda.
/// </summary>
public static class Classical
{
    public static void Temple(Canvas canvas, UniverseScene scene, double center, double baseV, Rgb stone)
    {
        var rng = scene.Random;
        // Footprint scales with scene.Scale. For example, 0.3 at scale 1 with five columns gives
        // 0.06 per bay and a column width of 0.027 (45% of a bay).
        var width = rng.Range(0.26, 0.34) * scene.Scale;
        var count = 5 + rng.Next(2);
        var radius = width / count * 0.45;
        var height = rng.Range(0.2, 0.26) * scene.Scale;
        // The bound count − 1 leaves room for the neighbour breach + 1, which is also indexed
        // below.
        var breach = rng.Next(count - 1);

        // Three courses, widest at the bottom. Course i sits 0.012·i higher and is 0.012 narrower
        // on each side than the one below, so the top course spans exactly width and ends at baseV
        // − 0.036.
        for (var i = 0; i < 3; i++)
        {
            var half = width / 2 + (2 - i) * 0.012;
            var v = baseV - i * 0.012;
            Step(canvas, scene, center - half, center + half, v - 0.012, v, stone);
        }

        var entablatureV = baseV - 0.036;
        var columnTops = new double[count];
        for (var c = 0; c < count; c++)
        {
            // Centre of bay c when width is split into count equal bays.
            var u = center - width / 2 + width * (c + 0.5) / count;
            // The breach pair stands at full height and is always passed as intact. Every other
            // column is cut to 30–95% height and is broken 85% of the time.
            var carriesLintel = c == breach || c == breach + 1;
            var colHeight = carriesLintel ? height : height * rng.Range(0.3, 0.95);
            columnTops[c] = Column(canvas, scene, u, entablatureV, radius, colHeight,
                !carriesLintel && rng.Chance(0.85), stone);
        }

        // The lintel's ends reach radius·0.9 past the two column centres. That is beyond the
        // abacus slab, whose half-width is radius·0.7, so the lintel rests on both capitals.
        var gapL = center - width / 2 + width * (breach + 0.5) / count - radius * 0.9;
        var gapR = center - width / 2 + width * (breach + 1.5) / count + radius * 0.9;
        // Both columns have the same height, but taking the higher top (smaller v) keeps the
        // lintel on top if they ever differ.
        var collarV = double.Min(columnTops[breach], columnTops[breach + 1]);
        // Shading falls by 0.3 from the lintel's top edge to its bottom edge. The +0.5 offsets the
        // brick pattern so it doesn't line up with the courses below.
        canvas.FillRect(gapL, collarV - 0.03, gapR, collarV, (pu, pv) =>
            scene.Shade(stone, 0.1 + Texture.Bricks(pu, pv + 0.5, canvas.Aspect, 0.03) * 0.4
                                     - (pv - (collarV - 0.03)) / 0.03 * 0.3));
        canvas.FillRect(gapL, collarV - 0.033, gapR, collarV - 0.03, scene.Shade(stone, 0.6));
        // Ivy hangs from the middle of the lintel.
        GroundPlants.DenseIvy(canvas, scene, (gapL + gapR) / 2, collarV - 0.01, 0.05);
    }

    /// <summary>
    /// A drum with arched windows (lit at night) under a low curved dome topped by a
    /// lantern and a finial. Returns the finial tip's height.
    /// </summary>
    public static double Dome(Canvas canvas, UniverseScene scene,
        double u, double baseV, double half, double height, Rgb stone, Rgb roof)
    {
        var aspect = canvas.Aspect;
        // The drum takes 28% of the height and the dome the remaining 72%, of which only 85% is
        // the cap itself.
        var drumHeight = height * 0.28;
        var drumTop = baseV - drumHeight;

        // drum wall
        canvas.FillRect(u - half, drumTop, u + half, baseV, (pu, pv) =>
            scene.Shade(stone, scene.Round(pu, u, half) + Texture.Bricks(pu, pv, aspect, 0.008) * 0.25));

        // windows: candlelit when the lights are on, dark otherwise
        var lamp = Swatches.Candlelight;
        for (var i = 0; i < 5; i++)
        {
            // Five windows spread evenly over the middle 80% of the drum, so none sit on the
            // shaded edges.
            var wu = u - half * 0.8 + half * 1.6 * (i + 0.5) / 5;
            var width = half * 0.12;
            // Straight sides from 20% above the base, closed by a six-segment arched top that
            // starts a quarter of the way down the drum.
            List<Vec> window =
            [
                new Vec(wu - width, baseV - drumHeight * 0.2),
                ..Shapes.ArcTop(wu, drumTop + drumHeight * 0.25, width, drumHeight * 0.15, 6),
                new Vec(wu + width, baseV - drumHeight * 0.2),
            ];
            canvas.FillPolygon(window, scene.LightsOn ? lamp : scene.Shade(stone, -0.7));
        }
        // Cornice strip, 0.004 tall, slightly wider than the drum. The dome and the lantern are
        // measured from its top.
        canvas.FillRect(u - half * 1.05, drumTop - 0.004, u + half * 1.05, drumTop, scene.Shade(stone, 0.4));

        // the dome: an arched cap rising domeHeight * 0.85 above the drum's cornice
        var domeHeight = height - drumHeight;
        List<Vec> cap = [.. Shapes.ArcTop(u, drumTop - 0.004, half, domeHeight * 0.85, 20)];
        canvas.FillPolygon(cap, (pu, pv) =>
        {
            // Recovers the angle around the dome from the horizontal offset. The clamp keeps Asin
            // defined at the rim.
            var t = Math.Asin(Math.Clamp((pu - u) / half, -1, 1));
            // Ribs are thin dark bands where sin(6t) is near zero, so they fall evenly across the
            // angle.
            var rib = Math.Abs(Math.Sin(t * 6)) < 0.08 ? -0.25 : 0;
            // 0 at the cap's base and 1 at its crown, so shading brightens toward the top.
            var rise = Math.Clamp((drumTop - pv) / (domeHeight * 0.85), 0, 1);
            return scene.Shade(roof, scene.Round(pu, u, half) * 0.8 + rise * 0.25 + rib);
        });

        // lantern on top, with a finial
        var lanternBase = drumTop - 0.004 - domeHeight * 0.85;
        // The lantern reaches 0.002 below the cap's apex so it overlaps the dome.
        canvas.FillRect(u - half * 0.12, lanternBase - domeHeight * 0.12,
            u + half * 0.12, lanternBase + 0.002, (pu, _) =>
            scene.Shade(stone, scene.Round(pu, u, half * 0.12)));
        // Worked for height 0.2: drum 0.056, cornice 0.004, cap 0.1224, lantern 0.01728 and finial
        // 0.0144 give a tip at baseV − 0.21408.
        var tip = lanternBase - domeHeight * 0.12 - domeHeight * 0.1;
        canvas.DrawLine(new Vec(u, lanternBase - domeHeight * 0.12), new Vec(u, tip), 0.0016,
            scene.Shade(roof, 0.3));
        canvas.FillCircle(new Vec(u, tip), 0.003, scene.Shade(roof, 0.5));
        return tip;
    }

    /// <summary>
    /// A standalone colonnade in front of a dark back wall, carrying a heavy beam.
    /// Returns the beam top.
    /// </summary>
    public static double Colonnade(Canvas canvas, UniverseScene scene,
        double u, double baseV, double half, double height, int columns, Rgb stone)
    {
        var aspect = canvas.Aspect;
        // Beam depth is 13% of the height, never under 0.006.
        var beam = Math.Max(0.006, height * 0.13);
        // The back wall and the columns stop at the underside of the beam.
        var beamBottom = baseV - height + beam;

        // back wall behind the columns
        canvas.FillRect(u - half, beamBottom, u + half, baseV, (pu, pv) =>
            scene.Shade(stone, -0.6 + Texture.Bricks(pu, pv, aspect, Math.Max(0.004, height * 0.08)) * 0.2));
        if (scene.LightsOn)
            canvas.AddGlow(new Vec(u, baseV - height * 0.4), half * 0.8, Swatches.Classical.LampGlow, 0.18);

        // Each column takes 42% of an equal share of the width. If columns is 0 this divides by
        // zero, but the loop below then draws nothing.
        var columnWidth = half * 2 / columns * 0.42;
        for (var c = 0; c < columns; c++)
        {
            // The first and last centres sit columnWidth·0.7 inside the ends, and the rest are
            // spread evenly between. Max(1, …) keeps a single column from dividing by zero; it
            // sits at the left position.
            var cu = u - half + columnWidth * 0.7 + (half * 2 - columnWidth * 1.4) * c
                           / Math.Max(1, columns - 1);
            // Columns are always intact here. Their abacus rises above beamBottom, and the beam
            // drawn afterwards covers it.
            Column(canvas, scene, cu, baseV, columnWidth, height - beam, false, stone);
        }

        var topV = baseV - height;
        canvas.FillRect(u - half * 1.02, topV, u + half * 1.02, beamBottom, (pu, pv) =>
            scene.Shade(stone, 0.1 + Texture.Bricks(pu, pv + 0.5, aspect, beam) * 0.3));
        canvas.FillRect(u - half * 1.05, topV - 0.003, u + half * 1.05, topV, scene.Shade(stone, 0.45));
        // Top of the 0.003 cornice strip, the highest drawn point.
        return topV - 0.003;
    }

    /// <summary>
    /// A circular drum of columns around a lit core under a low dome — the ruined
    /// library or shrine. Returns the dome's tip.
    /// </summary>
    public static double Rotunda(Canvas canvas, UniverseScene scene,
        double u, double baseV, double half, double height, Rgb stone, Rgb roof)
    {
        var aspect = canvas.Aspect;
        // The colonnaded drum takes half the height and Dome gets the other half.
        var drumHeight = height * 0.5;
        var drumTop = baseV - drumHeight;

        // The dark inner core sits behind the columns, narrower than the ring (0.85 of half).
        canvas.FillRect(u - half * 0.85, drumTop, u + half * 0.85, baseV, (pu, pv) =>
            scene.Shade(stone, -0.55 + scene.Round(pu, u, half * 0.85) * 0.3
                                      + Texture.Bricks(pu, pv, aspect, Math.Max(0.004, drumHeight * 0.1)) * 0.2));
        if (scene.LightsOn)
            canvas.AddGlow(new Vec(u, baseV - drumHeight * 0.45), half * 0.7, Swatches.Classical.LampGlow, 0.2);

        // columns spaced around the front half of the circle
        const int Shafts = 8;
        var columnWidth = half * 0.11;
        for (var i = 0; i < Shafts; i++)
        {
            // Eight evenly spaced angles across half a turn. Projecting them with cos bunches the
            // columns toward the edges, so they read as a round ring.
            var angle = Math.PI * (i + 0.5) / Shafts;
            var cu = u - Math.Cos(angle) * half * 0.92;
            // The columns are 0.012 short so their capitals sit inside the entablature band drawn
            // next, which covers them.
            Column(canvas, scene, cu, baseV, columnWidth, drumHeight - 0.012, false, stone);
        }
        canvas.FillRect(u - half * 1.02, drumTop - 0.012, u + half * 1.02, drumTop, (pu, _) =>
            scene.Shade(stone, scene.Round(pu, u, half) * 0.6 + 0.1));
        canvas.FillRect(u - half * 1.06, drumTop - 0.015, u + half * 1.06, drumTop - 0.012, scene.Shade(stone, 0.45));

        // The dome sits on the cornice's top and is 80% as wide as the ring, so the returned tip
        // is Dome's.
        return Dome(canvas, scene, u, drumTop - 0.015, half * 0.8, height - drumHeight, stone, roof);
    }

    /// <summary>
    /// A plinth course of cut stone with a lit shelf along its top edge.
    /// </summary>
    public static void Step(Canvas canvas, UniverseScene scene, double left, double right,
        double top, double bottom, Rgb stone)
    {
        var aspect = canvas.Aspect;
        // The brick course height equals the step height, so each step reads as one course of
        // blocks.
        canvas.FillRect(left, top, right, bottom, (pu, pv) =>
            scene.Shade(stone, -0.15 + Texture.Bricks(pu, pv, aspect, bottom - top) * 0.5));
        // The shelf above a step faces skyward — it's the surface you walk on.
        canvas.FillRect(left, top, right, top + (bottom - top) * 0.25, scene.Shade(stone, 0.45));
    }

    /// <summary>
    /// A round, slightly tapering shaft with fluted shading and a stepped base. An intact
    /// column gets an abacus on top; a broken one gets a jagged top and sometimes ivy.
    /// Returns the top's height.
    /// </summary>
    public static double Column(Canvas canvas, UniverseScene scene, double u, double baseV, double width,
        double height, bool broken, Rgb stone)
    {
        var rng = scene.Random;
        // width is the full shaft width; the shading and base sizes below are multiples of half.
        var half = width / 2;
        var topV = baseV - height;

        // The polygon starts at the base corners and closes along the top. Broken tops use four
        // random points, so they draw more from scene.Random than intact ones.
        List<Vec> shaft = [new(u - half, baseV), new(u + half, baseV)];
        if (broken)
        {
            // jagged top
            shaft.Add(new Vec(u + half, topV + rng.Range(0, 0.02)));
            shaft.Add(new Vec(u + half * 0.3, topV - rng.Range(0, 0.015)));
            shaft.Add(new Vec(u - half * 0.2, topV + rng.Range(0.01, 0.03)));
            shaft.Add(new Vec(u - half, topV + rng.Range(0, 0.015)));
        }
        else
        {
            // An intact shaft narrows to 90% at the top.
            shaft.Add(new Vec(u + half * 0.9, topV));
            shaft.Add(new Vec(u - half * 0.9, topV));
        }

        canvas.FillPolygon(shaft, (pu, pv) =>
        {
            // The angle around the shaft from the horizontal offset; cos(8t) adds regular fluting
            // bands across it.
            var t = Math.Asin(Math.Clamp((pu - u) / half, -1, 1));
            var fluting = Math.Cos(t * 8) * 0.12;
            var grain = (scene.Noise.Fbm(pu * canvas.Aspect * 90, pv * 40, 2) - 0.5) * 0.3;
            return scene.Shade(stone, scene.Round(pu, u, half) + fluting + grain);
        });

        // base plinth
        canvas.FillRect(u - half * 1.35, baseV - 0.008, u + half * 1.35, baseV, (pu, _) =>
            scene.Shade(stone, scene.Round(pu, u, half * 1.35) - 0.1));
        canvas.FillRect(u - half * 1.2, baseV - 0.014, u + half * 1.2, baseV - 0.008, (pu, _) =>
            scene.Shade(stone, scene.Round(pu, u, half * 1.2)));

        if (!broken)
        {
            // abacus (wider, thinner)
            canvas.FillPolygon(
                [new Vec(u - half * 0.9, topV), new Vec(u + half * 0.9, topV),
                 new Vec(u + half * 1.3, topV - 0.01), new Vec(u - half * 1.3, topV - 0.01)],
                (pu, _) => scene.Shade(stone, scene.Round(pu, u, half * 1.3) * 0.8));
            canvas.FillRect(u - half * 1.4, topV - 0.017, u + half * 1.4, topV - 0.01,
                scene.Shade(stone, 0.3));
            return topV - 0.017;
        }

        // Half of broken columns get ivy starting 30–70% of the way up.
        if (rng.Chance(0.5))
            GroundPlants.DenseIvy(canvas, scene, u, baseV - height * rng.Range(0.3, 0.7), height * 0.5);
        // Nominal top: the jagged points may sit up to 0.015 above or 0.03 below it.
        return topV;
    }

    /// <summary>
    /// A single semicircular arch of voussoirs on two brick piers, overgrown with ivy.
    /// </summary>
    public static void Arch(Canvas canvas, UniverseScene scene, double u, double baseV, Rgb stone)
    {
        var rng = scene.Random;
        var aspect = canvas.Aspect;
        var inner = rng.Range(0.05, 0.07);
        var pier = inner * 0.4;
        // Height of the piers; the arch ring springs from their top.
        var pierHeight = rng.Range(0.17, 0.22);
        var topV = baseV - pierHeight;

        // Vertical radii are scaled by canvas.Aspect, the same correction StoneBlock makes by
        // dividing its horizontal size by aspect.
        var verticalInner = inner * aspect;
        var horizontalOuter = inner + pier;
        var verticalOuter = horizontalOuter * aspect;

        // abutments
        foreach (var side in (double[])[-1, 1])
        {
            // Piers run from u − inner − pier to u − inner and from u + inner to u + inner + pier,
            // flanking the opening exactly.
            var left = side < 0 ? u - horizontalOuter : u + inner;
            canvas.FillRect(left, topV, left + pier, baseV, (pu, pv) =>
                scene.Shade(stone, scene.Round(pu, left + pier / 2, pier / 2) * 0.6
                                         + Texture.Bricks(pu, pv, aspect, 0.022) * 0.7));
        }

        // eleven voussoirs: ten standard, the keystone distinguished
        const int Voussoirs = 11;
        for (var i = 0; i < Voussoirs; i++)
        {
            // Block i spans angles from π(1 − i/11) to π(1 − (i+1)/11), running from the left
            // springing to the right.
            var a0 = Math.PI * (1 - (double)i / Voussoirs);
            var a1 = Math.PI * (1 - (double)(i + 1) / Voussoirs);
            Vec[] ring =
            [
                new(u + Math.Cos(a0) * inner, topV - Math.Sin(a0) * verticalInner),
                new(u + Math.Cos(a0) * horizontalOuter, topV - Math.Sin(a0) * verticalOuter),
                new(u + Math.Cos(a1) * horizontalOuter, topV - Math.Sin(a1) * verticalOuter),
                new(u + Math.Cos(a1) * inner, topV - Math.Sin(a1) * verticalInner),
            ];
            // With 11 blocks, integer division picks index 5, the block around the crown.
            var keystone = i == Voussoirs / 2;
            // Blocks on one side of the crown get lighter and the other side darker, with the sign
            // set by scene.LightSide.
            var facing = Math.Cos((a0 + a1) / 2) * -scene.LightSide;
            // A hashed index gives each block a fixed tone that doesn't change between renders.
            var tone = (Texture.Hash(i, 7) - 0.5) * 0.25;
            canvas.FillPolygon(ring, (pu, pv) =>
                scene.Shade(keystone ? stone.Lighten(0.08) : stone,
                    facing * 0.4 + tone + (scene.Noise.Fbm(pu * aspect * 80, pv * 80, 2) - 0.5) * 0.3));
            // A dark joint along each block's leading radial edge.
            canvas.DrawLine(ring[0], ring[1], 0.002, scene.Shade(stone, -0.7), 0.8);
        }

        // The left pier always gets ivy; the right one gets it 60% of the time, shorter.
        GroundPlants.DenseIvy(canvas, scene, u - horizontalOuter + pier * 0.5, baseV - 0.01, pierHeight * 0.8);
        if (rng.Chance(0.6))
            GroundPlants.DenseIvy(canvas, scene, u + inner + pier * 0.5, baseV - 0.01, pierHeight * 0.5);
    }

    public static void StoneBlock(Canvas canvas, UniverseScene scene, double u, double baseV, double size,
        Rgb stone)
    {
        var aspect = canvas.Aspect;
        // Half-width in u is size/aspect; the height in v is size.
        var halfU = size / aspect;
        var topV = baseV - size;
        // The sign that picks which side shows the oblique face, opposite to scene.LightSide.
        var light = -scene.LightSide;
        // A dark side face set back by size·0.4/aspect and raised by size·0.2, then a lit top face
        // with the same offset. The front face is drawn last, over their overlap.
        canvas.FillPolygon(
        [
            new Vec(u + light * halfU, baseV),
            new Vec(u + light * halfU, topV),
            new Vec(u + light * (halfU + size * 0.4 / aspect), topV - size * 0.2),
            new Vec(u + light * (halfU + size * 0.4 / aspect), baseV - size * 0.2),
        ], scene.Shade(stone, -0.6));
        canvas.FillPolygon(
        [
            new Vec(u - halfU, topV),
            new Vec(u + halfU, topV),
            new Vec(u + halfU + light * size * 0.4 / aspect, topV - size * 0.2),
            new Vec(u - halfU + light * size * 0.4 / aspect, topV - size * 0.2),
        ], scene.Shade(stone, 0.5));
        canvas.FillRect(u - halfU, topV, u + halfU, baseV, (pu, pv) =>
            scene.Shade(stone, 0.05 + (scene.Noise.Fbm(pu * aspect * 70, pv * 70, 2) - 0.5) * 0.4));
    }

    /// <summary>Scatters fallen stone blocks over the ground as standing props.</summary>
    public static void Rubble(Staging.Stage stage, Rgb stone, int count, bool shadow = false)
    {
        var scene = stage.Scene;
        var rng = scene.Random;
        for (var i = 0; i < count; i++)
        {
            var u = rng.Range(0.05, 0.95);
            // A random depth 0.05–0.25 below the ground line at u.
            var v = scene.GroundV(u) + rng.Range(0.05, 0.25);
            // Blocks shrink or grow with the floor's depth factor at v.
            var size = rng.Range(0.01, 0.025) * stage.Floor.ScaleRelativeTo(v, 0.8);
            var color = stone.Darken(rng.Range(0, 0.2));
            // The lambda captures this pass's u, v, size and color, so each prop draws its own
            // block when the stage renders it.
            stage.Place(PropKind.Standing,
                Footprint.Round(u, v, size / stage.Aspect, stage.Aspect),
                (c, s) => StoneBlock(c, s, u, v, size, color),
                shadow ? BlockShadow : null);
        }
    }

    /// <summary>
    /// Shaded stone with grain, occasional joint lines and patches tinted toward the
    /// foliage colour. Shared by every carved form.
    /// </summary>
    public static Rgb Weathered(UniverseScene scene, double pu, double pv, Rgb stone,
        double centerU, double halfWidth, double aspect, double tone = 0)
    {
        // Joint lines appear where mid-frequency noise is very close to 0.5, giving thin dark
        // veins.
        var joint = Math.Abs(scene.Noise.Fbm(pu * aspect * 18, pv * 18, 3) - 0.5) < 0.012 ? -0.5 : 0;
        var grain = (scene.Noise.Fbm(pu * aspect * 60, pv * 60, 2) - 0.5) * 0.3;
        var shaded = scene.Shade(stone, scene.Round(pu, centerU, halfWidth) * 0.7 + joint + grain + tone);
        // Where coarse noise exceeds 0.7, the stone blends 55% toward a darkened foliage tone
        // mixed with the ground colour.
        return scene.Noise.Fbm(pu * aspect * 9, pv * 9, 3) > 0.7
            ? shaded.Lerp(scene.Shade(scene.Palette.Foliage.Lerp(scene.Palette.GroundTop, 0.3), -0.1), 0.55)
            : shaded;
    }

    /// <summary>The shadow cast by rubble blocks.</summary>
    public static Staging.ShadowCast BlockShadow { get; } = new(0.28);
}
