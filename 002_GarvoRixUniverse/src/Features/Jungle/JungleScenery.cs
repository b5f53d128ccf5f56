/*
 * Holds the pieces the jungle layouts share: leaf and stone colours, a shaded tree-line band along
 * the terrain, multi-row canopy bands, and an undergrowth scatter. TreeLine shades the canvas
 * directly. Canopy and Undergrowth only queue props and effects on the caller's Stage, so nothing
 * they add appears until the caller runs stage.Paint. All randomness comes from the scene's shared
 * source, so the order in which callers invoke these changes the result.
 */
using GarvoRix.Core;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Jungle;

/// <summary>
/// The shared jungle vocabulary: the green the collection reads as foliage, rows of standing trees that
/// crown a ridge or seal the horizon, and the undergrowth carpet a clearing or a ruin is dressed in.
/// </summary>
internal static class JungleScenery
{
    /// <summary>
    /// The least height of the tree-line band above the ground. The crown noise lifts it further.
    /// </summary>
    private const double BandDrop = 0.035;
    /// <summary>
    /// The noise amplitude on the band's top edge.
    /// </summary>
    private const double CrownWobble = 0.04;
    /// <summary>
    /// Over this v distance below the top, the shade term drops by 0.8.
    /// </summary>
    private const double LightFalloff = 0.08;
    /// <summary>
    /// Row counts fall 14, 11, 8, 5, 2. From row 5 on the count is negative, so the tree loop
    /// places nothing.
    /// </summary>
    private const int TreesInFirstRow = 14;
    private const int FewerPerRowStep = 3;

    /// <summary>The leaf green, lerped towards a jungle leaf tone and given the scene's haze.</summary>
    public static Rgb Leaves(UniverseScene scene, double depth)
        => Tint.Field(scene, scene.Palette.Foliage.Lerp(Swatches.Jungle.JungleGreen, 0.4), depth);

    /// <summary>A silhouette stone (temples, walls): the scene stone mossed towards a green stone tone.</summary>
    public static Rgb Stone(UniverseScene scene)
        => scene.Palette.Stone.Lerp(Swatches.Jungle.MossyStone, 0.3);

    /// <summary>
    /// A jagged row of tree crowns along the terrain (hills or the mountain band), its torn edge and
    /// the gaps in it drawn from noise.
    /// </summary>
    public static void TreeLine(Canvas canvas, UniverseScene scene, double depth)
    {
        var aspect = canvas.Aspect;
        var leaves = Leaves(scene, depth);
        // The seed shifts both noise lookups, so two tree lines in one scene differ.
        var seed = scene.Random.Next(1000);
        canvas.Shade((u, v, _) =>
        {
            var ground = scene.GroundV(u);
            // The band top sits 0.035 plus up to the crown wobble above the ground at that u.
            var top = ground - BandDrop - scene.Noise.Fbm1D(u * 14 + seed, 3) * CrownWobble;
            // The band spans from the crown edge to 0.03 below the ground. Pixels outside it are
            // left as they are.
            if (v < top || v > ground + 0.03) return null;
            var gaps = scene.Noise.Fbm(u * aspect * 90 + seed, v * 90, octaves: 2);
            // High noise lightens and low noise darkens, and values between 0.38 and 0.6 add
            // nothing.
            var gapShade = gaps > 0.6 ? 0.25 : gaps < 0.38 ? -0.25 : 0;
            // Light at the crown, darker lower down. At v = top + 0.04 the term is 0.2 − 0.5 * 0.8
            // = −0.2, before the gap shade is added.
            return scene.Shade(leaves, 0.2 - (v - top) / LightFalloff * 0.8 + gapShade);
        });
    }

    /// <summary>
    /// A band of standing trees over the terrain (a plateau seen from below, a hill head): `rows` of
    /// canopies, each row lower on screen and larger than the one before. `clear` keeps whatever must stay
    /// visible - the phenomenon, the towers. Everything goes through the stage's place pipeline: each
    /// tree is one prop, and the haze over each row is deferred to the effect pass.
    /// </summary>
    public static void Canopy(Stage stage, UniverseScene scene, int rows, Func<double, double, bool>? clear = null)
    {
        for (var row = 0; row < rows; row++)
            CanopyRow(stage, scene, row, clear);
    }

    private static void CanopyRow(Stage stage, UniverseScene scene, int row, Func<double, double, bool>? clear)
    {
        var r = scene.Random;
        var aspect = stage.Aspect;
        // Each row is deeper and larger: depths 0.35, 0.6, 0.85 and growth 0.7, 1.0, 1.3 for rows
        // 0 to 2.
        var leaves = Leaves(scene, 0.35 + row * 0.25);
        var grow = 0.7 + row * 0.3;
        var count = TreesInFirstRow - row * FewerPerRowStep;
        for (var k = 0; k < count; k++)
        {
            // Each tree gets its own 1/count slot, jittered inside it, spread over −0.05 to 1.05.
            // With count 14, k = 0 and a draw of 0.5, u = 0.5 / 14 * 1.1 − 0.05 ≈ −0.011.
            var u = (k + r.Range(0, 1.0)) / count * 1.1 - 0.05;
            // Only the ground lookup is clamped, so trees at the edges can sit partly off-screen.
            // Each row drops 0.025.
            var baseV = scene.GroundV(Math.Clamp(u, 0, 1)) + row * 0.025 + r.Range(0, 0.01);
            // The clear test uses the base point and skips the whole tree. A skipped tree consumes
            // no further draws.
            if (clear is not null && clear(u, baseV)) continue;
            CanopyTree(stage, u, baseV, grow, leaves);
        }
        // Foliage patches between the trees close the gaps in the row.
        for (var gap = 0; gap < 12; gap++)
        {
            var u = r.Range(-0.02, 1.02);
            var baseV = scene.GroundV(Math.Clamp(u, 0, 1)) + row * 0.025 + r.Range(0, 0.012);
            if (clear is not null && clear(u, baseV)) continue;
            var size = r.Range(0.03, 0.05) * grow;
            stage.Place(PropKind.Cover,
                Footprint.Round(u, baseV, size / aspect, aspect),
                (c, s) => JunglePlants.CanopyMass(c, s, new Vec(u, baseV - size * 0.3), size * 1.6 / aspect, size, leaves));
        }
        // A haze band over the tops, painted as an effect.
        var mistV = scene.HorizonV + 0.07 + row * 0.025;
        // The effect is keyed at 0.002 below the line the mist itself is painted at.
        stage.Effect(scene.HorizonV + 0.06 + row * 0.025 + 0.012, (c, s) => Ambience.Mist(c, s, mistV, strength: 0.3));
    }

