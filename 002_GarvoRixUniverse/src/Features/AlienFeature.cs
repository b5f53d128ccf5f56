/*
 * Paints an alien scene in one of four layouts, chosen by the scene's layout variant, and for the
 * first two layouts also a planet in the sky. Paint switches on the variant and draws variants 1
 * and 2 and the default layout here; variant 3 goes to another painter. PaintSky seeds its own
 * random source from the recipe seed, so the planet's place, size and hue do not depend on how
 * much of the shared random source other painting has used. The layout structures take their
 * values from the shared source, and each draws its sky or depth cues first and its floating motes
 * last.
 */
using System.Collections.Generic;
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Features.Alien;
using GarvoRix.Universe.Staging;
using GarvoRix.Universe.Themes;
using GarvoRix.Universe.Variety;

namespace GarvoRix.Universe.Features;

/// <summary>
/// The other-dimension scene, with four seed-chosen layouts: crystal spires and
/// umbrella trees around pools, a fungus forest with its caps sorted back to front,
/// floating monoliths over a glowing floor grid, and a riven arch. The first two
/// also put a soft planet in the sky.
/// </summary>
public sealed class AlienFeature : IUniverseFeature
{
    /// <summary>
    /// The titles and subjects are listed in the same order as the variants Paint handles, and the
    /// planet layouts 0 and 1 are the two cases PaintSky draws. Strange water makes the lake take
    /// an accent-based tint.
    /// </summary>
    public static ThemeProfile Profile { get; } = new(UniverseTheme.AlienDimension, () => new AlienFeature(),
        new ThemeHues(0.86, 0.46, 0.8, 0.42, 0.92, 0.18))
    {
        LayoutTitles = ["A Strange Dimension", "A Fungus Forest", "The Floating Monoliths", "The Riven Arch"],
        LayoutSubjects = [Subject.Crystals, Subject.Fungi, Subject.Stones, Subject.Arches],
        Ground = Ground.Flowers,
        PlanetLayouts = [0, 1],
        BlueHourNights = false,
        HasLakes = true,
        Scatter = GroundScatter.Flowers,
        Mossy = false,
        Water = WaterKind.Strange,
    };

    /// <summary>Paints the structures of the scene's layout.</summary>
    public void Paint(Canvas canvas, UniverseScene scene)
    {
        // Any variant other than 1 to 3, including 0, takes the spires layout.
        switch (scene.Layout.Variant)
        {
            case 1:
                FungusForest(canvas, scene);
                break;
            case 2:
                Monoliths(canvas, scene);
                break;
            case 3:
                RiftArchLayout.Paint(canvas, scene);
                break;
            default:
                PlanetAndSpires(canvas, scene);
                break;
        }
    }

    public void PaintSky(Canvas canvas, UniverseScene scene)
    {
        // The XOR with a fixed constant gives a random stream separate from the scene's shared
        // source.
        var random = new SeededRandomSource(scene.Recipe.Seed ^ Salts.AlienPlanets);
        // Other variants leave the sky without a planet.
        switch (scene.Layout.Variant)
        {
            case 0:
            {
                var at = new Vec(random.Range(0.2, 0.8), random.Range(0.18, 0.30));
                var size = random.Range(0.07, 0.115);
                // The centre is moved clear of the sun before drawing. Variant 1's planet below is
                // smaller, higher and paler.
                Detail.Planets.Planet(canvas, scene, random, ClearOfTheLight(canvas, scene, at, size), size,
                    Rgb.FromHsv(random.NextDouble(), 0.45, 0.85));
                break;
            }
            case 1:
            {
                var at = new Vec(random.Range(0.15, 0.85), random.Range(0.12, 0.20));
                var size = random.Range(0.06, 0.09);
                Detail.Planets.Planet(canvas, scene, random, ClearOfTheLight(canvas, scene, at, size), size,
                    Rgb.FromHsv(random.NextDouble(), 0.3, 0.9));
                break;
            }
        }
    }

