/*
 * An overlay lists the explorers from the shared roster and lets the player pick one, name a new
 * one or confirm removing one, raising Chosen once an explorer is selected or added. Open builds
 * the list for a purpose. Handle sends input to whichever layer is active: naming first, then the
 * removal question, then the list. Draw paints the list with any question dimmed over it.
 */
using System;

using Godot;



using GarvoRix.Core.Audio;

using GarvoRix.Core.Explorers;

using GarvoRix.Core.HighScores;

using GarvoRix.Core.Menus;

using GarvoRix.Core.Run;



using GarvoRix.Scripts.App;

using GarvoRix.Scripts.Hud;

using GarvoRix.Scripts.Rendering;

using GarvoRix.Scripts.Input;



namespace GarvoRix.Scripts.Screens

{

    /// <summary>
    /// Who is playing, overlaid on the screen listing the games.
    /// 
    /// The chosen explorer is selected before <see cref="Chosen"/> is raised.
    /// </summary>

    public sealed partial class ExplorerPicker



    {

        private const float TitlePixel = 2;

        private const float ItemPixel = 2;

        private const float ItemSpacing = 19;

        private const float SmallPixel = 1;



        private static readonly Color Info = UiColors.Info;



        private readonly AppServices _services;

        private readonly Rect2 _panel;

        /// <summary>
        /// Null when the roster gave nothing to list for the purpose.
        /// </summary>
        private MenuModel? _menu;

        /// <summary>
        /// Set while a new name is being typed; it takes input before anything else.
        /// </summary>
        private NameInput? _naming;

        /// <summary>
        /// The explorer awaiting confirmation of its removal.
        /// </summary>
        private Explorer? _removing;



        public ExplorerPicker(AppServices services, Rect2 panel)



        {

            _services = services;

            _panel = panel;

        }



        /// <summary>The explorer has been chosen and selected; carries what it was asked for.</summary>

        public event Action<ExplorerMenuPurpose>? Chosen;



        /// <summary>Whether it is asking.</summary>

        public bool IsOpen { get; private set; }



        /// <summary>Whether it is on top of the game's options.</summary>

        public bool CoversItems => IsOpen && _menu is not null;



        /// <summary>What it is being asked for.</summary>

        public ExplorerMenuPurpose Purpose { get; private set; }



        /// <summary>
        /// Asks who is playing.
        /// </summary>

        /// <returns>
        /// Whether the step can go on: false when there is nobody to list and
        /// the purpose is not a new game.
        /// </returns>

        public bool Open(ExplorerMenuPurpose purpose)



        {

            // Any question left from an earlier opening is dropped before the list is rebuilt.
            Purpose = purpose;

            _removing = null;

            _naming = null;

            _menu = CreateMenu();

            // With nothing to list, only a new game may still go on.
            if (_menu is null && purpose != ExplorerMenuPurpose.NewExploration)

                return false;



            IsOpen = true;

            // On an empty roster, with the new-explorer entry selected, naming starts at once
            // instead of showing a list with that single choice.
            if (_menu?.Selected.Id == ExplorerMenu.NewExplorer && _services.Explorers.Roster.Explorers.Count == 0)

                _naming = new NameInput();

            return true;

        }



        /// <summary>Keeps the name's cursor blinking.</summary>

        public void Tick(double delta) => _naming?.Update(delta);



        /// <summary>Takes an input it asks about; whether it did is the return value.</summary>

        public bool Handle(InputEvent @event)



        {

            if (!IsOpen)

                return false;



            if (_naming is not null)



            {

                HandleNaming(@event);

                // Keys are claimed while a question is asked, even ones it ignores, so they never
                // reach the screen below; other events pass through.
                return @event is InputEventKey;

            }



            if (_removing is not null)



            {

                HandleRemoveConfirmation(@event);

                return @event is InputEventKey;

            }



            if (@event.IsActionPressed(UiActions.Up))

                _menu!.MoveUp();

            else if (@event.IsActionPressed(UiActions.Down))

                _menu!.MoveDown();

            else if (@event.IsActionPressed(UiActions.Accept))

                Choose(_menu!.Selected.Id);

            else if (@event.IsActionPressed(UiActions.Cancel))

                IsOpen = false;

            else if (@event.IsActionPressed(GameActions.RemoveExplorer) && Purpose == ExplorerMenuPurpose.NewExploration &&

                     _services.Explorers.Roster.Find(_menu!.Selected.Id) is { } chosen)

                _removing = chosen;

            else

                return @event is InputEventKey;



            return true;

        }



        /// <summary>
        /// Where the wand points: just left of the selected entry's label, or
        /// nothing while no list is shown or a question is asked over it.
        /// </summary>

        public Vector2? WandAnchor()



        {

            if (!CoversItems || _naming is not null || _removing is not null)

                return null;



            // The wand sits 22 pixels left of the label's centred start: at a centre of 320 with a
            // label 100 wide, x is 320 − 50 − 22 = 248.
            var x = CenterX - PixelFont.Measure(_menu!.Selected.Label, ItemPixel) / 2 - 22;

            return new Vector2(x, ItemTop(_menu.SelectedIndex) + 10);

        }



        /// <summary>Draws the list and whatever is asked over it.</summary>

        public void Draw(CanvasItem canvas)



        {

            if (!IsOpen)

                return;



            if (_menu is not null)

                DrawList(canvas, _menu);



            if (_naming is not null)



            {

                // The list stays visible, dimmed by half, under the question.
                PanelChrome.Dim(canvas, 0.5f);

                MessagePanel.Draw(canvas, "New explorer", _naming.Lines("Name:"));

            }

            else if (_removing is { } removing)



            {

                PanelChrome.Dim(canvas, 0.5f);

                MessagePanel.Draw(canvas, $"Remove {removing.Name}?",

                    "Their saved explorations and progress are deleted.",

                    "Their high scores stay on the lists.",

                    "Press {Enter} or {Space} to remove, {Esc} to keep.");

            }

        }



