/*
 * Keeps the player's display and sound preferences as an immutable record and turns them to and
 * from a versioned JSON file through a private Dto that mirrors the fields on disk. Read is the
 * one parsing path, and FromJson and NeedsVersion both go through it, so they agree on what counts
 * as unusable. A file is set aside when its JSON is broken, when a release game version wrote a
 * file version other than FileVersion, or when its window is below Resolution.Base. An unknown
 * frame rate or scaling mode is replaced rather than rejected. FirstRun builds the starting
 * settings from the monitor through ResolutionCatalog.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using GarvoRix.Core.Saving;

namespace GarvoRix.Core.Settings;

/// <summary>
/// Your settings, as they are put away between visits. Plain data: the game keeps it across a
/// running program, reads it when it starts, and writes it down again each time it changes.
///
/// The window size is the heart of this record: window plus scaling is how this game's
/// resolution is chosen, where a conventional game chooses a screen resolution.
///
/// Every change comes back as another record.
/// </summary>
/// <param name="Fullscreen">Fullscreen or windowed.</param>
/// <param name="WindowSize">The window in screen pixels.</param>
/// <param name="MusicMuted">Background music off.</param>
/// <param name="SfxMuted">Sound effects off.</param>
/// <param name="FrameRate">Frames per second each clock ticks at, kept to
/// <see cref="FrameRates"/>.</param>
/// <param name="Scaling">How those pixels fill the window, see <see cref="ScreenScaling"/>.</param>
public sealed record GameSettings(
    bool Fullscreen,
    Resolution WindowSize,
    bool MusicMuted,
    bool SfxMuted = false,
    int FrameRate = GameSettings.DefaultFrameRate,
    ScreenScaling Scaling = ScreenScaling.Auto) {
    public const string Slot = "settings";

    /// <summary>The version this build writes and knows how to read.</summary>
    public const int FileVersion = 1;

    /// <summary>The frame rate a game starts at, and the one a file with an unknown rate gets.</summary>
    public const int DefaultFrameRate = 30;

    /// <summary>The frame rates to offer, biggest first.</summary>
    public static readonly IReadOnlyList<int> FrameRates = [60, 30];

    /// <summary>
    /// Full screen at the biggest catalog resolution the monitor holds, not the monitor's own
    /// size.
    /// </summary>
    /// <param name="screen">The monitor, in screen pixels.</param>
    public static GameSettings FirstRun(Resolution screen)
        => new(Fullscreen: true, ResolutionCatalog.BestFor(screen), MusicMuted: false);

    /// <summary>The frame rate <paramref name="step"/> places along from this one, wrapping either end.</summary>
    public GameSettings WithNextFrameRate(int step)
    {
        // A rate missing from FrameRates gives an IndexOf of −1, and Max turns that into the first
        // entry: from 45, a step of 1 moves from 60 to 30.
        var index = Math.Max(FrameRates.ToList().IndexOf(FrameRate), 0);
        var count = FrameRates.Count;
        // The double modulo keeps the index non-negative for backward steps: from 60 (index 0), a
        // step of −1 gives −1 % 2 = −1, then (−1 + 2) % 2 = 1, which is 30.
        return this with { FrameRate = FrameRates[((index + step) % count + count) % count] };
    }

    /// <summary>
    /// Always writes the current FileVersion and leaves GameVersion out, because it is null and
    /// ignored when null. Scaling is written by name, so reading it back goes through
    /// Enum.TryParse.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(
        new Dto
        {
            Version = FileVersion,
            Fullscreen = Fullscreen,
            Width = WindowSize.Width,
            Height = WindowSize.Height,
            MusicMuted = MusicMuted,
            SfxMuted = SfxMuted,
            FrameRate = FrameRate,
            Scaling = Scaling.ToString(),
        },
        new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// The settings in JSON, or null when there are none or they are unusable (<see cref="Read"/>):
    /// not valid JSON, not a version this build knows, or a window smaller than the base size.
    /// </summary>
    public static GameSettings? FromJson(string json) => Read(json).Value;

    /// <summary>
    /// The settings in JSON, and what was done with them. Empty input is fine and holds no
    /// settings; broken JSON, an unknown version or a too small window is reset with the reason.
    /// A frame rate this build doesn't offer becomes <see cref="DefaultFrameRate"/>, a scaling mode
    /// it doesn't know becomes <see cref="ScreenScaling.Auto"/>.
    /// </summary>
    public static Loaded<GameSettings> Read(string json)
    {
        // Blank or whitespace-only input counts as no file yet rather than a broken one, so it
        // comes back Fine with no value and no reason.
        if (string.IsNullOrWhiteSpace(json)) return Loaded<GameSettings>.Fine(null);
        try
        {
            // The JSON literal null deserializes to a null object instead of throwing, and this
            // check catches it.
            if (JsonSerializer.Deserialize<Dto>(json) is not { } d)
                return Loaded<GameSettings>.Reset(null, "empty JSON");
            // Version and size are checked before anything is built, so a window that is too small
            // never reaches a GameSettings.
            if (Unusable(d) is { } problem) return Loaded<GameSettings>.Reset(null, problem);
            // An unoffered rate, including the 0 of a file without the field, falls back to 30
            // instead of rejecting the whole file.
            var frameRate = FrameRates.Contains(d.FrameRate) ? d.FrameRate : DefaultFrameRate;
            // An enum in a string: an added mode, next to ones this build doesn't know, reads as Auto.
            var scaling = Enum.TryParse<ScreenScaling>(d.Scaling, out var chosen) && Enum.IsDefined(chosen)
                ? chosen
                : ScreenScaling.Auto;
            // Reaching here means the file was usable. An older accepted version still comes back
            // Fine, and only NeedsVersion tells that it should be written again.
            return Loaded<GameSettings>.Fine(
                new GameSettings(d.Fullscreen, new Resolution(d.Width, d.Height), d.MusicMuted, d.SfxMuted, frameRate, scaling));
        }
        catch (JsonException)
        {
            // Only JsonException is caught: malformed text or a field of the wrong type resets the
            // settings with this reason.
            return Loaded<GameSettings>.Reset(null, Loaded<GameSettings>.NotJson);
        }
    }

    /// <summary>What about this file makes it unusable, null if nothing.</summary>
    private static string? Unusable(Dto d)
    {
        // A version mismatch is forgiven only for files from before 1.0 or with no game version. A
        // file from 1.0 onward that says version 2 is rejected, while a file missing both fields
        // reads as version 0 and still passes.
        if (d.Version != FileVersion && !WrittenBeforeRelease(d.GameVersion))
            return $"file version {d.Version}, this game uses {FileVersion}";
        // Either side alone can reject the file: 1280x399 fails on its height. A missing Width or
        // Height reads as 0 and fails here.
        if (d.Width < Resolution.Base.Width || d.Height < Resolution.Base.Height)
            return $"resolution {d.Width}x{d.Height} below {Resolution.Base.Width}x{Resolution.Base.Height}";
        return null;
    }

    /// <summary>Whether the JSON holds usable settings whose file version is not
    /// <see cref="FileVersion"/>, so the file should be written again.</summary>
    public static bool NeedsVersion(string json)
        => !string.IsNullOrWhiteSpace(json) && Read(json).Value is not null
           && JsonSerializer.Deserialize<Dto>(json)!.Version != FileVersion;

    /// <summary>
    /// Files with no game version, or one before 1.0: such files are read whatever their file
    /// version says.
    /// </summary>
    private static bool WrittenBeforeRelease(string? gameVersion)
        => gameVersion is null || (Version.TryParse(gameVersion, out var v) && v.Major < 1);

    /// <summary>
    /// The file's shape on disk. A missing field reads as its default, so a file without a
    /// window size is set aside as too small.
    /// </summary>
    private sealed class Dto
    {
        /// <summary>
        /// The game version that wrote the file, left out when null. Files without it, or from
        /// before 1.0, are accepted whatever their <see cref="Version"/>.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? GameVersion { get; init; }

        /// <summary>
        /// With default options, field names in the file must match these property names exactly,
        /// case included. An unmatched name is ignored and leaves the default value.
        /// </summary>
        public int Version { get; set; }

        public bool Fullscreen { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool MusicMuted { get; set; }

        /// <summary>A file without it reads as sounds on.</summary>
        public bool SfxMuted { get; set; }

        /// <summary>A file without it runs at <see cref="DefaultFrameRate"/>.</summary>
        public int FrameRate { get; set; }

        /// <summary>A file without it scales <see cref="ScreenScaling.Auto"/>.</summary>
        public string? Scaling { get; set; }
    }
}