    /// <summary>
    /// Moves a soft planet's centre aside where it would overlap the sun, so a
    /// pale face over the sun does not read as a second sun.
    /// </summary>
    static Vec ClearOfTheLight(Canvas canvas, UniverseScene scene, Vec at, double radius)
    {
        var sun = scene.Light;
        // The keep-out distance between centres, in height units: a radius of 0.1 with a sun
        // radius of 0.03 gives 0.23 + 0.066 = 0.296.
        var reach = radius * 2.3 + scene.CelestialRadius * 2.2;
        var across = at.V - sun.V;
        if (Math.Abs(across) >= reach)
        {
            return at;
        }

        // Half the chord of the circle that matters on this row.
        var halfChord = Math.Sqrt(reach * reach - across * across) / canvas.Aspect;
        if (Math.Abs(at.U - sun.U) >= halfChord)
        {
            return at;
        }

        // The planet is pushed to the chord's edge on the side where it already lies. If that
        // lands outside 0.08..0.92 the other side is tried, and the result is clamped to that
        // band. For example, with the sun at 0.8, a half-chord of 0.186 and the planet at 0.85,
        // 0.986 is too far right, so the planet moves to 0.614.
        var side = at.U >= sun.U ? 1.0 : -1.0;
        var against = sun.U + side * halfChord;
        if (against < 0.08 || against > 0.92)
        {
            against = sun.U - side * halfChord;
        }

        // Only U changes; the planet keeps its height.
        return at with { U = Math.Clamp(against, 0.08, 0.92) };
    }

    static void FungusForest(Canvas canvas, UniverseScene scene)
    {
        var theme = scene.Palette;
        var random = scene.Random;
        var aspect = canvas.Aspect;
        // Caps are gathered first so they can be sorted before any painting.
        var caps = new List<(double u, double v, double height)>();
        for (var i = 0; i < 12; i++)
        {
            var u = random.Range(0, 1.0);
            var t = random.NextDouble();
            // t places the foot from the ground line down to 0.25 below it, and it also grows the
            // height, so nearer fungi are taller: 0.12 times scale at t = 0 and 0.47 at t = 1.
            var v = scene.GroundV(u) + t * 0.25;
            // Candidates with no land under them are dropped, so fewer than twelve may be painted.
            if (scene.IsLandAt(u, 0.02))
            {
                caps.Add((u, v, (0.12 + t * 0.35) * scene.Scale));
            }
        }

        // Sorting by v stages the farther, higher feet first, so nearer fungi are staged after
        // them.
        caps.Sort((a, b) => a.v.CompareTo(b.v));
        // Every random value is drawn outside the closures handed to the stage, so the order of
        // draws from scene.Random does not depend on when the stage runs them.
        var stage = new ShadowPass(canvas, scene);
        foreach (var (u, v, height) in caps)
        {
            var cap = Rgb.FromHsv(random.NextDouble(), 0.55, 0.85);
            // When the chance fails, a cluster of small fungi stands in place of one large one.
            if (!random.Chance(0.65))
            {
                var smallCount = 3 + random.Next(3);
                for (var k = 0; k < smallCount; k++)
                {
                    // Spread sideways by up to a quarter of the height, divided by aspect to keep
                    // it in u units.
                    var su = u + random.Range(-1.0, 1.0) * height * 0.25 / aspect;
                    var sv = v + random.Range(-0.004, 0.006);
                    var sh = height * random.Range(0.18, 0.32);
                    var smallCap = cap.Lerp(Rgb.FromHsv(random.NextDouble(), 0.5, 0.85), 0.3);
                    stage.Paint(FootLine.Level(sv), ShadowCast.Soft, () => Fungi.SmallFungus(canvas, scene, su, sv, sh, smallCap));
                }

                continue;
            }

            var stalk = cap.Lerp(Swatches.Bone, 0.6);
            // The stalk is a quad 1.4 times wider at the foot than at the top, and the lean shifts
            // its top sideways.
            var stalkHalf = height * 0.05 / aspect;
            var lean = random.Range(-0.12, 0.12) * height / aspect;
            var top = v - height;
            var at = new Vec(u + lean, top);
            var capHalf = height * random.Range(0.3, 0.45) / aspect;
            stage.Paint(FootLine.Level(v), ShadowCast.Soft, () =>
            {
                canvas.FillPolygon([new Vec(u - stalkHalf * 1.4, v), new Vec(u + stalkHalf * 1.4, v),
                    new Vec(u + lean + stalkHalf, top), new Vec(u + lean - stalkHalf, top)],
                    (pu, pv) => scene.Shade(stalk, scene.Round(pu, u + lean * (v - pv) / height, stalkHalf) * 0.6
                        + Math.Sin((pv - top) * 300) * 0.05));
                // The cap outline starts at its left rim and arcs over the top. The 0.004 drops
                // the rim just below the stalk top, so the cap covers it.
                var points = new List<Vec> { new(at.U - capHalf, at.V + 0.004) };
                points.AddRange(Shapes.ArcTop(at.U, at.V + 0.004, capHalf, height * 0.16, 20));
                canvas.FillPolygon(points, (pu, pv) => scene.Shade(cap,
                    scene.Round(pu, at.U, capHalf) * 0.6 + (at.V - pv) / (height * 0.16) * 0.3));
                // Thirteen gill lines run from the rim toward the middle, each ending at half its
                // spread and 0.012 lower.
                for (var k = -6; k <= 6; k++)
                {
                    canvas.DrawLine(new Vec(at.U + k * capHalf / 7, at.V + 0.004),
                        new Vec(at.U + k * capHalf / 14, at.V + 0.016), 0.0012, scene.Shade(cap, -0.6), 1.0);
                }

                canvas.AddGlow(new Vec(at.U, at.V + 0.012), capHalf * aspect * 0.8, cap.Lighten(0.3),
                    scene.LightsOn ? 0.3 : 0.12);
            });
        }

        // The staged fungi are applied before the motes, so the motes sit over them.
        stage.Apply();
        for (var i = 0; i < 50; i++)
        {
            var mote = new Vec(random.NextDouble(), random.Range(0.2, 0.95));
            canvas.AddGlow(mote, 0.008, theme.Accent.Lighten(0.5), 0.4);
        }
    }

