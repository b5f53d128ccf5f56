/*
 * A stand-in for the Godot engine's C# API: the 2D maths types and Mathf, computing as the engine's
 * C# versions do (float maths; Mathf.Round rounds halves to even like MathF.Round).
 */
using System;

namespace Godot;

/// <summary>A 2D vector of floats.</summary>
public struct Vector2 : IEquatable<Vector2>
{
    /// <summary>The X component.</summary>
    public float X;

    /// <summary>The Y component.</summary>
    public float Y;

    /// <summary>The vector (<paramref name="x"/>, <paramref name="y"/>).</summary>
    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }

    /// <summary>(0, 0).</summary>
    public static Vector2 Zero => new(0f, 0f);

    /// <summary>(1, 1).</summary>
    public static Vector2 One => new(1f, 1f);

    /// <summary>Each component clamped between <paramref name="min"/>'s and <paramref name="max"/>'s.</summary>
    public Vector2 Clamp(Vector2 min, Vector2 max) => new(Mathf.Clamp(X, min.X, max.X), Mathf.Clamp(Y, min.Y, max.Y));

    /// <summary>Each component rounded down.</summary>
    public Vector2 Floor() => new(MathF.Floor(X), MathF.Floor(Y));

    /// <summary>Each component rounded, halves to even.</summary>
    public Vector2 Round() => new(Mathf.Round(X), Mathf.Round(Y));

    /// <summary>The point <paramref name="weight"/> of the way to <paramref name="to"/>.</summary>
    public Vector2 Lerp(Vector2 to, float weight) => new(X + (to.X - X) * weight, Y + (to.Y - Y) * weight);

    /// <summary>The larger of each component.</summary>
    public Vector2 Max(Vector2 with) => new(MathF.Max(X, with.X), MathF.Max(Y, with.Y));

    /// <summary>The vector turned by <paramref name="angle"/> radians.</summary>
    public Vector2 Rotated(float angle)
    {
        float sin = MathF.Sin(angle), cos = MathF.Cos(angle);
        return new(X * cos - Y * sin, X * sin + Y * cos);
    }

    /// <summary>The distance to <paramref name="to"/>.</summary>
    public float DistanceTo(Vector2 to) => MathF.Sqrt((X - to.X) * (X - to.X) + (Y - to.Y) * (Y - to.Y));

    /// <summary>The sum.</summary>
    public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);

    /// <summary>The difference.</summary>
    public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);

    /// <summary>The opposite.</summary>
    public static Vector2 operator -(Vector2 vec) => new(-vec.X, -vec.Y);

    /// <summary>Scaled.</summary>
    public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);

    /// <summary>Divided.</summary>
    public static Vector2 operator /(Vector2 vec, float divisor) => new(vec.X / divisor, vec.Y / divisor);

    /// <summary>Whether both components are equal.</summary>
    public static bool operator ==(Vector2 left, Vector2 right) => left.Equals(right);

    /// <summary>Whether a component differs.</summary>
    public static bool operator !=(Vector2 left, Vector2 right) => !left.Equals(right);

    /// <inheritdoc />
    public bool Equals(Vector2 other) => X == other.X && Y == other.Y;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Vector2 other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(X, Y);

    /// <inheritdoc />
    public override string ToString() => $"({X}, {Y})";
}

/// <summary>A 2D vector of integers.</summary>
public struct Vector2I : IEquatable<Vector2I>
{
    /// <summary>The X component.</summary>
    public int X;

    /// <summary>The Y component.</summary>
    public int Y;

    /// <summary>The vector (<paramref name="x"/>, <paramref name="y"/>).</summary>
    public Vector2I(int x, int y)
    {
        X = x;
        Y = y;
    }

    /// <summary>(0, -1).</summary>
    public static Vector2I Up => new(0, -1);

    /// <summary>(0, 1).</summary>
    public static Vector2I Down => new(0, 1);

    /// <summary>(1, 0).</summary>
    public static Vector2I Right => new(1, 0);

    /// <summary>The sum.</summary>
    public static Vector2I operator +(Vector2I left, Vector2I right) => new(left.X + right.X, left.Y + right.Y);

    /// <summary>The difference.</summary>
    public static Vector2I operator -(Vector2I left, Vector2I right) => new(left.X - right.X, left.Y - right.Y);

    /// <summary>Divided, truncating.</summary>
    public static Vector2I operator /(Vector2I vec, int divisor) => new(vec.X / divisor, vec.Y / divisor);

    /// <summary>Whether both components are equal.</summary>
    public static bool operator ==(Vector2I left, Vector2I right) => left.Equals(right);

    /// <summary>Whether a component differs.</summary>
    public static bool operator !=(Vector2I left, Vector2I right) => !left.Equals(right);

