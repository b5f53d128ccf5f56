/*
 * Chooses each track with the injected random source and avoids the last pick by drawing from one
 * fewer track and skipping over it.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Core.Audio;

/// <summary>
/// Picks music tracks at random: never the same one twice running, and in no fixed order.
/// With a single track it has to repeat, since it is either that one or silence.
/// </summary>
public sealed class MusicPlaylist
{
    private readonly IReadOnlyList<string> _tracks;
    private readonly IRandomSource _random;

    /// <summary>
    /// Stays -1 until the first pick, which may be any track.
    /// </summary>
    private int _lastIndex = -1;

    /// <summary>Takes the tracks' paths in no particular order; the playlist picks its own.</summary>
    public MusicPlaylist(IEnumerable<string> tracks, IRandomSource random)
    {
        var all = new List<string>();
        // The tracks are copied into a private list, so later changes to the caller's sequence
        // don't reach the playlist.
        all.AddRange(tracks ?? throw new ArgumentNullException(nameof(tracks)));

        _tracks = all.AsReadOnly();
        _random = random ?? throw new ArgumentNullException(nameof(random));
    }

    /// <summary>Every track, in the order they were given.</summary>
    public IReadOnlyList<string> Tracks => _tracks;

    public bool IsEmpty => _tracks.Count == 0;

    /// <summary>The next track's path, or null when there is none to give.</summary>
    public string? Next()
    {
        if (_tracks.Count == 0) return null;

        // Never the one that just played, save when it is the only one there is.
        int pick;

        if (_tracks.Count == 1 || _lastIndex < 0)
        {
            pick = _random.Next(_tracks.Count);
        }
        else
        {
            pick = _random.Next(_tracks.Count - 1);
            // Example: four tracks with the last at 2; Next(3) gives 0, 1 or 2, and 2 becomes 3,
            // so only 0, 1 and 3 can come.
            if (pick >= _lastIndex) pick++;
        }

        _lastIndex = pick;
        return _tracks[pick];
    }
}
