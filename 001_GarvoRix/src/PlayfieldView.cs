/*
 * Hosts one exploration run as a Godot node: the constructor builds the run (fresh, seeded from
 * the tick count, or resumed from a snapshot) together with its flow, picture slot and autosave.
 * Every frame `_Process` advances whichever of tutorial cards, picture wait or the run itself is
 * active, then binds a fresh renderer and event handlers whenever the run has moved on to a
 * different universe object. `_renderedUniverse` records which universe owns the renderer and the
 * subscriptions, and it is always unsubscribed before the next one is attached. Input passes
 * through a fixed chain of handlers before falling through to movement, and `_Draw` paints frame,
 * HUD, field, callouts and panels in layers.
 */
using System;
using Godot;
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Explorers;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Presentation;
using GarvoRix.Core.Audio;
using GarvoRix.Core.Run;
using GarvoRix.Core.Runes;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Tutorial;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using GarvoRix.Rendering;
using GarvoRix.Screens;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;

namespace GarvoRix;

/// <summary>
/// The playfield screen: runs the exploration, draws the field and its HUD, and routes input.
/// The reveal layer and the pause overlay are added as children in <see cref="_Ready"/>.
/// </summary>
public partial class PlayfieldView : Node2D
{
    private readonly AppServices _services;
    private readonly GarvoRix.Screens.PauseOverlay _pause;
    private readonly ActiveSpellsOverlay _spellList = new();
    private readonly FieldCalloutView _callouts = new();
    private readonly TutorialHintBar _hintBar = new();
    private readonly RuneChoiceInput _runeChoice = new();
    private readonly DirectionInput _directionInput = new();
    private readonly GarvoRix.Scripts.Rendering.UniversePictureSlot _picture;
    private readonly GarvoRix.Core.Run.ExplorationRun _run;
    private readonly RevealLayer _reveal = new();
    private readonly RunAutosave _autosave;
    private readonly RunFlow _flow;
    private readonly PlayfieldActorsRenderer _actors = new();
    private readonly CastSpellList _castSpells = new();
    /// <summary>
    /// The universe whose grid `_renderer` draws and whose events are subscribed; compared by
    /// reference with `_run.Universe` to notice a new universe, and null until the first attach.
    /// </summary>
    private UniverseSession? _renderedUniverse;
    private GridTextureRenderer? _renderer;
    /// <summary>
    /// True only through the parameterless constructor; `_Ready` hands it to
    /// `RequireRealConstructor`.
    /// </summary>
    private readonly bool _builtByGodot;
    private readonly TutorialCards? _tutorialCards;
    /// <summary>
    /// Whether a `TutorialCoach` may be created for universe 1; cleared when the cards are skipped.
    /// </summary>
    private bool _tutorialHints;
    private TutorialCoach? _coach;
    /// <summary>
    /// Running total of frame deltas, passed to the drawing helpers as their animation clock.
    /// </summary>
    private double _animationSeconds;
    /// <summary>
    /// Set when the run ends; non-null makes Accept on a finished run raise `HighScoreEntered`
    /// instead of `ExitToMenu`.
    /// </summary>
    private int? _highScorePlace;
    /// <summary>
    /// Latch so `FatalPictureFailure` is raised at most once, although `Collect` is checked every
    /// frame.
    /// </summary>
    private bool _pictureFailed;

