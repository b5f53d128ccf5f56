/*
 * A stand-in for the Godot engine's C# API: viewports, the root window and sub-viewports. Rendering
 * is the renderer's, so nothing is drawn, but the state the app reads back is kept: the window's size
 * and content scale size, the visible rectangle they give, the canvas transform, a sub-viewport's
 * size and its texture. SizeChanged is raised whenever the size or the visible rectangle changes.
 */
using System;

namespace Godot;

/// <summary>A surface that nodes draw into and that routes input to them.</summary>
public class Viewport : Node
{
    /// <summary>The default texture filter of the canvas items inside.</summary>
    public enum DefaultCanvasItemTextureFilter : long
    {
        /// <summary>Nearest-neighbour sampling.</summary>
        Nearest = 0,
        /// <summary>Bilinear sampling, the default.</summary>
        Linear = 1,
    }

    private ViewportTexture? _texture;
    private Vector2 _visible;

    internal Viewport()
    {
    }

    /// <summary>Raised when the size or the visible rectangle changes.</summary>
    public event Action? SizeChanged;

    /// <summary>The transform applied to everything drawn in the viewport.</summary>
    public Transform2D CanvasTransform { get; set; } = Transform2D.Identity;

    /// <summary>The texture filter canvas items use by default.</summary>
    public DefaultCanvasItemTextureFilter CanvasItemDefaultTextureFilter { get; set; } = DefaultCanvasItemTextureFilter.Linear;

    /// <summary>Whether 3D rendering is off.</summary>
    public bool Disable3D { get; set; }

    /// <summary>Whether the background is transparent.</summary>
    public bool TransparentBg { get; set; }

    /// <summary>Whether a node has handled the input event being dispatched.</summary>
    internal bool InputHandled { get; set; }

    /// <summary>The part of the canvas the viewport shows, from the origin.</summary>
    public Rect2 GetVisibleRect() => new(Vector2.Zero, VisibleSize());

    /// <summary>The texture the viewport renders into.</summary>
    public ViewportTexture GetTexture() => _texture ??= new ViewportTexture(this);

    /// <summary>Stops the event being dispatched from reaching any further node.</summary>
    public void SetInputAsHandled() => InputHandled = true;

    /// <summary>The viewport's size in pixels.</summary>
    internal virtual Vector2I PixelSize => default;

    /// <summary>The size of the canvas area shown.</summary>
    internal virtual Vector2 VisibleSize() => new(PixelSize.X, PixelSize.Y);

    /// <summary>Raises SizeChanged if the visible area changed.</summary>
    private protected void Resized()
    {
        var visible = VisibleSize();
        if (!visible.Equals(_visible))
        {
            _visible = visible;
            EngineHost.Raise(SizeChanged);
        }
    }
}

/// <summary>A window; the tree's root is one.</summary>
public class Window : Viewport
{
    private Vector2I _size;
    private Vector2I _contentScaleSize;

    /// <summary>The window's size in pixels.</summary>
    public Vector2I Size
    {
        get => _size;
        set
        {
            _size = value;
            Resized();
        }
    }

    /// <summary>The canvas size the content is laid out at and scaled from, by the stretch settings.</summary>
    public Vector2I ContentScaleSize
    {
        get => _contentScaleSize;
        set
        {
            _contentScaleSize = value;
            Resized();
        }
    }

    /// <summary>The project's display/window/stretch/mode: disabled, canvas_items or viewport.</summary>
    internal string StretchMode { get; set; } = "disabled";

    /// <summary>The project's display/window/stretch/aspect: ignore, keep, keep_width, keep_height or expand.</summary>
    internal string StretchAspect { get; set; } = "keep";

    internal override Vector2I PixelSize => _size;

    /// <summary>
    /// The window size when stretching is off; otherwise the content scale size, widened or heightened
    /// to the window's proportions as the aspect setting allows (the engine's rule).
    /// </summary>
    internal override Vector2 VisibleSize()
    {
        Vector2 window = new(_size.X, _size.Y), content = new(_contentScaleSize.X, _contentScaleSize.Y);
        if (StretchMode == "disabled" || content.X <= 0 || content.Y <= 0 || window.X <= 0 || window.Y <= 0)
        {
            return window;
        }

        float contentAspect = content.X / content.Y, windowAspect = window.X / window.Y;
        if (StretchAspect == "ignore" || Mathf.Abs(contentAspect - windowAspect) < 1e-5f)
        {
            return content;
        }

        // A window wider than the content shows more width only when the aspect lets it grow that way.
        if (contentAspect < windowAspect)
        {
            return StretchAspect is "keep_height" or "expand" ? new Vector2(content.Y * windowAspect, content.Y) : content;
        }

        return StretchAspect is "keep_width" or "expand" ? new Vector2(content.X, content.X / windowAspect) : content;
    }
}

/// <summary>An off-screen viewport whose content is drawn elsewhere through its texture.</summary>
public class SubViewport : Viewport
{
    /// <summary>When the viewport renders again.</summary>
    public enum UpdateMode : long
    {
        /// <summary>While visible, the default.</summary>
        WhenVisible = 2,
        /// <summary>Every frame.</summary>
        Always = 4,
    }

    private Vector2I _size = new(512, 512);

    /// <summary>The viewport's size in pixels.</summary>
    public Vector2I Size
    {
        get => _size;
        set
        {
            _size = value;
            Resized();
        }
    }

    /// <summary>When the viewport renders again.</summary>
    public UpdateMode RenderTargetUpdateMode { get; set; } = UpdateMode.WhenVisible;

    internal override Vector2I PixelSize => _size;
}

/// <summary>The texture a viewport renders into; it has the viewport's size.</summary>
public class ViewportTexture : Texture2D
{
    private readonly Viewport _viewport;

    internal ViewportTexture(Viewport viewport) => _viewport = viewport;

    internal override Vector2I PixelSize => _viewport.PixelSize;
}
