/*
 * One menu entry: an id for code to match on, the label shown, and whether it can be selected.
 */
namespace GarvoRix.Core.Menus;

public sealed record MenuItem(string Id, string Label, bool Enabled = true);
