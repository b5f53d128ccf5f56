/*
 * A stand-in for the Godot engine's C# API: Variant, the engine's any-value, with the conversions the
 * app uses; the interned names StringName and NodePath; Callable, a delegate the engine can call; and
 * the engine's Dictionary keyed by Variant. A Variant here simply boxes the managed value, and turns
 * it into text or a number the way the engine does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Godot;

/// <summary>Any value the engine can hold.</summary>
public struct Variant
{
    /// <summary>The held value; null is the engine's Nil.</summary>
    internal readonly object? Value;

    internal Variant(object? value) => Value = value;

    /// <summary>The value as text: Nil gives the empty string, booleans are lower case, numbers invariant.</summary>
    public string AsString() => Value switch
    {
        null => "",
        string text => text,
        bool flag => flag ? "true" : "false",
        // Whole floats keep their point, as the engine writes 1.0 rather than 1.
        double number when Math.Floor(number) == number && double.IsFinite(number)
            => number.ToString("0.0", CultureInfo.InvariantCulture),
        float number when MathF.Floor(number) == number && float.IsFinite(number)
            => number.ToString("0.0", CultureInfo.InvariantCulture),
        IFormattable value => value.ToString(null, CultureInfo.InvariantCulture),
        _ => Value.ToString() ?? "",
    };

    /// <inheritdoc />
    public override string ToString() => AsString();

    /// <summary>A float value.</summary>
    public static implicit operator Variant(float from) => new(from);

    /// <summary>A text value.</summary>
    public static implicit operator Variant(string from) => new(from);

    /// <summary>A point or size.</summary>
    public static implicit operator Variant(Vector2 from) => new(from);

    /// <summary>A colour.</summary>
    public static implicit operator Variant(Color from) => new(from);

    /// <summary>An engine object, or Nil for null.</summary>
    public static implicit operator Variant(GodotObject? from) => new(from);

    /// <summary>The value as a whole number: floats are truncated, text is parsed, anything else is 0.</summary>
    public static explicit operator long(Variant from) => from.Value switch
    {
        long number => number,
        int number => number,
        bool flag => flag ? 1 : 0,
        double number => (long)number,
        float number => (long)number,
        string text => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0,
        _ => 0,
    };

    /// <summary>The value as text, as <see cref="AsString"/>.</summary>
    public static explicit operator string(Variant from) => from.AsString();
}

/// <summary>An interned name, as the engine keys methods, properties and input actions.</summary>
public sealed class StringName : IEquatable<StringName>
{
    private readonly string _name;

    /// <summary>The empty name.</summary>
    public StringName() : this("")
    {
    }

    /// <summary>The name <paramref name="name"/>.</summary>
    public StringName(string name) => _name = name ?? "";

    /// <summary>A name from text.</summary>
    public static implicit operator StringName(string from) => new(from);

    /// <summary>Names compare by their text, as interned names do.</summary>
    public static bool operator ==(StringName? left, StringName? right) => Equals(left, right);

    /// <summary>Names compare by their text, as interned names do.</summary>
    public static bool operator !=(StringName? left, StringName? right) => !Equals(left, right);

    /// <inheritdoc />
    public bool Equals(StringName? other) => other is not null && other._name == _name;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is StringName other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => _name.GetHashCode();

    /// <inheritdoc />
    public override string ToString() => _name;
}

/// <summary>A path to a node or a property, such as "volume_db".</summary>
public sealed class NodePath
{
    private readonly string _path;

    /// <summary>The path <paramref name="path"/>.</summary>
    public NodePath(string path) => _path = path ?? "";

    /// <summary>A path from text.</summary>
    public static implicit operator NodePath(string from) => new(from);

    /// <inheritdoc />
    public override string ToString() => _path;
}

/// <summary>A call the engine can make later, such as a tween's callback.</summary>
public readonly struct Callable
{
    private readonly Action? _action;

    private Callable(Action action) => _action = action;

    /// <summary>A callable that runs <paramref name="action"/>.</summary>
    public static Callable From(Action action) => new(action);

    /// <summary>Makes the call; a default callable does nothing.</summary>
    internal void Call() => _action?.Invoke();
}
