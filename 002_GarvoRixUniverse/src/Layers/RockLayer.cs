/*
 * Adds crags over an outdoor scene that is already painted, drawing from its own seeded stream. On
 * coasts it places up to three sea crags, each by rejection sampling until its footprint is all
 * sea and clear of earlier crags. By a lake it places one rock at the shore, masked to the strip
 * between the horizon and the ground line. Other settings are left unchanged.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Themes;
using System;
using System.Collections.Generic;

namespace GarvoRix.Universe.Layers;

/// <summary>
/// Скалы поверх построенного пейзажа: утесы в море у побережья и камень у кромки озера.
/// </summary>
public static class RockLayer
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        ThemeProfile profile = scene.Recipe.Profile;
        if (profile.Setting != ThemeSetting.Land) return;

        // XOR with a constant gives this layer its own stream, which repeats for the same seed.
        // The coast draws come first, so they shift the lake results.
        var random = new SeededRandomSource(scene.Recipe.Seed ^ Salts.Rocks);
        UniversePalette palette = scene.Palette;
        Rgb stone = profile.DarkRock ? palette.Stone.Darken(0.55) : palette.Stone.Lerp(Swatches.Rock.Stone, 0.4);

        if (scene.Terrain == Terrain.Coast && random.Chance(0.75))
        {
            // want is 1 to 3 crags. Each crag gets up to 24 tries and is skipped if none of them
            // fits.
            int want = 1 + random.Next(3);
            var seated = new List<(double, double, double, double)>();
            for (int attempt = 0; attempt < want; attempt++)
            {
                for (int tries = 0; tries < 24; tries++)
                {
                    double v = random.Range(scene.HorizonV + 0.04, 0.88);
                    double u = random.Range(0.05, 0.95);
                    // dist is 0 at the horizon and 1 at the bottom, and scale grows with it, so
                    // nearer crags are larger. A horizon of 0.5 and v of 0.69 give dist 0.38 and
                    // scale ≈ 0.134.
                    double dist = (v - scene.HorizonV) / (1 - scene.HorizonV);
                    double scale = 0.05 + dist * 0.22;
                    double w = scale * random.Range(0.8, 1.2), h = scale * random.Range(0.9, 1.5);
                    // The half width is converted to u by dividing by aspect, plus a margin of
                    // 0.02.
                    double halfU = w * 0.5 / canvas.Aspect + 0.02;
                    double uLo = u - halfU, uHi = u + halfU;
                    double vTop = v - h, vBot = v + h * 0.9;

                    const int samples = 4;
                    bool ok = true;
                    // The sea must lie under the left, right and centre of the base at five rows,
                    // from v down to 0.9·h below it.
                    for (int step = 0; ok && step <= samples; step++)
                    {
                        double sv = v + step / (double)samples * h * 0.9;
                        ok = scene.IsSea(u - halfU, sv) && scene.IsSea(u + halfU, sv) && scene.IsSea(u, sv);
                    }
                    // A box that comes within 0.02 of an already placed crag rejects the try.
                    foreach ((double heldLo, double heldHi, double heldTop, double heldBot) in seated)
                        if (ok && uLo - 0.02 < heldHi && heldLo - 0.02 < uHi && vTop - 0.02 < heldBot && heldTop - 0.02 < vBot)
                            ok = false;

                    if (!ok) continue;
                    seated.Add((uLo, uHi, vTop, vBot));
                    Detail.Rocks.Crag(canvas, scene, u, v, w, h, stone, scene.IsSea, random.Next(int.MaxValue));
                    break;
                }
            }
        }

        if (scene.HasLake && random.Chance(0.5))
        {
            // у кромки озера
            double u = scene.LakeCenter + random.Range(-0.5, 0.5) * scene.LakeHalf;
            double v = Math.Min(scene.HorizonV + 0.03, scene.GroundV(u) - 0.01);
            // The lake rock lands within half of LakeHalf from the lake centre, at most 0.03 below
            // the horizon and at least 0.01 above the ground line. Its mask allows drawing only
            // between the horizon and the ground line.
            Detail.Rocks.Crag(canvas, scene, u, v, random.Range(0.05, 0.08), random.Range(0.05, 0.08), stone,
                       (su, sv) => sv > scene.HorizonV && sv < scene.GroundV(su), random.Next(int.MaxValue));
        }

    }
}
