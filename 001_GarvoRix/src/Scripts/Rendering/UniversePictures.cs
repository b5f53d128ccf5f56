/*
 * Renders each universe's in-play and revealed mosaics on the thread pool, keyed by recipe seed,
 * and turns finished results into textures on the calling thread. Request makes a seed current and
 * starts its task. PaintAhead chains the next seed's render after the current one. TakeFinished
 * only looks at the current seed, and removes its task as it takes it, so each result is converted
 * once. Finished tasks for other seeds are discarded on the next Request, except the one painted
 * ahead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using GarvoRix.Scripts.Hud;
using GarvoRix.Universe;
using GarvoRix.Universe.Pixels;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Renders universe mosaics on worker threads and uploads only finished images.
///
/// Two can be on the way at once: the universe being arrived at, asked for with
/// <see cref="Request"/>, and the next one, which <see cref="PaintAhead"/> renders after it.
/// </summary>
public sealed class UniversePictures
{
    /// <summary>
    /// One task per seed. A task started by PaintAhead is reused when Request later asks for the
    /// same seed.
    /// </summary>
    private readonly Dictionary<int, Task<UniverseMosaics>> _tasks = [];
    private int _currentSeed;
    private int? _aheadSeed;

    /// <summary>A one-pixel picture in the waiting colour, shown until the first mosaic is ready.</summary>
    public static PictureTextures Waiting { get; } = CreateWaiting();

    public void Request(UniverseRecipe recipe)
    {
        var seed = recipe.Seed;
        _currentSeed = seed;
        // Asking again for a seed already pending or finished reuses its task.
        if (!_tasks.ContainsKey(seed))
            _tasks[seed] = Task.Run(() => Render(recipe));

        // Drop finished tasks for other seeds, but keep the one painted ahead.
        foreach (var other in new List<int>(_tasks.Keys))
            if (other != seed && _tasks[other].IsCompleted && other != _aheadSeed)
                _tasks.Remove(other);
    }

    /// <summary>Starts rendering the next universe's pictures while this one is still going.</summary>
    public void PaintAhead(UniverseRecipe recipe)
    {
        var seed = recipe.Seed;
        if (_tasks.ContainsKey(seed))
            return;

        // Rendered after the current universe's task, so that one is finished first.
        var earlier = _tasks.TryGetValue(_currentSeed, out var current) ? current : Task.CompletedTask;
        // ContinueWith runs whether the earlier task succeeded or failed, so a failed current
        // picture does not stop the next one. TaskScheduler.Default keeps the render on the thread
        // pool.
        _tasks[seed] = earlier.ContinueWith(_ => Render(recipe), TaskScheduler.Default);
        _aheadSeed = seed;
    }

    /// <summary>Converts one finished set of textures once, if any is ready.</summary>
    public PictureTextures? TakeFinished(out int seed, out Exception? failure)
    {
        // The seed is always reported as the current one, even when null is returned.
        failure = null;
        seed = _currentSeed;
        // A task that is still running returns null with no failure.
        if (!_tasks.TryGetValue(seed, out var task) || !task.IsCompleted)
            return null;

        // The task is removed before its outcome is read, so a failed seed asked for again gets a
        // fresh task.
        _tasks.Remove(seed);
        if (_aheadSeed == seed)
            _aheadSeed = null;

        if (task.IsFaulted || task.IsCanceled)
        {
            // A cancelled task is reported as a failure too.
            failure = task.Exception?.GetBaseException()
                ?? new TaskCanceledException($"Universe picture {seed} was cancelled.");
            GD.PushError($"Universe picture {seed} failed: {failure.Message}");
            return null;
        }

        // Result cannot throw here because the task completed without fault or cancellation.
        var mosaics = task.Result;
        return new PictureTextures(ToTexture(mosaics.InPlay), ToTexture(mosaics.Revealed));
    }

    /// <summary>
    /// Godot is given width * height pixels in Rgb8, three bytes each, as produced by ToRgb8.
    /// </summary>
    private static ImageTexture ToTexture(PixelImage mosaic) => ImageTexture.CreateFromImage(
        Image.CreateFromData(mosaic.Width, mosaic.Height, useMipmaps: false,
            Image.Format.Rgb8, mosaic.ToRgb8()));

    private static UniverseMosaics Render(UniverseRecipe recipe) =>
        UniverseGenerator.RenderMosaics(recipe);

    private static PictureTextures CreateWaiting()
    {
        // The same one-pixel texture serves as both the in-play and the revealed picture.
        var image = Image.CreateEmpty(1, 1, useMipmaps: false, Image.Format.Rgb8);
        image.Fill(UiColors.Playfield.Waiting);
        var texture = ImageTexture.CreateFromImage(image);
        return new PictureTextures(texture, texture);
    }
}

/// <summary>The two pictures one universe has, as textures ready to show.</summary>
public sealed record PictureTextures(Texture2D InPlay, Texture2D Revealed);
