/*
 * Paints a universe from a recipe onto a canvas by running the shared layers and the theme's
 * feature in a fixed back-to-front order, then blurs the result. All entry points go through
 * Paint: Render encodes its canvas as packed RGB bytes, and RenderMosaics turns a game-size canvas
 * into mosaics.
 */
using GarvoRix.Universe.Features;
using GarvoRix.Universe.Layers;
using GarvoRix.Universe.Pixels;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe;

/// <summary>
/// Renders universes from an integer seed. Pure and deterministic: the same seed and universe
/// give the same image on every machine.
///
/// Each universe is a theme over the same scene pipeline; the theme's feature paints its own sky,
/// backdrop and scenery between the shared layers.
/// </summary>
public static class UniverseGenerator
{
    /// <summary>The game's own render size: the whole world, no crop.</summary>
    public const int GameWidth = 1232;
    public const int GameHeight = 704;

    /// <summary>
    /// The softening blur applied to the finished canvas.
    /// </summary>
    public const double SoftenSigma = 0.0012;

    /// <summary>The universe rendered at the given size, as tightly packed RGB bytes.</summary>
    public static byte[] Render(int seed, int width, int height, int universe = 1)
        => Paint(UniverseRecipe.FromSeed(seed, universe), width, height).ToRgb8();

    /// <summary>
    /// Renders the universe a recipe describes, as the whole world, as tightly packed RGB bytes.
    /// </summary>
    public static byte[] Render(UniverseRecipe recipe, int width, int height) =>
        Paint(recipe, width, height).ToRgb8();

    /// <summary>
    /// The universe at the game's own size, turned into the mosaics the game draws.
    /// </summary>
    public static UniverseMosaics RenderMosaics(UniverseRecipe recipe) =>
        UniverseMosaics.From(Paint(recipe, GameWidth, GameHeight));

    /// <summary>
    /// The whole world painted on a canvas, before anything is encoded.
    /// </summary>
    public static Canvas Paint(UniverseRecipe recipe, int width, int height)
    {
        // A null recipe throws before any canvas is made.
        ArgumentNullException.ThrowIfNull(recipe);

        var canvas = new Canvas(width, height);
        var scene = new UniverseScene(recipe);
        // The same feature object serves the sky callback, the backdrop and the main pass.
        var feature = FeatureFor(recipe.Theme);

        // The feature's sky is passed as a callback, so the sky layer decides when, within its own
        // painting, that sky is drawn.
        SkyLayer.Paint(canvas, scene, () => feature.PaintSky(canvas, scene));
        // Each later call paints over the earlier ones. The lake lies over the ridges and under
        // the ground, and the backdrop sits behind the sea, the rocks and the feature.
        LandLayer.PaintRidges(canvas, scene);
        WaterLayer.PaintLake(canvas, scene);
        LandLayer.PaintGround(canvas, scene);
        feature.PaintBackdrop(canvas, scene);
        SeaLayer.Paint(canvas, scene);
        RockLayer.Paint(canvas, scene);
        // In winter the feature and foreground are drawn into a mask, and snow caps are laid
        // onto exactly what was drawn there.
        if (scene.IsWinter)
        {
            canvas.BeginMask();
        }
        feature.Paint(canvas, scene);
        ForegroundLayer.Paint(canvas, scene);
        if (scene.IsWinter)
        {
            // EndMask returns the mask begun above, which holds only what the feature and the
            // foreground drew, so the caps follow those shapes. The mask is opened and closed
            // under the same IsWinter check.
            SnowLayer.PaintCaps(canvas, scene, canvas.EndMask());
        }
        // The weather is painted over everything drawn so far.
        WeatherLayer.Paint(canvas, scene);
        // The atmosphere comes last, over the whole scene.
        LandLayer.PaintAtmosphere(canvas, scene);
        // The blur runs on the finished canvas, after the atmosphere, so every layer is softened
        // alike.
        canvas.Blur(SoftenSigma);
        return canvas;
    }

    /// <summary>
    /// The theme's feature, created by the theme's own profile.
    /// </summary>
    public static IUniverseFeature FeatureFor(UniverseTheme theme) =>
        ThemeCatalog.For(theme).CreateFeature();
}
