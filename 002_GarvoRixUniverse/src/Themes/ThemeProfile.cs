/*
 * Holds one theme's rendering settings as an immutable record, filled through init properties, so
 * callers ask it questions instead of switching on the theme. Per-variant lookups (Subject,
 * RidgesFor, TerrainsFor, Title) index separate per-variant lists. When an index is out of range
 * or an entry is missing, they fall back to a theme-wide default, so those lists need not share a
 * length. Two flags are derived, not stored. SnowOnPeaks is true only when WarmFarRidge, DarkRock
 * and GreenPeaks are all false. HasSky is false only for the Cavern and Underwater settings. The
 * constructor takes the theme, a factory that builds its feature on each call, and its base hues;
 * HuesForSeed may supply per-seed hues alongside them.
 */
using GarvoRix.Core;
using GarvoRix.Universe.Features;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Themes;

/// <summary>All the ways one theme is realised. The axes are what drive the picture, the palette and planet art;
/// <see cref="Setting"/> and the flags around it are what make each theme distinct - its sky, its skyline and its ground.
/// </summary>
public sealed record ThemeProfile(UniverseTheme Theme, Func<IUniverseFeature> CreateFeature, ThemeHues Hues) {

    /// <summary>The titles of the theme's layouts, one per variant.</summary>
    public IReadOnlyList<string> LayoutTitles { get; init; } = [];

    /// <summary>Names a seeded variation from the seed alongside the ordinal (e.g. a game's generated universe),
    /// or <c>null</c> when titles come from <see cref="LayoutTitles"/>.</summary>
    public Func<int, int, string>? SeedTitle { get; init; }

    /// <summary>
    /// The variant count comes only from how many titles are listed. LayoutSubjects, LayoutRidges
    /// and LayoutTerrains are never checked against it, and each falls back on its own. For
    /// example, with three titles and two subjects, variant 2 draws subject 0. A theme that names
    /// its layouts through SeedTitle and lists no titles reports a count of zero.
    /// </summary>
    public int LayoutCount => LayoutTitles.Count;

    /// <summary>What each variant draws - the primary structure the variant composes. <see cref="Subject(int)"/> reads it.</summary>
    public IReadOnlyList<Subject> LayoutSubjects { get; init; } = [];

    /// <summary>The subject a variant draws - its recorded one, else the first, else a town.</summary>
    public Subject Subject(int variant)
        => variant >= 0 && variant < LayoutSubjects.Count ? LayoutSubjects[variant]
            : LayoutSubjects.Count > 0 ? LayoutSubjects[0] : Variety.Subject.Town;

    /// <summary>What the ground is - grass, rock, snow, dust, ice, sand or stone. See <see cref="Ground"/>.</summary>
    public Ground Ground { get; init; }

    // ---- planet variants ----------------------------------------------------
    /// <summary>Planet layouts a variant draws from. Empty = no choice.</summary>
    public IReadOnlyList<int> PlanetLayouts { get; init; } = [];

    /// <summary>Nights may carry a smog.</summary>
    public bool SmogNights { get; init; }

    // ---- ridge profiles -----------------------------------------------------
    /// <summary>The profiles a theme stacks into its ranged backdrop.</summary>
    public IReadOnlyList<(RidgeStyle Style, int Weight)> Ridges { get; init; }

    /// <summary>Per-variant stacks a ranged theme's variants differ in; empty or unmatched = <see cref="Ridges"/>.</summary>
    public IReadOnlyList<IReadOnlyList<(RidgeStyle Style, int Weight)>>? LayoutRidges { get; init; }

    /// <summary>PER-VARIANT profile stack, falling back to <see cref="Ridges"/> when none pins the variant.</summary>
    public IReadOnlyList<(RidgeStyle Style, int Weight)> RidgesFor(int variant)
    {
        // Reads the property once, so the null test, the bounds test and the indexing below all
        // work on the same list reference.
        var perVariant = LayoutRidges;

        // The checks short-circuit in order: no override list, a negative variant, a variant past
        // the end, then a null entry, which the `is { } own` pattern rejects. Any failure returns
        // the theme-wide Ridges. For example, with LayoutRidges = [stackA, null], variant 0 gives
        // stackA, while variant 1 (null entry) and variant 5 (out of range) both give Ridges.
        return perVariant is not null && variant >= 0 && variant < perVariant.Count && perVariant[variant] is { } own ? own : Ridges;
    }

    /// <summary>Far-ridge silhouettes grow forest - forested hills.</summary>
    public bool ForestedHills { get; init; }

    /// <summary>Peaks green-cap around the timberline - snow OR a green cap, not both.</summary>
    public bool GreenPeaks { get; init; }

    /// <summary>Peaks carry SNOW CAPS unless the far ridge is warm, the rock dark or the peaks green.</summary>
    public bool SnowOnPeaks => !WarmFarRidge && !DarkRock && !GreenPeaks;

