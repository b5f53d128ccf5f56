/*
 * Steps one universe's board each frame: the player first, then the wisps. A wisp that touches the
 * open line costs the player a life, unless Ward is on, when the line is a wall it bounces off.
 * It also reveals the areas no wisp can reach on request, which Dispel uses once a wisp is gone.
 * It lives in the GarvoRix.Core namespace, where the game and the universe code look for it.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core;

/// <summary>
/// The moving parts of a universe on its grid: the player and the wisps. It knows no rules of
/// winning or losing; the universe session listens to the player's events for those.
/// </summary>
public sealed class PlayfieldSimulation
{
    private readonly RevealResolver _revealResolver;

    /// <param name="origin">The revealed border cell the player starts on.</param>
    public PlayfieldSimulation(PlayfieldGrid grid, GridPosition origin, WispSwarm wisps,
        RevealResolver revealResolver, double playerCellsPerSecond)
    {
        Grid = grid ?? throw new ArgumentNullException(nameof(grid));
        Wisps = wisps ?? throw new ArgumentNullException(nameof(wisps));
        _revealResolver = revealResolver ?? throw new ArgumentNullException(nameof(revealResolver));
        Player = new PlayerController(grid, origin, revealResolver, () => Wisps.Positions,
            playerCellsPerSecond, PlayerDefaults.RespawnDelaySeconds);
    }

    /// <summary>Raised when a reveal outside a closed line, such as Dispel's, uncovered cells.</summary>
    public event Action<RevealResult>? WispFreeAreasRevealed;

    /// <summary>Raised when a wisp bounces off the warded line.</summary>
    public event Action<Wisp>? WispWarded;

    public PlayfieldGrid Grid { get; }

    public PlayerController Player { get; }

    public WispSwarm Wisps { get; }

    /// <summary>While set, the line is a wall the wisps bounce off rather than a danger to the player.</summary>
    public bool Warded { get; set; }

    public void Update(double deltaSeconds, Direction direction)
    {
        Player.Update(deltaSeconds, direction);
        // LoseLife ignores a second hit while the player is respawning, so a crowd of wisps
        // reaching the line in one frame costs one life.
        Wisps.Update(deltaSeconds, Warded, _ => Player.LoseLife(), wisp => WispWarded?.Invoke(wisp));
    }

    /// <summary>Reveals every empty area no wisp can reach, leaving the open line as it is.</summary>
    public RevealResult RevealWispFreeAreas()
    {
        var result = _revealResolver.RevealWispFreeAreas(Grid, Wisps.Positions);
        if (result.NewlyRevealedCount > 0)
        {
            WispFreeAreasRevealed?.Invoke(result);
        }
        return result;
    }
}
