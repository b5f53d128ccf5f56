/*
 * Holds every wisp of a universe on its grid and steps them in order each frame, at their own
 * speeds times the swarm's multiplier. Bounces off revealed ground are announced for Blight; a
 * touched line and a bounce off the ward go back to the simulation that asked for the step. A save
 * restores the whole list at once, and a restore that does not fit the grid is refused.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Wisps;

/// <summary>
/// The wisps of one universe. Dispel takes one away and Rift adds one, so the count can differ from
/// the one spawned.
/// </summary>
public sealed class WispSwarm
{
    private readonly PlayfieldGrid _grid;
    private readonly List<Wisp> _wisps;

    public WispSwarm(PlayfieldGrid grid, IEnumerable<Wisp> wisps)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        _wisps = [.. wisps];
    }

    /// <summary>
    /// A wisp bounced off revealed ground: the wisp, the revealed cell it hit and its heading before
    /// the bounce.
    /// </summary>
    public event Action<Wisp, GridPosition, WispHeading>? BouncedOffRevealed;

    public int Count => _wisps.Count;

    public IReadOnlyList<Wisp> Wisps => _wisps;

    /// <summary>Every wisp's cell, dormant ones included, read as the wisps stand now.</summary>
    public IEnumerable<GridPosition> Positions => _wisps.Select(wisp => wisp.Position);

    /// <summary>Scales every wisp's speed; Frost sets it to a half, and 1 is normal.</summary>
    public double SpeedMultiplier { get; set; } = 1.0;

    public void Add(Wisp wisp) => _wisps.Add(wisp ?? throw new ArgumentNullException(nameof(wisp)));

    public void Remove(Wisp wisp) => _wisps.Remove(wisp);

    /// <summary>
    /// Replaces every wisp with the saved ones. Each must stand on an empty cell of the grid, head
    /// diagonally, have a positive speed, a dormancy of zero or more and a step progress of 0..1;
    /// otherwise nothing is changed and an <see cref="ArgumentException"/> is thrown.
    /// </summary>
    public void Restore(IReadOnlyList<WispProgress> wisps)
    {
        ArgumentNullException.ThrowIfNull(wisps);
        var restored = new List<Wisp>(wisps.Count);
        foreach (var saved in wisps)
        {
            if (saved is null
                || !_grid.IsInside(saved.Position) || _grid.Get(saved.Position) != CellState.Empty
                || !_grid.IsInside(saved.PreviousPosition)
                || !saved.Heading.IsDiagonal
                || !(saved.DormantSecondsLeft >= 0))
            {
                throw new ArgumentException("A saved wisp doesn't fit this universe.", nameof(wisps));
            }
            // The speed and the step progress are checked by the wisp's own step accumulator.
            restored.Add(new Wisp(saved));
        }
        _wisps.Clear();
        _wisps.AddRange(restored);
    }

    /// <summary>Moves every wisp by this frame's steps, in list order.</summary>
    /// <param name="lineIsWall">Whether Ward makes the line a wall rather than a danger.</param>
    /// <param name="touchedLine">Called for a wisp that touched the line.</param>
    /// <param name="warded">Called for a wisp that bounced off the warded line.</param>
    internal void Update(double deltaSeconds, bool lineIsWall, Action<Wisp> touchedLine, Action<Wisp> warded)
    {
        // A copy, since a handler may change the swarm.
        foreach (var wisp in _wisps.ToArray())
        {
            var steps = wisp.Advance(deltaSeconds, SpeedMultiplier);
            for (var i = 0; i < steps; i++)
            {
                var incoming = wisp.Heading;
                var outcome = wisp.Step(_grid, lineIsWall, out var revealedHit, out var wardHit);
                if (revealedHit is { } cell)
                {
                    BouncedOffRevealed?.Invoke(wisp, cell, incoming);
                }
                if (wardHit)
                {
                    warded(wisp);
                }
                if (outcome == WispStepOutcome.TouchedLine)
                {
                    touchedLine(wisp);
                }
            }
        }
    }
}
