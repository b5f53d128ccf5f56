/*
 * Watches a universe session and keeps at most one hint on screen. Player events raise the
 * first-reveal and life-loss hints, while Update polls the line, nearby wisps, orbs and progress
 * each frame. Raise lets each kind through only once per coach, showing it straight away or
 * queueing it behind the current hint, and Update counts the shown hint down and then moves to the
 * next queued one. The constructor subscribes to the player's events, so Dispose has to be called
 * to detach it.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Tutorial;

/// <summary>Spots the moments a player most needs a hint in - first reveal, a life lost, a wisp
/// close to their line, a spell appearing, getting close to the target - and shows each kind only
/// once, for a few seconds, after whatever hint is already on screen has finished unless it's urgent.</summary>
public sealed class TutorialCoach : IDisposable
{
    public const double HintSeconds = 5.0;
    public const int WispWarningDistance = 12;
    public const double NearTargetPercent = 10.0;

    private readonly UniverseSession _universe;
    private bool _crossedOwnLine;
    /// <summary>
    /// Every hint ever raised, shown or queued; a kind already here is never raised again.
    /// </summary>
    private readonly HashSet<TutorialHint> _raised = new();
    private readonly Queue<TutorialHint> _waiting = new();

    public TutorialCoach(UniverseSession universe)
    {
        _universe = universe ?? throw new ArgumentNullException(nameof(universe));
        universe.Simulation.Player.LineClosed += OnLineClosed;
        universe.Simulation.Player.CrossedOwnLine += OnCrossedOwnLine;
        universe.Simulation.Player.LifeLost += OnLifeLost;
    }

    public void Dispose()
    {
        _universe.Simulation.Player.LineClosed -= OnLineClosed;
        _universe.Simulation.Player.CrossedOwnLine -= OnCrossedOwnLine;
        _universe.Simulation.Player.LifeLost -= OnLifeLost;
    }

    private void OnLineClosed(RevealResult result) => Raise(TutorialHint.FirstReveal);

    private void OnCrossedOwnLine() => _crossedOwnLine = true;

    /// <summary>
    /// A crossing is remembered until the next life is lost, so that loss gets the own-line hint
    /// instead of the plain one; the flag is cleared either way.
    /// </summary>
    private void OnLifeLost(GridPosition where)
    {
        Raise(_crossedOwnLine ? TutorialHint.OwnLineCrossed : TutorialHint.LifeLost);
        _crossedOwnLine = false;
    }

    public TutorialHint? Current { get; private set; }
    public double CurrentSecondsLeft { get; private set; }

    /// <param name="deltaSeconds">real time since the last call</param>
    public void Update(double deltaSeconds)
    {
        Watch();
        if (Current is null)
        {
            return;
        }
        CurrentSecondsLeft -= deltaSeconds;
        // When a hint runs out, the next queued one starts with a fresh HintSeconds; any overshoot
        // isn't carried over.
        if (CurrentSecondsLeft <= 0)
        {
            Current = null;
            ShowNextWaiting();
        }
    }

    private void Watch()
    {
        var player = _universe.Simulation.Player;
        if (player.LineCells.Count > 0)
        {
            // Raised on every frame a line exists, but the once-only set lets only the first
            // count; the wisp check uses the player's current cell, not every cell of the line.
            Raise(TutorialHint.LineStarted);
            if (WispNear(player.Position))
            {
                Raise(TutorialHint.WispNearLine);
            }
        }
        if (_universe.Spells?.Orb is not null)
        {
            Raise(TutorialHint.SpellAppeared);
        }
        // Uses the raw percent against the target minus 10: with a target of 75 this fires from 65
        // onward.
        if (_universe.RevealedPercent >= _universe.WinPercent - NearTargetPercent)
        {
            Raise(TutorialHint.NearTarget);
        }
    }

    /// <summary>
    /// A square test: a wisp counts as near when it is at most 12 cells away on both axes, so one
    /// 12 across and 12 down still qualifies.
    /// </summary>
    private bool WispNear(GridPosition player) =>
        _universe.Simulation.Wisps.Positions.Any(w =>
            Math.Abs(w.X - player.X) <= WispWarningDistance
            && Math.Abs(w.Y - player.Y) <= WispWarningDistance);

    private void Raise(TutorialHint hint)
    {
        if (!_raised.Add(hint))
        {
            return;
        }
        // these matter right now (a wisp about to catch the player, a life already gone) and
        // shouldn't wait for an unrelated hint that happened to be on screen a moment earlier
        var urgent = hint is TutorialHint.WispNearLine or TutorialHint.LifeLost
            or TutorialHint.OwnLineCrossed;
        if (Current is null || urgent)
        {
            Show(hint);
        }
        else
        {
            // Waiting hints come out in the order they were raised.
            _waiting.Enqueue(hint);
        }
    }

    private void ShowNextWaiting()
    {
        if (_waiting.Count > 0)
        {
            Show(_waiting.Dequeue());
        }
    }

    private void Show(TutorialHint hint)
    {
        Current = hint;
        CurrentSecondsLeft = HintSeconds;
    }
}
