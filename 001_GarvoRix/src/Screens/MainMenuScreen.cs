/*
 * Runs the title screen: it builds the main menu from the stored saves, routes each input to
 * whichever layer is on top, and raises events for the host to start, continue, show scores or
 * quit. Input goes first to a crash notice, then to reset notices, the help cards, the options
 * panel and the explorer picker, and reaches the menu only when none of these takes it. Choosing
 * New or Continue opens the picker, whose Chosen callback either raises the exploration events or
 * swaps in a rank-choice menu. Each frame ticks the panels and the wand cursor and requests a
 * redraw.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Menus;
using GarvoRix.Core.Run;
using GarvoRix.Core.Runes;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using GarvoRix.Scripts.Screens;
using Godot;
using System;
using System.IO;
using System.Linq;

namespace GarvoRix.Screens;

/// <summary>
/// The title screen: New / Continue / High Scores / Options / Game Help / Exit,
/// the options panel, and the in-game help cards. Built entirely in code, on the
/// shipped title background. Menus are built by GarvoRix.Core.Menus.
/// </summary>
public partial class MainMenuScreen : Node2D
{
    private static readonly Rect2 Panel = new(322, 46, 302, 262);
    /// <summary>
    /// Works out to 46 + 82 = 128, so through ItemTop item 2 sits at 128 + 2 * 24 = 176.
    /// </summary>
    private static readonly float FirstItemY = Panel.Position.Y + 82;
    private const float ItemSpacing = 24;

    /// <summary>Sharp backdrop, small fonts.</summary>
    private const float TitlePixel = 3f, ItemPixel = 2f, SmallPixel = 1f;

    /// <summary>One bottom strip holds the logo at the right, with the version beneath it.</summary>
    private const float BottomBarHeight = 34;
    private const float LogoHeight = 11;

    private const float WandBelowItemTop = 10;

    private static readonly Color Background = UiColors.Night, PanelFill = UiColors.Menu.PanelFill,
        PanelBorder = new Color(UiColors.Frame, 0.8f),
        Disabled = UiColors.Menu.Disabled, VersionColor = UiColors.Menu.Version;

    /// <summary>Loaded in _Ready; null before then.</summary>
    private Texture2D? _background, _logo;

    /// <summary>
    /// Set only by the services constructor; with the parameterless one, this field, _options and
    /// _picker stay null and the menus unassigned, which is why members use the null-forgiving
    /// operator.
    /// </summary>
    private readonly AppServices? _services;
    private RunSnapshot? _save;
    /// <summary>
    /// _mainMenu is replaced by RefreshMainMenu; _menu is the one drawn and navigated, either
    /// _mainMenu or the rank-choice menu.
    /// </summary>
    private MenuModel _mainMenu;
    private readonly ExplorerPicker? _picker;
    private readonly OptionsPanel? _options;
    /// <summary>
    /// Non-null only while the help cards are open; input handling drops it once the cards report
    /// inactive.
    /// </summary>
    private TutorialCards? _howToPlay;
    private MenuModel _menu;
    private readonly MagicWand _wand = new();
    private readonly bool _builtByGodot;

    /// <summary>True while the crash notice is up and no other screen is reachable.</summary>
    private bool CrashNoticeShowing => _services!.CrashNoticeReport != null && !_services.CrashNoticeDismissed;

    public MainMenuScreen(AppServices services)
    {
        _services = services;
        _options = new OptionsPanel(services);
        _picker = new ExplorerPicker(services, Panel);
        // The picker's choice comes back through OnExplorerChosen.
        _picker.Chosen += OnExplorerChosen;
        _mainMenu = CreateMainMenu();
        _menu = _mainMenu;
    }

    /// <summary>
    /// Parameterless form for engine instantiation; the flag is handed to RequireRealConstructor in
    /// _Ready.
    /// </summary>
    public MainMenuScreen()
    {
        _builtByGodot = true;
    }

    public event Action<ExplorerRank>? NewExploration;
    public event Action<RunSnapshot>? ContinueExploration;
    public event Action? ExitGame;
    public event Action? ShowHighScores;

    public override void _Ready()
    {
        CodeBuiltNode.RequireRealConstructor(this, _builtByGodot);
        TextureFilter = TextureFilterEnum.LinearWithMipmaps;
        _background = SmoothTexture.Load(SmoothTexture.MenuBackgroundPath);
        _logo = SmoothTexture.Load(SmoothTexture.LogoPath);
    }

    public override void _Process(double delta)
    {
        _options!.Tick(delta);
        _picker!.Tick(delta);
        _howToPlay?.Update(delta);
        // The wand moves toward the tip for the current anchor point, and a redraw is queued every
        // frame so its motion shows.
        _wand.Update(delta, _wand.TipFor(WandAnchor()));
        QueueRedraw();
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        // Accept or Cancel dismisses the crash notice; every key is swallowed either way so
        // nothing beneath reacts, while non-key events return without being marked handled.
        if (CrashNoticeShowing)
        {
            if (@event.IsActionPressed(UiActions.Accept) || @event.IsActionPressed(UiActions.Cancel))
                _services!.DismissCrashNotice();
            if (@event is InputEventKey)
                GetViewport().SetInputAsHandled();
            return;
        }
        // Same rule for reset notices, reached only once the crash notice is gone.
        if (_services.ResetNotices.Any)
        {
            if (@event.IsActionPressed(UiActions.Accept) || @event.IsActionPressed(UiActions.Cancel))
                _services.ResetNotices.Dismiss();
            if (@event is InputEventKey)
                GetViewport().SetInputAsHandled();
            return;
        }
        // Open help cards get every event and every event is marked handled; once they go inactive
        // the reference is cleared so the next event reaches the menu.
        if (_howToPlay != null)
        {
            _howToPlay.Handle(@event);
            if (!_howToPlay.IsActive)
                _howToPlay = null;
            GetViewport().SetInputAsHandled();
            return;
        }
        // The options panel reports whether it consumed the event; false falls through to the
        // picker and the menu.
        if (_options!.Handle(@event))
        {
            GetViewport().SetInputAsHandled();
            return;
        }
        if (_picker!.IsOpen)
        {
            _picker.Handle(@event);
            // After the picker closes, the main menu is rebuilt so Continue and the default item
            // match the saves as they are now.
            if (!_picker.IsOpen)
                RefreshMainMenu();
            GetViewport().SetInputAsHandled();
            return;
        }
        // Cancel only leaves the rank choice; on the main menu Cancel and unmatched events return
        // unhandled, left for other nodes.
        if (@event.IsActionPressed(UiActions.Up)) _menu.MoveUp();
        else if (@event.IsActionPressed(UiActions.Down)) _menu.MoveDown();
        else if (@event.IsActionPressed(UiActions.Accept)) Activate(_menu.Selected.Id);
        else if (@event.IsActionPressed(UiActions.Cancel) && _menu != _mainMenu) _menu = _mainMenu;
        else return;
        GetViewport().SetInputAsHandled();
    }

    /// <summary>
    /// Drawn in the reverse of the order input reaches the layers: the picture, the menu (unless
    /// the picker's list covers it), the bottom bar with the saved run beside it, then the picker,
    /// the options, the help cards, the reset notices and the crash notice on top.
    /// </summary>
    public override void _Draw()
    {
        DrawBackground();
        if (!_picker!.CoversItems)
            DrawMenu();
        // The bar goes first, because it tells the summary how far right it may reach.
        var free = DrawBottomBar();
        if (_save != null)
            DrawSaveSummary(_save, free);
        _picker.Draw(this);
        // The wand points at the list in front, and stays hidden under a question or a panel.
        if ((!_picker.IsOpen || _picker.WandAnchor() != null) && !_options!.IsOpen && _howToPlay == null)
            _wand.Draw(this, WandAnchor());
        _options!.Draw(this);
        _howToPlay?.Draw(this);
        if (_services!.ResetNotices.Any)
        {
            PanelChrome.Dim(this, 0.6f);
            MessagePanel.Draw(this, ResetNoticeTexts.Title, ResetNoticeTexts.Lines(_services.ResetNotices.Pending));
        }
        if (CrashNoticeShowing)
            DrawCrashNotice(_services.CrashNoticeReport!);
    }

    /// <summary>The menu's panel: the title, the edition under it, a rule, then the items.</summary>
    private void DrawMenu()
    {
        DrawRect(Panel, PanelFill);
        DrawRect(Panel, PanelBorder, false, 2);
        PixelFont.DrawCentered(this, "GarvoRix", PanelCenterX, Panel.Position.Y + 18, TitlePixel, UiColors.Gold, true);
        if (_services!.Edition.IsDemo)
            PixelFont.DrawCentered(this, "Demo", PanelCenterX, Panel.Position.Y + 48, ItemPixel, UiColors.Menu.Demo, true);
        TitleRule.Draw(this, Panel, Panel.Position.Y + 70);
        for (int index = 0; index < _menu.Items.Count; index++)
        {
            var item = _menu.Items[index];
            var color = !item.Enabled ? Disabled : index == _menu.SelectedIndex ? UiColors.Gold : Colors.White;
            PixelFont.DrawCentered(this, item.Label, PanelCenterX, ItemTop(index), ItemPixel, color, true);
        }
    }

    /// <summary>The same framed panel everything else uses.</summary>
    private void DrawCrashNotice(string reportPath)
    {
        // The report's folder and file name go on separate lines; a null folder is shown as an
        // empty line.
        PanelChrome.Dim(this, 0.6f);
        MessagePanel.Draw(this, "The game closed unexpectedly",
            "A crash report was saved in this folder:", Path.GetDirectoryName(reportPath) ?? string.Empty,
            "as " + Path.GetFileName(reportPath), "Please send it to bugs@studio.example",
            string.Empty, "Press {Enter} or {Space} to continue.");
    }

    /// <summary>
    /// The strip along the bottom edge: the logo at the right, the version beneath
    /// it. Returns the x left free beside it for the saved-run summary.
    /// </summary>
    private float DrawBottomBar()
    {
        DrawRect(new Rect2(0, 366, PlayfieldLayout.BaseWidth, BottomBarHeight), UiColors.Menu.BottomBar);
        // Without a logo, logoLeft stays at 630 and the version is centered so its right edge
        // lands on 630.
        var logoLeft = 630f;
        var logoWidth = 0f;
        if (_logo != null)
        {
            var size = _logo.GetSize();
            // The logo keeps its aspect at a fixed height: a 220×44 texture gives 11 * 220 / 44 =
            // 55 wide, left edge 575, version centered at 602.5.
            logoWidth = LogoHeight * size.X / size.Y;
            logoLeft = 630 - logoWidth;
            DrawTextureRect(_logo, new Rect2(logoLeft, 372, logoWidth, LogoHeight), false);
        }
        var versionWidth = PixelFont.Measure(VersionText, SmallPixel);
        var versionCenter = logoWidth > 0 ? 630 - logoWidth / 2 : 630 - versionWidth / 2;
        PixelFont.DrawCentered(this, VersionText, versionCenter, 387, SmallPixel, VersionColor, true);
        // Returns the leftmost of the logo and the version text: with a 40-wide version in that
        // example, min(575, 582.5) = 575.
        return Mathf.Min(logoLeft, versionCenter - versionWidth / 2);
    }

    /// <summary>The game version with a leading "v", or empty when none is known.</summary>
    private static string? _versionText;
    /// <summary>
    /// Computed once per process; an empty result is non-null, so it is cached too.
    /// </summary>
    private static string VersionText => _versionText ??=
        GameVersion.Number is { Length: > 0 } number ? "v" + number : string.Empty;

    private static float ItemTop(int index) => FirstItemY + index * ItemSpacing;

    /// <summary>The middle of the menu panel, which the items are centred on.</summary>
    private static float PanelCenterX => Panel.Position.X + Panel.Size.X / 2;

    private void DrawBackground() => ScreenPicture.DrawFitted(this, _background, Background, 1f);

    private void DrawSaveSummary(RunSnapshot save, float availableRight)
    {
        // An empty rune list gets fixed text instead of a summary.
        var runes = save.Runes.Count == 0 ? "no runes yet" : RuneTexts.OwnedSummary(new RuneSet(save.Runes));
        var title = _services.Explorers.Selected?.Name ?? "Saved exploration";
        var rank = _services.Edition.HasRanks ? $"{save.Rank}, " : string.Empty;
        // The 12 subtracted keeps a gap before the bottom bar's logo and version.
        DrawSummaryLine($"{title}: {rank}Universe {save.Universe}, {save.Lives} lives, score {ScoreText.Of(save.Score)}", 372, availableRight - 12);
        DrawSummaryLine("Active runes: " + runes, 385, availableRight - 12);
    }

    private void DrawSummaryLine(string line, float top, float maxRight)
    {
        var half = PixelFont.Measure(line, SmallPixel) / 2;
        // Example: a 400-wide line has half 200; with maxRight 500 the center is min(320, 300) =
        // 300, spanning 100 to 500, while narrower lines stay centered at 320.
        var center = Mathf.Min(320, maxRight - half);
        PixelFont.DrawCentered(this, line, center, top, SmallPixel, UiColors.Info, true);
    }

    /// <summary>
    /// When the picker gives no anchor, the wand sits 22 left of the selected label and
    /// WandBelowItemTop below the item's top: a 60-wide label at index 2 gives x = PanelCenterX - 52,
    /// y = 186.
    /// </summary>
    private Vector2 WandAnchor() => _picker!.WandAnchor()
        ?? new Vector2(PanelCenterX - PixelFont.Measure(_menu.Selected.Label, ItemPixel) / 2 - 22, ItemTop(_menu.SelectedIndex) + WandBelowItemTop);

    private MenuModel CreateMainMenu()
    {
        // Also refreshes _save; Continue is enabled when any roster explorer has a continue save,
        // and the default selection is Continue when the current save exists, else New.
        _save = _services!.ContinueSave();
        var explorers = _services.Explorers;
        var menu = MainMenuItems.Create(explorers.Roster.Explorers.Any(explorer => explorers.ContinueSave(explorer) != null), true);
        menu.Select(_save != null ? MainMenuItems.Continue : MainMenuItems.NewExploration);
        return menu;
    }

    private void RefreshMainMenu()
    {
        // The selection is carried over by id, and _menu is swapped only when the main menu was
        // showing, so an open rank choice stays up.
        var showMain = _menu == _mainMenu;
        var selected = _mainMenu.Selected.Id;
        _mainMenu = CreateMainMenu();
        _mainMenu.Select(selected);
        if (showMain) _menu = _mainMenu;
    }

    /// <summary>The explorer pick finished: start a new exploration or continue the saved one.</summary>
    private void OnExplorerChosen(ExplorerMenuPurpose purpose)
    {
        switch (purpose)
        {
            case ExplorerMenuPurpose.NewExploration:
                if (_services!.Edition.HasRanks)
                {
                    // Rebuilt before the rank menu so Back or Cancel returns to an up-to-date main
                    // menu.
                    RefreshMainMenu();
                    _menu = MainMenuItems.CreateRankChoice();
                }
                else
                    NewExploration?.Invoke(ExplorerRank.Apprentice);
                break;
            case ExplorerMenuPurpose.Continue:
                // The save is read again at the moment of choice; if none exists nothing is raised
                // and the screen stays.
                var save = _services!.ContinueSave();
                if (save != null)
                    ContinueExploration?.Invoke(save);
                break;
        }
    }

    private void Activate(string id)
    {
        // Rank ids are checked before the switch, so any id RankOf maps starts an exploration with
        // that rank; ids matching no case do nothing.
        if (MainMenuItems.RankOf(id) is { } rank) { NewExploration?.Invoke(rank); return; }
        switch (id)
        {
            case MainMenuItems.NewExploration:
                _picker!.Open(ExplorerMenuPurpose.NewExploration);
                break;
            case MainMenuItems.Continue:
                _picker!.Open(ExplorerMenuPurpose.Continue);
                break;
            case MainMenuItems.Back:
                _menu = _mainMenu;
                break;
            case MainMenuItems.HowToPlay:
                // A fresh card set each time, given the first difficulty step's win percentage.
                _howToPlay = new TutorialCards(DifficultyCurve.First.WinPercent, true);
                break;
            case MainMenuItems.HighScores:
                ShowHighScores?.Invoke();
                break;
            case MainMenuItems.Options:
                _options!.Open();
                break;
            case MainMenuItems.Exit:
                ExitGame?.Invoke();
                break;
        }
    }
}
