/*
 * A stand-in for the Godot engine's C# API: Color, four float channels with the engine's arithmetic
 * (the operators work on all four channels, alpha included), and the named Colors the app uses.
 */
namespace Godot;

/// <summary>A colour of four float channels, 0 to 1.</summary>
public struct Color
{
    /// <summary>Red.</summary>
    public float R;

    /// <summary>Green.</summary>
    public float G;

    /// <summary>Blue.</summary>
    public float B;

    /// <summary>Alpha: 0 transparent, 1 opaque.</summary>
    public float A;

    /// <summary>The colour with these channels.</summary>
    public Color(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary><paramref name="c"/>'s colour with alpha <paramref name="a"/>.</summary>
    public Color(Color c, float a = 1f) : this(c.R, c.G, c.B, a)
    {
    }

    /// <summary>The colour moved toward black by <paramref name="amount"/>, alpha kept.</summary>
    public Color Darkened(float amount) => new(R * (1f - amount), G * (1f - amount), B * (1f - amount), A);

    /// <summary>The colour moved toward white by <paramref name="amount"/>, alpha kept.</summary>
    public Color Lightened(float amount) => new(R + (1f - R) * amount, G + (1f - G) * amount, B + (1f - B) * amount, A);

    /// <summary>The colour <paramref name="weight"/> of the way to <paramref name="to"/>, alpha included.</summary>
    public Color Lerp(Color to, float weight)
        => new(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

    /// <summary>Channel by channel sum.</summary>
    public static Color operator +(Color left, Color right)
        => new(left.R + right.R, left.G + right.G, left.B + right.B, left.A + right.A);

    /// <summary>Every channel scaled.</summary>
    public static Color operator *(Color color, float scale) => new(color.R * scale, color.G * scale, color.B * scale, color.A * scale);

    /// <summary>Every channel divided.</summary>
    public static Color operator /(Color color, float scale) => new(color.R / scale, color.G / scale, color.B / scale, color.A / scale);
}

/// <summary>Named colours.</summary>
public static class Colors
{
    /// <summary>Opaque black.</summary>
    public static Color Black => new(0f, 0f, 0f);

    /// <summary>Opaque green.</summary>
    public static Color Green => new(0f, 1f, 0f);

    /// <summary>Opaque red.</summary>
    public static Color Red => new(1f, 0f, 0f);

    /// <summary>Opaque white.</summary>
    public static Color White => new(1f, 1f, 1f);
}
