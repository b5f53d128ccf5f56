/*
 * Builds a scene layout from a seed and then answers per-point questions about it. Choose makes
 * its draws from one salted random stream in a fixed order, and passes the result to Compose,
 * which adds ridge and sky from a second, differently salted stream. PickScript and every other
 * choice go through Pick, a weighted draw in which a weight of zero rules an option out. ShoreAt
 * and IsSea read only the finished record, so they can be called for any point in any order.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe;

/// <summary>
/// The geometry and painterliness a universe is dealt from its seed: terrain, colour-script,
/// focus, scale, horizon and shore, plus the ridge and sky the theme allows.
/// </summary>
/// <remarks>The layout is owned by the theme: every theme describes its own worlds
/// (<see cref="ThemeProfile"/> in the Themes directory), and the code knows nothing of what a
/// terrain or horizon means.</remarks>
public sealed record UniverseLayout(
    Terrain Terrain,
    ColourScript Script,
    double FocusU,
    double Scale,
    double HorizonV,
    bool SeaOnLeft,
    double ShoreU,
    double ShoreSlant,
    int Variant = 0,
    bool OceanBelow = false)
{
    /// <summary>The resting layout: mountains under natural light, centred focus, plain scale.</summary>
    public static UniverseLayout Classic { get; } = new(
        Terrain.Mountains, ColourScript.Natural, 0.5, 1.0, 0.6, true, 0.0, 0.0, 0, false);

    /// <summary>How many layout variants a theme offers.</summary>
    public static int VariantCount(UniverseTheme theme) =>
        ThemeCatalog.For(theme).LayoutCount;

    /// <summary>The ridge a theme gave this world.</summary>
    public RidgeStyle Ridges { get; init; }

    /// <summary>The celestial body looking down on the field: a disc/planet behind the distance, or
    /// a giant in the sky.</summary>
    public SkyStyle Sky { get; init; }

    /// <summary>Whether the point (<paramref name="u"/>, <paramref name="v"/>) lies in the water:
    /// on a coast, at or below the horizon, on the sea side of the shore.</summary>
    public bool IsSea(double u, double v) =>
        Terrain == Terrain.Coast && v >= HorizonV && (SeaOnLeft ? u < ShoreAt(v) : u > ShoreAt(v));

    /// <summary>The shore's horizontal position at depth <paramref name="v"/>: the slant carries
    /// it sideways with depth, and a slow double sine bends it so no two shores are alike — its
    /// phase follows the seed and its amplitude grows from a trace at the horizon.</summary>
    public double ShoreAt(double v)
    {
        // Depth is zero on the horizon and grows below it, since IsSea treats v at or above
        // HorizonV as the water side.
        double depth = v - HorizonV;
        double slant = depth * ShoreSlant;
        // ShoreU is fixed per layout, so the phase stays the same for every v and the bend is one
        // continuous curve.
        double phase = ShoreU * 97.0;           // varied per seed, constant across every slice
        // The two sines are weighted 0.6 and 0.4, so the bend never exceeds the amplitude factor.
        // That factor is 0.01 on the horizon and, at depth 0.4, 0.01 + 0.048 = 0.058.
        double bend = (Math.Sin(depth * 38.0 + phase) * 0.6 + Math.Sin(depth * 91.0 + phase * 1.7) * 0.4)
                      * (0.01 + depth * 0.12);
        // The slant pushes the shore toward the sea side as depth grows. With ShoreU 0.45, slant
        // 0.8 and depth 0.1, a sea on the left gives 0.37 plus the bend. The bend is added
        // unmirrored on both sides.
        return SeaOnLeft ? ShoreU - slant + bend : ShoreU + slant + bend;
    }

    /// <summary>Chooses, from a seed: terrain, focus, scale, horizon line, the colour-script's
    /// own distribution, and a shore that runs like a real coastline (tilted, random per seed).
    /// <paramref name="variant"/> fixes the theme's layout variant.</summary>
    public static UniverseLayout Choose(
        int seed, UniverseTheme theme, TimeOfDay time, int? variant = null)
    {
        ThemeProfile profile = ThemeCatalog.For(theme);
        // Profiles with a known setting keep Classic's mountains and zero shore, and draw only
        // script, horizon, variant, ocean and focus.
        if (profile.Setting != ThemeSetting.Land)
        {
            // This uses the same salt as the general path, so the script is drawn from an
            // identical stream position in both.
            var random = new SeededRandomSource(seed ^ Salts.Layout);
            // Initialisers run in the written order. Because the && short-circuits, Chance is only
            // drawn when the profile allows an ocean, which shifts FocusU's draw.
            UniverseLayout settingLayout = Classic with
            {
                Script = PickScript(random, profile, time),
                HorizonV = random.Range(0.55, 0.68),
                Variant = random.Next(profile.LayoutCount),
                OceanBelow = profile.CanHaveOceanBelow && random.Chance(0.4),
                FocusU = random.Range(0.3, 0.7),
            };
            // Variant is always drawn and only afterwards replaced by the caller's, so the draws
            // after it keep their positions.
            UniverseLayout configured = settingLayout with { Variant = variant ?? settingLayout.Variant };
            // A separate salt keeps ridge and sky independent of how many draws the layout took.
            return Compose(configured, profile, time, new SeededRandomSource(seed ^ Salts.LayoutSky));
        }
        var r = new SeededRandomSource(seed ^ Salts.Layout);
        // A fixed variant narrows the terrain pool to what that variant offers.
        Terrain terrain = Pick(r, variant is { } v ? profile.TerrainsFor(v) : profile.Terrains);
        ColourScript script = PickScript(r, profile, time);
        // Plains put the horizon lowest, between 0.62 and 0.72. Coasts put it highest, between
        // 0.52 and 0.62.
        double horizon = terrain switch
        { Terrain.Plains => r.Range(0.62, 0.72), Terrain.Valley => r.Range(0.56, 0.64),
          Terrain.Coast => r.Range(0.52, 0.62), _ => r.Range(0.5, 0.66) };

        // This is drawn for every terrain, but only coasts use it. Elsewhere the shore stays at
        // zero.
        bool seaOnLeft = r.Chance(0.5);
        double shoreU = 0.0, shoreSlant = 0.0;
        double focusU;
        if (terrain == Terrain.Coast)
        {
            // The shore starts near the middle and tilts with depth; the focus sits further out,
            // and both are mirrored when the sea lies on the right.
            double nearU = r.Range(0.38, 0.52);
            shoreSlant = r.Range(0.5, 1.1);
            // The focus lies at least 0.14 beyond the shore start, and the bound always holds
            // because nearU + 0.14 is at most 0.66. For example, nearU 0.45 with the sea on the
            // right gives shoreU 0.55 and a focus between 0.2 and 0.41.
            double farU = r.Range(nearU + 0.14, 0.8);
            shoreU = seaOnLeft ? nearU : 1.0 - nearU;
            focusU = seaOnLeft ? farU : 1.0 - farU;
        }
        else focusU = r.Next(3) switch { 0 => r.Range(0.26, 0.36), 1 => r.Range(0.44, 0.56), _ => r.Range(0.64, 0.74) };
        // There are three scale bands with gaps between them, so a scene reads as small, plain or
        // large.
        double scale = r.Next(3) switch { 0 => r.Range(0.75, 0.9), 1 => r.Range(0.95, 1.1), _ => r.Range(1.15, 1.3) };
        var layout = new UniverseLayout(
            terrain, script,
            focusU, scale, horizon,
            seaOnLeft, shoreU, shoreSlant,
            r.Next(profile.LayoutCount));
        // If the drawn variant does not offer the drawn terrain, the whole choice is rerun from
        // the same seed with that variant fixed. The retry passes a variant, so this recursion
        // happens at most once.
        if (variant is null && !profile.TerrainsFor(layout.Variant).Any(option => option.Kind == terrain))
            return Choose(seed, theme, time, layout.Variant);

        UniverseLayout ready = layout with { Variant = variant ?? layout.Variant };
        return Compose(ready, profile, time, new SeededRandomSource(seed ^ Salts.LayoutSky));
    }

    private static UniverseLayout Compose(
        UniverseLayout layout, ThemeProfile profile, TimeOfDay time, IRandomSource r)
    {
        // The ridge: themes with a setting keep the classic silhouette, as do the mesas; plains
        // draw from their own mix, and everything else from the theme's pool for the variant,
        // or the default pool when the theme names none.
        RidgeStyle ridges = (profile.Setting, layout.Terrain) switch
        {
            (not ThemeSetting.Land, _) => RidgeStyle.Classic,
            (_, Terrain.Plains) => Pick(r, [(RidgeStyle.Classic, 3), (RidgeStyle.Rolling, 3), (RidgeStyle.Open, 1)]),
            (_, Terrain.Mesas) => RidgeStyle.Classic,
            _ => Pick(r, profile.RidgesFor(layout.Variant) ?? [(RidgeStyle.Classic, 6), (RidgeStyle.Alpine, 2), (RidgeStyle.Rolling, 2),
                          (RidgeStyle.LonePeak, 1), (RidgeStyle.Open, 1)]),
        };

        // The sky: a theme only names the pool; which body is the seed's. A giant stays out of
        // the day sky, a planet out of the layouts the theme lists, and a nebula needs a clear night.
        SkyStyle sky = SkyStyle.Disc;
        // Themes without a sky keep Disc and take no draw from the stream.
        if (profile.HasSky)
        {
            // At night, with the variant not in the planet list and no smog, the weights are 12,
            // 2, 1 and 2, for a total of 17. A draw of 13 lands in 12–13 and gives Giant.
            sky = Pick(r, [
                (SkyStyle.Disc, 12),
                (SkyStyle.Giant, time == TimeOfDay.Day ? 0 : 2),
                (SkyStyle.Planet, profile.PlanetLayouts.Contains(layout.Variant) ? 0 : 1),
                (SkyStyle.Nebula, time == TimeOfDay.Night && !profile.SmogNights ? 2 : 0)]);
        }
        // The record's other fields carry over unchanged.
        return layout with { Ridges = ridges, Sky = sky };
    }

    /// <summary>The colour-script's own distribution for the hour: which light the seed reaches
    /// for. <c>Natural</c> stays the commonest at every hour; the others come in by time of day,
    /// and <c>AlpineWhite</c> only by day under a theme with a sky.</summary>
    private static ColourScript PickScript(IRandomSource r, ThemeProfile profile, TimeOfDay time) =>
        Pick(r, [
        (ColourScript.Natural, 12),
        (ColourScript.GoldenHour, time == TimeOfDay.Night ? 0 : 2),
        (ColourScript.CrimsonSun, time == TimeOfDay.Dusk ? 2 : 0),
        (ColourScript.BlossomPink, time == TimeOfDay.Night ? 0 : 1),
        (ColourScript.VioletDream, 1),
        (ColourScript.IceCyan, time == TimeOfDay.Day ? 1 : 0),
        (ColourScript.AlpineWhite, time == TimeOfDay.Day && profile.HasSky ? 1 : 0),
        (ColourScript.StormSlate, time == TimeOfDay.Night ? 0 : 1),
        (ColourScript.EmeraldShade, time == TimeOfDay.Night ? 0 : 1),
        (ColourScript.AbyssTeal, time != TimeOfDay.Day ? 1 : 0),
        (ColourScript.MidnightBlue, time == TimeOfDay.Night ? 2 : 0),
    ]);

    /// <summary>
    /// Each option covers a slice of the total equal to its weight. For example, with weights 3, 3
    /// and 1 and a draw of 5, the first subtraction leaves 2, which is below 3, so the second
    /// option wins.
    /// </summary>
    private static T Pick<T>(IRandomSource r, IReadOnlyList<(T Value, int Weight)> options)
    {
        int total = options.Sum(option => option.Weight);
        int draw = r.Next(total);
        foreach ((T value, int weight) in options)
        {
            if (draw < weight) return value;
            draw -= weight;
        }
        // This is reached only if the loop ends without picking an option. It then returns the
        // last option.
        return options[^1].Value;
    }
}