    /// <summary>The run rolls its own starting universe, or resumes from <paramref name="continueFrom"/>.</summary>
    public PlayfieldView(AppServices services, GarvoRix.Core.Run.RunSnapshot? continueFrom,
        bool showTutorial = false, GarvoRix.Core.Difficulty.ExplorerRank rank = default)
    {
        _services = services;
        // A resumed snapshot's rank wins over the `rank` argument, so a continued run keeps the
        // difficulty it started with.
        IUniverseDifficulty difficulty = services.Edition.Difficulty(continueFrom?.Rank ?? rank);
        bool runeChoice = services.Edition.RuneChoiceAfterFinalUniverse;
        _run = continueFrom is not null
            ? GarvoRix.Core.Run.ExplorationRun.Resume(continueFrom, difficulty, new GarvoRix.Core.Playfield.RevealResolver(), runeChoice)
            : new GarvoRix.Core.Run.ExplorationRun(difficulty, System.Environment.TickCount, new GarvoRix.Core.Playfield.RevealResolver()) { RuneChoiceAfterFinalUniverse = runeChoice };
        _flow = new RunFlow(_run);
        _picture = new GarvoRix.Scripts.Rendering.UniversePictureSlot(_run, _reveal);
        // Throws when no explorer is selected; the autosave is keyed by the explorer's id.
        Explorer explorer = services.Explorers.Selected ?? throw new InvalidOperationException("A run needs an explorer.");
        _autosave = new RunAutosave(services.Store, _run, explorer.Id);
        _run.Changed += OnRunChanged;
        // The overlay gets lambdas rather than values, so it reads the runes and win percent
        // current when it is shown.
        _pause = new GarvoRix.Screens.PauseOverlay(services,
            () => _run.Runes,
            () => _run.Universe.WinPercent);
        // Saves before raising `ExitToMenu`, which is what lets that event promise the autosave is
        // on disk.
        _pause.AbandonChosen += () => { _autosave.SaveNow(); ExitToMenu?.Invoke(); };
        if (showTutorial)
        {
            // The cards are built from the first universe's win percent.
            _tutorialCards = new TutorialCards(_run.Universe.WinPercent, howToPlay: false);
            _tutorialHints = true;
        }
    }

    /// <summary>Only Godot uses this; <see cref="_Ready"/> rejects a node built this way.</summary>
    public PlayfieldView()
    {
        _builtByGodot = true;
    }

    /// <summary>Shown over the field until the player has seen or skipped them.</summary>
    private bool CardsShowing => _tutorialCards?.IsActive == true;

    /// <summary>No tutorial cards are up and the run is playing or still revealing - the pause button may appear.</summary>
    public bool InPlay => !CardsShowing && (_run.State == RunState.InUniverse
        || (_flow.RevealAmount is { } revealing && revealing < 1d));

    /// <summary>Quit to the menu. The autosave is already on disk.</summary>
    public event Action? ExitToMenu;

    /// <summary>
    /// The run earned a place on a high score list: the list and the place, so the name can be collected.
    /// </summary>
    public event Action<GarvoRix.Core.HighScores.ScoreList, int>? HighScoreEntered;

    /// <summary>The picture of the universe could not be made.</summary>
    public event Action? FatalPictureFailure;

    public override void _Ready()
    {
        // Throws for a node built by Godot; the reveal layer and pause overlay are added only
        // after this check.
        CodeBuiltNode.RequireRealConstructor(this, _builtByGodot);
        TextureFilter = TextureFilterEnum.Nearest;
        // Children draw after this node's `_Draw`, so the reveal layer covers the field and the
        // pause overlay, added later, covers both.
        AddChild(_reveal);
        AddChild(_pause);
    }

    public override void _ExitTree()
    {
        // Leaving the playfield stops the swiftness music, however the run ended.
        _services.SetSwiftnessMusic(false);
        _renderer?.Dispose();
        DetachFromUniverse();
        _coach?.Dispose();
        _autosave?.Dispose();
    }

    /// <summary>Checkpoint the run when the window is asked to close.</summary>
    public override void _Notification(int what)
    {
        if (what == NotificationWMCloseRequest)
        {
            // `?.` because a node built by the parameterless constructor has no autosave.
            _autosave?.SaveNow();
        }
    }

