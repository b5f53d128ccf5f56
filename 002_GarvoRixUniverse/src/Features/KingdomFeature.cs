/*
 * Holds the kingdom theme's profile and paints a scene entirely by delegating to one of five
 * layout painters chosen by the layout variant. No lights or other effects are added after the
 * layout has painted.
 */
using GarvoRix.Universe.Features.Kingdom;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>The Kingdom: a towered castle, a walled town, a ruin, the fields, and the bridge.</summary>
public sealed class KingdomFeature : IUniverseFeature
{
    /// <summary>
    /// Titles and subjects run in the same order as the variant cases in Paint. Adding a layout
    /// means extending both lists and the switch together.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(
        UniverseTheme.Kingdom,
        () => new KingdomFeature(),
        new ThemeHues(0.58, 0.30, 0.08, 0.32, 0, 0.18))
    {
        LayoutTitles = ["A Kingdom of Towers", "A Walled Town", "A Fallen Castle", "The Windmill Fields", "The River Bridge"],
        LayoutSubjects = [Subject.Castle, Subject.Town, Subject.Ruins, Subject.Fields, Subject.Bridge],
        ForestedHills = true,
        Ground = Ground.Flowers,
        Terrains = [(Terrain.Mountains, 3), (Terrain.Plains, 2), (Terrain.Valley, 2), (Terrain.Coast, 2)],
        HasSeasons = true,
        HasLakes = true,
        LakeAvoidsLandmark = true,
        SnowyPeaks = true,
        Scatter = GroundScatter.Flowers,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Variant 0, and any unmatched value, paints the towered castle.
        switch (scene.Layout.Variant)
        {
            case 1: WalledTownLayout.Paint(canvas, scene); break;
            case 2: RuinedCastleLayout.Paint(canvas, scene); break;
            case 3: FarmlandLayout.Paint(canvas, scene); break;
            case 4: RiverBridgeLayout.Paint(canvas, scene); break;
            default: CastleLayout.Paint(canvas, scene); break;
        }
    }
}
