/*
 * Scatters foreground boulders and, in worlds with plants, bushes and grass tufts along the bottom
 * of the frame; nothing is painted when the profile has no foreground. Each bottom corner gets a
 * large boulder, an optional bush and four small pieces, and six more pieces are spread across the
 * middle. On land in a plant world the small pieces become tufts; elsewhere they stay stone. All
 * placement values are drawn from the scene's shared random source, in the order the code reaches
 * them.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// Where there is ground between the camera and the sea: bushes and
/// boulders sitting on the surface, low and in the bottom corners, so the eye
/// is kept down where a player's hand lives.
/// </summary>
public static class ForegroundLayer
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        // Where the sea actually is, at this profile's waterline — not just
        // "below the sea's top", which excludes nothing when the sea is low.
        // No plant stands in the water.
        bool Land(double u) => !scene.IsSea(u, 0.97);

        var profile = scene.Recipe.Profile;
        if (profile.Foreground == ForegroundKind.None)
        {
            return;
        }

        var palette = scene.Palette;
        var r = scene.Random;
        var plants = profile.Foreground == ForegroundKind.Plants;

        // The stone's own shade against the grass's own shade:
        // interleaving them as one mix made both read as two greys.
        var stone = profile.DarkRock
            ? palette.Stone.Darken(0.6)
            : palette.Stone.Lerp(palette.GroundBottom, 0.5);
        // Rocks take the stone shade darkened by a further 0.2.
        var rock = stone.Darken(0.2);
        var bush = palette.Foliage.Darken(0.25);
        var tuft = palette.GroundTop.Lerp(palette.Foliage, 0.5).Darken(0.3);

        // Two groups — one each corner — plus a scatter along the front edge.
        double[] corners = [r.Range(0, 0.12), r.Range(0.88, 1)];
        // One corner is drawn from 0..0.12 and one from 0.88..1. The corner boulder sits at 1.02,
        // just past the bottom edge.
        foreach (var x in corners)
        {
            Boulder(canvas, scene, x, 1.02, r.Range(0.06, 0.09), rock);
            // The bush position and size are drawn only when this test passes, so whether a corner
            // is land shifts every later draw from the shared source.
            if (plants && Land(x))
            {
                Flora.Bush(canvas, scene, x + r.Range(-0.06, 0.06), 1, r.Range(0.05, 0.08), bush);
            }

            for (var i = 0; i < 4; i++)
            {
                var ox = x + r.Range(-0.08, 0.08);

                // In a world with plants, the scatter on land is grass tufts;
                // on the water it stays stone.
                if (plants && Land(ox))
                {
                    GroundPlants.GrassTuft(canvas, scene, ox, 1, r.Range(0.04, 0.07), tuft);
                }
                else
                {
                    Boulder(canvas, scene, ox, 1.01, r.Range(0.015, 0.03), rock);
                }
            }
        }

        for (var i = 0; i < 6; i++)
        {
            var x = r.Range(0.12, 0.88);
            // Because && stops early, r.Chance is drawn only on land in a plant world; everywhere
            // else the piece is always a boulder.
            if (plants && Land(x) && r.Chance(0.6))
            {
                GroundPlants.GrassTuft(canvas, scene, x, 1, r.Range(0.025, 0.045), tuft);
            }
            else
            {
                Boulder(canvas, scene, x, 1.01, r.Range(0.012, 0.025), rock);
            }
        }
    }

    public static void Boulder(
        Canvas canvas, UniverseScene scene, double u, double baseV, double size, Rgb color)
    {
        // Every boulder is drawn 10% larger than the size passed in.
        Rocks.Boulder(canvas, scene, u, baseV, size * 1.1, color, true);
    }
}
