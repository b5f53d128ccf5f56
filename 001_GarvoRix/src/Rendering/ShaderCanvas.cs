/*
 * Routes the caller's draw commands, issued on this node, through a ShaderMaterial built around
 * the given shader and set as the node's Material. The parameterless constructor uses a new empty
 * Shader and a callback that draws nothing.
 */
using System;
using Godot;

namespace GarvoRix.Rendering;

/// <summary>
/// A 2D node that draws its content through a custom shader.
/// </summary>
public partial class ShaderCanvas : Node2D
{
    private readonly Action<CanvasItem> _draw;
    private readonly ShaderMaterial _material;

    /// <param name="shader">The shader to render through.</param>
    /// <param name="draw">Issues the draw commands routed through the shader.</param>
    public ShaderCanvas(Shader shader, Action<CanvasItem> draw)
    {
        _material = new ShaderMaterial { Shader = shader };
        Material = _material;
        _draw = draw;
    }

    public ShaderCanvas() : this(new Shader(), _ => { })
    {
    }

    /// <summary>The material, for setting shader_parameter/* uniforms.</summary>
    public ShaderMaterial ShaderMaterial => _material;

    public override void _Draw() => _draw(this);
}
