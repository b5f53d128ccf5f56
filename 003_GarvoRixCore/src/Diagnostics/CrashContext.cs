/*
 * Keeps an ordered list of named facts under one lock, so facts can be set or cleared and a
 * snapshot copied at any moment.
 */
namespace GarvoRix.Core.Diagnostics;

/// <summary>
/// The crash context: the few facts that say WHAT the game was doing when it died.
/// </summary>
public sealed class CrashContext
{
    private readonly object _gate = new();
    /// <summary>
    /// A list rather than a dictionary keeps first-set order, and each key appears at most once
    /// because Set replaces an existing entry in place.
    /// </summary>
    private readonly List<KeyValuePair<string, string>> _entries = new();

    /// <summary>Sets a fact, or removes it with a null value. Keeps the first place a key was given.</summary>
    public void Set(string key, string? value)
    {
        lock (_gate)
        {
            int i = _entries.FindIndex(e => e.Key == key);

            if (value is null)
            {
                // Clearing a key and setting it again puts it at the end.
                if (i >= 0) _entries.RemoveAt(i);
                return;
            }

            var e = new KeyValuePair<string, string>(key, value);
            if (i >= 0) _entries[i] = e;
            else _entries.Add(e);
        }
    }

    /// <summary>The facts in the order they were first set.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Snapshot()
    {
        // Returns a copy, so later calls to Set don't change a snapshot already taken.
        lock (_gate) return [.. _entries];
    }
}
