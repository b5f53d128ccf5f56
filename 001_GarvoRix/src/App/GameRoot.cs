/*
 * Boots the game once Godot has the node ready. It refuses to run on a mismatched build, installs
 * crash reporting, the hang monitor, the screen filler and scaler and the frame-rate governor,
 * fixes number formatting, then reads or creates the settings through a stamped save store. It
 * then builds the shared AppServices and routes its settings, sound and music events to the
 * players owned here. Screens run intro, menu, then game or high scores, then menu again, and
 * every swap goes through Show. The governor reads the live screen back through ScreenInPlay.
 */
using System;
using System.Globalization;
using Godot;
using GarvoRix.Audio;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Run;
using GarvoRix.Core.Saving;
using GarvoRix.Core.Settings;
using GarvoRix.Rendering;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using GarvoRix.Scripts.Saving;
using GarvoRix.Screens;

namespace GarvoRix.App;

/// <summary>
/// The shell of the game: it owns the current screen and switches it. Also owns the
/// music and sound, which outlive any one screen.
/// </summary>
public partial class GameRoot : Node
{
    private AppServices? _services;
    /// <summary>
    /// Every ShowX reaches this, so no screen may be built before _Ready assigns _services; after
    /// the mismatch return it stays null for good.
    /// </summary>
    private AppServices Services => _services ?? throw new InvalidOperationException("GameRoot is not ready yet.");

    private readonly MusicPlayer _music = new();
    private readonly SfxPlayer _sfx = new();
    private readonly ScreenFiller _filler = new();
    private readonly ScreenScaler _scaler = new();
    /// <summary>
    /// The one screen child at a time, replaced only in Show.
    /// </summary>
    private Node? _screen;

    // --- The frame rate. Explained on FrameRateGovernor. ---

    private readonly FrameRateGovernor _frameRate;

    /// <summary>
    /// The governor gets a callback rather than a flag, so it asks about the live screen instead of
    /// being told at each switch.
    /// </summary>
    public GameRoot() => _frameRate = new FrameRateGovernor(ScreenInPlay);

    public override void _Ready()
    {
        // The wrong build install is fatal, not a warning. OS.Alert means this is seen
        // even though no console is connected, and Quit(1) means nothing built on the
        // mistake can start.
        if (BuildEdition.Mismatch is { } mismatch)
        {
            GD.PushError(mismatch);
            OS.Alert(mismatch, "GarvoRix");
            GetTree().Quit(1);
            // Leaves all setup undone, so _services stays null and no screen is ever shown.
            return;
        }

        // Before anything that can throw, so a crash below is recorded under this build.
        CrashReporter.Install(BuildEdition.Current.Name);

        // Before anything draws, so the filler is in place when the scaler's first
        // rescale fires.
        AddChild(new HangMonitor());
        AddChild(_filler);
        // Paired with the unsubscription in _ExitTree.
        _scaler.Rescaled += _filler.Recentre;

        AddChild(_scaler);
        AddChild(_frameRate);

        // Fixed, before the save store is built, because that is what formats every
        // number it reads and writes.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        // The default covers threads started later and CurrentCulture covers this one, which is
        // already running; both are needed.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Input.MouseMode = Input.MouseModeEnum.Hidden;
        if (OperatingSystem.IsLinux())
        {
            // The cursor comes up at 0, 0: the corner of the new window, so the ship would
            // head for it before a single motion event has arrived. Put it over the ship at
            // rest instead, so it cannot move.
            var screen = GetWindow().Size;
            // Size is whole pixels and is halved as floats, so a 1280 by 720 window warps to 640,
            // 360 and an odd width such as 1281 gives 640.5.
            Input.WarpMouse(new Vector2(screen.X / 2f, screen.Y / 2f));
        }
        MovementInput.RegisterExtraKeys();
        GameActions.Register();

        // The folder is the build's own (see BuildEdition.SaveFolder), so a dev build and
        // the release game cannot reach each other's saves. Every file is stamped with the
        // version of the game that wrote it.
        var store = new StampedSaveStore(new UserFileSaveStore(BuildEdition.SaveFolder), GameVersion.Number);

        var notices = new ResetNotices();
        notices.Logged += line => GD.Print(line);

        // Kept raw so NeedsVersion can look at the text as stored, not at the parsed settings.
        string? rawSettings = store.Read(GameSettings.Slot);
        var saved = notices.Note(GameSettings.Read(rawSettings), SavedData.Options, slot: GameSettings.Slot);
        if (saved is not null && GameSettings.NeedsVersion(rawSettings))
        {
            // Settings that parsed but call for the version are written back at once in the
            // current form.
            store.Write(GameSettings.Slot, saved.ToJson());
        }

        // The real size answers first run.
        var size = DisplayApplier.ScreenSize();
        // With nothing usable saved, first-run settings are derived from the real screen size.
        var current = saved ?? GameSettings.FirstRun(size);
        // A first run is written back only when the display can hold the base resolution.
        if (saved is null && Resolution.Base.FitsIn(size))
        {
            store.Write(GameSettings.Slot, current.ToJson());
        }

        // Applied before the first screen exists, so the game always opens in the chosen mode.
        DisplayApplier.Apply(current);
        _scaler.Mode = current.Scaling;
        ApplyFrameRate(current.FrameRate);

        // DisplayApplier.Apply goes in as a delegate, so the services can reapply the display
        // later.
        _services = new AppServices(store, current, DisplayApplier.Apply, notices, BuildEdition.Current)
        {
            // Taken once, here. Every screen reads it out of Services.
            CrashNoticeReport = CrashReporter.TakePendingReport()
        };

        AddChild(_music);
        AddChild(_sfx);
        // Only the effects mute is set here; the music's mute goes to Start in ShowMenu.
        _sfx.SetMuted(current.SfxMuted);

        // A settings change takes effect right away: the cap, the upscale and both mutes.
        _services.SettingsChanged += changed =>
        {
            ApplyFrameRate(changed.FrameRate);
            _scaler.Mode = changed.Scaling;
            _music.SetMuted(changed.MusicMuted);
            _sfx.SetMuted(changed.SfxMuted);
        };

        // Every surface passes its effects through this one place, which is where music and
        // mute live.
        _services.SoundRequested += PlaySound;
        // The swiftness level is passed straight through to the music player.
        _services.SwiftnessMusicChanged += _music.SetSwiftness;

        ShowIntro();
    }

