/*
 * Describes the neon-megacity theme: three layouts, paved ground, plains-heavy terrain weights,
 * and flags that favour smoggy, mostly-night skies over blue-hour ones. Paint sends the scene to
 * the matching layout routine.
 */
namespace GarvoRix.Universe.Features;

/// <summary>Rain-slick neon megacity under a smog-warm sky.</summary>
public sealed class CyberpunkFeature : IUniverseFeature
{
    /// <summary>The cyberpunk theme profile: hues, variants, backdrops.</summary>
    public static Themes.ThemeProfile Profile { get; } = new(
        UniverseTheme.Cyberpunk,
        () => new CyberpunkFeature(),
        new Themes.ThemeHues(0.84, 0.72, 0.66, 0.45, 0.92, 0.18))
    {
        LayoutTitles = ["A Neon Megacity", "A Neon Street", "The Arcology"],
        LayoutSubjects = [Variety.Subject.Skyline, Variety.Subject.Street, Variety.Subject.Tower],
        Ground = Variety.Ground.Paving,
        SmogNights = true,
        Terrains = [(Terrain.Plains, 3), (Terrain.Mountains, 2), (Terrain.Valley, 1)],
        BlueHourNights = false,
        PavedGround = true,
        MostlyNight = true,
        Scatter = Themes.GroundScatter.None,
        Foreground = Themes.ForegroundKind.None
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 1 is the street canyon and 2 the arcology, in LayoutTitles order. Variant 0 and
        // anything unrecognised draw the skyline.
        switch (scene.Layout.Variant)
        {
            case 1: Cyberpunk.StreetCanyonLayout.Paint(canvas, scene); break;
            case 2: Cyberpunk.ArcologyLayout.Paint(canvas, scene); break;
            default: Cyberpunk.SkylineLayout.Paint(canvas, scene); break;
        }
    }
}
