namespace GarvoRix.Universe.Features;

/// <summary>
/// One theme's world. Each feature paints its own scene and chooses among its
/// own layouts.
/// </summary>
public interface IUniverseFeature
{
    /// <summary>
    /// Everything in the world, in its own order and with its own stages.
    /// </summary>
    void Paint(Canvas canvas, UniverseScene scene);

    /// <summary>Extra sky painting; nothing by default.</summary>
    void PaintSky(Canvas canvas, UniverseScene scene) { }

    /// <summary>For a distant range, a backdrop, anything behind the whole world.</summary>
    void PaintBackdrop(Canvas canvas, UniverseScene scene) { }
}
