/*
 * A player for the tests: it steers the wand through the universe on the screen from the run's
 * Core state, as someone watching the field would, and presses the arrow keys for it. Whenever it
 * stands on revealed ground it plans its next line: a straight or bent cut from a cell on the edge
 * of the unrevealed field, walked to along revealed ground. It foresees each wisp's bounces frame
 * by frame, keeps only the cuts no wisp comes near before they close, and takes the one that
 * reveals the most for its time. The run is read from the playfield's own field, since no screen
 * shows it to code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using Godot;

namespace GarvoRix.Tests;

/// <summary>Steers the wand on the playfield of a <see cref="Game"/>.</summary>
internal sealed class Autopilot(Game game)
{
    /// <summary>How many frames ahead the wisps are foreseen; no plan may take longer.</summary>
    private const int Horizon = 900;

    /// <summary>How close, in cells either way, a wisp may come to the open line.</summary>
    private const int Margin = 3;

    private static readonly (Direction Direction, int Dx, int Dy)[] Steps =
        [(Direction.Up, 0, -1), (Direction.Down, 0, 1), (Direction.Left, -1, 0), (Direction.Right, 1, 0)];

    private List<GridPosition>? _path;
    private Direction _last;
    private int _idle;
    private Key? _held;
    private string? _wisps;

    /// <summary>
    /// Plays the universe on the screen until the run leaves it (won, timed out or lost), or for
    /// <paramref name="seconds"/> at most.
    /// </summary>
    public void Play(double seconds = 200)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (var frame = 0; frame < seconds * 60 && !game.Quit && clock.Elapsed.TotalMinutes < 2;)
        {
            var run = game.Run!;
            if (run.State != RunState.InUniverse)
            {
                break;
            }
            // The run stands still while the universe's picture is painted on other threads, which
            // are given the time; only frames in play count.
            var wisps = string.Join(",", run.Universe.Simulation.Wisps.Wisps.Select(wisp => wisp.CaptureProgress()));
            // A restored universe holds everything still until a move, so it is steered at once.
            if (wisps == _wisps && !run.Universe.IsHeldUntilMove)
            {
                Hold(null);
                _path = null;
                Thread.Sleep(2);
            }
            else
            {
                frame++;
                Hold(Steer(run.Universe) switch
                {
                    Direction.Up => Key.Up,
                    Direction.Down => Key.Down,
                    Direction.Left => Key.Left,
                    Direction.Right => Key.Right,
                    _ => null,
                });
            }
            _wisps = wisps;
            game.Wait(1.0 / 60);
        }
        Hold(null);
        _path = null;
    }

    private void Hold(Key? key)
    {
        if (key == _held)
        {
            return;
        }
        if (_held is { } up)
        {
            EngineHost.KeyUp(up);
        }
        if (key is { } down)
        {
            EngineHost.KeyDown(down);
        }
        _held = key;
    }

    /// <summary>The direction to hold this frame: along the plan, or none while waiting.</summary>
    private Direction Steer(UniverseSession universe)
    {
        var player = universe.Simulation.Player;
        if (player.IsRespawning || universe.Spells?.Active.PlayerFrozen == true)
        {
            _path = null;
            return Direction.None;
        }
        var at = _path?.IndexOf(player.Position) ?? -1;
        if (_path is not null && at >= 0 && at < _path.Count - 1)
        {
            // The walked part goes, so a plan that ends where it began is not walked twice.
            _path.RemoveRange(0, at);
            return _last = Toward(_path[0], _path[1]);
        }
        _path = null;
        if (player.LineCells.Count > 0)
        {
            // Off the plan with a line open (the ground changed under it): finish the line straight on.
            return _last;
        }
        if (_idle-- > 0)
        {
            return Direction.None;
        }
        _path = Plan(universe);
        _idle = _path is null ? 5 : 0;
        return _path is null ? Direction.None : _last = Toward(_path[0], _path[1]);
    }

    private static Direction Toward(GridPosition from, GridPosition to) =>
        Steps.First(s => from.X + s.Dx == to.X && from.Y + s.Dy == to.Y).Direction;

    /// <summary>The best safe cut from where the player stands, with the walk to it, or null.</summary>
    private static List<GridPosition>? Plan(UniverseSession universe)
    {
        var sim = universe.Simulation;
        var grid = sim.Grid;
        var (w, h) = (grid.Width, grid.Height);
        var field = new CellState[w * h];
        for (var c = 0; c < field.Length; c++)
        {
            field[c] = grid.Get(new(c % w, c / w));
        }
        bool Empty(int x, int y) => x >= 0 && y >= 0 && x < w && y < h && field[y * w + x] == CellState.Empty;

        // The walk: every revealed cell reachable from the player, with the step that reached it.
        var from = new int[w * h];
        Array.Fill(from, -1);
        var start = sim.Player.Position;
        from[start.Y * w + start.X] = start.Y * w + start.X;
        var dist = new int[w * h];
        var queue = new Queue<int>([start.Y * w + start.X]);
        var frontier = new List<int>();
        while (queue.Count > 0)
        {
            var cell = queue.Dequeue();
            var (x, y) = (cell % w, cell / w);
            foreach (var (_, dx, dy) in Steps)
            {
                var (nx, ny) = (x + dx, y + dy);
                if (nx < 0 || ny < 0 || nx >= w || ny >= h || from[ny * w + nx] >= 0)
                {
                    continue;
                }
                if (field[ny * w + nx] == CellState.Revealed)
                {
                    from[ny * w + nx] = cell;
                    dist[ny * w + nx] = dist[cell] + 1;
                    queue.Enqueue(ny * w + nx);
                }
                else if (frontier.LastOrDefault(-1) != cell)
                {
                    frontier.Add(cell);
                }
            }
        }

        // The frame of each step from standing still, and each wisp's cell at every frame.
        var stepFrame = new List<int> { 0 };
        for (double progress = 1, speed = sim.Player.CellsPerSecond / 60, f = 1; stepFrame.Count < Horizon; f++)
        {
            for (progress += speed; progress >= 1; progress--)
            {
                stepFrame.Add((int)f);
            }
        }
        var wisps = sim.Wisps.Wisps.Select(wisp => Foresee(grid, wisp, sim.Wisps.SpeedMultiplier)).ToList();
        var orb = universe.Spells?.Orb;
        var strikesAt = orb is { IsCurse: true } ? (int)(orb.RemainingSeconds * 60) : int.MaxValue;

        var lineAt = new int[w * h];
        var candidates = 0;
        List<GridPosition>? best = null;
        var bestScore = 0.0;
        var emptyCells = (w - 2) * (h - 2) - grid.RevealedPlayableCount;
        for (var i = 0; i < frontier.Count; i += Math.Max(1, frontier.Count / 40))
        {
            var s = frontier[i];
            foreach (var (_, dx, dy) in Steps)
            {
                var (x, y) = (s % w + dx, s / w + dy);
                if (!Empty(x, y))
                {
                    continue;
                }
                var straight = 0;
                while (Empty(x + dx * straight, y + dy * straight))
                {
                    straight++;
                }
                foreach (var bend in new[] { 0, 6, 15, 30 })
                {
                    if (bend >= straight)
                    {
                        break;
                    }
                    foreach (var (tx, ty) in bend == 0 ? [(dx, dy)] : new[] { (dy, dx), (-dy, -dx) })
                    {
                        var line = new List<int>();
                        for (var k = 0; k < (bend == 0 ? straight : bend); k++)
                        {
                            line.Add((y + dy * k) * w + x + dx * k);
                        }
                        var (cx, cy) = bend == 0 ? (x + dx * (straight - 1), y + dy * (straight - 1)) : (x + dx * (bend - 1), y + dy * (bend - 1));
                        for (var k = 1; bend > 0 && Empty(cx + tx * k, cy + ty * k); k++)
                        {
                            line.Add((cy + ty * k) * w + cx + tx * k);
                        }
                        var last = line[^1];
                        var (ex, ey) = bend == 0 ? (last % w + dx, last / w + dy) : (last % w + tx, last / w + ty);
                        if (ex < 0 || ey < 0 || ex >= w || ey >= h || field[ey * w + ex] != CellState.Revealed)
                        {
                            continue;
                        }
                        var walk = dist[s];
                        if (walk + line.Count + 1 >= stepFrame.Count)
                        {
                            continue;
                        }
                        var closes = stepFrame[walk + line.Count + 1];
                        if (closes + 30 >= Horizon || closes + 30 >= strikesAt || emptyCells / (closes + 30.0) <= bestScore)
                        {
                            continue;
                        }
                        var stamp = ++candidates * 2 * Horizon;
                        for (var k = 0; k < line.Count; k++)
                        {
                            lineAt[line[k]] = stamp + Math.Max(0, stepFrame[walk + 1 + k] - 2);
                        }
                        if (!Safe(wisps, lineAt, stamp, stepFrame[walk + 1], closes + 20, w))
                        {
                            continue;
                        }
                        var gain = emptyCells - Reached(field, w, wisps.Select(path => path[closes]), line);
                        var score = gain / (closes + 30.0);
                        if (score > bestScore)
                        {
                            bestScore = score;
                            best = [.. Walk(from, s, w).Append(new(x, y)).Concat(line.Skip(1).Select(c => new GridPosition(c % w, c / w))).Append(new(ex, ey))];
                        }
                    }
                }
            }
        }
        return best;
    }

    /// <summary>The revealed cells from the player to <paramref name="cell"/>, in walking order.</summary>
    private static IEnumerable<GridPosition> Walk(int[] from, int cell, int w)
    {
        var cells = new List<GridPosition>();
        for (; from[cell] != cell; cell = from[cell])
        {
            cells.Add(new(cell % w, cell / w));
        }
        cells.Add(new(cell % w, cell / w));
        cells.Reverse();
        return cells;
    }

    /// <summary>Whether no wisp comes within the margin of a line cell from its drawing until the close.</summary>
    private static bool Safe(List<int[]> wisps, int[] lineAt, int stamp, int first, int closes, int w)
    {
        foreach (var path in wisps)
        {
            for (var f = Math.Max(0, first - 2); f <= closes; f++)
            {
                var (x, y) = (path[f] % w, path[f] / w);
                for (var ny = y - Margin; ny <= y + Margin; ny++)
                {
                    for (var nx = x - Margin; nx <= x + Margin; nx++)
                    {
                        var c = ny * w + nx;
                        if (c >= 0 && c < lineAt.Length && lineAt[c] >= stamp && lineAt[c] - stamp <= f)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>The empty cells a wisp can still reach once <paramref name="line"/> walls them off.</summary>
    private static int Reached(CellState[] field, int w, IEnumerable<int> wisps, List<int> line)
    {
        var seen = new bool[field.Length];
        foreach (var c in line)
        {
            seen[c] = true;
        }
        var stack = new Stack<int>(wisps);
        var count = 0;
        while (stack.Count > 0)
        {
            var c = stack.Pop();
            if (seen[c] || field[c] != CellState.Empty)
            {
                continue;
            }
            seen[c] = true;
            count++;
            stack.Push(c + 1);
            stack.Push(c - 1);
            stack.Push(c + w);
            stack.Push(c - w);
        }
        return count;
    }

    /// <summary>A wisp's cell at each frame to come, bouncing as Core's wisps do off revealed ground.</summary>
    private static int[] Foresee(PlayfieldGrid grid, Wisp wisp, double multiplier)
    {
        bool Blocks(int x, int y) => !grid.IsInside(new(x, y)) || grid.Get(new(x, y)) != CellState.Empty;
        var saved = wisp.CaptureProgress();
        var (x, y, dx, dy) = (wisp.Position.X, wisp.Position.Y, wisp.Heading.Dx, wisp.Heading.Dy);
        var progress = saved.StepProgress;
        var dormant = saved.DormantSecondsLeft;
        var cells = new int[Horizon + 1];
        for (var f = 0; f <= Horizon; f++)
        {
            if (f > 0 && (dormant -= 1.0 / 60) < 0)
            {
                progress += wisp.CellsPerSecond * multiplier / 60;
                for (; progress >= 1; progress--)
                {
                    var (flipX, flipY) = (Blocks(x + dx, y), Blocks(x, y + dy));
                    if (!flipX && !flipY && Blocks(x + dx, y + dy))
                    {
                        (flipX, flipY) = (true, true);
                    }
                    (dx, dy) = (flipX ? -dx : dx, flipY ? -dy : dy);
                    if (!Blocks(x + dx, y + dy))
                    {
                        (x, y) = (x + dx, y + dy);
                    }
                }
            }
            cells[f] = y * grid.Width + x;
        }
        return cells;
    }
}
