/*
 * Decorates another save store so every write carries the game version in its JSON. Reads, deletes
 * and slot listing go straight to the inner store. Write sends the content through Stamp first,
 * which adds the version as the first field of a JSON object. Content that is not a JSON object is
 * stored unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using GarvoRix.Core.Run;

namespace GarvoRix.Core.Saving;

/// <summary>
/// Wraps a store so everything written through it names its game version.
/// </summary>
/// <remarks>
/// <para>
/// Owned by Core rather than the Godot file-system backend, which is where
/// the convention started. Every save chain eventually needs this — the
/// version-mismatch policy can only act on data that says what wrote it — and
/// none of that is Godot-specific: the seam is <see cref="ISaveStore"/> and the
/// field is six characters of JSON. Leaving it to the backend makes it glue
/// in a notification the CLI never sees.
/// </para>
/// <para>
/// Injected at the seam rather than baked into the store, so the store stays
/// pure and the answer to "what version" comes from wherever the project's
/// version already lives.
/// </para>
/// </remarks>
public sealed class StampedSaveStore : ISaveStore
{
    public const string VersionField = "GameVersion";

    private readonly ISaveStore _inner;
    private readonly string _version;

    public StampedSaveStore(ISaveStore inner, string version)
    {
        // The inner store is required because every call is forwarded to it, while the version is
        // stored as given.
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _version = version;
    }

    /// <summary>
    /// Reads are not filtered, so a reader gets the stamp back as an extra field in its content.
    /// </summary>
    public string? Read(string slot) => _inner.Read(slot);
    public void Write(string slot, string content) => _inner.Write(slot, Stamp(content, _version));
    public void Delete(string slot) => _inner.Delete(slot);
    public IReadOnlyList<string> Slots() => _inner.Slots();

    /// <summary>
    /// Put the version in the object without disturbing anything else.
    /// </summary>
    /// <remarks>
    /// Edits the object rather than wrapping it, so a reader that <em>does</em>
    /// have a type can still find its own fields — it ignores the extra one
    /// because it doesn't know it's there. Non-objects and unparsable content
    /// pass through untouched; the reader owns that failure, and letting it
    /// surface there is what makes it recoverable.
    /// </remarks>
    public static string Stamp(string content, string version)
    {
        JsonObject? root;
        // Parsing succeeds for arrays and literals, but the cast then gives null, so only
        // top-level objects are stamped.
        try { root = JsonNode.Parse(content) as JsonObject; }
        catch (JsonException) { return content; }
        if (root is null) return content;

        // Removing the field first lets the insert at index 0 replace an older stamp instead of
        // failing on a duplicate key. For example, {"A":1,"GameVersion":"0.1"} stamped with "0.2"
        // becomes {"GameVersion":"0.2","A":1}.
        root.Remove(VersionField);
        root.Insert(0, VersionField, version);
        // Stamped output is always re-serialised with indentation, whatever layout the caller
        // passed in.
        return root.ToJsonString(Indented);
    }

    /// <summary>
    /// Built once and shared by every call, so Stamp does not create new options on each write.
    /// </summary>
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
}
