/*
 * Links picture rendering to the run's progress through its universes. Start picks the recipe,
 * shows the waiting picture on the reveal layer, requests the current pictures and paints the next
 * universe ahead. Collect checks for a finished result: it hands the picture to the reveal layer
 * or, on a failure, reports it and lets UniversePictureState decide between a replacement recipe
 * and giving up. _imageSeed holds the seed Collect accepts. The crash context is rewritten each
 * time the recipe changes.
 */
using System;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using GarvoRix.Rendering;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Universe;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// One universe's pictures: requested when the universe starts, with the next universe's painted
/// ahead, and on a failure either rendered again from a replacement recipe or given up on, as
/// <see cref="UniversePictureState"/> decides. The run and the picture being rendered are kept
/// in the crash reporter's context.
/// </summary>
public sealed class UniversePictureSlot
{
    /// <summary>
    /// Keys of the crash reporter's context entries for the run and for its picture.
    /// </summary>
    public const string RunContextKey = "Run";
    public const string PictureContextKey = "Picture";

    private readonly UniversePictures _pictures = new();
    private readonly UniversePictureState _state = new();
    private readonly ExplorationRun _run;
    private readonly RevealLayer _reveal;

    public UniversePictureSlot(ExplorationRun run, RevealLayer reveal)
    {
        _run = run;
        _reveal = reveal;
    }

    /// <summary>
    /// The recipe the current pictures are rendered from.
    /// </summary>
    public UniverseRecipe Recipe => _recipe ?? throw new InvalidOperationException("No universe has started yet.");
    /// <summary>
    /// Null until Start first runs; until then Recipe throws.
    /// </summary>
    private UniverseRecipe? _recipe;
    private int _imageSeed;
    public bool IsReady => _state.IsReady;
    public bool ShowsPaintingNotice => _state.ShowsPaintingNotice;

    /// <summary>Passes one frame's time on to the <see cref="UniversePictureState"/>.</summary>
    public void Wait(double delta) => _state.Wait(delta);

    /// <returns>
    /// What <see cref="UniversePictureState"/> answered on starting this universe; when true the
    /// recipe already in use is kept.
    /// </returns>
    public bool Start(PlayfieldGrid grid, Texture2D? mask)
    {
        var number = _run.Universe.UniverseNumber;
        // When the state asks for a repaint, the previous recipe, possibly a replacement, is kept.
        // Otherwise a fresh recipe is derived from the run seed and the universe number.
        var repaint = _state.Start(number);
        if (!repaint)
            _recipe = UniverseRecipe.ForRun(_run.RunSeed, number);
        _imageSeed = Recipe.Seed;

        // The reveal layer shows the waiting picture until Collect passes it the finished one.
        _reveal.SetUniverse(grid, mask, UniversePictures.Waiting);
        // If this seed was painted ahead earlier, Request finds its task and reuses it instead of
        // rendering again.
        _pictures.Request(Recipe);
        RecordCrashContext();

        // The next universe's pictures, once this one's are on their way, so they are finished in
        // the background rather than rendered here when the explorer gets there.
        if (UniversePictureState.PaintAheadFor(number, _run.FinalUniverse) is { } ahead)
            _pictures.PaintAhead(UniverseRecipe.ForRun(_run.RunSeed, ahead));
        return repaint;
    }

    /// <summary>
    /// Shows the current universe's pictures once they are finished. On a failure the crash is
    /// reported and, unless <see cref="UniversePictureState"/> gives up, a replacement recipe is
    /// requested.
    /// </summary>
    /// <returns>
    /// False only when a failure means giving up on this universe's pictures.
    /// </returns>
    public bool Collect()
    {
        var texture = _pictures.TakeFinished(out var seed, out var failure);
        if (seed != _imageSeed)
            // Not this universe's picture.
            return true;
        if (texture != null)
        {
            _reveal.SetPicture(texture);
            _state.Painted();
            return true;
        }

        // No result and no failure means the picture is still rendering.
        if (failure is null)
            return true;

        // Failed runs before the report, so the attempt number in the report includes this
        // failure.
        var givingUp = _state.Failed() == PictureFailureStep.GiveUp;
        CrashReporter.Report(failure, $"universe picture (attempt {_state.Failures})", givingUp);
        if (givingUp)
            return false;

        // The failure count goes into the replacement recipe, so each retry renders from a
        // different recipe.
        _recipe = UniverseRecipe.Replacement(_run.RunSeed, _run.Universe.UniverseNumber, _state.Failures);
        _imageSeed = _recipe.Seed;
        // Requesting the new seed also discards finished tasks left over for other seeds.
        _pictures.Request(_recipe);
        RecordCrashContext();
        return true;
    }

    private void RecordCrashContext()
    {
        var session = _run.Universe;
        // Both entries are overwritten under fixed keys, so the context always shows only the
        // latest run and picture.
        CrashReporter.Context.Set(RunContextKey,
            $"{_run.Rank}, universe {session.UniverseNumber}, run seed {_run.RunSeed}, "
            + $"score {_run.Score}, {_run.Runes.Owned.Count} runes");

        CrashReporter.Context.Set(PictureContextKey,
            $"{Recipe.Theme} layout {Recipe.Layout.Variant}, {Recipe.Time}, seed {Recipe.Seed}"
            + (_state.Failures > 0 ? $" (replacement {_state.Failures})" : ""));
    }
}
