/*
 * Paints a 16x16 RGBA image pixel by pixel from OrbGas brightness at the clock's phase and uploads
 * it into one ImageTexture made in the constructor. Paint must run before Draw for the picture to
 * match the time; the texture object stays the same and only its contents change.
 */
using GarvoRix.Core.Presentation;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// The wand tip's glow: a small round picture of drifting gas, as in <see cref="OrbGasImage"/>,
/// tinted with a given colour and repainted from the clock.
/// </summary>
public sealed class WandTipImage
{
    public const int Size = 16;
    public const double LoopSeconds = 1.8;

    private const float Center = Size / 2f;
    private const float Radius = 5.5f;
    private const float GlowAlpha = 0.18f;
    private const float MoteAlpha = 0.85f;

    private readonly Image _image = Image.CreateEmpty(Size, Size, useMipmaps: false, Image.Format.Rgba8);

    public WandTipImage() => Texture = ImageTexture.CreateFromImage(_image);

    /// <summary>The picture itself, updated by <see cref="Paint"/>.</summary>
    public ImageTexture Texture { get; }

    public void Paint(Color color, double timeSeconds)
    {
        // The gas pattern loops every 1.8 seconds.
        var phase = OrbGas.Phase(timeSeconds / LoopSeconds);
        for (var y = 0; y < Size; y++)
            for (var x = 0; x < Size; x++)
                _image.SetPixel(x, y, PixelAt(x, y, color, phase));
        Texture.Update(_image);
    }

    public void Draw(CanvasItem canvas, Vector2 center) =>
        canvas.DrawTexture(Texture, center - new Vector2(Size / 2f, Size / 2f));

    private static Color PixelAt(int x, int y, Color color, float phase)
    {
        var dx = x + 0.5f - Center;
        var dy = y + 0.5f - Center;
        // Distances are measured from pixel centres. Pixels 5.5 or more from the middle are
        // transparent, leaving a disc about 11 pixels across.
        if (dx * dx + dy * dy >= Radius * Radius)
            return new Color(color, 0);

        // Brighter gas whitens the colour and makes it more opaque.
        var mass = Mathf.Clamp((OrbGas.Brightness(dx / Radius, dy / Radius, phase) - 0.3f) / 0.6f, 0, 1);
        // With mass 0.5 the colour is whitened by 0.175 and its alpha is 0.18 + 0.67 * 0.5 =
        // 0.515.
        return new Color(color.Lerp(Colors.White, mass * mass * 0.7f), GlowAlpha + (MoteAlpha - GlowAlpha) * mass);
    }
}
