/*
 * Paints the shrine pieces of the spirit realm: a torii gate, a tiered pagoda with its spire, and
 * a stone lantern. Each is built bottom up from a base point, every size a fraction of its height,
 * with horizontal sizes divided by canvas.Aspect; later fills cover earlier ones. Lacquer, wall,
 * roof and stone colours come from the caller, while the black cap, the gilding, the pagoda's
 * plinth, its spire orb and the lantern light come from Swatches.Shrines. Windows and lanterns glow
 * while scene.LightsOn. Nothing here draws from scene.Random.
 */
namespace GarvoRix.Universe.Detail;

/// <summary>
/// The shrine buildings of the Far East: the torii gate, the pagoda and the stone lantern.
/// </summary>
public static class Shrines
{
    /// <summary>
    /// A torii: two lacquered pillars leaning in a little, black-footed, joined by a tie beam and
    /// a lacquered lintel under a black top beam whose ends sweep upward, with a gilded plaque
    /// between them.
    /// </summary>
    public static void Torii(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb lacquer)
    {
        var aspect = canvas.Aspect;
        // x is measured across in heights from the centre and h up in heights from the base.
        double X(double x) => u + x * height / aspect;
        double Y(double h) => baseV - h * height;
        var cap = Tint.Field(scene, Swatches.Shrines.ToriiCap, 1.0);
        var gilding = Tint.Field(scene, Swatches.Shrines.Gilding, 1.0);

        // A beam is lit along its top and shaded toward its underside.
        Rgb Beam(Rgb colour, double pv, double top, double bottom)
            => scene.Shade(colour, 0.3 - (pv - top) / (bottom - top) * 0.6);

        foreach (var side in new[] { -1.0, 1.0 })
        {
            // Each pillar stands at ±0.3 and leans in to ±0.27 under the lintel, 0.07 thick at the
            // foot and 0.06 at the head.
            double foot = side * 0.3, head = side * 0.27;
            var middle = X((foot + head) / 2);
            var half = 0.033 * height / aspect;
            canvas.FillPolygon(
            [
                new Vec(X(foot - 0.035), Y(0)), new Vec(X(head - 0.03), Y(0.84)),
                new Vec(X(head + 0.03), Y(0.84)), new Vec(X(foot + 0.035), Y(0)),
            ], (pu, _) => scene.Shade(lacquer, scene.Round(pu, middle, half) * 0.7));
            // The black sleeve at the foot is a little wider than the pillar.
            canvas.FillRect(X(foot - 0.042), Y(0.07), X(foot + 0.042), Y(0),
                (pu, _) => scene.Shade(cap, scene.Round(pu, X(foot), 0.042 * height / aspect) * 0.5));
        }

        // The tie beam runs through both pillars and out past them.
        canvas.FillRect(X(-0.4), Y(0.7), X(0.4), Y(0.65), (_, pv) => Beam(lacquer, pv, Y(0.7), Y(0.65)));
        // The plaque stands between the tie beam and the lintel: a black frame round a gilded face.
        canvas.FillRect(X(-0.05), Y(0.8), X(0.05), Y(0.7), scene.Shade(cap, 0));
        canvas.FillRect(X(-0.035), Y(0.785), X(0.035), Y(0.715), (_, pv) => Beam(gilding, pv, Y(0.785), Y(0.715)));
        // The lacquered lintel under the top beam.
        canvas.FillRect(X(-0.44), Y(0.86), X(0.44), Y(0.8), (_, pv) => Beam(lacquer, pv, Y(0.86), Y(0.8)));

        // The top beam: 0.07 thick, its ends lifting 0.06 as they run out to ±0.54, the lift
        // growing with the cube of the distance so the middle stays nearly straight.
        var top = new List<Vec>();
        var bottom = new List<Vec>();
        for (var i = 0; i <= 16; i++)
        {
            var x = -0.54 + 1.08 * i / 16;
            var lift = 0.06 * Math.Pow(Math.Abs(x) / 0.54, 3);
            top.Add(new Vec(X(x), Y(0.93 + lift)));
            bottom.Add(new Vec(X(x), Y(0.86 + lift)));
        }

        bottom.Reverse();
        canvas.FillPolygon([.. top, .. bottom], (_, pv) => Beam(cap, pv, Y(0.96), Y(0.86)));
    }

