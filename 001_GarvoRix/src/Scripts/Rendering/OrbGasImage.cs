/*
 * Renders a 24 by 24 orb texture: a disc coloured by stepping OrbGas brightness through a colour
 * ramp, inside a faint halo whose radius swells with OrbGas.Push, plus one whitened glint texel.
 * Paint recomputes every texel for the given ramp, glow and phase, then uploads the image once.
 * The texture stays blank until the first Paint.
 */
using GarvoRix.Core.Presentation;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>The gas-orb field baked into an ImageTexture. Every texel is repainted on each
/// <see cref="Paint"/>; the disc edge is supersampled, a faint halo bulges with the field, and one texel
/// carries a glint.</summary>
public sealed class OrbGasImage
{
    public const int Size = 24;
    private const float Center = 12f;
    private const float DiscRadius = 5.5f;
    private const float HaloRadius = 7f;
    private const float HaloBulge = 1.8f;
    private const float HaloAlpha = 0.22f;
    private const float GlintStrength = 0.75f;
    private const int GlintPixel = 9;
    /// <summary>
    /// A 4 by 4 grid gives 16 samples per texel, so disc coverage moves in steps of 1/16.
    /// </summary>
    private const int Subsamples = 4;

    private readonly Image _image = Image.CreateEmpty(Size, Size, useMipmaps: false, Image.Format.Rgba8);

    public ImageTexture Texture { get; }

    public OrbGasImage() => Texture = ImageTexture.CreateFromImage(_image);

    public void Paint(Color[] ramp, Color glow, float phase)
    {
        for (int y = 0; y < Size; y++)
            for (int x = 0; x < Size; x++)
                _image.SetPixel(x, y, PixelAt(x, y, ramp, glow, phase));

        // The glint is applied after the full repaint, so it always starts from freshly computed
        // colour and moves 75% of the way to white while keeping its alpha.
        var glint = _image.GetPixel(GlintPixel, GlintPixel);
        _image.SetPixel(GlintPixel, GlintPixel, glint.Lerp(new Color(Colors.White, glint.A), GlintStrength));
        Texture.Update(_image);
    }

    private static Color PixelAt(int x, int y, Color[] ramp, Color glow, float phase)
    {
        float dx = x + 0.5f - Center, dy = y + 0.5f - Center;
        // The halo ring bulges outwards wherever the field pushes.
        float halo = Mathf.Sqrt(dx * dx + dy * dy) < HaloRadius + HaloBulge * OrbGas.Push(Mathf.Atan2(dy, dx), phase)
            ? HaloAlpha : 0f;

        float disc = DiscCoverage(x, y);
        // Outside the disc a texel is just the glow colour at the halo alpha, either 0.22 or fully
        // transparent.
        if (disc <= 0f) return new Color(glow, halo);

        // Inside the disc the stepped gas colour is blended with the halo glow by the disc's coverage.
        var stepped = Step(ramp, OrbGas.Brightness(dx / DiscRadius, dy / DiscRadius, phase));
        // Disc is composited over halo; for example, disc 0.5 and halo 0.22 give cover 0.5 + 0.5 ×
        // 0.22 = 0.61, and the colour weights are 0.5 gas and 0.11 glow divided by 0.61; cover is
        // above zero here because disc is.
        float cover = disc + (1f - disc) * halo;
        return new Color((stepped * disc + glow * ((1f - disc) * halo)) / cover, cover);
    }

    private static Color Step(Color[] ramp, float brightness)
        => ramp[Mathf.Clamp((int)(brightness * ramp.Length), 0, ramp.Length - 1)];

    private static float DiscCoverage(int x, int y)
    {
        int inside = 0;
        for (int sy = 0; sy < Subsamples; sy++)
            for (int sx = 0; sx < Subsamples; sx++)
            {
                float px = x + (sx + 0.5f) / Subsamples - Center, py = y + (sy + 0.5f) / Subsamples - Center;
                // The strict comparison counts a sample lying exactly on the radius as outside.
                if (px * px + py * py < DiscRadius * DiscRadius) inside++;
            }
        return inside / (float)(Subsamples * Subsamples);
    }
}
