/*
 * Keeps a selection over a fixed list of menu items. The constructor and Select only ever select
 * enabled items, and moving up or down wraps around the list, skipping disabled entries.
 */
namespace GarvoRix.Core.Menus;

/// <summary>Selection state over a fixed list of items, with up/down wrapping and disabled entries skipped.</summary>
public sealed class MenuModel
{
    private readonly List<MenuItem> _items;

    public MenuModel(IEnumerable<MenuItem> items)
    {
        _items = (items ?? throw new ArgumentNullException(nameof(items))).ToList();
        // Without an enabled item the selection would have nowhere valid to rest.
        if (!_items.Exists(item => item.Enabled))
        {
            throw new ArgumentException("A menu needs at least one enabled item.", nameof(items));
        }

        // The first enabled item starts out selected.
        SelectedIndex = _items.FindIndex(item => item.Enabled);
    }

    public IReadOnlyList<MenuItem> Items => _items;

    public int SelectedIndex { get; private set; }

    public MenuItem Selected => _items[SelectedIndex];

    public void MoveDown() => Move(1);

    public void MoveUp() => Move(-1);

    /// <summary>Selects the enabled item with this id. False, and nothing happens, if there's no such item or it isn't enabled.</summary>
    public bool Select(string id)
    {
        // Disabled or unknown ids are never selected; with duplicate ids, the first enabled one
        // wins.
        int index = _items.FindIndex(item => item.Id == id && item.Enabled);
        if (index < 0)
        {
            return false;
        }

        SelectedIndex = index;
        return true;
    }

    private void Move(int step)
    {
        int index = SelectedIndex;
        for (int i = 0; i < _items.Count; i++)
        {
            // Adding Count keeps the index non-negative. For example, with 4 items, moving up from
            // 0 gives (0 - 1 + 4) % 4 = 3, the last item. The loop is bounded by Count, so with a
            // single enabled item the selection comes back to it.
            index = (index + step + _items.Count) % _items.Count;
            if (_items[index].Enabled)
            {
                SelectedIndex = index;
                return;
            }
        }
    }
}
