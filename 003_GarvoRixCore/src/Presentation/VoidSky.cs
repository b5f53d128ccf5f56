/*
 * Bakes a byte texture the size of the playfield, four pixels per cell, with a nebula channel and
 * a starlight channel. Every value comes from a sine-free hash of slot or lattice coordinates, so
 * the same size always bakes the same bytes and any single pixel can be recomputed on its own.
 * Nebula blends two scales of value noise through a smoothstep. StarLight adds up soft discs from
 * the surrounding slots, so a disc that crosses a slot edge is not cut off.
 */
namespace GarvoRix.Core.Presentation;

/// <summary>
/// The look of the uncharted dark, baked into a small texture the renderer stretches across the
/// unseen cells: one channel holds the nebula, the other the stars' light.
/// </summary>
public static class VoidSky
{
    // Texture pixels per playfield cell.
    public const int CellPixels = 4;

    // How much star light a baked byte can hold.
    public const float StarLightRange = 2f;

    /// <summary>
    /// Stars are placed in eight-pixel slots, with at most one per slot.
    /// </summary>
    private const float StarSpacing = 8f;
    /// <summary>
    /// A slot holds a star when its hash is 0.16 or less.
    /// </summary>
    private const float StarChance = 0.16f;
    /// <summary>
    /// This is the Gaussian spread of a star's disc, in pixels.
    /// </summary>
    private const float StarBlur = 1.4f;

    /// <summary>
    /// The baked texture: two bytes per pixel, the nebula and the stars' light, row by row
    /// from a top-left origin.
    /// </summary>
    public static byte[] Bake(int columns, int rows)
    {
        // A 40×30-cell field bakes to 160×120 pixels, which is 38,400 bytes.
        int width = columns * CellPixels;
        int height = rows * CellPixels;
        byte[] pixels = new byte[width * height * 2];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The two channels are interleaved, so pixel n occupies bytes 2n and 2n+1.
                int i = (y * width + x) * 2;
                pixels[i] = ToByte(Nebula(x, y));
                // Dividing by StarLightRange maps light 2 to byte 255. Where overlapping stars add
                // up past 2, the value clips at 255.
                pixels[i + 1] = ToByte(StarLight(x, y) / StarLightRange);
            }
        }
        return pixels;
    }

    /// <summary>
    /// The nebula behind the dark, from 0 where there is none to 1 at its densest: two layers of
    /// smooth noise at different scales. In texture pixels.
    /// </summary>
    public static float Nebula(float x, float y)
    {
        // The weights sum to 1, so the blend stays within 0 to 1. It mixes broad 64-pixel wisps
        // with finer 24-pixel detail.
        float wisps = 0.65f * ValueNoise(x / 64f, y / 64f) + 0.35f * ValueNoise(x / 24f, y / 24f);
        // Values below 0.45 give no nebula, and values above 0.9 give full density.
        return SmoothStep(0.45f, 0.9f, wisps);
    }

    /// <summary>
    /// The stars: at most one in each eight-pixel slot, placed deterministically, with roughly one
    /// slot in six holding one. A pixel's light is the sum of the soft discs of the stars in its own
    /// slot and the eight around it. In texture pixels.
    /// </summary>
    public static float StarLight(float x, float y)
    {
        float slotX = MathF.Floor(x / StarSpacing);
        float slotY = MathF.Floor(y / StarSpacing);
        float light = 0f;
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                // Sampling at the pixel's centre, offset by 0.5, keeps the discs symmetric. The
                // 3×3 window is enough because a star more than a slot away contributes almost
                // nothing at this blur.
                light += StarFrom(slotX + dx, slotY + dy, x + 0.5f, y + 0.5f);
            }
        }
        return light;
    }

    // One slot's share: nothing unless the slot holds a star, otherwise a soft disc around the
    // star's spot in the slot, between half and full strength.
    private static float StarFrom(float slotX, float slotY, float px, float py)
    {
        float chance = Hash(slotX, slotY);
        // The same hash decides both whether the slot holds a star and, below, how strong it is.
        if (chance > StarChance)
        {
            return 0f;
        }
        // The offsets 17 and 41 give independent hashes for x and y. This places the centre
        // anywhere in [slot·8, slot·8+8).
        float centreX = (slotX + Hash(slotX + 17f, slotY + 17f)) * StarSpacing;
        float centreY = (slotY + Hash(slotX + 41f, slotY + 41f)) * StarSpacing;
        float dx = px - centreX;
        float dy = py - centreY;
        // Because chance never exceeds 0.16 here, the strength ranges from 0.5 to 1.
        return (0.5f + 0.5f * chance / StarChance) * MathF.Exp(-(dx * dx + dy * dy) / (2f * StarBlur * StarBlur));
    }

    // Hash Without Sine, as arithmetic every platform reproduces.
    private static float Hash(float x, float y)
    {
        float hx = Fract(x * 0.1031f);
        float hy = Fract(y * 0.1031f);
        float hz = hx;
        float v = hx * (hy + 33.33f) + hy * (hz + 33.33f) + hz * (hx + 33.33f);
        hx += v;
        hy += v;
        hz += v;
        return Fract((hx + hy) * hz);
    }

    /// <summary>
    /// The hashes at the four lattice corners are blended with faded weights, so the noise is
    /// continuous across lattice lines.
    /// </summary>
    private static float ValueNoise(float x, float y)
    {
        float cellX = MathF.Floor(x);
        float cellY = MathF.Floor(y);
        float tx = Fade(x - cellX);
        float ty = Fade(y - cellY);
        float top = Lerp(Hash(cellX, cellY), Hash(cellX + 1f, cellY), tx);
        float bottom = Lerp(Hash(cellX, cellY + 1f), Hash(cellX + 1f, cellY + 1f), tx);
        return Lerp(top, bottom, ty);
    }

    private static float Fade(float t)
    {
        // This is 3t²−2t³: it runs from 0 to 1 with zero slope at both ends.
        return t * t * (3f - 2f * t);
    }

    private static float SmoothStep(float from, float to, float v)
    {
        // from must be less than to. Inputs outside the range are clamped before the fade.
        return Fade(Math.Clamp((v - from) / (to - from), 0f, 1f));
    }

    private static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    private static float Fract(float v)
    {
        return v - MathF.Floor(v);
    }

    private static byte ToByte(float v)
    {
        // Values are clamped, then rounded to the nearest byte. 0.5 gives 127.5, which rounds to
        // 128.
        return (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);
    }
}
