/*
 * A stand-in for the Godot engine's C# API: images and textures. Images really hold their pixels, in
 * the engine's byte layouts (L8, RG8, RGB8, RGBA8), and check what the engine checks: data of the
 * wrong length gives an empty image with an error, pixels out of range are refused. Colours are stored
 * by truncating each channel to a byte, as the engine does. Mipmaps are only flagged, since nothing
 * here samples them. A texture keeps a copy of its image and hands out copies, as the GPU would.
 */
namespace Godot;

/// <summary>Pixel data in memory.</summary>
public class Image : Resource
{
    /// <summary>Pixel formats, with the engine's numbers.</summary>
    public enum Format : long
    {
        /// <summary>One byte of luminance.</summary>
        L8 = 0,
        /// <summary>Two bytes: red and green.</summary>
        Rg8 = 3,
        /// <summary>Three bytes: red, green and blue.</summary>
        Rgb8 = 4,
        /// <summary>Four bytes: red, green, blue and alpha.</summary>
        Rgba8 = 5,
    }

    private int _width;
    private int _height;
    private Format _format;
    private bool _mipmaps;
    private byte[] _data = [];

    /// <summary>A width by height image of zero bytes.</summary>
    public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format)
        => Create(width, height, useMipmaps, format, null);

    /// <summary>An image of <paramref name="data"/>, which must be exactly the size the format asks; else an empty image.</summary>
    public static Image CreateFromData(int width, int height, bool useMipmaps, Format format, byte[] data)
        => Create(width, height, useMipmaps, format, data);

    /// <summary>Whether the image has no pixels.</summary>
    public bool IsEmpty() => _data.Length == 0;

    /// <summary>Whether the pixels are block-compressed; the formats here never are.</summary>
    public bool IsCompressed() => false;

    /// <summary>Decompresses the image; an uncompressed image gives Unavailable, as in the engine.</summary>
    public Error Decompress() => Error.Unavailable;

    /// <summary>Gives the image mipmaps; an empty image cannot have them.</summary>
    public Error GenerateMipmaps(bool renormalize = false)
    {
        if (IsEmpty())
        {
            EngineHost.Error("Cannot generate mipmaps with width or height equal to 0.");
            return Error.Unconfigured;
        }

        _mipmaps = true;
        return Error.Ok;
    }

    /// <summary>Sets every pixel to <paramref name="color"/>.</summary>
    public void Fill(Color color)
    {
        for (int y = 0; y < _height; y++)
        {
            for (int x = 0; x < _width; x++)
            {
                SetPixel(x, y, color);
            }
        }
    }

    /// <summary>The colour of one pixel; channels the format lacks read as 0, alpha as 1.</summary>
    public Color GetPixel(int x, int y)
    {
        if (!Inside(x, y))
        {
            return default;
        }

        int at = (y * _width + x) * BytesPerPixel(_format);
        float Channel(int i) => _data[at + i] / 255f;
        return _format switch
        {
            Format.L8 => new Color(Channel(0), Channel(0), Channel(0)),
            Format.Rg8 => new Color(Channel(0), Channel(1), 0f),
            Format.Rgb8 => new Color(Channel(0), Channel(1), Channel(2)),
            _ => new Color(Channel(0), Channel(1), Channel(2), Channel(3)),
        };
    }

    /// <summary>Sets one pixel, keeping the channels the format has (L8 keeps the brightest of red, green and blue).</summary>
    public void SetPixel(int x, int y, Color color)
    {
        if (!Inside(x, y))
        {
            return;
        }

        int at = (y * _width + x) * BytesPerPixel(_format);
        if (_format == Format.L8)
        {
            _data[at] = Byte(Mathf.Max(color.R, Mathf.Max(color.G, color.B)));
            return;
        }

        float[] channels = [color.R, color.G, color.B, color.A];
        for (int i = 0; i < BytesPerPixel(_format); i++)
        {
            _data[at + i] = Byte(channels[i]);
        }
    }

    /// <summary>The width in pixels.</summary>
    internal int Width => _width;

    /// <summary>The height in pixels.</summary>
    internal int Height => _height;

    /// <summary>A separate image with the same pixels.</summary>
    internal Image Copy()
        => new() { _width = _width, _height = _height, _format = _format, _mipmaps = _mipmaps, _data = (byte[])_data.Clone() };

    /// <summary>Whether <paramref name="other"/> has the same size, format and mipmap flag.</summary>
    internal bool SameLayout(Image other)
        => other._width == _width && other._height == _height && other._format == _format && other._mipmaps == _mipmaps;

    private static Image Create(int width, int height, bool useMipmaps, Format format, byte[]? data)
    {
        var image = new Image();
        if (width <= 0 || height <= 0)
        {
            EngineHost.Error($"Image size {width}x{height} is out of range.");
            return image;
        }

        int size = DataSize(width, height, useMipmaps, format);
        if (data is not null && data.Length != size)
        {
            string mipmaps = useMipmaps ? " with mipmaps" : "";
            EngineHost.Error($"Expected Image data size of {width}x{height}x{BytesPerPixel(format)} ({format}{mipmaps}) = {size} bytes, "
                + $"got {data.Length} bytes instead.");
            return image;
        }

        image._width = width;
        image._height = height;
        image._format = format;
        image._mipmaps = useMipmaps;
        image._data = data is null ? new byte[size] : (byte[])data.Clone();
        return image;
    }

    /// <summary>The bytes of the image and, with mipmaps, of every halved level down to 1x1.</summary>
    private static int DataSize(int width, int height, bool mipmaps, Format format)
    {
        int size = width * height;
        while (mipmaps && (width > 1 || height > 1))
        {
            width = Mathf.Max(width / 2, 1);
            height = Mathf.Max(height / 2, 1);
            size += width * height;
        }

        return size * BytesPerPixel(format);
    }

    private static int BytesPerPixel(Format format) => format switch
    {
        Format.L8 => 1,
        Format.Rg8 => 2,
        Format.Rgb8 => 3,
        _ => 4,
    };

    private static byte Byte(float channel) => (byte)Mathf.Clamp(channel * 255f, 0f, 255f);

    private bool Inside(int x, int y)
    {
        if (x >= 0 && y >= 0 && x < _width && y < _height)
        {
            return true;
        }

        EngineHost.Error($"Pixel ({x}, {y}) is outside the {_width}x{_height} image.");
        return false;
    }
}

