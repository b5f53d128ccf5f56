/*
 * Keeps an RGBA image with one texel per playfield cell in step with the grid. The constructor
 * paints every cell, then the grid's CellChanged event repaints only the changed texel and marks
 * the image dirty. Flush copies the image into the texture, so callers make a batch of marks and
 * flush once. HoldBack and ShowLine change how Line cells are encoded and repaint only the cells
 * they affect. Dispose unsubscribes from the grid, after which grid changes no longer reach this
 * renderer.
 */
using System;
using System.Collections.Generic;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Player;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Draws the grid into an <see cref="Image"/>, one texel per cell. Changed cells are repainted one at a
/// time and uploaded together by <see cref="Flush"/>, so each upload follows a batch of marks.
/// </summary>
public sealed class GridTextureRenderer : IDisposable
{
    private readonly PlayfieldGrid _grid;
    private readonly CellPalette _palette;
    private readonly Image _image;
    private bool _dirty;
    private GridPosition? _heldBack;
    private IReadOnlyDictionary<GridPosition, LineJoin> _joins = new Dictionary<GridPosition, LineJoin>();
    /// <summary>
    /// Cache key for ShowLine made of cell count, first cell, last cell and start; a line with the
    /// same key is treated as unchanged and its joins are not recomputed.
    /// </summary>
    private (int, GridPosition?, GridPosition?, GridPosition) _joinsFor;
    private bool _disposed;

    public GridTextureRenderer(PlayfieldGrid grid, CellPalette palette)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        _palette = palette ?? throw new ArgumentNullException(nameof(palette));
        _image = Image.CreateEmpty(grid.Width, grid.Height, useMipmaps: false, Image.Format.Rgba8);
        for (int y = 0; y < grid.Height; y++)
            for (int x = 0; x < grid.Width; x++)
                _image.SetPixel(x, y, _palette.ColorFor(grid.Get(new GridPosition(x, y))));
        Texture = ImageTexture.CreateFromImage(_image);
        // The subscription comes after the initial paint and texture creation, so events only ever
        // touch a ready image.
        _grid.CellChanged += OnCellChanged;
    }

    public ImageTexture Texture { get; }

    /// <summary>Uploads accumulated per-cell changes; call once after a batch of marks. Returns whether anything needed uploading.</summary>
    public bool Flush()
    {
        if (!_dirty) return false;
        // Repaints between flushes change only the CPU-side image; the texture sees them here.
        Texture.Update(_image);
        _dirty = false;
        return true;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _grid.CellChanged -= OnCellChanged;
    }

    /// <summary>Marks one line cell as held back; null restores it.</summary>
    public void HoldBack(GridPosition? cell)
    {
        // Holding back the same cell again is a no-op and repaints nothing.
        if (cell == _heldBack) return;
        var previous = _heldBack;
        _heldBack = cell;
        // Repainting both cells keeps their leg directions — and their width joins — true.
        if (previous is { } restored) Paint(restored);
        if (cell is { } lifted) Paint(lifted);
    }

    /// <summary>Sets which cells draw wider where two legs meet at an angle — derived, so repaintable.</summary>
    public void ShowLine(IReadOnlyList<GridPosition> cells, GridPosition start)
    {
        ArgumentNullException.ThrowIfNull(cells);
        // For an empty line the first and last cells are null, so two empty lines with the same
        // start produce the same key.
        var key = (cells.Count, cells.Count > 0 ? cells[0] : default(GridPosition?), cells.Count > 0 ? cells[^1] : default(GridPosition?), start);
        if (key == _joinsFor) return;

        _joinsFor = key;
        var previous = _joins;
        _joins = LineJoins.For(cells, start);
        // Old join cells are repainted first so cells that dropped out lose their blue value; a
        // cell in both sets is painted twice and ends with its new join.
        foreach (var position in previous.Keys) Paint(position);
        foreach (var position in _joins.Keys) Paint(position);
    }

    private void OnCellChanged(GridPosition position, CellState state) => Paint(position);

    private void Paint(GridPosition position)
    {
        var state = _grid.Get(position);
        var colour = _palette.ColorFor(state);
        // The join's width is carried in the blue channel.
        if (state == CellState.Line && _joins.TryGetValue(position, out var join)) colour.B = (int)join / 15f;
        // The held-back cell's rim draws as a hairline instead of a full line.
        if (state == CellState.Line && position == _heldBack) colour.A = 0f;
        _image.SetPixel(position.X, position.Y, colour);
        // The image is marked dirty on every paint, even when the colour is unchanged.
        _dirty = true;
    }
}