    public override void _ExitTree() => _scaler.Rescaled -= _filler.Recentre;

    /// <summary>
    /// Whether the current screen is in a run rather than a menu, read straight off it: the
    /// playfield answers for itself, the intro always counts, and nothing else does.
    /// </summary>
    private bool ScreenInPlay() =>
        _screen is PlayfieldView playing ? playing.InPlay : _screen is IntroScreen;

    /// <summary>Hands the stored choice to the governor; see FrameRateGovernor for the cases.</summary>
    private void ApplyFrameRate(int chosenFps) => _frameRate.SetChosen(chosenFps);

    private void PlaySound(SoundEffect effect)
    {
        // Checked first, so a muted game does not duck the music either.
        if (_sfx.IsMuted)
        {
            return;
        }

        _sfx.Play(effect);

        // Only the effects the library marks duck the music, for as long as they play.
        if (SoundEffectLibrary.DucksMusic(effect))
        {
            // The duck lasts exactly as long as the effect that caused it.
            _music.Duck(_sfx.LengthOf(effect));
        }
    }

    /// <summary>The logo cards, then the menu once they are finished.</summary>
    private void ShowIntro()
    {
        // Only the effects mute is needed, because the music does not start until the menu.
        var intro = new IntroScreen(Services.Settings.SfxMuted);
        intro.Finished += ShowMenu;
        Show(intro);
    }

    /// <summary>The main menu, with the music started.</summary>
    private void ShowMenu()
    {
        // Runs on every return to the menu, after the intro, the high scores or a run.
        _music.Start(Services.Settings.MusicMuted);
        var menu = new MainMenuScreen(Services);
        menu.NewExploration += rank =>
        {
            // A new exploration drops any saved run that could have been continued.
            Services.DeleteContinueSave();
            // Passing null as the snapshot makes ShowGame treat this as a new run.
            ShowGame(null, rank);
        };
        // A continued run is built with the default rank alongside its snapshot.
        menu.ContinueExploration += save => ShowGame(save);
        menu.ExitGame += () => GetTree().Quit();
        // A lambda is needed here because ShowHighScores takes two parameters and cannot bind to a
        // parameterless event; both fall back to null.
        menu.ShowHighScores += () => ShowHighScores();
        Show(menu);
    }

    /// <summary>
    /// The table on its own from the menu, or straight after a run with the place just won
    /// marked. Leaving it goes on to the menu either way.
    /// </summary>
    private void ShowHighScores(ScoreList? list = null, int? place = null)
    {
        var view = new HighScoresScreen(Services, list, place);
        view.Closed += ShowMenu;
        Show(view);
    }

    /// <summary>
    /// The one place a playfield is built, for a new run and for a continued one.
    /// </summary>
    private void ShowGame(RunSnapshot? continueFrom, ExplorerRank rank = ExplorerRank.Apprentice)
    {
        // The services remember whether the tutorial has been shown already.
        var tutorial = Services.Progress.ShowsTutorial(continueFrom is null);
        var playfield = new PlayfieldView(Services, continueFrom, tutorial, rank);
        playfield.ExitToMenu += ShowMenu;
        // The list and place go on to the table so the new entry is marked.
        playfield.HighScoreEntered += (list, place) => ShowHighScores(list, place);
        // A failed picture load quits with an error code rather than going back to the menu.
        playfield.FatalPictureFailure += () => GetTree().Quit(1);
        Show(playfield);
    }

    private void Show(Node screen)
    {
        // The filler's style follows the screen.
        _filler.Style = screen switch
        {
            PlayfieldView => ScreenFiller.Kind.Wood,
            IntroScreen => ScreenFiller.Kind.Black,
            _ => ScreenFiller.Kind.Night,
        };

        // A new screen always starts running.
        GetTree().Paused = false;

        // The screen is recorded for crash reports. A playfield sets its own run and picture;
        // any other screen clears them.
        CrashReporter.Context.Set("Screen", screen.GetType().Name);
        if (screen is not PlayfieldView)
        {
            // A null value clears the key, so a menu crash does not carry a stale run or picture.
            CrashReporter.Context.Set(UniversePictureSlot.RunContextKey, null);
            CrashReporter.Context.Set(UniversePictureSlot.PictureContextKey, null);
        }

        // QueueFree, never Free: the outgoing screen's signal call is still on the stack.
        _screen?.QueueFree();
        _screen = screen;
        // Added last, so the new screen's _Ready runs with the filler style, crash context and
        // _screen already set, and ScreenInPlay sees it.
        AddChild(screen);
    }
}