/// <summary>A picture on the GPU.</summary>
public class Texture : Resource
{
}

/// <summary>A 2D texture.</summary>
public class Texture2D : Texture
{
    /// <summary>The size in pixels.</summary>
    public Vector2 GetSize() => new(PixelSize.X, PixelSize.Y);

    /// <summary>A copy of the texture's pixels; a texture whose pixels are the renderer's gives a blank image of its size.</summary>
    public Image? GetImage()
        => Picture ?? (PixelSize.X > 0 && PixelSize.Y > 0 ? Image.CreateEmpty(PixelSize.X, PixelSize.Y, false, Image.Format.Rgba8) : null);

    /// <summary>The size in pixels.</summary>
    internal virtual Vector2I PixelSize => default;

    /// <summary>A copy of the pixels, when the texture keeps them.</summary>
    internal virtual Image? Picture => null;
}

/// <summary>A texture made from an image.</summary>
public class ImageTexture : Texture2D
{
    private Image? _image;

    /// <summary>A texture of <paramref name="image"/>'s pixels; an empty image gives null with an error.</summary>
    public static ImageTexture CreateFromImage(Image image)
    {
        if (image is null || image.IsEmpty())
        {
            EngineHost.Error("Invalid image: the image is null or empty.");
            return null!;
        }

        return new ImageTexture { _image = image.Copy() };
    }

    /// <summary>Replaces the pixels with <paramref name="image"/>'s, which must have the same size, format and mipmaps.</summary>
    public void Update(Image image)
    {
        if (_image is null || image is null || !_image.SameLayout(image))
        {
            EngineHost.Error("The new image must match the texture's size, format and mipmaps.");
            return;
        }

        _image = image.Copy();
    }

    internal override Vector2I PixelSize => _image is null ? default : new Vector2I(_image.Width, _image.Height);

    internal override Image? Picture => _image?.Copy();
}
