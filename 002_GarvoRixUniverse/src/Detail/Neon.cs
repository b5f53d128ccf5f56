/*
 * Draws neon city details onto the canvas: lit towers with window grids, shadowed side faces, edge
 * strips, spires and optional signs, plus standalone signs, holograms and flying-car streaks.
 * Every method draws its randomness from scene.Random, so the number and order of calls shapes
 * everything drawn after them. GlowStrength scales every halo the same way, full when the lights
 * are on and 0.45 otherwise, and Color picks the accent hue for strips, signs and holograms. Tower
 * draws the side face first, then the window wall, strips, spire and signs, and returns the spire
 * tip's v so a caller can place things above it.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Neon glow — the one effect allowed to be brighter than the scene's sky.
/// Also towers and flying cars, which only make sense against it.
///
/// The tower is lit from inside: a grid of windows, some of them on, with a
/// shadowed side face that lets it sit in front of a bright horizon.
/// </summary>
public static class Neon
{
    /// <summary>A lit tower. Returns the height of its spire tip.</summary>
    public static double Tower(
        Canvas canvas, UniverseScene scene, double center, double baseV,
        double width, double height, double far, bool signs, Rgb? fog = null)
    {
        var random = scene.Random;
        var palette = scene.Palette;
        var half = width / 2;
        var top = baseV - height;

        // How strongly cast light reads tonight.
        var glow = GlowStrength(scene);
        // Mostly the tower-body swatch over stone, nudged 20% toward a random dim hue so
        // neighbouring towers differ, then pulled toward fog, or the palette haze when fog is
        // null, by far; at far = 1 the wall is pure haze.
        var body = palette.Stone.Lerp(Swatches.Neon.TowerBody, 0.75)
            .Lerp(Rgb.FromHsv(random.NextDouble(), 0.4, 0.3), 0.2)
            .Lerp(fog ?? palette.Haze, far);
        var strip = Color(random);

        // How much of the tower is lit tonight. Distant towers keep their
        // shape but go darker together, so the sky is what reads.
        var litShare = (scene.LightsOn ? random.Range(0.25, 0.5) : random.Range(0.05, 0.12))
            * (1 - far * 0.5);
        // Offsets the hashed window columns so two towers of the same size do not share a lit
        // pattern.
        var seed = random.Next(100_000);

        // Two window grains, picked at random.
        var cellU = random.Chance(0.5) ? 0.004 : 0.0065;
        // Cells are 0.004 or 0.0065 wide and 0.008 tall, so a tower 0.04 wide on the fine grain
        // holds ten window columns.
        var cellV = 0.008;

        // The shadowed side face, drawn before the window lattice.
        var litSide = -scene.LightSide;
        // The side face sits outside the wall on the side away from scene.LightSide, sticking out
        // by 30% of the half-width, and its outer top corner is 0.005 lower than the roof.
        var ledge = half * 0.3;
        var edge = center + litSide * half;
        canvas.FillPolygon(new[]
        {
            new Vec(edge, baseV),
            new Vec(edge, top),
            new Vec(edge + litSide * ledge, top + 0.005),
            new Vec(edge + litSide * ledge, baseV),
        }, scene.Shade(body, -0.6), 1);

        // Each pixel finds its cell from its offset from the left edge and the top; the first 30%
        // of a cell's width and 35% of its height stay wall. Example: cellU 0.004 and an offset of
        // 0.0105 give column 2 with fraction 0.625, inside a window if the row fraction also
        // passes 0.35.
        canvas.FillRect(center - half, top, center + half, baseV, (u, v) =>
        {
            var column = (int)Math.Floor((u - center + half) / cellU);
            var row = (int)Math.Floor((v - top) / cellV);
            var inset = (u - center + half) / cellU - column > 0.3 &&
                        (v - top) / cellV - row > 0.35;

            // The wall is shaded by scene.Round of u across the half-width, scaled by 0.3, and is
            // returned for every pixel outside a window.
            var wall = scene.Shade(body,
                scene.Round(u, center, half) * 0.3);
            if (!inset)
            {
                return wall;
            }

            // The seeded hash picks each window's state: at or above litShare it stays dark, below
            // 8% of litShare it takes the strip color, and otherwise it takes shop light.
            var hash = Texture.Hash(column + seed, row);
            if (hash >= litShare)
            {
                return wall.Lighten(0.04); // an unlit window
            }

            var lit = hash < litShare * 0.08
                ? strip
                : Swatches.ShopLight;
            // Lit windows take only half the fog the wall does and darken by up to 0.4 as the hash
            // nears litShare; with litShare 0.4, a hash of 0.2 darkens by 0.2.
            return lit.Lerp(fog ?? palette.Haze, far * 0.5)
                .Darken((hash / litShare) * 0.4);
        });

        // Strips of light down both edges.
        if (random.Chance(0.6))
        {
            // Both strips are 0.0018 wide and lie just inside the left and right edges of the
            // face.
            canvas.FillRect(center - half, top, center - half + 0.0018, baseV, strip, 0.9);
            canvas.FillRect(center + half - 0.0018, top, center + half, baseV, strip, 0.9);
            // The strip halo is centred 30% of the way down the tower, as wide as the tower, and
            // fades to nothing at far = 1.
            canvas.AddGlow(new Vec(center, top + height * 0.3), width, strip, 0.08 * glow * (1 - far));
        }

        // A thin spire, with a light at the end.
        var spire = height * random.Range(0.05, 0.15);
        // The spire rises from 30% of the half-width right of centre and is 5–15% of the tower
        // height tall.
        canvas.DrawLine(new Vec(center + half * 0.3, top),
            new Vec(center + half * 0.3, top - spire),
            0.0015, scene.Shade(body, 0.1));
        canvas.FillCircle(new Vec(center + half * 0.3, top - spire), 0.0025,
            Swatches.Neon.AntennaLight);

        // Signs — the brightest things in the scene. Kept to the blocks
        // nearest the camera; a crowd of them is what reads as noise.
        if (signs && far < 0.3)
        {
            var count = random.Next(3);
            for (var i = 0; i < count; i++)
            {
                // Each sign picks its own height, between 15% and 70% of the way down the face,
                // and its own color.
                var y = top + height * random.Range(0.15, 0.7);
                if (random.Chance(0.5))
                {
                    // Vertical, hung off one side.
                    var x = center + (random.Chance(0.5) ? -1 : 1) * half;
                    // Vertical signs are 0.016 wide and centred on the chosen face edge, so half
                    // of each hangs past the wall; they are 0.05–0.1 tall.
                    Sign(canvas, scene, x - 0.008, y, x + 0.008, y + random.Range(0.05, 0.1),
                        Color(random), vertical: true);
                }
                else
                {
                    // Horizontal, across the face.
                    Sign(canvas, scene, center - half * 0.8, y, center + half * 0.8, y + 0.022,
                        Color(random), vertical: false);
                }
            }
        }

        // v grows downward, so subtracting the spire puts the tip above the roof.
        return top - spire;
    }

    /// <summary>
    /// A sign: a colored board with a dim glyph-like pattern in it, haloed.
    /// `vertical` runs the pattern up and down — for signs hung off a wall.
    /// </summary>
    public static void Sign(
        Canvas canvas, UniverseScene scene,
        double u0, double v0, double u1, double v1, Rgb color, bool vertical)
    {
        var glow = GlowStrength(scene);
        // Derived from the sign's corner, so the same rectangle always gets the same glyph
        // pattern.
        var seed = (int)(u0 * 10_000) + (int)(v0 * 777);

        // A slightly larger backing in the sign color at 0.9 opacity leaves a border 0.0015 wide
        // at the sides and 0.002 at top and bottom.
        canvas.FillRect(u0 - 0.0015, v0 - 0.002, u1 + 0.0015, v1 + 0.002, color, 0.9);
        canvas.FillRect(u0, v0, u1, v1, (u, v) =>
        {
            // along runs down a vertical sign in units of its width, or across a horizontal one in
            // units of its height corrected by canvas.Aspect; the Math.Max guards stop a division
            // by zero when a rectangle is degenerate.
            var along = vertical
                ? (v - v0) / Math.Max(0.001, u1 - u0)
                : (u - u0) / Math.Max(0.001, v1 - v0) / canvas.Aspect;
            var across = vertical
                ? (u - u0) / Math.Max(0.001, u1 - u0)
                : (v - v0) / Math.Max(0.001, v1 - v0);

            // A dim grid of "letters": mostly dark, bright where a cell happens on.
            var cell = (int)Math.Floor(along / 1.2);
            // Each glyph cell is 1.2 units of along long and split into a 3×3 grid by row across
            // the board and inCell within the cell; each sub-cell is hashed on its own.
            var within = along / 1.2 - cell;
            var row = (int)Math.Floor(across * 3);
            var inCell = (int)Math.Floor(within * 3);
            // A sub-cell lights when its hash passes 0.45, except in the outer 12% at each end of
            // a cell and the outer 15% at each edge of the board, which keep glyphs apart.
            var on = within is > 0.12 and < 0.88 && across is > 0.15 and < 0.85 &&
                     Texture.Hash(cell * 9 + row * 3 + inCell + seed, row + inCell) > 0.45;

            // Unlit parts are the board swatch with 15% of the color; lit parts are the color
            // lightened by 0.5.
            return on ? color.Lighten(0.5) : Swatches.Neon.SignBoard.Lerp(color, 0.15);
        });
        // The halo is centred on the board, reaches 1.4 times its longer side, and takes its
        // strength from GlowStrength.
        canvas.AddGlow(new Vec((u0 + u1) / 2, (v0 + v1) / 2),
            Math.Max(u1 - u0, v1 - v0) * 1.4, color, 0.25 * glow);
    }

    /// <summary>
    /// A hologram: a wireframe figure with a scan-line shimmer, glowing.
    /// `u`,`v` is the center; `size` the radius.
    /// </summary>
    public static void Hologram(
        Canvas canvas, UniverseScene scene, double u, double v, double size)
    {
        var random = scene.Random;
        var color = Color(random);
        var aspect = canvas.Aspect;
        // The horizontal radius is divided by canvas.Aspect, so x and y below both run from -1 to
        // 1 over the box.
        var halfW = size / aspect;
        // Chooses the motif in the switch below; any value other than 0 or 1 gives the hourglass.
        var motif = random.Next(3);

        canvas.FillRect(u - halfW, v - size, u + halfW, v + size, (pu, pv) =>
        {
            // -1..1 around the center
            var x = (pu - u) / halfW;
            var y = (pv - v) / size;

            // Scan lines run across the whole thing.
            var scan = Math.Sin(pv * 1400) > 0.4 ? 0.25 : 0;

            // Three motifs.
            bool line = motif switch
            {
                // a wavy band
                0 => Math.Abs(y - Math.Sin(x * 3) * 0.3) <
                         0.18 * (1 - Math.Abs(x)) + 0.05 && Math.Abs(x) < 0.85,
                // a ring
                1 => x * x + y * y * 0.7 < 0.5 &&
                     !((Math.Abs(x) - 0.3) * (Math.Abs(x) - 0.3) +
                       (y + 0.15) * (y + 0.15) < 0.01),
                // an hourglass
                _ => x * x * 0.6 + y * y * 2.5 < 0.4 && x * x + y * y > 0.03,
            };

            // A faint box around it, as if framed.
            var frame = Math.Max(Math.Abs(x), Math.Abs(y)) > 0.95 ? 0.5 : 0.0;

            // Motif pixels are the color lightened by 0.4. Others darken by 0.6 less the scan and
            // frame terms, so a background pixel on a scan line darkens by 0.35 and one on the
            // frame by 0.1.
            var c = color.Lighten(line ? 0.4 : 0);
            return c.Darken(line ? 0 : 0.6 - scan - frame);
        }, alpha: 0.45);

        // The emitter casts light on whatever is below it.
        canvas.AddGlow(new Vec(u, v), size * 1.8, color, 0.25 * GlowStrength(scene));
    }

    /// <summary>Streaks of light above the street.</summary>
    public static void FlyingCars(
        Canvas canvas, UniverseScene scene, int count, double minV, double maxV)
    {
        var random = scene.Random;
        for (var i = 0; i < count; i++)
        {
            // Cars land across 5–95% of the width, between minV and maxV; the Math.Max keeps that
            // range at least 0.01 tall even when maxV is not above minV.
            var car = new Vec(
                random.Range(0.05, 0.95),
                random.Range(minV, Math.Max(minV + 0.01, maxV)));
            // +1 faces right and -1 faces left; the trail goes behind and the head light in front.
            var heading = random.Chance(0.5) ? 1.0 : -1.0;
            var length = random.Range(0.008, 0.016);

            // Trail then body then the head light.
            var trail = random.Range(0.08, 0.2);
            // The trail runs from trail back to length back along the heading, 0.002 below the
            // car's centre line, so it ends at the body's rear.
            canvas.DrawLine(
                new Vec(car.U - heading * trail, car.V + 0.002),
                new Vec(car.U - heading * length, car.V + 0.002),
                0.002, Swatches.Neon.CarTrail, alpha: 0.5);
            // The body is 2 × length wide and 0.8 × length tall, centred on the car's point.
            canvas.FillRect(
                car.U - length, car.V - length * 0.4, car.U + length, car.V + length * 0.4,
                Swatches.Neon.CarBody);
            // The window block sits on top of the body and is 0.8 × length wide.
            canvas.FillRect(
                car.U - length * 0.4, car.V - length * 0.75,
                car.U + length * 0.4, car.V - length * 0.4,
                Swatches.Neon.CarWindow);
            var light = new Vec(car.U + heading * length, car.V);
            // The head light sits on the front edge of the body and carries its own halo, scaled
            // by GlowStrength.
            canvas.FillCircle(light, 0.002, Swatches.Neon.StreetLamp);
            canvas.AddGlow(light, 0.02, Swatches.Neon.StreetLamp, 0.35 * GlowStrength(scene));
        }
    }

    /// <summary>
    /// A uniformly chosen entry of Swatches.Neon.Colors, and it consumes one draw from r.
    /// </summary>
    public static Rgb Color(IRandomSource r) =>
        Swatches.Neon.Colors[r.Next(Swatches.Neon.Colors.Length)];

    /// <summary>
    /// How strongly the scene's cast light reads: full when the lights are
    /// on, muted otherwise.
    /// </summary>
    public static double GlowStrength(UniverseScene scene) =>
        scene.LightsOn ? 1 : 0.45;
}