    /// <summary>Tutorial cards, the choice of runes, the picture alone, pause, then Accept; anything else steers.</summary>
    public override void _UnhandledInput(InputEvent @event)
    {
        // `||` short-circuits, so the first handler that claims the event hides it from the rest;
        // while cards are active nothing reaches rune choice, pause or movement. Movement only
        // sees events no handler claimed.
        if (HandleTutorialCards(@event) || HandleRuneChoice(@event) || HandlePictureAlone(@event)
            || HandlePauseKey(@event) || HandleAccept(@event))
        {
            return;
        }

        MovementInput.HandlePress(@event, _directionInput);
    }

    private bool HandleTutorialCards(InputEvent @event)
    {
        // Not claimed when there are no cards, they are inactive, or they did not consume this
        // event.
        if (_tutorialCards?.IsActive != true || !_tutorialCards.Handle(@event))
        {
            return false;
        }

        // This event closed the cards: hints survive only if they were finished rather than
        // skipped, and a skipped tutorial drops any coach at once.
        if (!_tutorialCards.IsActive)
        {
            _services.MarkTutorialSeen();
            _tutorialHints = !_tutorialCards.WasSkipped;
            if (!_tutorialHints)
            {
                _coach?.Dispose();
                _coach = null;
            }
        }

        // A direction held when the cards took the event would otherwise keep steering once play
        // resumes.
        _directionInput.ReleaseAll();
        return true;
    }

    private bool HandleRuneChoice(InputEvent @event)
    {
        if (_run.State != RunState.ChoosingRune)
        {
            return false;
        }

        // The chooser gets the offers, the curses worst first and whether a reroll is allowed;
        // `Ignored` lets the event fall through to the later handlers.
        RuneChoiceIntent intent = _runeChoice.Handle(@event, _run.RuneOffers,
            _run.Runes.CursesWorstFirst(), _run.CanRerollRunes);
        switch (intent.Action)
        {
            case RuneChoiceAction.Ignored:
                return false;
            case RuneChoiceAction.Choose:
                _run.ChooseRune(intent.Offer, intent.Banished);
                // Core raises no change of its own for a chosen rune, so its sound is played here.
                _services.PlaySound(SoundEffect.SpellCast);
                break;
            case RuneChoiceAction.Reroll:
                _run.RerollRunes();
                break;
        }

        _directionInput.ReleaseAll();
        return true;
    }

    private bool HandlePictureAlone(InputEvent @event)
    {
        if (!_flow.ShowsPictureAlone)
        {
            // Outside picture-alone mode the event passes on untouched.
            return false;
        }

        bool pause = @event.IsActionPressed(UiActions.Cancel);
        bool accept = @event.IsActionPressed(UiActions.Accept);
        if (pause)
        {
            OpenPause();
        }
        else if (accept && _flow.Accept() == RunFlowStep.PanelShown)
        {
            _directionInput.ReleaseAll();
        }

        // While the picture is shown alone every event is consumed, even one that is neither
        // Cancel nor Accept, so no key can steer.
        GetViewport().SetInputAsHandled();
        return true;
    }

    private bool HandlePauseKey(InputEvent @event)
    {
        // Reached only when no earlier handler claimed Cancel, so it opens pause during normal
        // play.
        if (!@event.IsActionPressed(UiActions.Cancel))
        {
            return false;
        }

        OpenPause();
        return true;
    }

    private bool HandleAccept(InputEvent @event)
    {
        if (!@event.IsActionPressed(UiActions.Accept))
        {
            return false;
        }

        // The rune chooser is reset before Accept leaves a completed universe, ahead of the next
        // rune choice.
        if (_run.State == RunState.UniverseComplete)
        {
            _runeChoice.Reset();
        }

        RunFlowStep step = _flow.Accept();
        // Any step other than these and `BackToMenu` returns false, so the Accept event falls
        // through to movement.
        if (step is RunFlowStep.Retried or RunFlowStep.Continued)
        {
            _directionInput.ReleaseAll();
            return true;
        }

        if (step == RunFlowStep.BackToMenu)
        {
            // `_highScorePlace` was filled by `OnRunChanged` when the run ended.
            if (_highScorePlace is int place)
            {
                // The name is asked before the run's story is told.
                HighScoreEntered?.Invoke(_run.ScoreList, place);
            }
            else
            {
                ExitToMenu?.Invoke();
            }

            return true;
        }

        return false;
    }