    /// <summary>
    /// A pagoda of <paramref name="tiers" /> storeys on a stone plinth, each storey narrower than
    /// the one below and hooded by a wide roof whose corners turn up, hung with gilded bells,
    /// under a ringed spire and its orb. Doors glow while the lights are on.
    /// </summary>
    public static void Pagoda(Canvas canvas, UniverseScene scene, double u, double baseV, double height,
        int tiers, Rgb walls, Rgb roofs)
    {
        var aspect = canvas.Aspect;
        double X(double x) => u + x * height / aspect;
        double Y(double h) => baseV - h * height;
        var stone = Tint.Field(scene, Swatches.Shrines.PagodaStone, 1.0);
        var gilding = Tint.Field(scene, Swatches.Shrines.Gilding, 1.0);
        var orb = Tint.Field(scene, Swatches.Shrines.SpireOrb, 1.0);
        var glow = Swatches.Shrines.LanternGlow;

        // The plinth: 0.05 tall and laid in courses.
        canvas.FillRect(X(-0.14), Y(0.05), X(0.14), Y(0), (pu, pv) => scene.Shade(stone,
            scene.Round(pu, u, 0.14 * height / aspect) * 0.5 + Texture.Bricks(pu, pv, aspect, height * 0.017) * 0.4));

        // The storeys share the height from 0.05 to 0.74; the spire takes the rest.
        var storey = 0.69 / tiers;
        double WallHalf(int tier) => 0.1 * (1 - 0.45 * tier / tiers);
        for (var tier = 0; tier < tiers; tier++)
        {
            var h0 = 0.05 + tier * storey;
            var eaveH = h0 + storey * 0.55;
            var half = WallHalf(tier);
            var halfU = half * height / aspect;

            // The wall runs up under the roof, so the roof's underside covers its top.
            canvas.FillRect(X(-half), Y(eaveH), X(half), Y(h0),
                (pu, _) => scene.Shade(walls, scene.Round(pu, u, halfU) * 0.6));
            // Corner posts, and a door in the middle that is lit while the lights are on.
            foreach (var side in new[] { -1.0, 1.0 })
                canvas.DrawLine(new Vec(X(side * half * 0.92), Y(h0)), new Vec(X(side * half * 0.92), Y(eaveH)),
                    0.012 * height, scene.Shade(roofs, -0.2));
            canvas.FillRect(X(-half * 0.3), Y(h0 + storey * 0.4), X(half * 0.3), Y(h0),
                scene.LightsOn ? glow : scene.Shade(walls, -0.85));
            if (scene.LightsOn)
                canvas.AddGlow(new Vec(u, Y(h0 + storey * 0.2)), storey * height * 0.8, glow, 0.25);

            // The roof rises from its eaves to the next storey's wall foot, which hides the join;
            // the top roof closes into a short peak under the spire instead.
            var last = tier == tiers - 1;
            var ridgeH = last ? h0 + storey * 1.2 : h0 + storey;
            var ridgeHalf = last ? 0.012 : WallHalf(tier + 1);
            // Each eave reaches out to 2.3 times its wall's half-width; its corners turn up 0.12 of
            // a storey and its underside hangs 0.08 of a storey below the eave line.
            var eave = half * 2.3;
            var tip = eaveH + storey * 0.12;
            var under = eaveH - storey * 0.08;
            // Halfway from corner to ridge the slope is drawn in by a fifth of its rise below the
            // straight line, so the roof sags, as these roofs do.
            var slopeX = (eave + ridgeHalf) / 2;
            var slope = (tip + ridgeH) / 2 - (ridgeH - tip) * 0.2;
            canvas.FillPolygon(
            [
                new Vec(X(-ridgeHalf), Y(ridgeH)), new Vec(X(-slopeX), Y(slope)), new Vec(X(-eave), Y(tip)),
                new Vec(X(-eave * 0.8), Y(under)), new Vec(X(eave * 0.8), Y(under)),
                new Vec(X(eave), Y(tip)), new Vec(X(slopeX), Y(slope)), new Vec(X(ridgeHalf), Y(ridgeH)),
            ], (pu, pv) => scene.Shade(roofs, scene.Round(pu, u, eave * height / aspect) * 0.5
                                              + (pv < Y(eaveH) ? 0.15 : -0.45)
                                              + Texture.Tiles(pu, pv, aspect, storey * height * 0.18) * 0.4));
            // A bell hangs from each upturned corner.
            foreach (var side in new[] { -1.0, 1.0 })
                canvas.FillCircle(new Vec(X(side * eave * 0.97), Y(tip - storey * 0.1)), 0.008 * height,
                    scene.Shade(gilding, 0.2));
        }

        // The spire: a gilded mast with nine rings, and the orb on top.
        var spireFoot = 0.74 + storey * 0.2;
        canvas.DrawLine(new Vec(u, Y(spireFoot)), new Vec(u, Y(0.97)), 0.012 * height, scene.Shade(gilding, 0));
        for (var ring = 0; ring < 9; ring++)
        {
            var h = spireFoot + 0.02 + ring * (0.9 - spireFoot) / 9;
            canvas.FillEllipse(new Vec(u, Y(h)), 0.028 * height / aspect, 0.005 * height, scene.Shade(gilding, 0.25));
        }

        var crown = new Vec(u, Y(0.97));
        var radius = 0.025 * height;
        canvas.FillCircle(crown, radius, (pu, pv) => scene.Shade(orb,
            scene.Round(pu, u, radius / aspect) * 0.6 + (crown.V - pv) / radius * 0.3));
    }

