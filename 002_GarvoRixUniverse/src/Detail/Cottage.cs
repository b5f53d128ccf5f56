/*
 * Paints a gabled cottage in a fixed order: gable end, mottled front wall, optional timbering,
 * roof, eave shadow, door, windows on each storey, an optional gable window and a smoking flue.
 * Each later fill covers the earlier ones. Every choice comes from a private source seeded by one
 * scene.Random value, so the scene stream advances once per house. For that seed, the order of
 * calls on r still fixes the layout. Window draws from the same source.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A village dwelling: gabled, sometimes two storeys high, with a door, windows and often a
/// smoking flue.
/// </summary>
public static class Cottage
{
    private enum Roofing
    {
        Tiles,
        Thatch,
        Slate
    }

    private enum WindowShape
    {
        Square,
        Tall,
        Round,
        Arched
    }

    public static void Paint(Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb roof)
    {
        IRandomSource r = new SeededRandomSource(scene.Random.Next(int.MaxValue));
        double aspect = canvas.Aspect;

        // wallHalf is a half width, since the front wall spans u ± wallHalf. wallHeight is the full
        // wall height: 1.65 storeys when there are two.
        int storeys = r.Chance(0.25) ? 2 : 1;
        double wallHalf = size * 0.8 * r.Range(0.75, 1.15) / aspect;
        double height = size * 0.7 * r.Range(0.9, 1.1);
        double wallHeight = height * (storeys == 2 ? 1.65 : 1);
        double top = baseV - wallHeight;
        double gable = size * r.Range(0.32, 0.6);
        double eave = wallHalf * r.Range(0.45, 0.75);
        // side picks where the gable end shows. When it matches the light side, the gable gets
        // +0.3 and the front -0.15; otherwise the front gets +0.2 and the gable -0.55, so the two
        // faces always contrast.
        int side = r.Chance(0.5) ? 1 : -1;
        bool sunlit = side == scene.LightSide;
        double frontLight = sunlit ? -0.15 : 0.2;
        double gableLight = sunlit ? 0.3 : -0.55;

        Rgb plaster = Swatches.Cottage.Plasters[r.Next(Swatches.Cottage.Plasters.Length)].Lerp(scene.Palette.Stone, 0.25);
        bool timbered = r.Chance(0.3);
        int roll = r.Next(100);
        // Rolls 0–54 give tiles (55%), 55–79 thatch (25%) and 80–99 slate (20%). Only tiles use
        // the roof colour passed in.
        Roofing roofing = roll < 55 ? Roofing.Tiles : roll < 80 ? Roofing.Thatch : Roofing.Slate;
        Rgb roofColour = roofing switch { Roofing.Thatch => Swatches.Cottage.Thatch, Roofing.Slate => Swatches.Cottage.Slate, _ => roof };

        // The gable end, seen from one side.
        double gableNear = u + side * wallHalf;
        // The gable wall runs outward from the near corner by eave, peaking midway at gableTop.
        double gableFar = u + side * (wallHalf + eave);
        double middle = (gableNear + gableFar) / 2;
        double gableTop = top - gable;

        canvas.FillPolygon([new(gableNear, baseV), new(gableNear, top), new(middle, gableTop), new(gableFar, top), new(gableFar, baseV)], scene.Shade(plaster, gableLight));

        // A mottled wall rather than a flat fill.
        canvas.FillRect(u - wallHalf, top, u + wallHalf, baseV, (pu, pv) => scene.Shade(plaster, frontLight + (scene.Noise.Fbm(pu * aspect * 80, pv * 80, 2) - 0.5) * 0.25));

        Rgb beam = scene.Shade(Swatches.Cottage.Beam, frontLight - 0.2);
        if (timbered)
        {
            Timbering(canvas, u, wallHalf, top, baseV, storeys, height, beam);
        }

        double farEaveU = u - side * wallHalf;
        // overhang is how far the roof's lower edge reaches past the walls; it is larger for thatch.
        double overhang = roofing == Roofing.Thatch ? 0.007 : 0.004;
        bool tiled = roofing != Roofing.Thatch;
        // The roof is a parallelogram: its lower edge spans the front wall, and its ridge is the
        // same width shifted to end at the gable apex.
        canvas.FillPolygon([new(farEaveU - side * overhang, top + 0.003), new(gableNear + side * overhang * 0.5, top + 0.003), new(middle, gableTop), new(middle - (gableNear - farEaveU), gableTop)],
            tiled
                ? (pu, pv) => scene.Shade(roofColour, 0.1 + Texture.Tiles(pu, pv, aspect, roofing == Roofing.Slate ? 0.005 : 0.007))
                : (pu, pv) => scene.Shade(roofColour, 0.05 + (scene.Noise.Fbm(pu * aspect * 400, pv * 30, 2) - 0.5) * 0.5));

        // Shadow under the eaves, fading down the wall.
        double eaveV = top + 0.003 + size * 0.08;
        // The blend factor is 1 at the eave and 0 at the bottom of the band, so the shadow is
        // darkest right under the roof.
        canvas.FillRect(u - wallHalf, top + 0.003, u + wallHalf, eaveV, (_, pv) =>
            scene.Shade(plaster, frontLight).Lerp(scene.Shade(plaster, frontLight - 0.6), 1 - (pv - top - 0.003) / (eaveV - top - 0.003)), 0.75);

        Rgb paint = Swatches.Cottage.Woodwork;
        int doorSlot = r.Next(3) - 1;
        // doorU is the door's centre, in slot -1, 0 or 1 at 0.55 half widths apart. doorTop is
        // the door's top edge, 55–65% of a storey above the base.
        double doorU = u + doorSlot * wallHalf * 0.55, doorHalf = wallHalf * r.Range(0.16, 0.22);
        double doorTop = baseV - height * r.Range(0.55, 0.65);

        // The door, sometimes with a rounded top.
        Rgb doorColour = scene.Shade(r.Chance(0.3) ? Swatches.Cottage.ShutterColours[r.Next(Swatches.Cottage.ShutterColours.Length)] : paint, -0.2);
        canvas.FillRect(doorU - doorHalf, doorTop, doorU + doorHalf, baseV, doorColour);
        if (r.Chance(0.4))
        {
            // The rounded top is a circle centred on the door's top edge. Its radius is the half
            // width times aspect, as with the other circles here.
            canvas.FillCircle(new(doorU, doorTop), doorHalf * aspect, doorColour, 1, 0);
        }

        // One window shape and shutter colour for the whole house.
        WindowShape shape = (WindowShape)r.Next(4);
        Rgb? shutters = r.Chance(0.3) ? scene.Shade(Swatches.Cottage.ShutterColours[r.Next(Swatches.Cottage.ShutterColours.Length)], frontLight) : null;
        double windowHalf = wallHalf * r.Range(0.13, 0.18);

        // Windows take the slots the door leaves. With a central door, or on 40% of other houses,
        // one more slot is dropped. Example: door at 0 leaves -1 and 1, then one goes, leaving a
        // single window.
        List<int> spots = [-1, 0, 1];
        spots.Remove(doorSlot);
        if (doorSlot == 0 || r.Chance(0.4))
        {
            spots.RemoveAt(r.Next(spots.Count));
        }

        double lowerFloor = baseV - height * 0.6;
        foreach (int slot in spots)
        {
            Window(canvas, scene, r, u + slot * wallHalf * 0.55, lowerFloor, windowHalf, shape, shutters, aspect);
        }

        if (storeys == 2)
        {
            // Upper windows sit at top plus half of the extra 0.65 storey, midway through the
            // upper band. Three go at -0.55, 0 and 0.55 half widths; two go at -0.4 and 0.4.
            double upper = top + (wallHeight - height) * 0.5;
            int upstairs = r.Chance(0.5) ? 3 : 2;
            for (int i = 0; i < upstairs; i++)
            {
                double spot = i == 0 ? -0.4 : 0.4;
                double slot = upstairs == 3 ? (i - 1) * 0.55 : spot;
                Window(canvas, scene, r, u + slot * wallHalf, upper, windowHalf, shape, shutters, aspect);
            }
        }

        // A small window in the gable.
        if (r.Chance(0.4))
        {
            // Centred on the gable end, 45% of the wall height below the eave, always square and
            // without shutters.
            Window(canvas, scene, r, middle, top + wallHeight * 0.45, windowHalf * 0.6, WindowShape.Square, null, aspect);
        }

        // A flue with a little smoke.
        if (r.Chance(0.75))
        {
            // The flue stands on the ridge, 20–80% of the way back from the apex. Its shaft runs
            // from flueTop down to 0.55 gable below gableTop and is painted over the roof, with a
            // wider cap on top.
            double flueU = middle - (gableNear - farEaveU) * r.Range(0.2, 0.8), flueBase = gableTop + gable * 0.1;
            Rgb stone = scene.Shade(scene.Palette.Stone, -0.2);
            double flueTop = flueBase - size * 0.12;
            canvas.FillRect(flueU - 0.003, flueTop, flueU + 0.003, gableTop + gable * 0.55, stone);
            canvas.FillRect(flueU - 0.0042, flueTop, flueU + 0.0042, flueTop + 0.003, scene.Shade(stone, 0.3));
            Rgb puff = Swatches.Cottage.Smoke;
            for (int i = 0; i < 3; i++)
            {
                // Each puff sits further right and higher than the last and grows 0.0035 in
                // radius. Its fourth argument drops from 0.35 to 0.25 to 0.15.
                Vec cloud = new(flueU + (i + 1) * 0.006, flueTop - (i + 1) * 0.014);
                canvas.FillCircle(cloud, 0.005 + i * 0.0035, puff, 0.35 - i * 0.1, 0.7);
            }
        }
    }

    /// <summary>
    /// Paint's widest reach from u is wallHalf + eave ≤ 0.92 × 1.75 ≈ 1.61 size/aspect. Its
    /// highest point is the flue cap at about 1.27 + 0.54 + 0.12 ≈ 1.93 size. Both lie within the
    /// 1.7 and 2 factors here.
    /// </summary>
    public static Footprint FootprintOf(double u, double baseV, double size, double aspect) => new(u, baseV, size * 1.7 / aspect, size * 2, 0);

    private static void Timbering(Canvas canvas, double u, double half, double top, double baseV, int storeys, double storeyHeight, Rgb beam)
    {
        // Corner posts and a top beam frame the wall. A two-storey house adds a floor beam one
        // storey up, with braces from it to the top. A single storey is braced from the base. All
        // braces lean inward to 0.6 or 0.65 of the half width.
        canvas.FillRect(u - half, top, u - half + 0.0025, baseV, beam);
        canvas.FillRect(u + half - 0.0025, top, u + half, baseV, beam);
        canvas.FillRect(u - half, top, u + half, top + 0.003, beam);
        if (storeys == 2)
        {
            double division = baseV - storeyHeight;
            canvas.FillRect(u - half, division - 0.0015, u + half, division + 0.0015, beam);
            canvas.DrawLine(new(u - half, division), new(u - half * 0.6, top), 0.002, beam);
            canvas.DrawLine(new(u + half, division), new(u + half * 0.6, top), 0.002, beam);
        }
        else
        {
            canvas.DrawLine(new(u - half, baseV), new(u - half * 0.65, top), 0.002, beam);
            canvas.DrawLine(new(u + half, baseV), new(u + half * 0.65, top), 0.002, beam);
        }
    }

    private static void Window(Canvas canvas, UniverseScene scene, IRandomSource r, double cu, double cv, double halfWidth, WindowShape shape, Rgb? shutters, double aspect)
    {
        // The && short-circuits: r is drawn from only when scene.LightsOn is true, so lit and
        // unlit scenes differ in every later draw on r.
        bool lit = scene.LightsOn && r.Chance(0.7);
        Rgb glass = lit ? Swatches.WindowLight : scene.Shade(Swatches.BlueGlass, -0.4);
        Rgb frame = Swatches.Cottage.Frame;
        // halfHeight is the pane's half height in v units; tall windows get 1.6 times as much.
        double halfHeight = halfWidth * aspect * (shape == WindowShape.Tall ? 1.6 : 1);

        if (shutters is { } colour)
        {
            if (shape != WindowShape.Round)
            {
                // Shutters 0.8 half widths wide flank the pane; round windows get none.
                canvas.FillRect(cu - halfWidth * 1.8, cv - halfHeight, cu - halfWidth, cv + halfHeight, colour);
                canvas.FillRect(cu + halfWidth, cv - halfHeight, cu + halfWidth * 1.8, cv + halfHeight, colour);
            }
        }

        switch (shape)
        {
            case WindowShape.Round:
                double inner = halfWidth * aspect * 0.85;
                // The frame is the same circle 0.0015 larger, drawn first so the glass leaves a
                // ring.
                canvas.FillCircle(new(cu, cv), inner + 0.0015, frame);
                canvas.FillCircle(new(cu, cv), inner, glass);
                break;

            case WindowShape.Arched:
                // The arch's glass runs from 0.3 halfHeight above the centre down to the sill, topped
                // by a circle centred on that line.
                canvas.FillRect(cu - halfWidth, cv - halfHeight * 0.3, cu + halfWidth, cv + halfHeight, glass);
                canvas.FillCircle(new(cu, cv - halfHeight * 0.3), halfWidth * aspect, glass);
                break;

            default:
                canvas.FillRect(cu - halfWidth, cv - halfHeight, cu + halfWidth, cv + halfHeight, glass);
                // Half of the square and tall windows get a cross of glazing bars.
                if (r.Chance(0.5))
                {
                    canvas.FillRect(cu - 0.0008, cv - halfHeight, cu + 0.0008, cv + halfHeight, frame);
                    canvas.FillRect(cu - halfWidth, cv - 0.0012, cu + halfWidth, cv + 0.0012, frame);
                }

                break;
        }

        if (lit)
        {
            canvas.AddGlow(new(cu, cv), 0.025, glass, 0.2);
        }
    }
}
