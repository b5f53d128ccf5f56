/*
 * A stand-in for the Godot engine's C# API: Tween and its tweeners, run by the frames as the engine
 * runs them. Each Tween* call adds a tweener as a new step, or to the current step while parallel is
 * on (SetParallel turns it on for good, Chain ends it for the next call). Steps run one after another,
 * the tweeners of one step together, and time left over when a step ends flows into the next. A
 * property tweener reads the property's value when its step starts and moves it linearly to the final
 * value; the property is found by its engine name ("volume_db") on the object's C# property of the
 * same name in Pascal case (VolumeDb). A tween made by a node stops when the node is freed and, unless
 * its pause mode says otherwise, runs only while the node can process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Godot;

/// <summary>Animates properties and calls over time.</summary>
public class Tween : RefCounted
{
    /// <summary>Whether the tween runs while the tree is paused.</summary>
    public enum TweenPauseMode : long
    {
        /// <summary>As the node it is bound to, the default.</summary>
        Bound = 0,
        /// <summary>Stops while the tree is paused.</summary>
        Stop = 1,
        /// <summary>Runs whether or not the tree is paused.</summary>
        Process = 2,
    }

    private readonly List<List<Tweener>> _steps = new();
    private int _lastStep = -1;
    private int _step = -1;
    private bool _parallel;
    private bool _defaultParallel;
    private bool _dead;
    private TweenPauseMode _pauseMode;
    private Node? _bound;

    /// <summary>Moves the property of the object to <paramref name="finalVal"/> over <paramref name="duration"/> seconds.</summary>
    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration)
        => Append(new PropertyTweener(@object, property.ToString(), finalVal, duration));

    /// <summary>Waits <paramref name="time"/> seconds.</summary>
    public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener(time));

    /// <summary>Makes the call.</summary>
    public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

    /// <summary>The next tweener starts a new step, even while parallel is on.</summary>
    public Tween Chain()
    {
        _parallel = false;
        return this;
    }

    /// <summary>Whether tweeners added from now on join the current step.</summary>
    public Tween SetParallel(bool parallel = true)
    {
        _defaultParallel = _parallel = parallel;
        return this;
    }

    /// <summary>Whether the tween runs while the tree is paused.</summary>
    public Tween SetPauseMode(TweenPauseMode mode)
    {
        _pauseMode = mode;
        return this;
    }

    /// <summary>Stops the tween for good, leaving properties where they are.</summary>
    public void Kill() => _dead = true;

    /// <summary>Ties the tween to the node that made it.</summary>
    internal void Bind(Node node) => _bound = node;

    /// <summary>Runs <paramref name="delta"/> seconds of the tween; false once it is over.</summary>
    internal bool Advance(double delta, bool treePaused)
    {
        if (_dead || _bound is { Freed: true })
        {
            return false;
        }

        bool runs = _bound is not null && _pauseMode == TweenPauseMode.Bound
            ? _bound.CanProcess()
            : !treePaused || _pauseMode == TweenPauseMode.Process;
        if (!runs)
        {
            return true;
        }

        if (_step < 0)
        {
            if (_steps.Count == 0)
            {
                EngineHost.Error("Tween without commands, aborting.");
                return false;
            }

            StartStep(0);
        }

        double left = delta;
        while (left > 0 && !_dead)
        {
            double stepLeft = left;
            bool active = false;
            foreach (var tweener in _steps[_step])
            {
                double tweenerLeft = left;
                active |= tweener.Step(ref tweenerLeft);
                stepLeft = Math.Min(stepLeft, tweenerLeft);
            }

            left = stepLeft;
            if (!active)
            {
                if (_step + 1 == _steps.Count)
                {
                    _dead = true;
                }
                else
                {
                    StartStep(_step + 1);
                }
            }
        }

        return !_dead;
    }

    private void StartStep(int step)
    {
        _step = step;
        foreach (var tweener in _steps[step])
        {
            tweener.Start();
        }
    }

    private T Append<T>(T tweener) where T : Tweener
    {
        _lastStep = _parallel ? Math.Max(_lastStep, 0) : _lastStep + 1;
        _parallel = _defaultParallel;
        if (_steps.Count <= _lastStep)
        {
            _steps.Add(new List<Tweener>());
        }

        _steps[_lastStep].Add(tweener);
        return tweener;
    }
}

/// <summary>One animated piece of a tween.</summary>
public class Tweener : RefCounted
{
    internal Tweener()
    {
    }

    /// <summary>Called when the tweener's step starts.</summary>
    internal virtual void Start()
    {
    }

    /// <summary>Runs <paramref name="delta"/> seconds; true while unfinished, else delta is set to the time left over.</summary>
    internal virtual bool Step(ref double delta) => false;
}

/// <summary>Moves a property to a value over time.</summary>
public class PropertyTweener : Tweener
{
    private readonly GodotObject _target;
    private readonly PropertyInfo? _property;
    private readonly object? _final;
    private readonly double _duration;
    private object? _initial;
    private double _elapsed;
    private bool _finished;

    internal PropertyTweener(GodotObject target, string property, Variant finalVal, double duration)
    {
        _target = target;
        _duration = duration;
        // The engine name is snake case; the C# property is the same words in Pascal case.
        string name = string.Concat(property.Split('_')
            .Select(word => word.Length == 0 ? word : char.ToUpperInvariant(word[0]) + word[1..]));
        _property = target.GetType().GetProperty(name);
        if (_property is null || !_property.CanWrite)
        {
            EngineHost.Error($"The tweened property \"{property}\" does not exist in object \"{target.GetType().Name}\".");
            _finished = true;
            return;
        }

        _final = Convert(finalVal.Value, _property.PropertyType);
    }

    internal override void Start() => _initial = _property?.GetValue(_target);

    internal override bool Step(ref double delta)
    {
        if (_finished)
        {
            return false;
        }

        _elapsed += delta;
        if (_elapsed < _duration)
        {
            _property!.SetValue(_target, Between(_elapsed / _duration));
            delta = 0;
            return true;
        }

        _property!.SetValue(_target, _final);
        delta = _elapsed - _duration;
        _finished = true;
        return false;
    }

    /// <summary>The value at <paramref name="weight"/> of the way; numbers move linearly, anything else holds its start.</summary>
    private object? Between(double weight)
    {
        if (_initial is not (float or double or int or long) || _final is null)
        {
            return _initial;
        }

        double from = System.Convert.ToDouble(_initial, CultureInfo.InvariantCulture);
        double to = System.Convert.ToDouble(_final, CultureInfo.InvariantCulture);
        return Convert(from + (to - from) * weight, _property!.PropertyType);
    }

    private static object? Convert(object? value, Type type)
        => value is null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
}

/// <summary>Waits for a time.</summary>
public class IntervalTweener : Tweener
{
    private readonly double _time;
    private double _elapsed;
    private bool _finished;

    internal IntervalTweener(double time) => _time = time;

    internal override bool Step(ref double delta)
    {
        if (_finished)
        {
            return false;
        }

        _elapsed += delta;
        if (_elapsed < _time)
        {
            delta = 0;
            return true;
        }

        delta = _elapsed - _time;
        _finished = true;
        return false;
    }
}

/// <summary>Makes a call.</summary>
public class CallbackTweener : Tweener
{
    private readonly Callable _callback;
    private bool _finished;

    internal CallbackTweener(Callable callback) => _callback = callback;

    internal override bool Step(ref double delta)
    {
        if (!_finished)
        {
            _finished = true;
            EngineHost.Guard(_callback.Call);
        }

        return false;
    }
}
