/*
 * Paints the floating-islands theme. Paint resets the per-scene waterfall budget, then picks one
 * of four layouts by the layout variant. Every layout builds its scene from repeated calls to
 * Island, which draws roots, the rocky underside, the cap, an optional waterfall and then its
 * staged props. Layouts draw back to front, so each call paints over what came before, and distant
 * isles are hazed by their far value. The ship layout takes its looks from a second random source
 * built from the recipe seed. No scene-random draws come after that source is created, so the
 * ship's looks don't change how the scene's own stream is consumed.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// Islands floating in the sky, optionally bridged into a floating town.
/// </summary>
public sealed class FloatingIslandsFeature : IUniverseFeature
{
    /// <summary>
    /// Paint sets this before any layout runs, and Island spends one per waterfall. It therefore
    /// caps waterfalls across all islands of one scene, not per island.
    /// </summary>
    private int _waterfallsLeft;

    /// <summary>
    /// The title and subject arrays are indexed by layout variant, in the same order as the cases
    /// in Paint: 1 is the castle, 2 the bridges, 3 the ship, and 0 the scattered isles.
    /// </summary>
    public static ThemeProfile Profile { get; } = new ThemeProfile(
        UniverseTheme.FloatingIslands,
        () => new FloatingIslandsFeature(),
        new ThemeHues(0.56, 0.58, 0.07, 0.30, 0.52, 0.18))
    {
        LayoutTitles = ["Floating Isles", "The Island Castle", "The Bridged Isles", "The Sky Ship"],
        LayoutSubjects = [Subject.Islands, Subject.Castle, Subject.Bridge, Subject.Vehicle],
        Ground = Ground.None,
        Setting = ThemeSetting.Sky,
        CanHaveOceanBelow = true,
        HasSeasons = true,
        Foreground = ForegroundKind.None,
    };

    public void Paint(Canvas canvas, UniverseScene scene)
    {
        _waterfallsLeft = 1 + scene.Random.Next(2);
        switch (scene.Layout.Variant)
        {
            case 1: GreatIsland(canvas, scene); break;
            case 2: BridgedIslands(canvas, scene); break;
            case 3: SkyShip(canvas, scene); break;
            default: Islets(canvas, scene); break;
        }
    }

    /// <summary>A sky ship moored beside an island, under one or two balloons.</summary>
    private void SkyShip(Canvas canvas, UniverseScene scene)
    {
        var p = scene.Palette;
        var r = scene.Random;
        double aspect = canvas.Aspect;

        // Three background isles, hazed by far between 0.40 and 0.60, are drawn first so the main
        // island and the ship paint over them.
        for (int i = 0; i < 3; i++)
        {
            double far = r.Range(0.40, 0.60);
            Island(canvas, scene, r.Range(0.08, 0.92), r.Range(0.25, scene.HorizonV), r.Range(0.05, 0.09),
                far, tower: false);
        }

        // The main island goes on the side away from the focus, and the ship hangs between it and
        // the focus. With focus 0.7 the island sits at u 0.12 to 0.25 and the ship to its right.
        bool onRight = scene.FocusU > 0.5;
        double islandHalf = r.Range(0.13, 0.17) * scene.Scale;
        double islandU = onRight ? r.Range(0.12, 0.25) : r.Range(0.75, 0.88);
        double islandV = r.Range(0.50, 0.58);
        Island(canvas, scene, islandU, islandV, islandHalf, 0, tower: r.Chance(0.6));

        // The ship, moored off the island's edge.
        var h = r.Range(0.3, 0.38) * scene.Scale;
        // h is a fraction of canvas height, and dividing by aspect turns the half-length into u
        // units. With h 0.34 and aspect 1.5, hHalf is about 0.113.
        double hHalf = h * 0.5 / aspect;
        // Offsets the hull centre by the island's half-width, the hull's half-length and a 0.04
        // gap. With islandU 0.2, islandHalf 0.15 and hHalf 0.113, u is about 0.503, so the hull clears the
        // island's edge by 0.04.
        double u = islandU + (onRight ? 1 : -1) * (islandHalf + hHalf + 0.04);
        double v = islandV + r.Range(0.0, 0.03);
        double depth = h * 0.22;
        double bow = onRight ? 1 : -1;
        // A separate stream seeded by the recipe seed XORed with a fixed constant. Every look draw
        // below happens in a fixed order, so adding, removing or reordering one changes every
        // later choice for the same seed.
        var look = new SeededRandomSource(scene.Recipe.Seed ^ Salts.SkyShipLook);
        Rgb wood = Swatches.FloatingIslands.Hull.Lerp(p.Stone, 0.15)
            .Lerp(Swatches.FloatingIslands.DarkHull, look.Range(0.0, 0.6));
        Rgb[] sails = Swatches.FloatingIslands.SailColours;
        Rgb sailcloth = sails[look.Next(sails.Length)];
        bool stripedSails = look.Chance(0.3);
        Rgb paint = Rgb.FromHsv(look.NextDouble(), 0.6, 0.6);
        Rgb balloonCloth = p.Accent.Lerp(Rgb.FromHsv(look.NextDouble(), 0.55, 0.75), 0.6);

        // Its balloon: one round, one long and flat, or a pair.
        int envelope = look.Next(3);
        // The mast count is drawn before any Balloon runs. Each Balloon call draws from look
        // itself, and case 2 calls it twice.
        int masts = look.Chance(0.4) ? 2 : 1;
        switch (envelope)
        {
            case 0:
                Balloon(u, v - h * 0.85, hHalf * 0.95, h * 0.2);
                break;
            case 1:
                Balloon(u, v - h * 0.8, hHalf * 1.25, h * 0.13);
                break;
            case 2:
                Balloon(u - hHalf * 0.5, v - h * 0.82, hHalf * 0.5, h * 0.15);
                Balloon(u + hHalf * 0.5, v - h * 0.88, hHalf * 0.5, h * 0.15);
                break;
        }

        // A local function, callable above its declaration, that captures the hull centre, hHalf,
        // wood and look. Ropes run from the envelope's lower part to four points along the hull's
        // rim and are drawn first, so the envelope covers their tops.
        void Balloon(double cu, double cv, double half, double rise)
        {
            // Ropes down to the rim.
            foreach (double s in new[] { -0.8, -0.3, 0.3, 0.8 })
                canvas.DrawLine(
                    new Vec(cu + s * half * 0.8, cv + rise * 0.6),
                    new Vec(u + s * hHalf * 0.75, v), 0.0015, wood.Darken(0.5));

            bool striped = look.Chance(0.4);
            Rgb baseCloth = scene.IsNight || scene.Weather == Weather.Storm
                ? balloonCloth.Lerp(p.SkyTop, 0.45)
                : balloonCloth;
            canvas.FillRect(cu - half, cv - rise, cu + half, cv + rise, (pu, pv) =>
            {
                // Normalises the pixel to the envelope's ellipse; pixels outside the unit ellipse
                // get null instead of a colour.
                double ex = (pu - cu) / half;
                double ev = (pv - cv) / rise;
                if (Math.Abs(ex) > 1 || ex * ex + ev * ev > 1) return null;
                double dome = Math.Sqrt(Math.Max(0, 1 - ex * ex - ev * ev));
                // asin turns ex back into an angle, so the gores crowd toward the edges as on a
                // sphere. For example, ex 0.5 gives asin 0.524, times 4 is 2.094, sine 0.866,
                // which is a lighter stripe when striped. Values near zero mark seams darkened by
                // 0.3.
                double stripe = Math.Sin(Math.Asin(Math.Clamp(ex, -1, 1)) * 4.0);
                double segSeam = Math.Abs(stripe) < 0.12 ? -0.3 : 0;
                Rgb cloth = striped && stripe > 0 ? baseCloth.Lerp(Rgb.White, 0.35) : baseCloth;
                // The light direction follows scene.LightSide. The cloth is brighter where the
                // dome bulges and toward the top, and darker toward the rim.
                double shade = -ex * scene.LightSide * 0.5 + dome * 0.3 - ev * 0.35 - (1 - dome) * 0.45;
                return scene.Shade(cloth, shade + segSeam);
            });
            // A thin wooden band across the envelope's bottom, where the ropes meet it.
            canvas.FillRect(cu - half * 0.3, cv + rise - 0.002, cu + half * 0.3, cv + rise + 0.004,
                wood.Darken(0.2));
        }

        // One or two masts, each with two sails and the first with a pennant.
        double[] mastUs = masts == 1
            ? [u]
            : [u - bow * hHalf * 0.35, u + bow * hHalf * 0.3];
        for (int mi = 0; mi < mastUs.Length; mi++)
        {
            double mu = mastUs[mi];
            // With two masts the second is 0.8 as tall, and both masts' sails narrow to 0.6 of
            // their width so the pair fits along one hull.
            double tall = masts == 2 && mi == 1 ? 0.8 : 1.0;
            double mastTop = v - h * 0.55 * tall;
            canvas.DrawLine(new Vec(mu, v), new Vec(mu, mastTop), 0.004, wood.Darken(0.3));
            double spread = (masts == 1 ? 1.0 : 0.6) * tall;
            // The upper sheet runs from just below the mast top to 0.28h above the deck, and the
            // lower from 0.26h to 0.04h above it, with both scaled by tall.
            var sheets = new (double Top, double Bottom, double Width)[]
            {
                (mastTop + h * 0.04, v - h * 0.28 * tall, 0.7),
                (v - h * 0.26 * tall, v - h * 0.04, 0.9),
            };
            foreach (var (top, bottom, width) in sheets)
            {
                double sw = hHalf * width * 0.6 * spread;
                var sail = new List<Vec> { new Vec(mu - sw, top) };
                // Starts at the straight edge at mu - sw, adds nine points down the far edge that
                // bulge toward the bow by up to 0.15 sw at mid-height, then returns to the bottom
                // of the straight edge.
                for (int k = 0; k <= 8; k++)
                {
                    double t = k / 8.0;
                    sail.Add(new Vec(mu + sw + bow * Math.Sin(t * Math.PI) * sw * 0.15,
                        top + (bottom - top) * t));
                }
                sail.Add(new Vec(mu - sw, bottom));
                canvas.FillPolygon(sail, (pu, pv) =>
                {
                    // Splits the sheet's width of 2sw into four bands of sw*0.5, and bands 1 and 3
                    // take the painted mix. With sw 0.04, a pixel at the mast gives (0 + 0.04) /
                    // 0.02 = 2, which is band 2 and plain.
                    Rgb c = stripedSails && (int)Math.Floor((pu - mu + sw) / (sw * 0.5)) % 2 == 1
                        ? sailcloth.Lerp(paint, 0.6)
                        : sailcloth;
                    return scene.Shade(c, (pu - mu) / sw * bow * 0.3 +
                        Math.Sin((pv - top) / (bottom - top) * Math.PI) * 0.15);
                });
                canvas.DrawLine(new Vec(mu - sw, top), new Vec(mu + sw, top), 0.002, wood.Darken(0.2));
            }
            if (mi == 0)
            {
                // Only the first mast carries a pennant, and it streams away from the bow.
                Rgb pennant = look.Chance(0.5) ? paint.Lighten(0.2) : Swatches.FloatingIslands.Pennant;
                canvas.FillPolygon(
                    [new Vec(mu, mastTop), new Vec(mu - bow * h * 0.12 / aspect, mastTop + h * 0.015),
                        new Vec(mu, mastTop + h * 0.03)],
                    pennant);
            }
        }

        // The deck line, raked up at both ends.
        var hull = new List<Vec>();
        // Seventeen deck points, with the ends lifted by how far along*bow passes -0.6 at the stern
        // or 0.75 at the bow. With h 0.34 the stern end rises 0.4*0.12h, about 0.016, and the bow
        // end 0.25*0.1h, about 0.0085.
        for (int i = 0; i <= 16; i++)
        {
            double along = -1 + 2 * (i / 16.0);
            double rake = (along * bow < -0.6 ? (-along * bow - 0.6) * h * 0.12 : 0) +
                (along * bow > 0.75 ? (along * bow - 0.75) * h * 0.1 : 0);
            hull.Add(new Vec(u + along * hHalf, v - rake));
        }
        // Back along the keel, rounded underneath.
        for (int i = 16; i >= 0; i--)
        {
            // The keel returns right to left at 0.92 of the deck width. sqrt(1 - along^6) keeps the
            // bottom nearly flat and rounds it only near the ends: along 0.9 gives 0.685 of full
            // depth.
            double along = -1 + 2 * (i / 16.0);
            hull.Add(new Vec(u + along * hHalf * 0.92,
                v + depth * Math.Sqrt(Math.Max(0, 1 - Math.Pow(along, 6)))));
        }
        // Planking, with a painted band below the rail on most hulls.
        double bandTop = v + depth * look.Range(0.18, 0.30);
        bool painted = look.Chance(0.7);
        canvas.FillPolygon(hull, (pu, pv) =>
        {
            // Plank seams fall where the sine nears zero, every depth/5 below the deck line.
            double rib = Math.Abs(Math.Sin((pv - v) / depth * Math.PI * 5)) < 0.12 ? -0.35 : 0;
            Rgb c = painted && pv > bandTop && pv < bandTop + depth * 0.16 ? paint : wood;
            return scene.Shade(c, (v - pv) / depth * 0.4 + rib + (scene.Noise.Fbm(pu * aspect * 80, pv * 20, 2) - 0.5) * 0.25);
        });
        canvas.FillRect(u - hHalf, v - 0.004, u + hHalf, v + 0.002, scene.Shade(wood, 0.4));

        // Portholes along the waterline.
        if (look.Chance(0.7))
        {
            Rgb light = scene.LightsOn ? Swatches.LampGlass : scene.Shade(Swatches.BlueGlass, -0.2);
            int portholes = 4 + look.Next(3);
            for (int i = 0; i < portholes; i++)
            {
                // Spaces the portholes evenly from -0.65 to 0.65 of hHalf. Four holes land at
                // -0.65, about -0.22, 0.22 and 0.65.
                Vec at = new Vec(u + (-0.65 + 1.3 * i / (portholes - 1)) * hHalf, v + depth * 0.55);
                canvas.FillCircle(at, h * 0.016, wood.Darken(0.5));
                canvas.FillCircle(at, h * 0.011, light);
            }
        }

        // A deckhouse aft, with a painted roof and a window.
        if (look.Chance(0.6))
        {
            // Aft, 0.75 hHalf from the hull centre on the side away from the bow.
            double houseU = u - bow * hHalf * 0.75;
            double houseHalf = hHalf * 0.18;
            double houseTopV = v - h * 0.13;
            // Its walls.
            canvas.FillRect(houseU - houseHalf, houseTopV, houseU + houseHalf, v - h * 0.04,
                scene.Shade(wood, 0.15));
            // Its roof.
            canvas.FillRect(houseU - houseHalf * 1.2, houseTopV - 0.004, houseU + houseHalf * 1.2, houseTopV,
                scene.Shade(paint, 0.1));
            // Its window.
            canvas.FillRect(houseU - houseHalf * 0.4, houseTopV + h * 0.025, houseU + houseHalf * 0.4,
                houseTopV + h * 0.055, scene.LightsOn ? Swatches.LampGlass : scene.Shade(Swatches.BlueGlass, -0.2));
        }

        // A gilded figurehead at the prow.
        if (look.Chance(0.6))
        {
            Rgb fig = Swatches.FloatingIslands.Gilt;
            // Just past the hull's bow end, with the tip leaning forward and up.
            double prowX = u + bow * hHalf * 1.02;
            Vec tip = new Vec(prowX + bow * h * 0.06 / aspect, v - h * 0.05);
            canvas.DrawLine(new Vec(prowX - bow * 0.004, v + depth * 0.2), tip, 0.005,
                scene.Shade(fig, 0.2));
            canvas.FillCircle(tip, h * 0.015, scene.Shade(fig, 0.3));
        }

        // A screw at the stern, or nothing at all, since propellers are optional.
        if (look.Chance(0.5))
        {
            Vec hub = new Vec(u - bow * hHalf * 1.05, v + depth * 0.35);
            for (int i = 0; i < 3; i++)
            {
                // Three blades 120 degrees apart, turned by 0.4 radians. They are short in u and
                // long in v, so the screw reads as seen from the side.
                double bladeAngle = i * 2 * Math.PI / 3 + 0.4;
                canvas.DrawLine(hub, new Vec(hub.U + Math.Cos(bladeAngle) * h * 0.012,
                    hub.V + Math.Sin(bladeAngle) * h * 0.07), h * 0.018, scene.Shade(Swatches.FloatingIslands.PropellerBlade, 0.1));
            }
            canvas.FillCircle(hub, h * 0.014, scene.Shade(Swatches.FloatingIslands.PropellerHub, 0.2));
        }

        // Lamps at the ends. Night or day, a boat that hangs in the sky carries some.
        foreach (double end in new[] { -1.0, 1.0 })
        {
            // The lamps are drawn whether or not the lights are on; only the glow strength
            // changes, 0.45 lit against 0.2.
            Vec lamp = new Vec(u + end * hHalf * 0.95, v - h * 0.06);
            canvas.FillCircle(lamp, h * 0.018, Swatches.WindowLight);
            canvas.AddGlow(lamp, h * 0.15, Swatches.Firelight, scene.LightsOn ? 0.45 : 0.2);
        }

        // And its moorings.
        double halyard = islandU + (onRight ? 1 : -1) * islandHalf * 0.95;
        // The halyard sits on the island edge that faces the ship. A thick line runs from just
        // below the island top to the deck, and a thin one from above it to the stern end.
        canvas.DrawLine(new Vec(halyard, islandV + 0.004), new Vec(u - bow * hHalf * 0.8, v),
            0.004, wood.Lighten(0.1));
        canvas.DrawLine(new Vec(halyard, islandV - 0.010), new Vec(u - bow * hHalf, v - h * 0.1),
            0.0015, wood.Darken(0.4));
    }

    /// <summary>
    /// Distant isles go at the edges, then one wide island at the focus. Its castle comes in
    /// through the decorate callback, and Island is told to add no trees of its own.
    /// </summary>
    private void GreatIsland(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        // Idle distant isles, each at its own altitude.
        for (int i = 0; i < 3; i++)
        {
            double far = r.Range(0.30, 0.55);
            // Side isles take the outer fifths of the frame, on either side of the central island
            // at the focus.
            double iu = r.Chance(0.5) ? r.Range(0.05, 0.25) : r.Range(0.75, 0.95);
            Island(canvas, scene, iu, r.Range(0.20, 0.45),
                r.Range(0.04, 0.07) * (1 - far), far, tower: false);
        }

        double center = scene.FocusU;
        double v = r.Range(0.5, 0.58);
        double half = r.Range(0.24, 0.3);
        var p = scene.Palette;
        Rgb roof = Rgb.FromHsv(r.Chance(0.5) ? 0 : 0.62, 0.55, 0.55);
        // The wall spans plus or minus 0.55 half around the centre. With half 0.27, width is
        // 0.297.
        double width = half * 1.1;
        double baseV = v - 0.004;
        // The castle on the island's top: two round towers and a keep along a wall.
        void Battlements(Stage top)
        {
            // The footprint's half-width covers the wall plus one round tower's radius of
            // width*0.11.
            top.PlaceFixed(PropKind.Structure, new Footprint(center, baseV,
                width / 2 + width * 0.11, 0.02), (c, s) =>
            {
                double battTop = baseV - 0.06 - 0.016;
                for (int i = 0; i < 3; i++)
                {
                    // i of 0, 1 and 2 gives center - width/2, center and center + width/2: towers
                    // at the wall ends and the keep in the middle.
                    double tu = center - width / 2 + width * i / 2;
                    if (i == 1)
                        Castles.Keep(c, s, tu, baseV, width * 0.22, 0.18, p.Stone, battTop);
                    else
                        Castles.RoundTower(c, s, tu, baseV, width * 0.11, 0.12, p.Stone, roof, battTop);
                }
                Castles.Wall(c, s, center, width, baseV, 0.06, p.Stone);
            });
            // Trees around the walls.
            for (int i = 0; i < 4; i++)
            {
                // Trees stand 0.605 to 0.95 half from the centre, from just inside the towers'
                // outer edges out toward the rim.
                double tu = center + (r.Chance(0.5) ? -1 : 1) *
                    r.Range(width * 0.55, half * 0.95);
                double size = r.Range(0.05, 0.07);
                top.Place(PropKind.Standing, Footprint.Round(tu, v, size * 0.07 / canvas.Aspect, canvas.Aspect), (c, s) =>
                    Flora.RoundTree(c, s, tu, v, size, p.Foliage));
            }
        }

        Island(canvas, scene, center, v, half, 0, tower: false, trees: false, decorate: Battlements);
    }

    /// <summary>A chain of small isles, each with a cottage, and rope bridges between them.</summary>
    private void BridgedIslands(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        int count = 3 + r.Next(2);
        // Spread evenly across the frame, with a little jitter.
        var isles = new List<(double U, double V, double Half)>();
        for (int i = 0; i < count; i++)
        {
            // Spaces the isles evenly from 0.12 to 0.88. Three isles land at 0.12, 0.50 and 0.88,
            // and four at 0.12, about 0.37, 0.63 and 0.88, each jittered by up to 0.03.
            double u = 0.12 + 0.76 * i / (count - 1) + r.Range(-0.03, 0.03);
            isles.Add((u, r.Range(0.38, 0.55), r.Range(0.07, 0.10)));
        }

        // Bridges first, so the islands lie over their ends.
        var ends = new List<Vec>();
        for (int i = 0; i + 1 < isles.Count; i++)
        {
            // Each bridge end sits 0.8 of the island's half inward from the facing edge, so both
            // ends land on rock.
            var a = new Vec(isles[i].U + isles[i].Half * 0.8, isles[i].V);
            var b = new Vec(isles[i + 1].U - isles[i + 1].Half * 0.8, isles[i + 1].V);
            Bridges.Rope(canvas, scene, a.U, a.V, b.U, b.V);
            ends.Add(a);
            ends.Add(b);
        }

        foreach (var (u, v, half) in isles)
        {
            // A settlement on every island, not one special one.
            double hu = u + r.Range(-0.3, 0.3) * half;
            double size = r.Range(0.035, 0.045);
            Rgb roof = Rgb.FromHsv(r.Range(0, 0.08), 0.55, 0.55);
            Island(canvas, scene, u, v, half, 0, tower: false, decorate: top => top.PlaceFixed(
                PropKind.Standing, Cottage.FootprintOf(hu, v - 0.003, size, canvas.Aspect), (c, s) =>
                Kingdom.KingdomScenery.House(c, s, hu, v - 0.003, size, roof)));
        }

        // Lamps on the bridge ends.
        foreach (var e in ends)
            Bridges.Post(canvas, scene, e.U, e.V + 0.004);
    }

    private void Islets(Canvas canvas, UniverseScene scene)
    {
        var r = scene.Random;
        int count = 3 + r.Next(4);
        var islets = new List<(double U, double V, double Half, double Far)>();
        for (int i = 0; i < count; i++)
        {
            // count/2 is integer division, so of 5 islets the first 2 are distant (far 0.35 to
            // 0.55) and the rest near (0 to 0.15). Size also shrinks by (1 - far).
            double far = i < count / 2 ? r.Range(0.35, 0.55) : r.Range(0.0, 0.15);
            islets.Add((r.Range(0.08, 0.92), r.Range(0.22, scene.HorizonV + 0.05), r.Range(0.07, 0.16) * (1 - far), far));
        }
        // Sorts descending by far, so distant islets paint first and near ones over them.
        islets.Sort((a, b) => b.Far.CompareTo(a.Far));

        // A tower stands only on the largest island.
        double greatest = islets.Max(island => island.Half);
        foreach (var (u, v, half, far) in islets)
        {
            FloatingRock.Debris(canvas, scene, u, v, half, far);
            Island(canvas, scene, u, v, half, far,
                tower: half == greatest && r.Chance(0.6));
        }
    }

    /// <summary>
    /// u is the island's centre, v its top edge and half its half-width in u units. far fades
    /// colours toward haze, and decorate receives the island's stage after any tower and before the
    /// trees.
    /// </summary>
    private void Island(Canvas canvas, UniverseScene scene, double u, double v,
        double half, double far, bool tower, bool trees = true,
        Action<Stage>? decorate = null)
    {
        var p = scene.Palette;
        var r = scene.Random;
        double aspect = canvas.Aspect;
        Rgb stone = p.Stone.Darken(0.25).Lerp(p.Haze, far);        // the cliff
        Rgb land = Swatches.PloughedEarth.Lerp(p.GroundBottom, 0.3).Lerp(p.Haze, far); // the top
        Rgb turf = p.Foliage.Lighten(0.15).Lerp(p.Haze, far);      // and the grass along its edge

        // The roots first, so the rock body covers their tops.
        double rootDepth = half * r.Range(1.2, 1.9) * aspect;
        FloatingRock.Roots(canvas, scene, u, v, half, rootDepth, land, far, 4 + r.Next(4));

        // The rocky underside, tapering to a jagged point.
        var hull = new List<Vec> { new Vec(u - half, v) };
        // Eight interior points at steps of 2half/9, lowest near the middle. At i 4, |x - u| is
        // half/9, so rim is 0.889 and rim^0.8 about 0.910, then jittered by 0.55 to 1.
        for (int i = 1; i < 9; i++)
        {
            double x = u - half + 2 * half * i / 9;
            double rim = 1 - Math.Abs((x - u) / half);
            hull.Add(new Vec(x, v + rootDepth * Math.Pow(rim, 0.8) * r.Range(0.55, 1.0)));
        }
        hull.Add(new Vec(u + half, v));

        canvas.FillPolygon(hull, FloatingRock.Underside(scene, aspect, u, v, half, rootDepth, stone, land));

        // And the top.
        FloatingRock.Cap(canvas, scene, u, v, half, land, turf, far);

        // A waterfall over the rim of a near island, a limited number per scene.
        if (_waterfallsLeft > 0 && far < 0.35 && r.Chance(0.5))
        {
            _waterfallsLeft--;
            double fu = u + (r.Chance(0.5) ? -1 : 1) * half * r.Range(0.6, 0.9);
            // The fall's foot is capped at 0.97, and it drops on whichever side of centre fu lies.
            double fv = Math.Min(0.97, v + r.Range(0.18, 0.35));
            Rgb ice = p.SkyHorizon.Lighten(0.4).Lerp(p.Haze, far * 0.5);
            Waterfall.Fall(canvas, scene, fu, v + 0.003, fv, r.Range(0.012, 0.018) * (1 - far), ice,
                fu < u ? -1 : 1, Liquid.Water, 0, intoMist: true);
        }

        // The stage's filter tests only u, keeping props within 0.9 half of the centre.
        var stage = new Stage(canvas, scene,
            (pu, pv) => Math.Abs(pu - u) <= half * 0.9); // keep to the cliff's face
        if (tower)
        {
            double towerU = u + half * r.Range(-0.3, 0.3);
            double towerSize = half * 0.5;
            // A round footprint under the tower.
            stage.PlaceFixed(PropKind.Structure, Footprint.Round(
                towerU, v - 0.004, towerSize * 0.3, aspect), (c, s) =>
                Castles.WizardTower(c, s, towerU, v - 0.004, towerSize, far));
        }

        // decorate runs after the tower and before the trees, so its placements come first among
        // them.
        decorate?.Invoke(stage);

        // Trees on the green, frontmost among the island's own.
        int treeCount = trees ? 1 + r.Next(4) : 0;
        for (int i = 0; i < treeCount; i++)
        {
            double tu = u + r.Range(-0.75, 0.75) * half;
            double size = r.Range(0.035, 0.07) * (1 - far);
            Rgb leaves = p.Foliage.Lerp(p.Haze, far);
            // A conifer on occasion.
            bool round = r.Chance(0.6);
            stage.Place(PropKind.Standing, Footprint.Round(tu, v, size * 0.07 / aspect, aspect), (c, s) =>
            {
                if (round) Flora.RoundTree(c, s, tu, v, size, leaves);
                else NorthernTrees.Conifer(c, s, tu, v, size * 1.2, leaves.Darken(0.1));
            });
        }

        // Called once, after the tower, the decorate callback and the trees have all been placed
        // on the stage.
        stage.Paint();
    }
}
