/*
 * Builds the explorer-picking menu from a roster. Starting a run lists every explorer, plus a
 * new-explorer entry while the roster has room. Other purposes list only the explorers the
 * predicate allows. The roster's selected explorer is highlighted if it appears in the list.
 */
using GarvoRix.Core.Explorers;

namespace GarvoRix.Core.Menus;

/// <summary>
/// Builds the menu for picking an explorer. Starting a run offers every explorer
/// and, while there's room, a new one; otherwise only those that may be chosen.
/// </summary>
public static class ExplorerMenu
{
    /// <summary>The id of the item that adds a new explorer — only offered when the roster has room.</summary>
    public const string NewExplorer = "new-explorer";

    /// <param name="canChoose">whether an explorer may be picked; not asked when starting a run.</param>
    public static MenuModel? Create(ExplorerRoster roster, ExplorerMenuPurpose purpose, Func<Explorer, bool> canChoose)
    {
        ArgumentNullException.ThrowIfNull(roster);
        ArgumentNullException.ThrowIfNull(canChoose);

        // For NewExploration the filter passes everyone, so canChoose is never called.
        List<MenuItem> items = roster.Explorers
            .Where(explorer => purpose == ExplorerMenuPurpose.NewExploration || canChoose(explorer))
            .Select(explorer => new MenuItem(explorer.Id, explorer.Name))
            .ToList();

        if (purpose == ExplorerMenuPurpose.NewExploration && !roster.IsFull)
        {
            items.Add(new MenuItem(NewExplorer, "New explorer"));
        }

        // Returns null here because MenuModel throws when it has no enabled item.
        if (items.Count == 0)
        {
            return null;
        }

        MenuModel menu = new(items);
        // Select ignores an id that isn't listed, so a selected explorer that was filtered out
        // leaves the first item highlighted.
        if (roster.Selected is not null)
        {
            menu.Select(roster.Selected.Id);
        }

        return menu;
    }
}
