/*
 * Declares the enchanted-forest theme's profile and paints by handing the whole scene to one of
 * four layout classes chosen by the layout variant. Any unlisted variant falls back to the plain
 * woods.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

public sealed class ForestFeature : IUniverseFeature
{
    /// <summary>
    /// Titles and subjects are indexed by variant in the same order as Paint's cases. The terrain
    /// list pairs mountains and valleys with 3, against 1 for plains and coast.
    /// </summary>
    public static ThemeProfile Profile { get; } = new ThemeProfile(
        UniverseTheme.EnchantedForest,
        () => new ForestFeature(),
        new ThemeHues(0.50, 0.36, 0.10, 0.40, 0.15, 0.18))
    {
        LayoutTitles = ["An Enchanted Forest", "The Great Tree", "A Circle of Stones", "The Witch's Cottage"],
        LayoutSubjects = [Subject.Woods, Subject.Tree, Subject.Stones, Subject.House],
        ForestedHills = true,
        Ground = Ground.Flowers,
        Terrains =
        [
            (Terrain.Mountains, 3), (Terrain.Valley, 3),
            (Terrain.Plains, 1), (Terrain.Coast, 1),
        ],
        HasSeasons = true,
        HasLakes = true,
        SnowyPeaks = true,
        Scatter = GroundScatter.Flowers,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        switch (scene.Layout.Variant)
        {
            case 1: Forest.GiantTreeLayout.Paint(canvas, scene); break;
            case 2: Forest.StoneCircleLayout.Paint(canvas, scene); break;
            case 3: Forest.WitchCottageLayout.Paint(canvas, scene); break;
            default: Forest.WoodsLayout.Paint(canvas, scene); break;
        }
    }
}