    /// <summary>
    /// A stone lantern: a foot, a post, a platform, the fire box with its window, a wide cap with
    /// turned-up corners and a jewel on top. Its window glows while the lights are on.
    /// </summary>
    public static void StoneLantern(Canvas canvas, UniverseScene scene, double u, double baseV, double height, Rgb stone)
    {
        var aspect = canvas.Aspect;
        double X(double x) => u + x * height / aspect;
        double Y(double h) => baseV - h * height;
        var glow = Swatches.Shrines.LanternGlow;

        // Every block is rounded across its own width and pitted by fine noise.
        Rgb Stone(double pu, double pv, double half, double tone)
            => scene.Shade(stone, scene.Round(pu, u, half * height / aspect) * 0.6 + tone
                                  + (scene.Noise.Fbm(pu * aspect * 200, pv * 200, 2) - 0.5) * 0.3);

        // The blocks go bottom up: the foot, the post, the platform and the fire box.
        canvas.FillRect(X(-0.17), Y(0.1), X(0.17), Y(0), (pu, pv) => Stone(pu, pv, 0.17, -0.1));
        canvas.FillRect(X(-0.06), Y(0.48), X(0.06), Y(0.1), (pu, pv) => Stone(pu, pv, 0.06, 0));
        canvas.FillRect(X(-0.16), Y(0.55), X(0.16), Y(0.48), (pu, pv) => Stone(pu, pv, 0.16, 0.1));
        canvas.FillRect(X(-0.11), Y(0.75), X(0.11), Y(0.55), (pu, pv) => Stone(pu, pv, 0.11, 0));
        canvas.FillRect(X(-0.055), Y(0.7), X(0.055), Y(0.6), scene.LightsOn ? glow : scene.Shade(stone, -0.85));

        // The cap overhangs to ±0.27 with its corners turned up, rising to a narrow top under the
        // jewel; it is lit on its upper face and dark beneath.
        canvas.FillPolygon(
        [
            new Vec(X(-0.05), Y(0.9)), new Vec(X(-0.27), Y(0.79)), new Vec(X(-0.22), Y(0.74)),
            new Vec(X(0.22), Y(0.74)), new Vec(X(0.27), Y(0.79)), new Vec(X(0.05), Y(0.9)),
        ], (pu, pv) => Stone(pu, pv, 0.27, pv < Y(0.77) ? 0.25 : -0.4));
        canvas.FillCircle(new Vec(u, Y(0.94)), 0.05 * height, (pu, pv) => Stone(pu, pv, 0.05, 0.15));

        if (scene.LightsOn)
            canvas.AddGlow(new Vec(u, Y(0.65)), height * 0.5, glow, scene.IsNight ? 0.45 : 0.2);
    }
}