    /// <inheritdoc />
    public bool Equals(Vector2I other) => X == other.X && Y == other.Y;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Vector2I other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(X, Y);

    /// <inheritdoc />
    public override string ToString() => $"({X}, {Y})";
}

/// <summary>An axis-aligned rectangle.</summary>
public struct Rect2
{
    /// <summary>The rectangle at <paramref name="position"/> of <paramref name="size"/>.</summary>
    public Rect2(Vector2 position, Vector2 size)
    {
        Position = position;
        Size = size;
    }

    /// <summary>The rectangle at <paramref name="position"/>, <paramref name="width"/> by <paramref name="height"/>.</summary>
    public Rect2(Vector2 position, float width, float height) : this(position, new Vector2(width, height))
    {
    }

    /// <summary>The rectangle at (x, y), <paramref name="width"/> by <paramref name="height"/>.</summary>
    public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height))
    {
    }

    /// <summary>The top-left corner.</summary>
    public Vector2 Position { get; set; }

    /// <summary>The width and height.</summary>
    public Vector2 Size { get; set; }

    /// <summary>The bottom-right corner; setting it moves that corner.</summary>
    public Vector2 End
    {
        get => Position + Size;
        set => Size = value - Position;
    }

    /// <summary>The rectangle grown by <paramref name="by"/> on every side.</summary>
    public Rect2 Grow(float by) => new(Position.X - by, Position.Y - by, Size.X + by * 2f, Size.Y + by * 2f);

    /// <summary>The centre.</summary>
    public Vector2 GetCenter() => Position + Size * 0.5f;
}

/// <summary>A 2D affine transform.</summary>
public struct Transform2D
{
    /// <summary>The X basis vector.</summary>
    public Vector2 X;

    /// <summary>The Y basis vector.</summary>
    public Vector2 Y;

    /// <summary>The translation.</summary>
    public Vector2 Origin;

    /// <summary>The transform with these basis vectors and origin.</summary>
    public Transform2D(Vector2 xAxis, Vector2 yAxis, Vector2 originPos)
    {
        X = xAxis;
        Y = yAxis;
        Origin = originPos;
    }

    /// <summary>The transform that changes nothing.</summary>
    public static Transform2D Identity => new(new Vector2(1f, 0f), new Vector2(0f, 1f), Vector2.Zero);

    /// <summary>The transform moved by <paramref name="offset"/> in the parent's space.</summary>
    public Transform2D Translated(Vector2 offset) => new(X, Y, Origin + offset);
}

/// <summary>Float maths, as the engine's C# Mathf.</summary>
public static class Mathf
{
    /// <summary>π.</summary>
    public const float Pi = MathF.PI;

    /// <summary>2π.</summary>
    public const float Tau = MathF.Tau;

    /// <summary>The absolute value.</summary>
    public static float Abs(float s) => MathF.Abs(s);

    /// <summary>The angle of (x, y) in radians.</summary>
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);

    /// <summary>Rounded up.</summary>
    public static float Ceil(float s) => MathF.Ceiling(s);

    /// <summary>Rounded up, as an integer.</summary>
    public static int CeilToInt(float s) => (int)MathF.Ceiling(s);

    /// <summary>The value kept between min and max.</summary>
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    /// <summary>The value kept between min and max.</summary>
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

    /// <summary>e to the power.</summary>
    public static float Exp(float s) => MathF.Exp(s);

    /// <summary>Rounded down.</summary>
    public static float Floor(float s) => MathF.Floor(s);

    /// <summary>Rounded down, as an integer.</summary>
    public static int FloorToInt(float s) => (int)MathF.Floor(s);

    /// <summary>The larger.</summary>
    public static float Max(float a, float b) => a > b ? a : b;

    /// <summary>The larger.</summary>
    public static int Max(int a, int b) => a > b ? a : b;

    /// <summary>The smaller.</summary>
    public static float Min(float a, float b) => a < b ? a : b;

    /// <summary>From moved toward to by at most delta.</summary>
    public static float MoveToward(float from, float to, float delta)
        => MathF.Abs(to - from) <= delta ? to : from + MathF.Sign(to - from) * delta;

    /// <summary>The remainder, with the sign of b.</summary>
    public static float PosMod(float a, float b)
    {
        float c = a % b;
        return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c;
    }

    /// <summary>Rounded, halves to even.</summary>
    public static float Round(float s) => MathF.Round(s);

    /// <summary>The sine.</summary>
    public static float Sin(float s) => MathF.Sin(s);

    /// <summary>The square root.</summary>
    public static float Sqrt(float s) => MathF.Sqrt(s);
}
