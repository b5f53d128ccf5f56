/*
 * Holds the services every scene shares, built once from a save store, the settings and a display
 * callback. The constructor loads the explorer profiles and the high-score book from the store; a
 * high-score entry that cannot be read is deleted and reported. Every settings change goes through
 * UpdateSettings, which saves the settings, reapplies the display only when the window mode or
 * size changed, and then notifies subscribers. Sound and music requests are only passed on as
 * events, and run saves and score filing go to ExplorerProfiles for the selected explorer.
 */
using System;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Editions;
using GarvoRix.Core.Explorers;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Run;
using GarvoRix.Core.Saving;
using GarvoRix.Core.Settings;
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>The services the application scenes share: the one save store, the settings, the one explorer's
///  progress, and the display it applies.</summary>
public sealed class AppServices
{
    /// <summary>
    /// Called only from UpdateSettings, and only when fullscreen or window size differs from the
    /// previous settings.
    /// </summary>
    private readonly Action<GameSettings> _applyDisplay;

    public AppServices(ISaveStore store, GameSettings settings, Action<GameSettings> applyDisplay,
        ResetNotices notices, GameEdition? edition = null)
    {
        _applyDisplay = applyDisplay;
        Store = store;
        ResetNotices = notices;
        // A null edition falls back to BuildEdition.Current, and ExplorerProfiles gets the same
        // fallback.
        Edition = edition ?? BuildEdition.Current;
        Settings = settings;
        Explorers = new ExplorerProfiles(store, edition ?? BuildEdition.Current, notices);
        HighScores = LoadHighScores(store, notices);
    }

    private static HighScoreBook LoadHighScores(ISaveStore store, ResetNotices notices)
    {
        var loaded = HighScoreBook.Read(store.Read(HighScoreBook.Slot));
        // The unreadable entry is removed before the notice is filed, so the same bad data is not
        // read again; Value is what the book holds after the reset.
        if (loaded.WasReset)
        {
            store.Delete(HighScoreBook.Slot);
            notices.Report(SavedData.HighScores, HighScoreBook.Slot, loaded.Reason);
        }

        return loaded.Value;
    }

    /// <summary>Every scene subscribes here in its _Ready, so a change one screen makes reaches all of them.</summary>
    public event Action<GameSettings>? SettingsChanged;

    /// <summary>Raised by PlaySound; the scene that plays sounds listens here.</summary>
    public event Action<SoundEffect>? SoundRequested;

    public ISaveStore Store { get; }

    /// <summary>A save on disk that could not be read, as a one-page report — set before the scenes load.</summary>
    public string? CrashNoticeReport { get; init; }
    /// <summary>
    /// Starts false and only ever becomes true.
    /// </summary>
    public bool CrashNoticeDismissed { get; private set; }
    public void DismissCrashNotice() => CrashNoticeDismissed = true;

    /// <summary>The one place new/migrated/reset data is reported — each screen drains its own feed.</summary>
    public ResetNotices ResetNotices { get; }
    public GameEdition Edition { get; }

    public void PlaySound(SoundEffect effect) => SoundRequested?.Invoke(effect);

    /// <summary>Raised only when a change of state turns the swiftness theme on or off.</summary>
    public event Action<bool>? SwiftnessMusicChanged;

    private bool _swiftnessMusic;

    /// <summary>Turns the swiftness theme on or off.</summary>
    public void SetSwiftnessMusic(bool on)
    {
        // A call with the current state raises nothing; the flag starts false, so a first call
        // with false is silent too.
        if (on == _swiftnessMusic)
        {
            return;
        }

        _swiftnessMusic = on;
        SwiftnessMusicChanged?.Invoke(on);
    }

    public GameSettings Settings { get; private set; }

    public ExplorerProfiles Explorers { get; }
    public ExplorerProgress Progress => Explorers.Progress;

    public void UpdateSettings(GameSettings settings)
    {
        // Compared against the old Settings before they are replaced. Toggling only MusicMuted
        // leaves both checks equal, so the display is untouched, but the settings are still
        // written and subscribers still notified.
        var displayChanged = settings.Fullscreen != Settings.Fullscreen
                             || settings.WindowSize != Settings.WindowSize;
        Settings = settings;
        // Written on every call, even when nothing changed.
        Store.Write(GameSettings.Slot, settings.ToJson());
        if (displayChanged)
        {
            _applyDisplay(settings);
        }

        SettingsChanged?.Invoke(settings);
    }

    public void ToggleMusicMuted() =>
        UpdateSettings(Settings with { MusicMuted = !Settings.MusicMuted });

    public void ToggleSfxMuted() =>
        UpdateSettings(Settings with { SfxMuted = !Settings.SfxMuted });

    public void MarkTutorialSeen() => Explorers.MarkTutorialSeen();

    public HighScoreBook HighScores { get; }

    /// <summary>Files the ended run's score through the explorer profiles.</summary>
    public int? RecordRunEnded(ScoreList list, long score, int universe) =>
        Explorers.RecordRunEnded(HighScores, list, score, universe);

    /// <summary>The selected explorer's stored run, or null when there is none.</summary>
    public RunSnapshot? ContinueSave()
    {
        // With no selected explorer there is no stored run, so null is returned without asking the
        // profiles.
        var explorer = Explorers.Selected;
        return explorer is null ? null : Explorers.ContinueSave(explorer);
    }

    /// <summary>Forfeits the selected explorer's stored run.</summary>
    public void DeleteContinueSave()
    {
        // Does nothing when no explorer is selected.
        var explorer = Explorers.Selected;
        if (explorer is not null)
        {
            Explorers.DeleteContinueSave(explorer);
        }
    }
}