    /// <summary>The SKY arrangement: <see cref="ThemeSetting.Cavern"/> a cavern's enclosed dome, <see cref="ThemeSetting.Underwater"/>
    /// the view from below the surface, every other setting the standard sky.</summary>
    public ThemeSetting Setting { get; init; }

    // ---- terrain pass (GarvoRix.Universe.Terrain) ----
    /// <summary>The DEFAULT layout's terrain passes ('which forms, how many of each'); a variant may draw them from
    /// <see cref="LayoutTerrains"/> instead.</summary>
    public IReadOnlyList<(Terrain Kind, int Weight)> Terrains { get; init; } =
        [(Terrain.Mesas, 3), (Terrain.Plains, 2), (Terrain.Coast, 2), (Terrain.Valley, 1)];

    /// <summary>PER-VARIANT terrain sets, so a themed layout draws a different landform world from this theme's other layouts. Unset =
    /// <see cref="Terrains"/> for every variant.</summary>
    public IReadOnlyList<IReadOnlyList<(Terrain Kind, int Weight)>>? LayoutTerrains { get; init; }

    /// <summary>The terrain passes a variant draws - its override, else the default set.</summary>
    public IReadOnlyList<(Terrain Kind, int Weight)> TerrainsFor(int variant)
    {
        // Same single read as in RidgesFor, so every test below sees one list.
        var perVariant = LayoutTerrains;

        // Mirrors RidgesFor: a missing list, an out-of-range variant or a null entry all yield
        // Terrains. With LayoutTerrains left unset, every variant gets the default of three mesas,
        // two plains, two coasts and one valley. With LayoutTerrains = [setA], variant 0 draws
        // setA and variant 1 draws that default.
        return perVariant is not null && variant >= 0 && variant < perVariant.Count && perVariant[variant] is { } own ? own : Terrains;
    }

    /// <summary>Allow the rare triptych whose middle is a shore band.</summary>
    public bool CanHaveOceanBelow { get; init; }

    // ---- palette ----
    /// <summary>'A distinct hue for each seed band', parallel to <see cref="Hues"/>.</summary>
    public Func<int, ThemeHues>? HuesForSeed { get; init; }

    /// <summary>Nights take the blue-hour tone.</summary>
    public bool BlueHourNights { get; init; } = true;

    /// <summary>The hue blue-hour clouds take instead of the default; null = the default.</summary>
    public double? BlueHourHue { get; init; }

    /// <summary>'the ground is streets and concrete'.</summary>
    public bool PavedGround { get; init; }

    /// <summary>The far ridge is warm stone, which carries no snow caps.</summary>
    public bool WarmFarRidge { get; init; }

    // ---- weather + effects ----
    /// <summary>The scene has SEASONS.</summary>
    public bool HasSeasons { get; init; }

    /// <summary>The scene has lakes.</summary>
    public bool HasLakes { get; init; }

    /// <summary>Haze-only weather - no cloud scatter - so the negative space lives in the distance.</summary>
    public bool HazeOnlyWeather { get; init; }

    /// <summary>The scene is mostly set at night.</summary>
    public bool MostlyNight { get; init; }

    /// <summary>Keep the lake off the landmark.</summary>
    public bool LakeAvoidsLandmark { get; init; }

    /// <summary>The sun sits low at dusk.</summary>
    public bool LowDuskSun { get; init; }

    /// <summary>The chance of a red moon.</summary>
    public double RedMoonChance { get; init; }

    /// <summary>The peaks are snowy.</summary>
    public bool SnowyPeaks { get; init; }

    /// <summary>Only the far ridge is drawn.</summary>
    public bool FarRidgeOnly { get; init; }

    /// <summary>Whether the theme keeps a sky at all.</summary>
    public bool HasSky => Setting is not (ThemeSetting.Cavern or ThemeSetting.Underwater);

    // ---- ground decoration + water -------------------------------------
    /// <summary>The pattern scattered over bare ground.</summary>
    public GroundScatter Scatter { get; init; } = GroundScatter.Grass;

    /// <summary>Bare ground's sparse FOREGROUND.</summary>
    public ForegroundKind Foreground { get; init; } = ForegroundKind.Plants;

    /// <summary>Near-black, high-contrast ridge stones - dark ridges, a dark grid.</summary>
    public bool DarkRock { get; init; }

    /// <summary>The lowest peaks wear moss.</summary>
    public bool Mossy { get; init; } = true;

    /// <summary>Bare ground's lake colour (<see cref="WaterKind"/>).</summary>
    public WaterKind Water { get; init; }

    /// <summary>The title for a variant - its <see cref="SeedTitle"/> when set, else <see cref="LayoutTitles"/>[variant],
    /// or the first title when the variant is out of range.</summary>
    public string Title(int variant, int seed)
        => SeedTitle?.Invoke(variant, seed)
            ?? (variant >= 0 && variant < LayoutTitles.Count ? LayoutTitles[variant] : LayoutTitles[0]);
}
