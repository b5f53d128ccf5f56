/*
 * A stand-in for the Godot engine's C# API: the engine's Dictionary, keyed and valued by Variant, as
 * the engine returns it from OS.GetMemoryInfo and Engine.GetVersionInfo. Keys compare by the values
 * they hold.
 */
using System.Collections.Generic;

namespace Godot.Collections;

/// <summary>A map from Variant to Variant.</summary>
public sealed class Dictionary
{
    /// <summary>Stands for a Nil key, which a managed dictionary cannot hold as null.</summary>
    private static readonly object NilKey = new();

    private readonly Dictionary<object, Variant> _entries = new();

    /// <summary>The value under <paramref name="key"/>; reading a missing key throws, as the engine's C# API does.</summary>
    public Variant this[Variant key]
    {
        get => _entries.TryGetValue(key.Value ?? NilKey, out var value)
            ? value
            : throw new KeyNotFoundException($"The key \"{key}\" is not in the dictionary.");
        set => _entries[key.Value ?? NilKey] = value;
    }
}