    private void OpenPause()
    {
        // Held directions are dropped so the player doesn't resume moving after the overlay
        // closes.
        _directionInput.ReleaseAll();
        _pause.Open();
    }

    public override void _Process(double delta)
    {
        _animationSeconds += delta;
        // Attached first so this frame's update and the handlers work against the current
        // universe; attached again below because `_run.Update` may switch universes, letting
        // `_Draw` in the same frame find a matching renderer.
        AttachToCurrentUniverse();
        // A new universe resets the simulation's move, so a held key whose release event arrived
        // while there was no universe yet is otherwise stuck.
        MovementInput.SyncReleases(_directionInput);
        // Only one of these advances per frame: open cards freeze the run, an unready picture
        // makes it wait, and only otherwise does the run move with the held direction.
        if (_tutorialCards?.IsActive == true)
        {
            _tutorialCards.Update(delta);
        }
        else if (!_picture.IsReady)
        {
            _picture.Wait(delta);
        }
        else
        {
            _run.Update(delta, _directionInput.Current);
            if (_run.State == RunState.InUniverse)
            {
                _coach?.Update(delta);
            }
        }
        // The rune chooser updates even while cards or the picture wait hold the run.
        if (_run.State == RunState.ChoosingRune)
        {
            _runeChoice.Update(delta, _run);
        }

        // Recomputed every frame from the universe state and active spells; `_ExitTree` turns it
        // off.
        _services.SetSwiftnessMusic(SpellMusic.SwiftnessTrackWanted(_run.Universe.State, _run.Universe.Spells?.Active));

        _actors.Update(delta, _run, CardsShowing);
        _castSpells.Tick(delta, _run.Universe.Spells?.Active);
        _callouts.Tick(delta);
        UpdateReveal(delta);
        // `Collect` returning false means the picture could not be made.
        if (!_picture.Collect() && !_pictureFailed)
        {
            _pictureFailed = true;
            FatalPictureFailure?.Invoke();
        }

        AttachToCurrentUniverse();
        // Requested every frame so `_Draw` runs continuously for the animations.
        QueueRedraw();
    }

    private void UpdateReveal(double delta)
    {
        _flow.Update(delta);
        // A null amount leaves the reveal layer at its last value.
        if (_flow.RevealAmount is { } amount)
        {
            _reveal.SetReveal(amount);
        }
    }

