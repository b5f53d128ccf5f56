/*
 * Runs one round by wrapping the playfield simulation with the round's rules. Each Update passes
 * input through the active spells into the simulation, then ticks the spells and the clock. The
 * simulation's life-lost and line-closed events feed back in to count lives, sweeps, echo time and
 * the win check. Every path to an end goes through End, and the steps recheck whether the round is
 * over because any handler can end it mid-frame. The spell system, when present, reaches the board
 * only through the ISpellWorld members here, and a restore must happen before any play.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Player;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Scoring;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Universes;

/// <summary>
/// One playthrough of a universe: a board, the wisps moving around it, the player's line, a timer,
/// and the lives a wisp can take from you. The screens just read this and send it input; it owns
/// every rule.
/// </summary>
public sealed class UniverseSession : ISpellWorld
{
    /// <summary>
    /// Shared with whoever created it; OnLifeLost is the only place this session takes a life from
    /// it.
    /// </summary>
    private readonly Lives _lives;
    /// <summary>
    /// Captured once so each frame's multiplier applies to this base and never compounds: with a
    /// base of 8 and Swiftness at 1.5 the player moves 12, and drops back to 8 once it ends.
    /// </summary>
    private readonly double _basePlayerSpeed;
    /// <summary>
    /// Seconds a close of at least a fifth of the field adds to the clock; zero turns the bonus
    /// off.
    /// </summary>
    private readonly double _echoSeconds;

    /// <param name="clockHoldSeconds">how much running time passes before the clock starts
    /// counting against the limit.</param>
    public UniverseSession(int universeNumber, UniverseSettings settings,
        PlayfieldSimulation simulation, Lives lives, IRandomSource? spellRandom = null,
        SpellModifiers? spellModifiers = null, double clockHoldSeconds = 0, double echoSeconds = 0)
    {
        // A negative echo is rejected here; the timer rejects a limit under 1 or a negative hold
        // on its own.
        ArgumentOutOfRangeException.ThrowIfNegative(echoSeconds);
        _echoSeconds = echoSeconds;
        ArgumentOutOfRangeException.ThrowIfLessThan(universeNumber, 1);
        UniverseNumber = universeNumber;
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        Simulation = simulation ?? throw new ArgumentNullException(nameof(simulation));
        _lives = lives ?? throw new ArgumentNullException(nameof(lives));
        Timer = new UniverseTimer(settings.TimeLimitSeconds, clockHoldSeconds);
        WinPercent = settings.WinPercent;
        _basePlayerSpeed = simulation.Player.CellsPerSecond;

        // These handlers run inside Simulation.Update, which is why Update rechecks State right
        // after that call.
        Simulation.Player.LifeLost += _ => OnLifeLost();
        Simulation.Player.LineClosed += OnLineClosed;

        // Without a random source there are no spells at all: Spells stays null, every Spells?.
        // call is skipped and ApplyActiveSpells leaves speeds and the ward alone.
        Spells = spellRandom is null
            ? null
            : new SpellSystem(this, settings.TimeLimitSeconds, spellRandom, spellModifiers);
        if (Spells is not null)
        {
            // The bounce hook is only wired when a spell system exists to receive it.
            Simulation.Wisps.BouncedOffRevealed += (_, cell, incoming) =>
                Spells.OnWispBounced(cell, incoming);
        }
    }

    public int UniverseNumber { get; }
    public UniverseSettings Settings { get; }
    public PlayfieldSimulation Simulation { get; }
    public UniverseTimer Timer { get; }
    public SpellSystem? Spells { get; }
    public UniverseState State { get; private set; } = UniverseState.WaitingForFirstMove;
    public int Lives => _lives.Count;

    /// <summary>What it takes to win this universe - normally <see cref="UniverseSettings.WinPercent"/>,
    /// and spells can move it.</summary>
    public int WinPercent { get; private set; }
    public double RevealedPercent => Simulation.Grid.RevealedPercent;
    public int ClosedLines { get; private set; }

    /// <summary>Lines that cleared a quarter of the field or more at once - each one is a Grand Sweep.</summary>
    public int GrandSweeps { get; private set; }

    /// <summary>A closed line that took a quarter of the field or more, with the percent it took.</summary>
    public event Action<RevealResult, double>? GrandSwept;

    /// <summary>Fired right after a close added the echo seconds, which happens for any close of a
    /// fifth of the field or more - not just a Grand Sweep.</summary>
    public event Action<double>? Echoed;

    public int ShownRevealedPercent => ShownPercent.Whole(RevealedPercent);
    public bool IsHeldUntilMove { get; private set; }
    /// <summary>
    /// True before the first move of a fresh round and after restoring a started one; either way
    /// the next non-None direction is what gets things moving.
    /// </summary>
    public bool AwaitsFirstMove => State == UniverseState.WaitingForFirstMove || IsHeldUntilMove;

    /// <param name="streak">how many universes in a row this run has closed - the Glory multiplier for it</param>
    /// <param name="gloryMultiplier">the computed multiplier for that streak</param>
    public UniverseResult ResultWith(int streak, double gloryMultiplier) => new()
    {
        UniverseNumber = UniverseNumber,
        RevealedPercent = RevealedPercent,
        WinPercent = WinPercent,
        ClosedLines = ClosedLines,
        RemainingSeconds = Timer.DisplaySeconds,
        Lives = Lives,
        GrandSweeps = GrandSweeps,
        CursesBroken = Spells?.CursesBroken ?? 0,
        Streak = streak,
        GloryMultiplier = gloryMultiplier,
    };

    /// <summary>
    /// Ready maps to Started false and any other state to true; the random draws and the life-lost flag
    /// are always written as 0 and false here.
    /// </summary>
    public UniverseProgress CaptureProgress()
    {
        var started = State != UniverseState.WaitingForFirstMove;
        var remaining = Timer.RemainingSeconds;
        var hold = Timer.HoldSeconds;
        var win = WinPercent;
        var closedLines = ClosedLines;
        var grandSweeps = GrandSweeps;
        var field = FieldRows.From(Simulation.Grid);
        var lineCells = Simulation.Player.LineCells.ToArray();
        var player = Simulation.Player.CaptureProgress();
        var wisps = new List<WispProgress>();
        wisps.AddRange(Simulation.Wisps.Wisps.Select(wisp => wisp.CaptureProgress()));
        var spells = Spells?.CaptureProgress();
        const int randomDraws = 0;
        const bool lifeLostHere = false;

        return new UniverseProgress(started, remaining, hold, win, closedLines, grandSweeps,
            field, lineCells, player, wisps, spells, randomDraws, lifeLostHere);
    }

    /// <summary>
    /// Only a round still in Ready accepts a save, and the save must fit: a target of 1..100,
    /// non-negative counts, no more Grand Sweeps than closed lines, and spell state present exactly
    /// when this session has spells.
    /// </summary>
    public void RestoreProgress(UniverseProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);
        if (State != UniverseState.WaitingForFirstMove
            || progress.WinPercent < 1 || progress.WinPercent > 100
            || progress.ClosedLines < 0 || progress.GrandSweeps < 0
            || progress.GrandSweeps > progress.ClosedLines
            || (progress.Spells is null != (Spells is null)))
        {
            throw new ArgumentException("The saved universe doesn't fit this one.", nameof(progress));
        }

        FieldRows.Apply(Simulation.Grid, progress.Field);
        Simulation.Player.RestoreProgress(progress.Player, progress.Line);
        Simulation.Wisps.Restore(progress.Wisps);
        if (progress.Spells is { } spells)
        {
            Spells!.RestoreProgress(spells);
        }
        // The clock runs again only for a started save; an unstarted one is left for Update to
        // Start on the first move.
        Timer.Restore(progress.RemainingSeconds, progress.HoldSeconds, progress.Started);
        WinPercent = progress.WinPercent;
        ClosedLines = progress.ClosedLines;
        GrandSweeps = progress.GrandSweeps;
        // A started save comes back Playing but held, so Update does nothing until the player's
        // next move.
        if (progress.Started)
        {
            State = UniverseState.Playing;
            IsHeldUntilMove = true;
        }
    }

    /// <param name="direction">the player's requested move; <see cref="Direction.None"/> = keep
    /// going; any move starts the timer (and, after a restore, the whole playfield with it)</param>
    public void Update(double deltaSeconds, Direction direction)
    {
        if (State.IsOver())
        {
            return;
        }
        // A restored round stays completely frozen, playfield and clock included, until a real
        // move arrives; that move clears the hold and is then used as this frame's input.
        if (IsHeldUntilMove)
        {
            if (direction == Direction.None)
            {
                return;
            }
            IsHeldUntilMove = false;
        }
        // In a fresh round the first non-None direction starts the round and the clock; before it,
        // the simulation still updates, but Tick does nothing because the timer isn't running.
        if (State == UniverseState.WaitingForFirstMove && direction != Direction.None)
        {
            State = UniverseState.Playing;
            Timer.Start();
        }

        // Applied after the start check, so a move made while Petrify is active still starts the
        // round, yet the player stays put.
        ApplyActiveSpells(ref direction);
        Simulation.Update(deltaSeconds, direction);
        if (State.IsOver())
        {
            return;
        }

        // Spells only count down once the round is Playing, and a spell firing here can also end
        // it.
        if (State == UniverseState.Playing)
        {
            Spells?.Update(deltaSeconds);
            if (State.IsOver())
            {
                return;
            }
        }
        // The clock is checked last, so a win or a loss of lives earlier in the same frame takes
        // precedence over running out of time.
        Timer.Tick(deltaSeconds);
        if (Timer.IsExpired)
        {
            End(UniverseState.LostOutOfTime);
        }
    }

    // ----- ISpellWorld (how the spell system gets things done to the board) -----

    PlayfieldGrid ISpellWorld.Grid => Simulation.Grid;
    WispSwarm ISpellWorld.Wisps => Simulation.Wisps;
    GridPosition ISpellWorld.PlayerPosition => Simulation.Player.Position;
    GridPosition ISpellWorld.PlayerSafePosition => Simulation.Player.LastSafePosition;
    double ISpellWorld.WispCellsPerSecond => Settings.WispCellsPerSecond;
    bool ISpellWorld.IsOver => State.IsOver();

    /// <summary>
    /// Drain passes a negative amount; the timer clamps at zero, so this can end the round on the
    /// spot.
    /// </summary>
    void ISpellWorld.AddTime(double seconds)
    {
        Timer.AddSeconds(seconds);
        if (Timer.IsExpired && !State.IsOver())
        {
            End(UniverseState.LostOutOfTime);
        }
    }

    /// <summary>
    /// Takes the new target as given and rechecks at once, so lowering it to or below the shown
    /// percent wins immediately.
    /// </summary>
    void ISpellWorld.SetWinPercent(int percent)
    {
        WinPercent = percent;
        CheckWin();
    }

    void ISpellWorld.RevealWispFreeAreas()
    {
        if (State.IsOver())
        {
            return;
        }
        // The win is only rechecked when at least one cell was newly revealed.
        if (Simulation.RevealWispFreeAreas().NewlyRevealedCount > 0)
        {
            CheckWin();
        }
    }

    /// <summary>
    /// Runs on every Update that gets past the hold, so an expired spell's speed, freeze or ward is
    /// undone on the next frame.
    /// </summary>
    private void ApplyActiveSpells(ref Direction direction)
    {
        if (Spells is null)
        {
            return;
        }
        var active = Spells.Active;
        if (active.PlayerFrozen)
        {
            direction = Direction.None;
        }
        Simulation.Player.CellsPerSecond = _basePlayerSpeed * active.PlayerSpeedMultiplier;
        Simulation.Wisps.SpeedMultiplier = active.WispSpeedMultiplier;
        Simulation.Warded = active.Warded;
    }

    private void OnLifeLost()
    {
        // Hits after the round has ended cost nothing.
        if (State.IsOver())
        {
            return;
        }
        _lives.LoseOne();
        if (_lives.IsOut)
        {
            End(UniverseState.LostOutOfLives);
        }
    }

    private void OnLineClosed(RevealResult result)
    {
        ClosedLines++;
        // Share of playable cells this close uncovered: 250 of 1,000 gives 25.0, a Grand Sweep
        // that also earns echo time; 200 gives 20.0, echo only; 199 gives 19.9, neither.
        var closedPercent = 100.0 * result.NewlyRevealed.Count / Simulation.Grid.PlayableCellCount;
        if (closedPercent >= ScoreCalculator.GrandSweepPercent)
        {
            GrandSweeps++;
            GrandSwept?.Invoke(result, closedPercent);
        }
        // The win is checked before the echo bonus, so a winning close adds no time and fires no
        // Echoed; spells react to the reveal only if the round goes on.
        CheckWin();
        if (_echoSeconds > 0 && closedPercent >= Runes.RuneRules.EchoPercent && !State.IsOver())
        {
            Timer.AddSeconds(_echoSeconds);
            Echoed?.Invoke(_echoSeconds);
        }
        if (!State.IsOver())
        {
            Spells?.OnRevealed();
        }
    }

    private void CheckWin()
    {
        if (State.IsOver())
        {
            return;
        }
        // Compares the on-screen whole percent rather than the raw fraction, so the round ends on
        // the same number the player sees reach the target.
        if (ShownRevealedPercent >= WinPercent)
        {
            End(UniverseState.Won);
        }
    }

    /// <summary>
    /// The clock stops here so its remaining time stays put for the result, and only a win drops
    /// the unfinished line.
    /// </summary>
    private void End(UniverseState state)
    {
        State = state;
        Timer.Stop();
        if (state == UniverseState.Won)
        {
            Simulation.Player.DropLine(); // the universe is done; its line isn't kept afterwards
        }
    }
}

public static class UniverseStateExtensions
{
    /// <summary>
    /// Won and both losses count as over; Ready and Playing don't. IsLost is the same set without
    /// Won.
    /// </summary>
    public static bool IsOver(this UniverseState state) =>
        state is UniverseState.Won or UniverseState.LostOutOfLives or UniverseState.LostOutOfTime;

    public static bool IsLost(this UniverseState state) =>
        state is UniverseState.LostOutOfLives or UniverseState.LostOutOfTime;
}