    /// <summary>
    /// One crown tree: a jungle tree, a small round tree, or a leaning palm.
    /// </summary>
    private static void CanopyTree(Stage stage, double u, double baseV, double grow, Rgb leaves)
    {
        var r = stage.Scene.Random;
        var aspect = stage.Aspect;
        // The kinds split 45% jungle tree, 40% round tree and 15% palm.
        var kind = r.NextDouble();
        if (kind < 0.45)
        {
            var height = r.Range(0.16, 0.26) * grow;
            stage.Place(PropKind.Standing,
                Footprint.Round(u, baseV, height * 0.05 / aspect, aspect),
                (c, s) => JunglePlants.JungleTree(c, s, u, baseV, height, leaves));
        }
        else if (kind < 0.85)
        {
            var height = r.Range(0.08, 0.13) * grow;
            stage.Place(PropKind.Standing,
                Footprint.Round(u, baseV, height * 0.07 / aspect, aspect),
                (c, s) => Flora.RoundTree(c, s, u, baseV, height, leaves));
        }
        else
        {
            var height = r.Range(0.12, 0.18) * grow;
            var lean = r.Range(-0.4, 0.4);
            stage.Place(PropKind.Standing,
                Footprint.Round(u, baseV, 0.01, aspect),
                (c, s) => JunglePlants.Palm(c, s, u, baseV, height, lean));
        }
    }

    /// <summary>
    /// The undergrowth carpet a clearing or a ruin is dressed in: broad-leaf plants, ferns, shrubs and
    /// mossy rocks scattered over the foreground of the scene - shared by every jungle composition.
    /// `clear` keeps centrepieces and their steps open; `fromV` is the top of the band to scatter over.
    /// </summary>
    public static void Undergrowth(Stage stage, UniverseScene scene, int count,
        double fromV, Func<double, double, bool>? clear = null)
    {
        var r = scene.Random;
        var aspect = stage.Aspect;
        var leaves = Leaves(scene, 1.0);
        var rock = Stone(scene).Darken(0.15);
        for (var k = 0; k < count; k++)
        {
            var u = r.Range(-0.02, 1.02);
            // Pulled down towards the near foreground - plants get strongly perspective-scaled, so
            // the density has to lead the apparent size.
            var v = fromV + Math.Pow(r.NextDouble(), 0.8) * (1.03 - fromV);
            // A cleared point is skipped before its scale and kind are drawn, so fewer than count
            // props may appear.
            if (clear is not null && clear(u, v)) continue;
            var scale = stage.Floor.Scale(v);
            // Each plant's green is moved up to 35% towards the young-leaf tone.
            Rgb tone = leaves.Lerp(Swatches.Jungle.YoungLeaf, r.Range(0, 0.35));
            switch (r.Next(5))
            {
                // Cases 0 and 1 both give broad-leaf plants, so they take two of the five case
                // values.
                case 0 or 1: // broad-leaf plant, sometimes a split (banana-like) one
                    var size = r.Range(0.16, 0.28) * scale;
                    var split = r.Chance(0.4);
                    stage.Place(PropKind.Cover,
                        Footprint.Round(u, v, size * 0.25 / aspect, aspect),
                        (c, s) => JunglePlants.BroadLeaf(c, s, u, v, size, tone, split));
                    break;
                case 2: // fern
                    var fern = r.Range(0.06, 0.10) * scale;
                    stage.Place(PropKind.Cover,
                        Footprint.Round(u, v, fern * 0.5 / aspect, aspect),
                        (c, s) => GroundPlants.Fern(c, s, u, v, fern, tone));
                    break;
                case 3: // round shrub
                    var bush = r.Range(0.05, 0.09) * scale;
                    stage.Place(PropKind.Cover,
                        Footprint.Round(u, v, bush / aspect, aspect),
                        (c, s) => JunglePlants.CanopyMass(c, s, new Vec(u, v - bush * 0.35), bush * 1.5 / aspect, bush, tone));
                    break;
                default: // mossy rock
                    var boulder = r.Range(0.04, 0.08) * scale;
                    // Rocks are placed as Standing, while every plant is Cover.
                    stage.Place(PropKind.Standing,
                        Footprint.Round(u, v, boulder * 0.6 / aspect, aspect),
                        (c, s) => Rocks.Boulder(c, s, u, v, boulder, rock, moss: true));
                    break;
            }
        }
    }
}