    public override void _Draw()
    {
        // Nothing is drawn until a renderer exists for the current universe, e.g. before the first
        // `_Process` or when the universe changed after the last attach.
        if (_renderer is null || !ReferenceEquals(_renderedUniverse, _run.Universe))
        {
            return;
        }

        UniverseSession universe = _run.Universe;
        PlayerController player = universe.Simulation.Player;
        // ORDER: update the leading cell first, then show the line, then present the whole grid.
        _actors.HoldBackLineHead(_run, _renderer);
        _renderer.ShowLine(player.LineCells, player.LastSafePosition);

        // The ward only changes how the reveal's boundary reads, so it is set every frame.
        float wardGlow = RevealLayer.WardGlow(WardSecondsLeft(universe));

        // `Flush` reports whether any cells changed; only then is the reveal layer told to
        // refresh.
        if (_renderer.Flush())
        {
            _reveal.CellsChanged();
        }
        _reveal.SetWard(wardGlow);
        double time = _animationSeconds;
        // The grid's rectangle places the frame, callouts and overlays.
        Rect2 playfield = PlayfieldLayout.PlayfieldRect(universe.Simulation.Grid);
        GameFrame.Draw(this, playfield);
        // Frame and HUD are drawn in every state, including after the universe is completed.
        HudBar.Draw(this, _run, _services.Edition.HasRanks, time);
        if (!_flow.IsUniverseCompleted)
        {
            // The playfield only exists while something is on it. The orb is a pickup waiting in
            // the field, drawn with the other things in play rather than in the HUD bar.
            SpellOrb? orb = universe.Spells?.Orb;
            _actors.Draw(this, universe, orb, time, wardGlow);
            _spellList.Draw(this, _castSpells, universe, orb, playfield, time);
            if (_coach is not null)
            {
                _hintBar.Draw(this, _coach, universe, orb, playfield, time);
            }
        }

        _callouts.Draw(this, playfield);
        // After the callouts: the panel sits over the middle of the field, which a freshly opened
        // sweep or echo callout also labels.
        RunPanels.Draw(this, _run, _flow, _picture.Recipe.Title, _runeChoice, _highScorePlace);
        // Hidden while tutorial cards are showing, which already cover the field.
        if (_picture.ShowsPaintingNotice && !CardsShowing)
        {
            MessagePanel.DrawAt(this, 200f, RunPanels.PaintingNotice);
        }

        // Drawn last among this node's own drawing, over field, HUD and panels.
        _tutorialCards?.Draw(this);
    }

    /// <summary>How long the caster's ward still lasts, or null when no ward is up.</summary>
    private static double? WardSecondsLeft(UniverseSession universe)
        => universe.Spells?.Active.Remaining.TryGetValue(SpellKind.Ward, out double left) == true ? left : null;

    /// <summary>
    /// Builds THIS universe's renderer only when the universe itself changes. Resizing the game
    /// window is a node move, not a new universe.
    /// </summary>
    private void AttachToCurrentUniverse()
    {
        // Same session object: renderer and subscriptions are already in place.
        if (ReferenceEquals(_renderedUniverse, _run.Universe))
        {
            return;
        }

        // The old universe's events are released before the new one is bound, so its handlers
        // never fire twice.
        DetachFromUniverse();
        _renderer?.Dispose();
        PlayfieldGrid grid = _run.Universe.Simulation.Grid;
        _renderer = new GridTextureRenderer(grid, CellPalette.RevealMask);
        _renderedUniverse = _run.Universe;
        // The picture starts from the new renderer's texture; the result says whether it is being
        // painted.
        bool isPicturing = _picture.Start(grid, _renderer.Texture);
        // The new universe's reveal starts over.
        _flow.Restart();
        _castSpells.Clear();
        _callouts.Clear();
        _actors.Clear();
        _coach?.Dispose();
        // A coach exists only in universe 1, with hints on, and when no picture is being painted.
        _coach = _tutorialHints && _run.Universe.UniverseNumber == 1 && !isPicturing
            ? new TutorialCoach(_run.Universe) : null;
        // Subscribes after `_renderedUniverse` is set, so a later detach unsubscribes this same
        // session.
        SubscribeToUniverse(_run.Universe, subscribe: true);
    }

    private void DetachFromUniverse()
    {
        if (_renderedUniverse is not null)
        {
            SubscribeToUniverse(_renderedUniverse, subscribe: false);
        }
    }

