/*
 * Gives spells one narrow view of a running universe. A spell reads the grid, the wisps, the
 * player's two positions, the wisp speed, the win target and the revealed share, and it can change
 * the round only through three calls: one for time, one for the win target and one for revealing
 * wisp-free ground. Because spells reach the universe only through this interface, any
 * implementation of it can stand behind them.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Spells;

/// <summary>
/// A spell's view of the running universe: its ground, its wisps, the player's positions,
/// the wisp speed, the win target and the revealed share, and the few changes a spell may make.
/// </summary>
public interface ISpellWorld
{
    PlayfieldGrid Grid { get; }

    WispSwarm Wisps { get; }

    GridPosition PlayerPosition { get; }

    GridPosition PlayerSafePosition { get; }

    /// <summary>The universe's wisp speed.</summary>
    double WispCellsPerSecond { get; }

    /// <summary>The share of ground that wins the universe.</summary>
    int WinPercent { get; }

    /// <summary>The share of ground revealed so far.</summary>
    double RevealedPercent { get; }

    /// <summary>True once the universe is out of play.</summary>
    bool IsOver { get; }

    /// <summary>Grants or strips seconds of the round.</summary>
    void AddTime(double seconds);

    /// <summary>Replaces the win condition while the round is being played.</summary>
    void SetWinPercent(int percent);

    /// <summary>Reveals every area that holds no wisp.</summary>
    void RevealWispFreeAreas();
}
