/*
 * Paints the stone circle in a fixed order. It centres a ring on the scene's focus column just
 * above the ground line. It queues nine steles and an altar on one shared Stage, skipping any spot
 * over sea, and adds the woods to that same stage. It then paints the stage, and only after that
 * lays the lit glow and the motes on top.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Universe.Detail;
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Features.Forest;

internal static class StoneCircleLayout
{
    private const int Stones = 9;

    public static void Paint(Canvas canvas, UniverseScene scene)
    {
        var aspect = canvas.Aspect;
        var palette = scene.Palette;
        var random = scene.Random;
        var stage = new Stage(canvas, scene);

        // The circle sits where the forest opens enough to hold it, nudged a
        // little toward in front of the wanderer — a gathering place, seen head
        // on. The ring of stones stands just inside the open ground's rim, so
        // the sea behind never meets a stone; the broken altar stands at its
        // centre.
        var cu = scene.FocusU;
        // The cap keeps the centre from sinking too low: a ground line at 0.7 would give 0.86, but
        // the centre stays at 0.82.
        var cv = Math.Min(0.82, scene.GroundV(cu) + 0.16);
        var radius = random.Range(0.26, 0.32) * scene.Scale;

        // A weathered grey stays true in a lit place too: the stones are old,
        // and only the rune's glow takes the light.
        var stone = palette.Stone.Lerp(palette.GroundBottom, 0.2);
        var rune = palette.Accent.Lighten(0.3);

        // Each angle is shifted a quarter slot, so stone 0 sits at 10°. The horizontal spread is
        // divided by aspect and stretched by 1.6, while the vertical spread is squashed to 0.35,
        // giving a flat ellipse.
        var slots = Enumerable.Range(0, Stones)
            .Select(i => Math.PI * 2 * (i + 0.25) / Stones)
            .Select(a => (u: cu + Math.Cos(a) * radius / aspect * 1.6,
                v: cv + Math.Sin(a) * radius * 0.35))
            .ToList();
        foreach (var (u, v) in slots)
        {
            // A slot over sea is dropped, not moved, so a ring near water can hold fewer than nine
            // stones.
            if (scene.IsSea(u, v)) continue;
            PlaceStele(stage, scene, u, v, stage.Floor.ScaleRelativeTo(v, cv), stone, rune);
        }
        // Because v grows downward here, the altar sits just below the centre.
        var (altarU, altarV) = (cu, cv + 0.005);
        if (!scene.IsSea(altarU, altarV))
            PlaceAltar(stage, scene, altarU, altarV, stage.Floor.ScaleRelativeTo(altarV, cv), stone);

        ForestWoods.Background(canvas, scene, 3, stage);

        // The woods were queued on the stage before this, so they are painted together with the
        // props, and the glow and motes land over both.
        stage.Paint();

        // The rune catches the light when the zone is lit.
        if (scene.LightsOn)
            canvas.AddGlow(new Vec(cu, cv - 0.02), radius, rune, 0.15);

        Ambience.Motes(canvas, scene);
    }

    /// <summary>A weathered stele for the circle, the head varied and the rune
    /// set on the face. It stands on the shared <see cref="Stage"/>.</summary>
    private static void PlaceStele(Stage stage, UniverseScene scene, double u, double v, double perspective, Rgb stone, Rgb rune)
    {
        var random = scene.Random;
        var aspect = stage.Aspect;
        var scale = 0.7 * perspective;
        var height = random.Range(0.13, 0.19) * scale * scene.Scale;
        var shape = random.Chance(0.5) ? Monuments.SteleTop.Rounded : Monuments.SteleTop.Pointed;
        stage.PlaceFixed(
            PropKind.Standing,
            Footprint.Round(u, v, height * 0.9 * 0.17 * 1.7 / aspect, aspect),
            (c, s) => Monuments.Stele(c, s, u, v, height * 0.9, stone, shape, rune),
            new ShadowCast(ShadowCast.DefaultAlpha));
    }

    /// <summary>The circle's broken altar: a low stepped stone the stones stand
    /// around.</summary>
    private static void PlaceAltar(Stage stage, UniverseScene scene, double u, double v, double perspective, Rgb stone)
    {
        var aspect = stage.Aspect;
        var scale = 0.7 * perspective;
        // This is a half-width: the base runs from u − width to u + width. At perspective 1 and
        // aspect 1 it comes to about 0.057.
        var width = 0.045 * scale / aspect * 1.8;
        var height = 0.035 * scale * scene.Scale;
        var top = v - height;
        stage.PlaceFixed(
            PropKind.Structure,
            Footprint.Round(u, v, width, aspect),
            (c, s) => c.FillPolygon([
                new Vec(u - width, v), new Vec(u + width, v),
                new Vec(u + width * 0.8, top + height * 0.08), new Vec(u, top), new Vec(u - width * 0.85, top + height * 0.12)
            ], (pu, pv) => s.Shade(stone, s.Round(pu, u, width) * 0.7 + (s.Noise.Fbm(pu * aspect * 60, pv * 60, 3) - 0.5) * 0.5)),
            new ShadowCast(0.22));
    }
}
