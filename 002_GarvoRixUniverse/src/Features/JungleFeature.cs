/*
 * Holds the jungle theme's scene settings as a shared profile, and paints a scene by handing it to
 * one of four layout painters picked by the layout variant. Fireflies are added afterwards when
 * the scene has lights on and the sky is not overcast.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Features.Jungle;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>The Jungle: an overgrown temple, the ruined pyramid, a hidden falls, the river of vines.</summary>
public sealed class JungleFeature : IUniverseFeature
{
    /// <summary>
    /// Titles and subjects line up by index with the variants that Paint handles. LayoutRidges has
    /// one entry per layout, and the second entry weights the pyramid layout toward a lone peak.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.Jungle,
        () => new JungleFeature(),
        new ThemeHues(0.55, 0.31, 0.12, 0.33, 0.12, 0.14))
    {
        LayoutTitles = ["The Overgrown Temple", "The Jungle Pyramid", "The Hidden Falls", "The River of Vines"],
        LayoutSubjects = [Subject.Temple, Subject.Pyramid, Subject.Waterfall, Subject.Bridge],
        Ground = Ground.Grass,
        Terrains = [(Terrain.Mountains, 3), (Terrain.Valley, 2)],
        Ridges = [(RidgeStyle.Rolling, 3), (RidgeStyle.Classic, 2), (RidgeStyle.LonePeak, 1)],
        LayoutRidges = [null, [(RidgeStyle.LonePeak, 3), (RidgeStyle.Rolling, 1)]],
        GreenPeaks = true,
        ForestedHills = true,
        Scatter = GroundScatter.Grass,
        Foreground = ForegroundKind.None,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 0, and any value outside 1 to 3, paints the overgrown temple.
        switch (scene.Layout.Variant)
        {
            case 1: PyramidLayout.Paint(canvas, scene); break;
            case 2: HiddenFallsLayout.Paint(canvas, scene); break;
            case 3: RiverLayout.Paint(canvas, scene); break;
            default: OvergrownTempleLayout.Paint(canvas, scene); break;
        }

        if (scene.LightsOn && !scene.IsOvercast)
            Ambience.Fireflies(canvas, scene);
    }
}
