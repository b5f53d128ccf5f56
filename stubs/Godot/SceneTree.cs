/*
 * A stand-in for the Godot engine's C# API: the main loop and the scene tree. One frame runs in the
 * engine's order: the queued input events go to the nodes' _UnhandledInput from the last node in
 * tree order to the first, until one marks the event handled; ProcessFrame is raised; every node that
 * can process does its engine work (timers, playback) and its _Process, in tree order; the tweens
 * advance; the canvas items whose redraw was queued run _Draw; the nodes queued for freeing go.
 * Quit only records the request and the exit code, which the host reads; when the host ends the
 * main loop, Finish frees the whole tree, so every node gets its _ExitTree as at the engine's exit.
 */
using System;
using System.Collections.Generic;

namespace Godot;

/// <summary>The engine's main loop.</summary>
public class MainLoop : GodotObject
{
}

/// <summary>The scene tree: the root window and every node under it, run frame by frame.</summary>
public class SceneTree : MainLoop
{
    private readonly Queue<InputEvent> _input = new();
    private readonly List<Tween> _tweens = new();
    private readonly List<CanvasItem> _redraws = new();
    private readonly List<Node> _frees = new();

    /// <summary>A tree with its root window, already inside it.</summary>
    public SceneTree()
    {
        Root = new Window { ProcessMode = Node.ProcessModeEnum.Pausable };
        Root.Enter(this);
    }

    /// <summary>The root window, parent of the main scene.</summary>
    public Window Root { get; }

    /// <summary>While true, only nodes whose effective process mode allows it process and receive input.</summary>
    public bool Paused { get; set; }

    /// <summary>Raised each frame before the nodes' _Process.</summary>
    public event Action? ProcessFrame;

    /// <summary>The frames run so far; playback started in a frame counts from the next.</summary>
    internal long Frames { get; private set; }

    /// <summary>Whether Quit has been called.</summary>
    internal bool QuitRequested { get; private set; }

    /// <summary>The exit code Quit was given.</summary>
    internal int ExitCode { get; private set; }

    /// <summary>Asks the engine to quit with <paramref name="exitCode"/>; the host ends the program.</summary>
    public void Quit(int exitCode = 0)
    {
        QuitRequested = true;
        ExitCode = exitCode;
    }

    /// <summary>Queues an input event for the next frame.</summary>
    internal void PushInput(InputEvent @event) => _input.Enqueue(@event);

    /// <summary>Starts running <paramref name="tween"/> from the next frame.</summary>
    internal void AddTween(Tween tween) => _tweens.Add(tween);

    /// <summary>Has <paramref name="item"/> run its _Draw this frame.</summary>
    internal void QueueRedraw(CanvasItem item) => _redraws.Add(item);

    /// <summary>Frees <paramref name="node"/> at the end of this frame.</summary>
    internal void QueueFree(Node node) => _frees.Add(node);

    /// <summary>Every node in the tree, in tree order.</summary>
    internal List<Node> Nodes(bool intoViewports)
    {
        var nodes = new List<Node>();
        Root.Collect(nodes, intoViewports);
        return nodes;
    }

    /// <summary>Runs one frame of <paramref name="delta"/> seconds.</summary>
    internal void Step(double delta)
    {
        Frames++;
        while (_input.TryDequeue(out var @event))
        {
            Dispatch(@event);
        }

        EngineHost.Raise(ProcessFrame);
        foreach (var node in Nodes(true))
        {
            if (node.CanProcess())
            {
                node.InternalProcess(delta);
                EngineHost.Guard(() => node._Process(delta));
            }
        }

        foreach (var tween in _tweens.ToArray())
        {
            if (!tween.Advance(delta, Paused))
            {
                _tweens.Remove(tween);
            }
        }

        // Taken before drawing, so a redraw queued by a _Draw waits for the next frame.
        var redraws = _redraws.ToArray();
        _redraws.Clear();
        foreach (var item in redraws)
        {
            item.Redraw();
        }

        FreeQueued();
    }

    /// <summary>Ends the main loop: the queued frees go, then the root and every node under it leave the tree and are freed.</summary>
    internal void Finish()
    {
        FreeQueued();
        Root.Free();
    }

    private void FreeQueued()
    {
        var frees = _frees.ToArray();
        _frees.Clear();
        foreach (var node in frees)
        {
            node.Free();
        }
    }

    private void Dispatch(InputEvent @event)
    {
        Input.Parse(@event);
        Root.InputHandled = false;
        // Nodes inside a sub-viewport belong to its own input, which nothing feeds.
        var nodes = Nodes(false);
        for (int i = nodes.Count - 1; i >= 0 && !Root.InputHandled; i--)
        {
            var node = nodes[i];
            if (node.CanProcess())
            {
                EngineHost.Guard(() => node._UnhandledInput(@event));
            }
        }
    }
}