    static void Monoliths(Canvas canvas, UniverseScene scene)
    {
        var theme = scene.Palette;
        var random = scene.Random;
        var aspect = canvas.Aspect;
        // The first monolith is the large one over the focus; the rest are scattered.
        var list = new List<(Vec at, double size)>();
        // Entry 0 is the big one: it sits over the focus, 0.15 above the horizon, at size 0.15.
        // The conditional evaluates only its chosen branch, so that entry takes no random draws.
        // The other five are placed at random in the sky between 0.12 and the horizon.
        for (var i = 0; i < 6; i++)
        {
            var isCentrepiece = i == 0;
            var at = new Vec(isCentrepiece ? scene.FocusU : random.Range(0.08, 0.92),
                isCentrepiece ? scene.HorizonV - 0.15 : random.Range(0.12, scene.HorizonV));
            list.Add((at, (isCentrepiece ? 0.15 : random.Range(0.05, 0.09)) * scene.Scale));
        }

        // Depth cues first: a grid on the floor, lines between them.
        var body = theme.Stone.Darken(0.55).Lerp(theme.SkyTop, 0.3);
        var edge = theme.Accent.Lighten(0.4);
        var vanishing = new Vec(scene.FocusU, scene.HorizonV - 0.02);
        // Pixels above the ground line or over sea are skipped. Lines come from the angle around
        // the vanishing point, giving 16 sine periods per half turn. Rings come from the log of
        // the distance below it, so they crowd toward the horizon. Exp(-x * 40) keeps only values
        // near the sine's zeros, which makes the lines thin, and the last factor fades the grid in
        // over the first 1/6 below the ground line.
        canvas.Shade((u, v, current) =>
        {
            if (v < scene.GroundV(u) || scene.IsSea(u, v))
            {
                return null;
            }

            var lines = Math.Abs(Math.Sin(Math.Atan2((u - vanishing.U) * aspect, v - vanishing.V) * 16));
            var rings = Math.Abs(Math.Sin(Math.Log(v - vanishing.V) * 22));
            var cue = Math.Max(Math.Exp(-lines * 40), Math.Exp(-rings * 40)) * Math.Clamp((v - scene.GroundV(u)) * 6, 0, 1);
            return current.Lerp(edge, cue * 0.6);
        });
        // Each of the other monoliths is linked to the big one, and these lines are drawn before
        // the bodies so the bodies cover their ends.
        for (var i = 1; i < list.Count; i++)
        {
            canvas.DrawLine(list[0].at, list[i].at, 0.004, edge, 0.25);
        }

        for (var i = 0; i < list.Count; i++)
        {
            var (at, size) = list[i];
            var half = size / aspect;
            // The first monolith is always a pillar. The others pick one of four kinds, and kind 3
            // also falls to the pillar branch.
            var kind = i == 0 ? 3 : random.Next(4);
            switch (kind)
            {
                case 0: // tetrahedron
                {
                    var c = at;
                    // Unit coordinates are scaled by half (size over aspect) across and by size
                    // down, so the figure keeps its proportions on any aspect.
                    Vec P(double x, double y) => new(c.U + x * half, c.V + y * size);
                    canvas.FillPolygon([P(-1, -0.5), P(0, -1), P(1, -0.5), P(0, 0)], scene.Shade(body, 0.4));
                    // The two side faces swap light and shade with the light's side.
                    canvas.FillPolygon([P(-1, -0.5), P(0, 0), P(0, 1), P(-1, 0.5)],
                        scene.Shade(body, scene.LightSide > 0 ? 0.1 : -0.4));
                    canvas.FillPolygon([P(0, 0), P(1, -0.5), P(1, 0.5), P(0, 1)],
                        scene.Shade(body, scene.LightSide > 0 ? -0.4 : 0.1));
                    foreach (var (from, to) in (ReadOnlySpan<(Vec, Vec)>)[(P(-1, -0.5), P(0, -1)), (P(0, -1), P(1, -0.5)),
                                 (P(-1, -0.5), P(0, 0)), (P(0, 0), P(1, -0.5)), (P(0, 0), P(0, 1))])
                    {
                        canvas.DrawLine(from, to, 0.0018, edge);
                    }

                    break;
                }
                case 1: // obelisk
                    canvas.FillPolygon([new Vec(at.U - half, at.V + size * 0.6), new Vec(at.U, at.V - size),
                        new Vec(at.U, at.V + size * 0.8)], scene.Shade(body, scene.LightSide > 0 ? 0.3 : -0.3));
                    canvas.FillPolygon([new Vec(at.U, at.V + size * 0.8), new Vec(at.U, at.V - size),
                        new Vec(at.U + half, at.V + size * 0.6)], scene.Shade(body, scene.LightSide > 0 ? -0.3 : 0.3));
                    canvas.DrawLine(new Vec(at.U, at.V - size), new Vec(at.U, at.V + size * 0.8), 0.0018, edge);
                    break;
                case 2: // ring
                {
                    var outer = new List<Vec>();
                    var inner = new List<Vec>();
                    // 33 points close the loop. The inner loop is reversed, so the joined list
                    // runs around the outer edge and back the other way along the inner one.
                    for (var k = 0; k <= 32; k++)
                    {
                        var a = Math.PI * 2 * k / 32;
                        outer.Add(new Vec(at.U + Math.Cos(a) * half, at.V + Math.Sin(a) * size * 0.9));
                        inner.Add(new Vec(at.U + Math.Cos(a) * half * 0.65, at.V + Math.Sin(a) * size * 0.6));
                    }

                    inner.Reverse();
                    canvas.FillPolygon([.. outer, .. inner], (pu, pv) => scene.Shade(body,
                        scene.Round(pu, at.U, half) * 0.6));
                    canvas.AddGlow(at, size * 0.6, edge, 0.4);
                    break;
                }
                default: // trapezoid pillar
                {
                    // The pillar's base is 0.35 of the half width and narrows to 0.7 of that under
                    // a peak 1.4 sizes above the centre.
                    var base_ = half * 0.35;
                    canvas.FillPolygon([new Vec(at.U - base_, at.V + size * 1.2), new Vec(at.U + base_, at.V + size * 1.2),
                        new Vec(at.U + base_ * 0.7, at.V - size * 1.1), new Vec(at.U, at.V - size * 1.4),
                        new Vec(at.U - base_ * 0.7, at.V - size * 1.1)], (pu, pv) => scene.Shade(body,
                        scene.Round(pu, at.U, base_) * 0.8));
                    // Five glyph bars step from 0.8 size above the centre to 0.8 below it, 0.4
                    // apart.
                    for (var k = 0; k < 5; k++)
                    {
                        var glyph = new Vec(at.U, at.V - size * 0.8 + k * size * 0.4);
                        canvas.FillRect(glyph.U - base_ * 0.4, glyph.V, glyph.U + base_ * 0.4, glyph.V + size * 0.05, edge);
                    }

                    canvas.AddGlow(new Vec(at.U, at.V - size * 1.4), size * 0.5, edge, 0.5);
                    break;
                }
            }

            // A faint disc lies on the ground 0.04 below the ground line under each shape, and is
            // skipped over sea.
            var footing = scene.GroundV(at.U) + 0.04;
            if (!scene.IsSea(at.U, footing))
            {
                canvas.FillCircle(new Vec(at.U, footing), size * 0.4, edge, 0.15);
            }
        }
    }

