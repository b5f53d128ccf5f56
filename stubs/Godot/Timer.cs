/*
 * A stand-in for the Godot engine's C# API: Timer, counted down by the frames as the engine does.
 * A started timer loses each frame's seconds while it can process; once its time is below zero it
 * raises Timeout and either stops (one-shot) or starts its next round with the overshoot carried.
 */
using System;

namespace Godot;

/// <summary>A countdown node that raises Timeout.</summary>
public class Timer : Node
{
    /// <summary>Which frames count the timer down.</summary>
    public enum TimerProcessCallback : long
    {
        /// <summary>The process frames, the default.</summary>
        Idle = 1,
    }

    private double _timeLeft = -1;
    private bool _running;

    /// <summary>Which frames count the timer down; every frame here is a process frame.</summary>
    public TimerProcessCallback ProcessCallback { get; set; } = TimerProcessCallback.Idle;

    /// <summary>The seconds of one round.</summary>
    public double WaitTime { get; set; } = 1.0;

    /// <summary>Whether the timer stops after one round.</summary>
    public bool OneShot { get; set; }

    /// <summary>Raised when a round ends.</summary>
    public event Action? Timeout;

    /// <summary>Starts a round of <paramref name="timeSec"/> seconds (WaitTime if not positive); only inside the tree.</summary>
    public void Start(double timeSec = -1)
    {
        if (!IsInsideTree())
        {
            EngineHost.Error("Unable to start the timer because it's not inside the scene tree.");
            return;
        }

        if (timeSec > 0)
        {
            WaitTime = timeSec;
        }

        _timeLeft = WaitTime;
        _running = true;
    }

    /// <summary>Stops the timer without raising Timeout.</summary>
    public void Stop()
    {
        _timeLeft = -1;
        _running = false;
    }

    internal override void InternalProcess(double delta)
    {
        if (!_running)
        {
            return;
        }

        _timeLeft -= delta;
        if (_timeLeft < 0)
        {
            if (OneShot)
            {
                Stop();
            }
            else
            {
                _timeLeft += WaitTime;
            }

            EngineHost.Raise(Timeout);
        }
    }
}
