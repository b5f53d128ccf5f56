/*
 * Paints farmland by shading every ground pixel with a crop tile from a polar grid around a
 * randomly swung vanishing point. Sky and sea pixels return null and get no field colour. Each
 * tile picks its crop by hashing its row and band, so all pixels of one tile agree. A windmill
 * hill follows, and then the windmill, a farmhouse, haystacks and trees are placed on one stage
 * and painted together.
 */
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Kingdom;

// Farm country: rows of crops and fallow earth ruled toward a vanishing point that swings off
// centre with every seed, a windmill on a hill, one farmhouse beside it, and haystacks about the
// field.
internal static class FarmlandLayout
{
    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var palette = scene.Palette;
        var rng = scene.Random;
        double aspect = canvas.Aspect;
        // A random vanishing point so the rows never look like an engraved texture.
        var vanishing = new Vec(scene.FocusU + rng.Range(-.2, .2), scene.HorizonV - .02);
        Rgb[] crops = scene.IsWinter
            ? [palette.GroundTop, palette.GroundTop.Darken(.05), palette.GroundTop.Lighten(.05)]
            : [Swatches.Kingdom.RipeWheat, palette.GroundTop.Lerp(Swatches.Kingdom.GreenCrop, .5),
                Swatches.PloughedEarth, Swatches.Kingdom.Lavender, palette.GroundTop];

        // Each tile ruled in polar coordinates around the swung vanishing point — angle gives the
        // row's line, log-distance its depth band — with a furrow between.
        canvas.Shade((u, v, _) =>
        {
            double groundV = scene.GroundV(u);
            if (v < groundV || scene.IsSea(u, v)) return null;
            // The horizontal offset is multiplied by the aspect so that angles are measured in
            // square units.
            double angle = Math.Atan2((u - vanishing.U) * aspect, v - vanishing.V);
            double logDepth = Math.Log(v - vanishing.V);
            // Each row spans .2 radians. Each band spans a quarter step of log distance, so bands
            // shrink by a factor of about 1.28 per step toward the vanishing point.
            double row = angle * 5, band = logDepth * 4;
            int rowI = (int)Math.Floor(row), bandI = (int)Math.Floor(band);
            // The distance to the nearest row edge is scaled by the distance from the vanishing
            // point, so row furrows keep a similar width down the field. It is then combined with
            // the distance to the nearest band edge.
            double furrow = Math.Min(Math.Min(row - rowI, 1 - (row - rowI)) * (v - vanishing.V) * 6,
                Math.Min(band - bandI, 1 - (band - bandI)));
            // The modulo keeps the index inside the array should the product reach crops.Length.
            Rgb crop = crops[(int)(Texture.Hash(rowI, bandI) * crops.Length) % crops.Length];
            // Fine stripes along the rows, fading toward the foreground, and the field darkening
            // toward the bottom of the frame.
            double weave = Math.Sin(angle * 260) * .12 * (1 - Math.Clamp((v - groundV) * 2, 0, .7));
            // depth is 0 at the ground line and 1 at the frame's bottom. With groundV .5, v .75
            // gives .5 and a shade change of -.075.
            double depth = (v - groundV) / (1 - groundV);
            Rgb field = scene.Shade(crop, weave - depth * .15);
            // Pixels with furrow under .035 become dark furrow lines, except in winter.
            return furrow < .035 && !scene.IsWinter ? scene.Shade(palette.Foliage, -.3) : field;
        });

        double millU = scene.FocusU, millBase = scene.GroundV(millU) + .02;
        KingdomScenery.Hill(canvas, scene, millU, millBase + .015, .12 * scene.Scale, height: .03);

        var stage = new Stage(canvas, scene, raisedFloor: null, shadows: null);
        const double HubAt = .2;
        // HubAt sets the footprint radius to a fifth of the mill's size, so only its base claims
        // ground.
        stage.PlaceFixed(PropKind.Structure,
            Footprint.Round(millU, millBase, .16 * scene.Scale * HubAt / aspect, aspect),
            (canvas, scene) => Rural.Windmill(canvas, scene, millU, millBase, .16 * scene.Scale));

        // The farmhouse stands beside the mill, toward the middle of the frame.
        double farmU = millU + (millU < .5 ? 1 : -1) * rng.Range(.12, .2);
        if (scene.IsLandAt(farmU, 0.02)) // no farmhouse out in the sea
        {
            double farmV = scene.GroundV(farmU) + .05, farmSize = .05 * scene.Scale;
            stage.Place(PropKind.Standing, Cottage.FootprintOf(farmU, farmV, farmSize, aspect),
                (canvas, scene) => KingdomScenery.House(canvas, scene, farmU, farmV, farmSize, Swatches.Kingdom.Farmhouse));
        }

        // Haystacks scattered over the field.
        for (int i = 0; i < 5; i++)
        {
            double u = rng.Range(.05, .95), v = scene.GroundV(u) + rng.Range(.06, .25);
            // Haystack size is scaled by the floor at its depth.
            double size = .04 * stage.Floor.Scale(v);
            stage.Place(PropKind.Standing, Footprint.Round(u, v, size / aspect, aspect),
                (canvas, scene) => Rural.Haystack(canvas, scene, u, v, size));
        }

        KingdomScenery.PlaceTrees(stage, millU, 0.3, behind: true);
        stage.Paint();
    }
}