        /// <summary>The middle of the panel, which the title and the rows are centred on.</summary>

        private float CenterX => _panel.Position.X + _panel.Size.X / 2;



        /// <summary>The top of a row: the first sits 46 below the panel's top, under the title.</summary>

        private float ItemTop(int index) => _panel.Position.Y + 46 + index * ItemSpacing;



        /// <summary>
        /// The list covers the menu's own items: the panel, a title saying what is being asked,
        /// the explorers with the selected one in gold, and a line about the selected entry.
        /// </summary>

        private void DrawList(CanvasItem canvas, MenuModel menu)



        {

            PanelChrome.Box(canvas, _panel);

            PixelFont.DrawCentered(canvas, Purpose == ExplorerMenuPurpose.Continue ? "Continue as" : "Who is exploring?",

                CenterX, _panel.Position.Y + 16, TitlePixel, UiColors.Gold, true);

            for (int index = 0; index < menu.Items.Count; index++)

                PixelFont.DrawCentered(canvas, menu.Items[index].Label, CenterX, ItemTop(index), ItemPixel,

                    index == menu.SelectedIndex ? UiColors.Gold : Colors.White, true);

            PixelFont.DrawCentered(canvas, AboutSelected(menu.Selected.Id), CenterX, _panel.End.Y - 20, SmallPixel, Info, true);

        }



        private MenuModel? CreateMenu() => ExplorerMenu.Create(

            _services.Explorers.Roster, Purpose, CanChoose);



        /// <summary>
        /// For continuing, only explorers with a continue save can be chosen; every other purpose
        /// accepts anyone.
        /// </summary>
        private bool CanChoose(Explorer explorer) => Purpose != ExplorerMenuPurpose.Continue ||

            _services.Explorers.ContinueSave(explorer) is not null;



        private void Choose(string id)



        {

            // The new-explorer entry opens naming instead of choosing; the list stays open beneath
            // it.
            if (id == ExplorerMenu.NewExplorer)

            {

                _naming = new NameInput();

                return;

            }



            var chosen = _services.Explorers.Roster.Find(id);

            if (chosen is null)

                return;



            // Selecting before closing and raising Chosen keeps the class's promise that the
            // explorer is already selected when listeners run.
            _services.Explorers.Select(chosen);

            IsOpen = false;

            Chosen?.Invoke(Purpose);

        }



        private void HandleNaming(InputEvent @event)



        {

            var input = _naming!;

            // Nothing follows unless the name input reports that it took the event.
            if (!input.Handle(@event, out var accepted, out var cancelled))

                return;



            if (cancelled)



            {

                _naming = null;

                // Cancelling returns to the list only when one exists and has explorers; on an
                // empty roster it closes the picker.
                IsOpen = _menu is not null && _services.Explorers.Roster.Explorers.Count > 0;

                return;

            }



            if (!accepted)

                return;



            // Each refusal leaves naming open with a message; any other result adds the name and
            // finishes just as a choice does.
            switch (_services.Explorers.Roster.Check(input.Text))

            {

                case ExplorerNameCheck.Empty:

                    input.Refuse("Type a name first, then press {Enter}.");

                    break;

                case ExplorerNameCheck.Taken:

                    input.Refuse("That name is taken: choose another one.");

                    break;

                case ExplorerNameCheck.Full:

                    input.Refuse("There is room for 8 explorers.");

                    break;



                default:

                    _services.Explorers.Add(input.Text);

                    _naming = null;

                    IsOpen = false;

                    Chosen?.Invoke(Purpose);

                    return;

            }



            // Only refusals reach this line, so the sound marks a rejected name.
            _services.PlaySound(SoundEffect.MenuMove);

        }



        private void HandleRemoveConfirmation(InputEvent @event)



        {

            if (@event.IsActionPressed(UiActions.Accept))



            {

                _services.Explorers.Remove(_removing!);

                _removing = null;

                // The menu is rebuilt so the removed explorer leaves the list.
                _menu = CreateMenu();

            }

            else if (@event.IsActionPressed(UiActions.Cancel))

                _removing = null;

        }



        /// <summary>
        /// The score list's name is added only in editions with ranks, giving text such as "Best:
        /// ... as" followed by the list.
        /// </summary>
        private string RankOf(ScoreList list) => _services.Edition.HasRanks ? $" as {list}" : string.Empty;



        /// <summary>
        /// Builds the line describing the selected entry: a general line for entries the roster
        /// does not know, then the save if there is one, then the best record.
        /// </summary>
        private string AboutSelected(string id)



        {

            var explorer = _services.Explorers.Roster.Find(id);

            if (explorer is null)

                return "Up to 8 explorers, each with their own explorations.";



            var save = _services.Explorers.ContinueSave(explorer);

            if (save != null)

                return Purpose != ExplorerMenuPurpose.NewExploration

                    ? $"Saved: Universe {save.Universe}, {save.Lives} lives, score {ScoreText.Of(save.Score)}"

                    : $"A new exploration replaces the save (Universe {save.Universe}).";



            if (_services.Explorers.ProgressOf(explorer).Best is { } best)

            {

                var (list, record) = best;

                return $"Best: {ScoreText.Of(record.Score)} (Universe {record.Universe}){RankOf(list)}";

            }



            return "No exploration finished yet.";

        }

    }

}
