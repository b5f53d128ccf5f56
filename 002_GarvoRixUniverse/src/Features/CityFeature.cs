/*
 * Describes the magical-city theme and paints it. A static profile supplies the titles, subjects,
 * paved ground, coast-leaning terrain weights and seasons, and Paint hands the scene to one of
 * five layout routines by its variant number. The palette is not fixed: HuesForSeed swaps the
 * default hues for one of six schemes chosen by seed, and keeps only the profile's foliage hue.
 */
namespace GarvoRix.Universe.Features;

/// <summary>A magical city rising from the plain - a tall keep and a gilt dome at its heart,
/// a spired bridge and rounded cupola-roofed buildings below, all drawn in heraldic top-down
/// isometric (2:1) art: counter-shaded hatching on a uniform screen light, so it reads
/// structurally in plate as well as colour.</summary>
public sealed class CityFeature : IUniverseFeature
{
    /// <summary>The city theme profile: hues, variants, backdrops.</summary>
    public static Themes.ThemeProfile Profile { get; } = new(
        UniverseTheme.MagicalCity,
        () => new CityFeature(),
        new Themes.ThemeHues(0.74, 0.7, 0.75, 0.45, 0.13, 0.18))
    {
        LayoutTitles = ["A Magical City", "A City of Canals", "The Hill Citadel", "The Floating City", "A Metropolis of Towers"],
        LayoutSubjects = [Variety.Subject.Town, Variety.Subject.Lake, Variety.Subject.Castle,
            Variety.Subject.Islands, Variety.Subject.Skyline],
        Ground = Variety.Ground.Paving,
        // A coastal town isn't plain fields: sea, plain, hills, or valley.
        Terrains = [(Terrain.Coast, 3), (Terrain.Plains, 2), (Terrain.Mountains, 2), (Terrain.Valley, 1)],
        // Palette varies by seed - fairytale, rose-roofed red, pastel sanded, lilac, plus a violet reserve.
        HuesForSeed = static seed =>
        {
            // Each tuple fills every ThemeHues slot except foliage. The first row equals the
            // profile's default hues, so a seed that lands on it gives the unvaried city.
            var schemes = new (double sky, double ground, double stone, double accent, double stoneSaturation)[]
            {
                (0.74, 0.70, 0.75, 0.13, 0.18),    // the classic
                (0.56, 0.10, 0.09, 0.50, 0.35),    // red roofs
                (0.58, 0.30, 0.60, 0.60, 0.05),    // sanded stone, mossy accents
                (0.55, 0.28, 0.03, 0.45, 0.40),    // lilac stone - aubergine roofs
                (0.92, 0.88, 0.95, 0.12, 0.20),    // pastel sanded - blue shadows, green
                (0.48, 0.42, 0.40, 0.10, 0.20)     // violet-and-gold mourning
            };
            // The seed is multiplied by a fixed odd constant, and only the low 32 bits of the
            // product survive as an unsigned value. The top 16 of those bits are taken modulo the
            // scheme count, so seed 1 gives 0x9E37 = 40503, and 40503 % 6 = 3 picks lilac. Adding
            // a row reshuffles every seed's palette.
            var pick = (uint)(seed * unchecked((int)0x9E3779B1)); pick = (pick >> 16) % (uint)schemes.Length;
            var s = schemes[pick];
            return new Themes.ThemeHues(s.sky, s.ground, s.stone, Profile.Hues.Foliage, s.accent, s.stoneSaturation);
        },
        HasSeasons = true,
        Scatter = Themes.GroundScatter.None,
        Foreground = Themes.ForegroundKind.None
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variants 1 to 4 follow the order of LayoutTitles. Variant 0 and any other number fall
        // through to the skyline layout.
        switch (scene.Layout.Variant)
        {
            case 1: City.CanalCityLayout.Paint(canvas, scene); break;
            case 2: City.HillCitadelLayout.Paint(canvas, scene); break;
            case 3: City.FloatingCityLayout.Paint(canvas, scene); break;
            case 4: City.MetropolisLayout.Paint(canvas, scene); break;
            default: City.SkylineLayout.Paint(canvas, scene); break;
        }
    }
}
