/*
 * Paints a fluted column drum lying on its side with one end face showing, over a ground shadow
 * and with optional grass tufts. Fallen maps each pixel of a bounding rectangle into drum units,
 * mirrored by the light side, and passes it to Paint. Paint chooses between end face, body and
 * empty, then hands colouring to EndFace or Body.
 */
using System;
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Detail;

/// <summary>
/// A fallen column drum lying in the grass, its fluted end face toward the viewer.
/// </summary>
public static class ColumnDrum
{
    private const int Flutes = 20;
    private const double EndSquash = 0.38; // how much of a flute's depth the camera loses seeing end-on

    public static ShadowCast CastShadow { get; } = new(0.3);

    public static void Fallen(Canvas canvas, UniverseScene scene, double u, double baseV, double radius, Rgb stone, Rgb? grass = null)
    {
        double aspect = canvas.Aspect;
        double length = radius * 2.2;
        double side = scene.LightSide;
        double centreV = baseV - radius;
        // half reaches 1.1 + 0.38 = 1.48 radii, so the box covers the body plus the squashed end
        // face bulging past it.
        double half = length / 2 + radius * EndSquash;

        Shadows.Under(canvas, scene, u, baseV, half * 1.05 / aspect, radius * 0.22, 0.4);

        canvas.FillRect(u - half / aspect, centreV - radius, u + half / aspect, baseV, (pu, pv) =>
        {
            // Multiplying by the light side puts the end face on the side toward scene.LightSide.
            double along = (pu - u) * aspect * side;
            double y = (pv - centreV) / radius;
            return Paint(scene, stone, along / radius, y, length / 2 / radius, pu * aspect, pv);
        });

        // Grass is what reads as fallen rather than found.
        if (grass is { } plants)
        {
            // Tufts draw from scene.Random, advancing the shared stream. There are 2 or 3, placed
            // within 90% of the half length.
            IRandomSource r = scene.Random;
            int tufts = 2 + r.Next(2);
            for (int i = 0; i < tufts; i++)
            {
                double along = u + r.Range(-0.9, 0.9) * half / aspect;
                GroundPlants.GrassTuft(canvas, scene, along, baseV + radius * 0.04, radius * r.Range(0.55, 0.9), plants);
            }
        }
    }

    private static Rgb? Paint(UniverseScene scene, Rgb stone, double s, double y, double half, double nu, double nv)
    {
        double grain = scene.Noise.Fbm(nu * 90, nv * 90, 3) - 0.5;
        // Broken-off chips along the outline.
        double angular = Math.Max(0, scene.Noise.Fbm(nu * 30 + 7.1, nv * 30, 2) - 0.6) * 0.9;

        // The end face is an ellipse centred at s = half and squashed horizontally by EndSquash.
        // Its rim is scalloped by 20 lobes up to 0.07 deep, plus chips. Example: s = half, y = 0
        // is its centre.
        double x = (s - half) / EndSquash;
        double radial = Math.Sqrt(x * x + y * y);
        double polar = Math.Atan2(y, x);
        double undulation = 0.07 * (0.5 + 0.5 * Math.Cos(polar * 20));
        double edge = 1 - undulation - angular;
        if (radial <= edge)
        {
            return EndFace(scene, stone, x, y, radial / edge, grain);
        }

        if (s > half)
        {
            return null;
        }

        // Past the face, the far end rounds off.
        double atEdge = (s + half) / EndSquash;
        // Rounds the far end with an ellipse of the same squash.
        if (s < -half && atEdge * atEdge + y * y > 1)
        {
            return null;
        }

        // Chips bite only the top edge, where y < 0.
        if (Math.Abs(y) > 1 - (y < 0 ? angular : 0))
        {
            return null;
        }

        return Body(scene, stone, s / half, y, grain);
    }

    /// <param name="along">-1..1 from the lit side to the far end.</param>
    private static Rgb Body(UniverseScene scene, Rgb stone, double along, double y, double grain)
    {
        // Every flute is the same crease twenty times over, which is why it reads as
        // architecture rather than as noise.
        double across = Math.Asin(Math.Clamp(y, -1, 1));
        double facet = across * Flutes / (2 * Math.PI);
        double frac = facet - Math.Floor(facet);
        double flute = (frac - 0.5) * 0.3;
        // Each flute is a ±0.15 sawtooth with a 0.16 crease at its edges.
        double crease = frac is < 0.08 or > 0.94 ? 0.16 : 0;
        double lit = -y * 0.55 - along * 0.12 + flute + crease + grain * 0.35;

        // The underside darkens and takes on the ground's colour.
        double light = lit - Math.Max(0, y - 0.4) * 0.6;
        // Below y = 0.3 the stone tints toward GroundBottom, up to 35% at the bottom.
        Rgb bed = y > 0.3 ? stone.Lerp(scene.Palette.GroundBottom, (y - 0.3) * 0.5) : stone;
        return scene.Shade(bed.Darken(Math.Max(0, grain) * 0.15), light);
    }

    private static Rgb EndFace(UniverseScene scene, Rgb stone, double x, double y, double fromCentre, double grain)
    {
        // A dark slot where |x| < 0.3 and |y| < 0.11 replaces all other shading. The outer 10% of
        // the face gets a +0.3 rim.
        double hollow = Math.Abs(x) < 0.3 && Math.Abs(y) < 0.11 ? -0.95 : 0;
        double tooled = fromCentre > 0.9 ? 0.3 : 0;
        double light = -0.5 + tooled - y * 0.15 + grain * 0.45;
        return hollow != 0 ? scene.Shade(stone, hollow) : scene.Shade(stone.Darken(Math.Max(0, -grain) * 0.2), light);
    }
}
