/*
 * Renders the playfield picture by drawing the revealed mosaic on a shaded canvas inside a
 * sub-viewport, then drawing that viewport's texture into the playfield rectangle on this node.
 * SetUniverse must run first: it sizes the viewport, sets every shader parameter and resets the
 * reveal. SetPicture, SetReveal and SetWard change single parameters. Each change goes through
 * Redraw, which queues both canvases so the shader output and its copy stay in step. Nothing is
 * drawn until a picture has supplied a revealed texture.
 */
using Godot;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Presentation;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Rendering;

namespace GarvoRix.Rendering;

/// The playfield's picture: a shader, masked to the grid's cells over a baked void sky,
/// blends the in-play mosaic into the revealed one by the reveal amount and adds a
/// ward glow. The shaded result is rendered in a sub-viewport and drawn behind the cells.
public partial class RevealLayer : Node2D
{
    // The reveal amount at which the in-play mosaic shows unblended.
    public const double InPlay = 0;

    public static readonly Color WardColor = UiColors.Playfield.Ward;

    /// <summary>
    /// Loaded once for all instances, so a missing shader throws as soon as the type is first used.
    /// </summary>
    private static readonly Shader RevealShader = GD.Load<Shader>("res://Shaders/reveal.gdshader")
        ?? throw new System.InvalidOperationException("Could not load res://Shaders/reveal.gdshader.");
    
    /// <summary>
    /// Cached names for SetShaderParameter, which must match the shader's uniform names.
    /// </summary>
    private static readonly StringName VoidSkyParam = "void_sky";
    private static readonly StringName MaskParam = "mask";
    private static readonly StringName InPlayParam = "in_play";
    private static readonly StringName GridSizeParam = "grid_size";
    private static readonly StringName EmptyColorParam = "empty_color";
    private static readonly StringName LineColorParam = "line_color";
    private static readonly StringName RevealParam = "reveal";
    private static readonly StringName WardParam = "ward";
    private static readonly StringName WardColorParam = "ward_color";

    /// <summary>
    /// Starts at -1, which WardGlow never returns, so the first SetWard call always sets the
    /// parameter, even for 0.
    /// </summary>
    private float _ward = -1;

    private const double WardEndingSeconds = 2;

    /// The ward glow at secondsLeft: none once the time is up, full while more than the
    /// ending remains, then blinking so that the countdown's end stands out.
    public static float WardGlow(double? secondsLeft)
    {
        // No countdown (null) or a finished one both mean no glow.
        if (secondsLeft is null or <= 0)
        {
            return 0f;
        }

        if (secondsLeft > WardEndingSeconds)
        {
            return 1f;
        }

        // Toggles every eighth of a second. For example, 1.9 s gives 15.2, truncated to 15 (odd),
        // so 0.35. Then 1.8 s gives 14.4, truncated to 14 (even), so 1.
        return (int)(secondsLeft.Value * 8) % 2 == 0 ? 1f : 0.35f;
    }

    public void SetWard(float glow)
    {
        // The exact float comparison works because WardGlow only returns the constants 0, 1 or
        // 0.35, and it skips needless redraws.
        if (glow == _ward)
        {
            return;
        }

        _ward = glow;
        _material.SetShaderParameter(WardParam, glow);
        Redraw();
    }

    public void CellsChanged() => Redraw();

    public override void _Process(double delta)
    {
        // The ward is redrawn every frame while it shows, not only on changes.
        if (_ward > 0)
        {
            Redraw();
        }
    }

    private readonly ShaderMaterial _material;

    private readonly SubViewport _viewport;

    private readonly CallbackCanvas _shaded;

    private Texture2D? _revealed;

    private Rect2 _rect;

    /// <summary>
    /// Shared by every instance and rebuilt only when the grid's column and row counts change.
    /// </summary>
    private static ImageTexture? _voidSky;
    private static Vector2I _voidSkyCells;

