/*
 * A stand-in for the Godot engine's C# API: Node, the building block of the scene tree. It does the
 * tree's real work as the engine does: a child added under a node inside the tree enters it at once,
 * parents before children, and each node's _Ready runs once, children first; QueueFree takes the node
 * out at the end of the frame, its children's _ExitTree before its own. Whether a node processes and
 * receives input follows its effective process mode and the tree's pause. The frame loop that calls
 * _Process and _UnhandledInput lives in SceneTree.
 */
using System.Collections.Generic;

namespace Godot;

/// <summary>A node of the scene tree.</summary>
public class Node : GodotObject
{
    /// <summary>Sent to every node when the window is asked to close.</summary>
    public const long NotificationWMCloseRequest = 1006;

    /// <summary>The property names of the class, as the engine knows them.</summary>
    public new class PropertyName : GodotObject.PropertyName
    {
    }

    /// <summary>Whether a child is internal to its parent; the stand-in keeps every child in the order added.</summary>
    public enum InternalMode : long
    {
        /// <summary>An ordinary child.</summary>
        Disabled = 0,
    }

    /// <summary>When a node processes and receives input, relative to the tree's pause.</summary>
    public enum ProcessModeEnum : long
    {
        /// <summary>As the parent; the root counts as Pausable.</summary>
        Inherit = 0,
        /// <summary>Only while the tree is not paused.</summary>
        Pausable = 1,
        /// <summary>Only while the tree is paused.</summary>
        WhenPaused = 2,
        /// <summary>Whether or not the tree is paused.</summary>
        Always = 3,
        /// <summary>Never.</summary>
        Disabled = 4,
    }

    private readonly List<Node> _children = new();
    private Node? _parent;
    private SceneTree? _tree;
    private bool _readied;
    private bool _queuedForDeletion;

    /// <summary>Whether the node has been freed; a tween bound to it then stops.</summary>
    internal bool Freed { get; private set; }

    /// <summary>The children in order, for the host to look at (the app's current screen).</summary>
    internal IReadOnlyList<Node> Children => _children;

    /// <summary>When the node processes; see <see cref="ProcessModeEnum"/>.</summary>
    public ProcessModeEnum ProcessMode { get; set; }

    /// <summary>Called once, the first time the node and its children have entered the tree.</summary>
    public virtual void _Ready()
    {
    }

    /// <summary>Called every frame while the node can process, with the frame's seconds.</summary>
    public virtual void _Process(double delta)
    {
    }

    /// <summary>Called when the node leaves the tree, after its children have left.</summary>
    public virtual void _ExitTree()
    {
    }

    /// <summary>Receives each input event that no node after this one in the tree has handled.</summary>
    public virtual void _UnhandledInput(InputEvent @event)
    {
    }

    /// <summary>
    /// Adds <paramref name="node"/> as the last child. Inside the tree, the child and its subtree enter
    /// it at once and get their _Ready, children first.
    /// </summary>
    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        if (node._parent is not null || node == this)
        {
            EngineHost.Error($"Can't add child '{node.GetType().Name}' to '{GetType().Name}': it already has a parent.");
            return;
        }

        node._parent = this;
        _children.Add(node);
        if (_tree is not null)
        {
            node.Enter(_tree);
        }
    }

    /// <summary>Frees the node and its children at the end of the frame.</summary>
    public void QueueFree()
    {
        if (_queuedForDeletion || Freed)
        {
            return;
        }

        _queuedForDeletion = true;
        (_tree ?? EngineHost.Tree)?.QueueFree(this);
    }

    /// <summary>Whether the node is in the scene tree.</summary>
    public bool IsInsideTree() => _tree is not null;

    /// <summary>The tree the node is in; null outside the tree.</summary>
    public SceneTree GetTree() => _tree!;

    /// <summary>The nearest viewport at or above the node; null outside the tree.</summary>
    public Viewport GetViewport() => _tree is null ? null! : Nearest<Viewport>();

    /// <summary>The nearest window at or above the node; null outside the tree.</summary>
    public Window GetWindow() => _tree is null ? null! : Nearest<Window>();

    /// <summary>
    /// A tween bound to this node: it runs while the node can process (see Tween.SetPauseMode) and stops
    /// when the node is freed.
    /// </summary>
    public Tween CreateTween()
    {
        var tween = new Tween();
        tween.Bind(this);
        (_tree ?? EngineHost.Tree)?.AddTween(tween);
        return tween;
    }

    /// <summary>Whether the node processes now: inside the tree, by its effective mode and the tree's pause.</summary>
    internal bool CanProcess()
    {
        if (_tree is null)
        {
            return false;
        }

        var mode = ProcessModeEnum.Pausable;
        for (var node = this; node is not null; node = node._parent)
        {
            if (node.ProcessMode != ProcessModeEnum.Inherit)
            {
                mode = node.ProcessMode;
                break;
            }
        }

        return mode switch
        {
            ProcessModeEnum.Always => true,
            ProcessModeEnum.WhenPaused => _tree.Paused,
            ProcessModeEnum.Pausable => !_tree.Paused,
            _ => false,
        };
    }

    /// <summary>The engine's own per-frame work for this node (timers, playback), run before _Process.</summary>
    internal virtual void InternalProcess(double delta)
    {
    }

    /// <summary>Called as the node enters the tree, before its children do.</summary>
    internal virtual void EnteredTree()
    {
    }

    /// <summary>Adds this node and its subtree to <paramref name="tree"/>: enter parents first, then ready children first.</summary>
    internal void Enter(SceneTree tree)
    {
        EnterTree(tree);
        PropagateReady();
    }

    /// <summary>This node and its subtree in tree order; a sub-viewport's own nodes only when <paramref name="intoViewports"/>.</summary>
    internal void Collect(List<Node> into, bool intoViewports)
    {
        into.Add(this);
        foreach (var child in _children)
        {
            if (intoViewports || child is not Viewport)
            {
                child.Collect(into, intoViewports);
            }
            else
            {
                into.Add(child);
            }
        }
    }

    /// <summary>Takes the node out of its parent (leaving the tree, children first) and frees it with its subtree.</summary>
    internal void Free()
    {
        if (Freed)
        {
            return;
        }

        if (_tree is not null)
        {
            ExitTree();
        }

        _parent?._children.Remove(this);
        _parent = null;
        MarkFreed();
    }

    private void EnterTree(SceneTree tree)
    {
        _tree = tree;
        EnteredTree();
        foreach (var child in _children.ToArray())
        {
            child.EnterTree(tree);
        }
    }

    private void PropagateReady()
    {
        foreach (var child in _children.ToArray())
        {
            child.PropagateReady();
        }

        // The engine readies a node only once in its life, and only while it is in the tree.
        if (!_readied && _tree is not null)
        {
            _readied = true;
            EngineHost.Guard(_Ready);
        }
    }

    private void ExitTree()
    {
        var children = _children.ToArray();
        for (int i = children.Length - 1; i >= 0; i--)
        {
            children[i].ExitTree();
        }

        EngineHost.Guard(_ExitTree);
        _tree = null;
    }

    private void MarkFreed()
    {
        Freed = true;
        foreach (var child in _children)
        {
            child.MarkFreed();
        }
    }

    private T Nearest<T>() where T : Node
    {
        for (var node = this; node is not null; node = node._parent)
        {
            if (node is T found)
            {
                return found;
            }
        }

        return null!;
    }
}
