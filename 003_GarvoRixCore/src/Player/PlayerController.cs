/*
 * Drives the player each frame by turning elapsed time into whole steps and applying each one
 * through PlayerMovement. It then reacts to the outcome: a closed line is resolved into reveals,
 * while crossing the line, or a wisp standing on a freshly drawn cell, costs a life. After a loss,
 * the open line is erased, the player goes back to the last safe cell, and a respawn delay counts
 * down; during the delay Update does nothing else. PreviousPosition is updated before every step
 * so DisplayPosition can glide from it to Position. The state can be captured for a save and
 * restored with the line passed back in separately.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Player;

/// <summary>
/// Holds the player's position as a last cell plus an accumulated step progress,
/// so the display position can be interpolated between cells.
/// </summary>
public sealed class PlayerController
{
    private readonly PlayfieldGrid _grid;
    private readonly PlayerMovement _movement;
    private readonly StepAccumulator _accumulator;
    private readonly RevealResolver _revealResolver;
    /// <summary>
    /// This is queried fresh each time it is needed, so it reflects where the wisps are now. It is
    /// consulted only after a line closes and after each extended step.
    /// </summary>
    private readonly Func<IEnumerable<GridPosition>> _wispPositions;
    private readonly double _respawnDelaySeconds;

    /// <summary>
    /// Counts down in seconds while IsRespawning and may dip below zero in the frame that triggers
    /// Respawn.
    /// </summary>
    private double _respawnRemaining;

    public PlayerController(
        PlayfieldGrid grid,
        GridPosition start,
        RevealResolver revealResolver,
        Func<IEnumerable<GridPosition>> wispPositions,
        double cellsPerSecond = PlayerDefaults.CellsPerSecond,
        double respawnDelaySeconds = PlayerDefaults.RespawnDelaySeconds)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        _revealResolver = revealResolver ?? throw new ArgumentNullException(nameof(revealResolver));
        _wispPositions = wispPositions ?? throw new ArgumentNullException(nameof(wispPositions));
        if (respawnDelaySeconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(respawnDelaySeconds), respawnDelaySeconds, "Delay can't be negative.");
        }

        // PlayerMovement throws unless start is a revealed cell inside the grid.
        _movement = new PlayerMovement(grid, start);
        // The accumulator's setter rejects zero, negative, NaN and infinite speeds, so a bad
        // cellsPerSecond throws here.
        _accumulator = new StepAccumulator(cellsPerSecond);
        // Starting with the previous cell equal to start means no step is drawn in progress.
        PreviousPosition = start;
        _respawnDelaySeconds = respawnDelaySeconds;
    }

    /// <summary>Fires each time the current line bounds new reveal regions.</summary>
    public event Action<RevealResult>? LineClosed;

    /// <summary>Fires when a life is lost, with the cell the player was on.</summary>
    public event Action<GridPosition>? LifeLost;

    /// <summary>Fires when the player steps back onto a line they've already drawn.</summary>
    public event Action? CrossedOwnLine;

    /// <summary>Fires when the delay after a lost life is over and the player reappears.</summary>
    public event Action<GridPosition>? Respawned;

    public GridPosition Position => _movement.Position;

    /// <summary>The cell the player left a step earlier — where this step was entered from.</summary>
    public GridPosition PreviousPosition { get; private set; }

    /// <summary>
    /// Where the player is on screen right now, measured in cells from the grid's origin. Glides between cells rather than jumping.
    /// </summary>
    public CellPoint DisplayPosition => IsRespawning
        ? CellPoint.At(Position)
        : CellPoint.Between(PreviousPosition, Position, _accumulator.Progress);

    public IReadOnlyList<GridPosition> LineCells => _movement.Line.Cells;

    public GridPosition LastSafePosition => _movement.LastSafePosition;

    /// <summary>True while the lost life is on screen and the player is waiting to be drawn again.</summary>
    public bool IsRespawning { get; private set; }

    /// <summary>Seconds until the player reappears; 0 when not respawning.</summary>
    public double RespawnSecondsLeft => IsRespawning ? Math.Max(_respawnRemaining, 0.0) : 0.0;

    public double CellsPerSecond
    {
        get => _accumulator.CellsPerSecond;
        // The accumulator validates the value, so an invalid speed throws here instead of stalling
        // the player.
        set => _accumulator.CellsPerSecond = value;
    }

    public void Update(double deltaSeconds, Direction direction)
    {
        // During the delay, time only counts down; no steps are taken and the accumulator isn't
        // advanced.
        if (IsRespawning)
        {
            _respawnRemaining -= deltaSeconds;
            if (_respawnRemaining <= 0)
            {
                Respawn();
            }

            return;
        }

        // Several steps can fall due in one frame. For example, at 15 cells/s, a 0.2 s frame on
        // top of 0.5 progress gives 3.5, so 3 steps are taken here.
        int steps = _accumulator.Advance(deltaSeconds, direction != Direction.None);
        for (int i = 0; i < steps; i++)
        {
            // Set before each step so that the last step taken is the one DisplayPosition
            // interpolates.
            PreviousPosition = _movement.Position;
            switch (_movement.Step(direction))
            {
                // At the grid edge the remaining steps are dropped, and PreviousPosition now
                // equals Position, so the player is drawn standing still.
                case StepOutcome.Blocked:
                    return;

                case StepOutcome.LineClosed:
                    // Resolve sees the grid with the line still on it; the line is forgotten only
                    // afterwards. Any leftover steps then continue from the ground just reached.
                    RevealResult result = _revealResolver.Resolve(_grid, _wispPositions());
                    _movement.Line.Forget();
                    LineClosed?.Invoke(result);
                    break;

                // Step does not move the player onto its own line, so the life is lost from the
                // cell before it.
                case StepOutcome.HitOwnLine:
                    CrossedOwnLine?.Invoke();
                    LoseLife();
                    return;

                // Only a wisp on the newly extended cell costs a life here. Moved, and an
                // extension with no wisp on it, go on to the next step.
                case StepOutcome.LineExtended when _wispPositions().Contains(_movement.Position):
                    LoseLife();
                    return;
            }
        }
    }

    /// <summary>
    /// A wisp caught the player, or the player walked back into their own line. Lose
    /// a life, take the unfinished line back, and wait to be drawn again — not long,
    /// just long enough to register.
    /// </summary>
    public void LoseLife()
    {
        // Repeat calls during the delay do nothing, so one loss fires LifeLost only once.
        if (IsRespawning)
        {
            return;
        }

        // Captured before the player is sent back, so LifeLost reports where the loss happened.
        GridPosition lostAt = _movement.Position;
        _movement.Line.Erase(_grid);
        // Stood still, not respawned — and silently, since _respawnDelaySeconds being
        // 0 below is the thing that actually does the respawning, not this.
        _movement.PlaceAt(_movement.LastSafePosition);
        // Matching the previous cell means no LineHead is found and nothing glides from the cell
        // where the loss happened.
        PreviousPosition = _movement.Position;
        _respawnRemaining = _respawnDelaySeconds;
        IsRespawning = true;
        LifeLost?.Invoke(lostAt);

        // With a zero delay, the player is back within the same call, right after LifeLost has
        // fired.
        if (_respawnDelaySeconds == 0)
        {
            Respawn();
        }
    }

    /// <summary>Takes back the unfinished line without losing a life — the player stays standing where it was entered from.</summary>
    public void DropLine()
    {
        // With no open line there is nothing to take back, and the player stays where they stand.
        if (!_movement.Line.IsOpen)
        {
            return;
        }

        // Unlike LoseLife, this fires no event and starts no respawn wait.
        _movement.Line.Erase(_grid);
        _movement.PlaceAt(_movement.LastSafePosition);
        PreviousPosition = _movement.Position;
    }

    /// <summary>Returns the player at their last safe cell with a fresh step, ending a respawn delay.</summary>
    private void Respawn()
    {
        IsRespawning = false;
        _respawnRemaining = 0;
        // Resetting to a full step means a held direction moves at once on the next Update.
        _accumulator.Reset();
        Respawned?.Invoke(_movement.Position);
    }

    /// <summary>
    /// The line itself is not included; RestoreProgress takes it as a separate argument.
    /// </summary>
    public PlayerProgress CaptureProgress() => new(
        Position,
        PreviousPosition,
        LastSafePosition,
        _accumulator.Progress,
        RespawnSecondsLeft);

    public void RestoreProgress(PlayerProgress progress, IReadOnlyList<GridPosition> line)
    {
        ArgumentNullException.ThrowIfNull(progress);

        // Position is checked by PlayerMovement.Restore; this covers the remaining fields. The
        // respawn time must lie between 0 and this controller's delay, so a save made with a
        // longer delay is rejected.
        if (!Fits(progress))
        {
            throw new ArgumentException("The saved player is out of range.", nameof(progress));
        }

        _movement.Restore(progress.Position, progress.LastSafePosition, line);
        _accumulator.Restore(progress.StepProgress);
        PreviousPosition = progress.PreviousPosition;
        _respawnRemaining = progress.RespawnSecondsLeft;
        // Respawning is derived from the time left, so a save with 0 left resumes with the player
        // moving normally.
        IsRespawning = progress.RespawnSecondsLeft > 0;
    }

    private bool Fits(PlayerProgress progress) =>
        _grid.IsInside(progress.PreviousPosition) &&
        _grid.IsInside(progress.LastSafePosition) &&
        _grid.Get(progress.LastSafePosition) is CellState.Revealed &&
        progress.RespawnSecondsLeft >= 0 &&
        progress.RespawnSecondsLeft <= _respawnDelaySeconds;
}