    private static ImageTexture VoidSkyTexture(int columns, int rows)
    {
        Vector2I size = new(columns, rows);
        if (_voidSky is null || _voidSkyCells != size)
        {
            // Four RG8 pixels per cell in each direction, so Bake must return 2 bytes per pixel.
            // For example, a 10×8 grid gives a 40×32 image of 2560 bytes.
            _voidSky = ImageTexture.CreateFromImage(
                Image.CreateFromData(columns * 4, rows * 4, false, Image.Format.Rg8,
                    VoidSky.Bake(columns, rows)));
            _voidSkyCells = size;
        }

        return _voidSky;
    }

    public RevealLayer()
    {
        _material = new ShaderMaterial { Shader = RevealShader };

        _viewport = new SubViewport
        {
            Disable3D = true,
            TransparentBg = false,
            RenderTargetUpdateMode = SubViewport.UpdateMode.Always,
            CanvasItemDefaultTextureFilter = Viewport.DefaultCanvasItemTextureFilter.Nearest,
        };

        // Drawn behind the cells; both this layer and the shaded canvas filter linearly.
        ZIndex = -1;
        TextureFilter = TextureFilterEnum.Linear;

        _shaded = new CallbackCanvas(DrawShaded)
        {
            Material = _material,
            TextureFilter = TextureFilterEnum.Linear,
        };
        // The canvas sits inside the viewport, so its shaded output lands in the viewport's
        // texture that _Draw copies.
        _viewport.AddChild(_shaded);
        AddChild(_viewport);
    }

    public void SetUniverse(PlayfieldGrid grid, Texture2D mask, PictureTextures picture)
    {
        SetMosaics(picture);
        _rect = PlayfieldLayout.PlayfieldRect(grid);
        // Truncated to whole pixels, since viewports take integer sizes.
        _viewport.Size = new Vector2I((int)_rect.Size.X, (int)_rect.Size.Y);
        _material.SetShaderParameter(VoidSkyParam, VoidSkyTexture(grid.Width, grid.Height));
        _material.SetShaderParameter(MaskParam, mask);
        _material.SetShaderParameter(GridSizeParam, new Vector2(grid.Width, grid.Height));
        _material.SetShaderParameter(EmptyColorParam, CellPalette.InPlay.Empty);
        _material.SetShaderParameter(LineColorParam, CellPalette.InPlay.Line);
        _material.SetShaderParameter(WardColorParam, WardColor);
        // Starts each new universe at the unblended in-play mosaic, and this also triggers the
        // redraw.
        SetReveal(InPlay);
    }

    public void SetPicture(PictureTextures picture)
    {
        SetMosaics(picture);
        Redraw();
    }

    private void SetMosaics(PictureTextures picture)
    {
        // The revealed mosaic is what the shaded canvas draws, while the in-play one reaches the
        // shader only as a parameter.
        _revealed = picture.Revealed;
        _material.SetShaderParameter(InPlayParam, picture.InPlay);
    }

    public void SetReveal(double amount)
    {
        _material.SetShaderParameter(RevealParam, (float)amount);
        Redraw();
    }

    // Redraws this layer and the shaded canvas and has the viewport render again.
    private void Redraw()
    {
        QueueRedraw();
        _shaded.QueueRedraw();
        _viewport.RenderTargetUpdateMode = SubViewport.UpdateMode.Always;
    }

    private void DrawShaded(CanvasItem canvas)
    {
        if (_revealed is not null)
        {
            // Fills the viewport from its origin, because the viewport was sized to this
            // rectangle.
            canvas.DrawTextureRect(_revealed, new Rect2(Vector2.Zero, _rect.Size), false);
        }
    }

    public override void _Draw()
    {
        if (_revealed is not null)
        {
            // Copies the shaded result into the playfield rectangle in this node's space, behind
            // the cells.
            DrawTextureRect(_viewport.GetTexture(), _rect, false);
        }
    }
}
