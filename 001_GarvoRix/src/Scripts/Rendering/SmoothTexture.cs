/*
 * Holds the art paths and loads an imported texture as an uncompressed image with mipmaps,
 * returned as a new ImageTexture so the picture can be drawn scaled down.
 */
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Paths of the art pack's pictures, and a loader for drawing them at any size.
/// </summary>
public static class SmoothTexture
{
    public const string LogoPath = "res://Assets/Branding/selroza_logo.png";
    public const string GameTitlePath = "res://Assets/Branding/game_logo.png";
    public const string MenuBackgroundPath = "res://Assets/menu.png";

    /// <summary>
    /// Loads a texture for drawing at any size: its image is decompressed if need be and given
    /// mipmaps. Returns null when the resource is missing or its image is empty.
    /// </summary>
    public static Texture2D? Load(string path)
    {
        // Checking first makes a missing path return null rather than go through a failed load.
        if (!ResourceLoader.Exists(path))
            return null;

        var image = GD.Load<Texture2D>(path)?.GetImage();
        if (image == null || image.IsEmpty())
            return null;
        // Godot cannot generate mipmaps for a compressed image, so it is decompressed first.
        if (image.IsCompressed())
            image.Decompress();

        image.GenerateMipmaps(false);
        return ImageTexture.CreateFromImage(image);
    }
}
