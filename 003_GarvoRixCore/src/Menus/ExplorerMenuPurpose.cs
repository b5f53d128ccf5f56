namespace GarvoRix.Core.Menus;

/// <summary>Why the explorer menu is open.</summary>
public enum ExplorerMenuPurpose
{
    /// <summary>Picking a profile on the way into a brand-new exploration from "New Game".</summary>
    NewExploration,

    /// <summary>Opened from "Continue" with no current explorer.</summary>
    Continue,
}
