/*
 * Paints one of four volcano layouts, chosen by the scene's layout variant, and exposes a static
 * ThemeProfile for the Volcanic theme. That profile pairs a factory for this feature with its
 * hues, titles, subjects, weighted terrain and ridge choices, and lava water.
 */
using GarvoRix.Universe.Features.Volcano;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>A volcano — and its <see cref="ThemeProfile"/>, the data the renderer reads to dress and
/// place it.</summary>
public sealed class VolcanoFeature : IUniverseFeature
{
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variants 1 to 3 pick a named layout, and every other value, including 0 and negatives,
        // paints the cone.
        switch (scene.Layout.Variant)
        {
            case 1:
                LavaLakeLayout.Paint(canvas, scene);
                return;
            case 2:
                ObsidianFortressLayout.Paint(canvas, scene);
                return;
            case 3:
                LavaChasmLayout.Paint(canvas, scene);
                return;
            default:
                ConeLayout.Paint(canvas, scene);
                return;
        }
    }

    /// <summary>
    /// Titles and subjects follow the switch's order with the default cone first, so entry 2 is the
    /// fortress, whose subject is Castle, and entry 3 is the chasm, whose subject is Gate. This
    /// profile sets Water to Lava, DarkRock to true and BlueHourNights to false.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(UniverseTheme.Volcanic,
        static () => new VolcanoFeature(),
        new ThemeHues(0.03, 0.02, 0.00, 0.08,
            0.06, 0.18))
    {
        LayoutTitles = ["The Burning Mountain", "A Lake of Fire", "The Obsidian Fortress", "The Lava Chasm"],
        LayoutSubjects = [Subject.Volcano, Subject.Lake, Subject.Castle, Subject.Gate],
        Ground = Ground.Rock,
        Terrains = [(Terrain.Mountains, 2), (Terrain.Mesas, 2), (Terrain.Plains, 1)],
        Ridges = [(RidgeStyle.Classic, 3), (RidgeStyle.Rolling, 2), (RidgeStyle.Open, 1)],
        BlueHourNights = false,
        Scatter = GroundScatter.Stones,
        Foreground = ForegroundKind.Rocks,
        DarkRock = true,
        Mossy = false,
        Water = WaterKind.Lava,
    };
}
