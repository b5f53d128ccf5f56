/*
 * A stand-in for the Godot engine's C# API: the base of every engine object, the reference-counted
 * and resource layers above it, and the engine's error codes. These objects live on the managed
 * heap alone, so Dispose only lets a subclass close what it holds (FileAccess closes its file); the
 * object stays usable afterwards, as an engine object does while the engine still references it.
 */
using System;

namespace Godot;

/// <summary>The base of every engine object.</summary>
public class GodotObject : IDisposable
{
    /// <summary>The property names of the class, as the engine knows them.</summary>
    public class PropertyName
    {
    }

    /// <summary>Releases what the object holds.</summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Overridden by objects that hold something to close.</summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>Receives the engine's notifications, such as <see cref="Node.NotificationWMCloseRequest"/>.</summary>
    public virtual void _Notification(int what)
    {
    }
}

/// <summary>An object the engine frees once nothing references it.</summary>
public class RefCounted : GodotObject
{
}

/// <summary>Data the engine loads from files or builds in code.</summary>
public class Resource : RefCounted
{
}

/// <summary>The engine's result codes, with the engine's numbers.</summary>
public enum Error : long
{
    /// <summary>Success.</summary>
    Ok = 0,
    /// <summary>A generic failure.</summary>
    Failed = 1,
    /// <summary>The operation is not available for this object.</summary>
    Unavailable = 2,
    /// <summary>The object is not set up for the operation.</summary>
    Unconfigured = 3,
    /// <summary>The file does not exist.</summary>
    FileNotFound = 7,
    /// <summary>The file exists but cannot be opened.</summary>
    FileCantOpen = 12,
    /// <summary>Something could not be created.</summary>
    CantCreate = 20,
}
