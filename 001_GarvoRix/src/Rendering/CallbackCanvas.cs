/*
 * Node2D whose engine-requested redraw hands itself to a routine fixed at construction.
 */
using Godot;

namespace GarvoRix.Rendering;

public partial class CallbackCanvas : Node2D
{
    private readonly System.Action<CanvasItem> _draw;

    public CallbackCanvas(System.Action<CanvasItem> draw)
    {
        _draw = draw;
    }

    /// <summary>
    /// Godot needs a parameterless constructor to instantiate script nodes.
    /// </summary>
    public CallbackCanvas() : this(_ => { }) { }

    public override void _Draw()
    {
        _draw(this);
    }
}
