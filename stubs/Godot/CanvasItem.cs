/*
 * A stand-in for the Godot engine's C# API: the 2D canvas items (CanvasItem, Node2D, Control) and
 * their materials. Drawing is the renderer's, so the draw calls are accepted and draw nothing, but
 * the drawing code really runs: an item entering the tree, or asking QueueRedraw, gets one _Draw call
 * at the end of the frame, and a draw call made outside the item's own _Draw is refused with the
 * engine's error.
 */
using System.Collections.Generic;

namespace Godot;

/// <summary>A node that draws on a 2D canvas.</summary>
public class CanvasItem : Node
{
    /// <summary>How textures drawn by the item are sampled.</summary>
    public enum TextureFilterEnum : long
    {
        /// <summary>As the parent, the default.</summary>
        ParentNode = 0,
        /// <summary>Nearest-neighbour sampling.</summary>
        Nearest = 1,
        /// <summary>Bilinear sampling.</summary>
        Linear = 2,
        /// <summary>Bilinear sampling between mipmaps.</summary>
        LinearWithMipmaps = 4,
    }

    private bool _redrawQueued;
    private bool _drawing;

    internal CanvasItem()
    {
    }

    /// <summary>How textures drawn by the item are sampled.</summary>
    public TextureFilterEnum TextureFilter { get; set; }

    /// <summary>The material the item is drawn with.</summary>
    public Material? Material { get; set; }

    /// <summary>The drawing order among siblings; higher draws later.</summary>
    public int ZIndex { get; set; }

    /// <summary>The item's tint, kept for the game to read back; nothing is drawn with it.</summary>
    public Color Modulate { get; set; } = new Color(1, 1, 1, 1);

    /// <summary>Called when the item is to draw itself; only here may it call the Draw methods.</summary>
    public virtual void _Draw()
    {
    }

    /// <summary>Has _Draw run once at the end of this frame; outside the tree, entering it does that.</summary>
    public void QueueRedraw()
    {
        if (_redrawQueued || !IsInsideTree())
        {
            return;
        }

        _redrawQueued = true;
        GetTree().QueueRedraw(this);
    }

    /// <summary>Draws an arc of a circle.</summary>
    public void DrawArc(Vector2 center, float radius, float startAngle, float endAngle, int pointCount, Color color,
        float width = -1f, bool antialiased = false) => Drawn();

    /// <summary>Draws a circle, filled or as an outline.</summary>
    public void DrawCircle(Vector2 position, float radius, Color color, bool filled = true, float width = -1f,
        bool antialiased = false) => Drawn();

    /// <summary>Draws a line through the points, each coloured.</summary>
    public void DrawPolylineColors(Vector2[] points, Color[] colors, float width = -1f, bool antialiased = false) => Drawn();

    /// <summary>Draws a rectangle, filled or as an outline.</summary>
    public void DrawRect(Rect2 rect, Color color, bool filled = true, float width = -1f, bool antialiased = false) => Drawn();

    /// <summary>Sets the transform of the draw calls that follow.</summary>
    public void DrawSetTransform(Vector2 position, float rotation = 0f, Vector2? scale = null) => Drawn();

    /// <summary>Draws a texture at a position.</summary>
    public void DrawTexture(Texture2D texture, Vector2 position, Color? modulate = null) => Drawn();

    /// <summary>Draws a texture stretched or tiled over a rectangle.</summary>
    public void DrawTextureRect(Texture2D texture, Rect2 rect, bool tile, Color? modulate = null, bool transpose = false) => Drawn();

    internal override void EnteredTree() => QueueRedraw();

    /// <summary>Runs the queued _Draw, if the item is still in the tree.</summary>
    internal void Redraw()
    {
        _redrawQueued = false;
        if (!IsInsideTree())
        {
            return;
        }

        _drawing = true;
        EngineHost.Guard(_Draw);
        _drawing = false;
    }

    private void Drawn()
    {
        if (!_drawing)
        {
            EngineHost.Error("Drawing is only allowed inside this node's _Draw(), functions connected to its Draw signal, "
                + "or when it receives NotificationDraw.");
        }
    }
}

/// <summary>A 2D node.</summary>
public class Node2D : CanvasItem
{
}

/// <summary>A user-interface element with a rectangle of its own.</summary>
public class Control : CanvasItem
{
    /// <summary>The top-left corner, relative to the parent.</summary>
    public Vector2 Position { get; set; }

    /// <summary>The size of the rectangle.</summary>
    public Vector2 Size { get; set; }
}

/// <summary>How a canvas item is shaded.</summary>
public class Material : Resource
{
}

/// <summary>A material that runs a shader with the parameters given to it.</summary>
public class ShaderMaterial : Material
{
    /// <summary>The shader to run.</summary>
    public Shader? Shader { get; set; }

    /// <summary>The parameters set so far, by uniform name; the renderer would read them.</summary>
    internal Dictionary<StringName, Variant> Parameters { get; } = new();

    /// <summary>Sets the shader uniform <paramref name="param"/>.</summary>
    public void SetShaderParameter(StringName param, Variant value) => Parameters[param] = value;
}

/// <summary>A shader program, kept as its source text.</summary>
public class Shader : Resource
{
    /// <summary>The shader's source code, as loaded from its .gdshader file.</summary>
    internal string Code { get; set; } = "";
}
