/*
 * Describes the desert theme and paints it: sand ground, mountain-heavy terrain weights, haze as
 * the only weather, and a warm far ridge drawn alone. PaintBackdrop draws the dunes for every
 * variant, scaled by 1.3 for the dune-sea variant 0 and by 1.0 otherwise. Paint then draws the
 * kasbah, oasis or dune-sea layout on top.
 */
namespace GarvoRix.Universe.Features;

/// <summary>A dry land older than the summer: dunes to the edge of the world, folded rock beneath
/// them; the Kasbah's curved walls and the lone tree above a water hole.</summary>
public sealed class DesertFeature : IUniverseFeature
{
    /// <summary>The desert theme profile: hues, variants, backdrops.</summary>
    public static Themes.ThemeProfile Profile { get; } = new(
        UniverseTheme.Desert,
        () => new DesertFeature(),
        new Themes.ThemeHues(0.58, 0.07, 0.08, 0.27, 0.10, 0.18))
    {
        LayoutTitles = ["A Sea of Dunes", "The Kasbah", "An Oasis"],
        LayoutSubjects = [Variety.Subject.Dunes, Variety.Subject.Town, Variety.Subject.Lake],
        Ground = Variety.Ground.Sand,
        Terrains = [(Terrain.Mountains, 4), (Terrain.Plains, 1)],
        HazeOnlyWeather = true,
        // What carries the warmth is the far ridge - a second dune band raking back toward the
        // horizon, one colour deeper than the dunes.
        WarmFarRidge = true,
        FarRidgeOnly = true,
        Scatter = Themes.GroundScatter.None,
        Foreground = Themes.ForegroundKind.None
    };

    /// <summary>The dune backdrop, drawn at a larger scale behind the sea of dunes.</summary>
    public void PaintBackdrop(Canvas canvas, UniverseScene scene) =>
        Desert.DesertDunes.Paint(canvas, scene, scene.Layout.Variant == 0 ? 1.3 : 1.0);

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Cases follow LayoutTitles order. Variant 0 and any unknown variant take the dune sea,
        // which is also the case that gets the larger backdrop scale.
        switch (scene.Layout.Variant)
        {
            case 1: Desert.KasbahLayout.Paint(canvas, scene); break;
            case 2: Desert.OasisLayout.Paint(canvas, scene); break;
            default: Desert.DuneSeaLayout.Paint(canvas, scene); break;
        }
    }
}