    static void PlanetAndSpires(Canvas canvas, UniverseScene scene)
    {
        var theme = scene.Palette;
        var random = scene.Random;
        // Six small veined rocks float in the sky, no lower than 0.05 above the horizon.
        for (var i = 0; i < 6; i++)
        {
            var at = new Vec(random.NextDouble(), random.Range(0.1, scene.HorizonV - 0.05));
            FloatingRock.Veined(canvas, scene, at, random.Range(0.012, 0.03));
        }

        var aspect = canvas.Aspect;
        // Pools, spires, trees and bulbs are all placed on the stage and painted together at
        // stage.Paint, after which the motes are drawn on top.
        var stage = new Stage(canvas, scene);
        for (var i = 0; i < 4; i++)
        {
            // Pools only where there is land to hold them.
            var u = random.Range(0.05, 0.95);
            // A spot without land skips its pool, so up to four pools are placed.
            if (!scene.IsLandAt(u, 0.08))
            {
                continue;
            }

            AlienStage.PlacePool(canvas, scene, stage, u, random.Range(scene.GroundV(u) + 0.08, 0.92),
                random.Range(0.03, 0.07));
        }

        for (var i = 0; i < 7; i++)
        {
            var u = random.Range(0.0, 1.0);
            var baseV = scene.GroundV(u) + random.Range(0.0, 0.06);
            var half = random.Range(0.008, 0.018);
            var height = random.Range(0.15, 0.35);
            var color = theme.Accent.Lerp(theme.Stone, random.Range(0.2, 0.6));
            // The footprint is only the spire's base half width, centred on its foot.
            stage.Place(PropKind.Standing, Footprint.Round(u, baseV, half, aspect), (c, s) =>
                Crystals.Spire(c, s, u, baseV, half, height, color));
        }

        for (var i = 0; i < 4; i++)
        {
            // Umbrella trees, their footprint only as wide as the trunk.
            var u = random.Range(0.03, 0.97);
            var baseV = scene.GroundV(u) + random.Range(0.03, 0.12);
            var height = random.Range(0.08, 0.15);
            // A height of 0.1 gives a trunk footprint 0.006 wide before the division by aspect.
            stage.Place(PropKind.Standing, Footprint.Round(u, baseV, height * 0.06 / aspect, aspect),
                (c, s) => StrangeFlora.UmbrellaTree(c, s, u, baseV, height));
        }

        for (var i = 0; i < 12; i++)
        {
            AlienStage.PlaceBulb(stage, random.Range(0.0, 1.0), random.Range(0.05, 0.28), random.Range(0.04, 0.10), true);
        }

        stage.Paint();
        for (var i = 0; i < 10; i++)
        {
            // Each mote is a soft glow with a small bright core drawn over it.
            var mote = new Vec(random.NextDouble(), random.Range(0.1, scene.HorizonV));
            canvas.AddGlow(mote, random.Range(0.02, 0.04), theme.Accent.Lighten(0.3), 0.45);
            canvas.FillCircle(mote, random.Range(0.004, 0.009), theme.Accent.Lighten(0.6), 0.9);
        }
    }
}