    /// <summary>
    /// Both directions share one method so the subscribe and unsubscribe lists stay matched;
    /// `WispFreeAreasRevealed` reuses `OnLineClosed` and plays the same sound.
    /// </summary>
    private void SubscribeToUniverse(UniverseSession universe, bool subscribe)
    {
        PlayerController player = universe.Simulation.Player;
        GarvoRix.Core.PlayfieldSimulation simulation = universe.Simulation;
        if (subscribe)
        {
            player.LineClosed += OnLineClosed;
            simulation.WispFreeAreasRevealed += OnLineClosed;
            player.LifeLost += OnPlayerLifeLost;
            simulation.WispWarded += OnWispWarded;
            universe.GrandSwept += OnGrandSwept;
            universe.Echoed += OnEchoed;
        }
        else
        {
            player.LineClosed -= OnLineClosed;
            simulation.WispFreeAreasRevealed -= OnLineClosed;
            player.LifeLost -= OnPlayerLifeLost;
            simulation.WispWarded -= OnWispWarded;
            universe.GrandSwept -= OnGrandSwept;
            universe.Echoed -= OnEchoed;
        }

        SpellSystem? spells = universe.Spells;
        // Without a spell system only the core events are bound.
        if (spells is null)
        {
            return;
        }

        if (subscribe)
        {
            spells.SpellCast += OnSpellCast;
            spells.CurseBroken += ShowCurseBroken;
            spells.CurseDispelled += OnCurseDispelled;
        }
        else
        {
            spells.SpellCast -= OnSpellCast;
            spells.CurseBroken -= ShowCurseBroken;
            spells.CurseDispelled -= OnCurseDispelled;
        }
    }

    private void OnRunChanged(RunChange change)
    {
        // Other change kinds are ignored here.
        switch (change.Kind)
        {
            case RunChangeKind.UniverseCompleted:
                _services.PlaySound(_run.LastUniverseInOneStroke
                    ? SoundEffect.UniverseInOneStroke
                    : SoundEffect.UniverseComplete);
                break;
            case RunChangeKind.Ended:
                // Only a won game gets its own sound.
                if (_run.State == RunState.Completed)
                {
                    _services.PlaySound(SoundEffect.RunWon);
                }

                // `RecordRunEnded` returns the place earned or null; the universe number records
                // how far the run got.
                _highScorePlace = _services.RecordRunEnded(_run.ScoreList, _run.Score, _run.Universe.UniverseNumber);
                break;
        }
    }

    private void OnLineClosed(RevealResult result)
        => _services.PlaySound(SoundEffect.AreaRevealed);

    private void OnPlayerLifeLost(GridPosition where)
        => _services.PlaySound(SoundEffect.LifeLost);

    private void OnWispWarded(Wisp wisp)
    {
        // The callout sits at the wisp's position rather than the player's.
        _callouts.ShowSpell(SpellTexts.Warded, false, CellPoint.At(wisp.Position), _run.Universe.Simulation.Grid);
        PlaySpellCast();
    }

    /// <summary>
    /// Sweep and echo callouts are placed at the player.
    /// </summary>
    private void OnGrandSwept(RevealResult result, double percent)
        => _callouts.ShowSweep(percent, PlayerPoint(), _run.Universe.Simulation.Grid);

    private void OnEchoed(double seconds)
        => _callouts.ShowEcho(seconds, PlayerPoint(), _run.Universe.Simulation.Grid);

    private void OnSpellCast(SpellKind kind)
    {
        ShowCast(kind);
        PlaySpellCast();
    }

    private void ShowCast(SpellKind kind)
    {
        // The second argument is true only when `IsGood()` returns false.
        _callouts.ShowSpell(SpellTexts.Cast(kind), kind.IsGood() is false, PlayerPoint(), _run.Universe.Simulation.Grid);
        // Adds the spell to the list that `_spellList` draws.
        _castSpells.Cast(kind);
    }

    private void OnCurseDispelled()
    {
        // A dispelled curse shows the same callout as a broken one, but only the dispel also plays
        // the cast sound.
        ShowCurseBroken();
        PlaySpellCast();
    }

    private void ShowCurseBroken()
        => _callouts.ShowSpell(SpellTexts.CurseBroken, false, PlayerPoint(), _run.Universe.Simulation.Grid);

    private CellPoint PlayerPoint()
        => CellPoint.At(_run.Universe.Simulation.Player.Position);

    private void PlaySpellCast()
        => _services.PlaySound(SoundEffect.SpellCast);
}
