/*
 * Paints one of five cavern layouts, chosen by the scene's layout variant. It also exposes a
 * single static ThemeProfile for the Underground theme, which pairs a factory for this feature
 * with its hues, layout titles, subjects and ground settings. Paint keeps no state, so one
 * instance can paint any scene.
 */
using GarvoRix.Universe.Features.Underground;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>An underground cavern — and its <see cref="ThemeProfile"/>, the data the renderer reads to
/// dress and place it.</summary>
public sealed class UndergroundFeature : IUniverseFeature
{
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variants 1 to 4 each pick a named layout, while 0, negatives and anything above 4 fall
        // to the crystal hall, so every variant paints something.
        switch (scene.Layout.Variant)
        {
            case 1:
                LakeCavernLayout.Paint(canvas, scene);
                return;
            case 2:
                SkylightCavernLayout.Paint(canvas, scene);
                return;
            case 3:
                MushroomGrottoLayout.Paint(canvas, scene);
                return;
            case 4:
                DwarvenGateLayout.Paint(canvas, scene);
                return;
            default:
                CrystalHallLayout.Paint(canvas, scene);
                return;
        }
    }

    /// <summary>
    /// Built once, on first use of the type. Titles and subjects follow the switch's order, with
    /// the default crystal hall first.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(UniverseTheme.Underground,
        static () => new UndergroundFeature(),
        new ThemeHues(0.72, 0.74, 0.72, 0.48,
            0.50, 0.18))
    {
        LayoutTitles = ["A Crystal Cavern", "The Underground Lake", "The Skylight Cavern", "The Mushroom Grotto", "The Dwarven Gate"],
        LayoutSubjects = [Subject.Crystals, Subject.Lake, Subject.Waterfall, Subject.Fungi, Subject.Gate],
        Ground = Ground.Rock,
        Setting = ThemeSetting.Cavern,
        Scatter = GroundScatter.None,
        Foreground = ForegroundKind.Rocks,
    };
}
