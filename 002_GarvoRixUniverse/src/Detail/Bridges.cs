/*
 * Static painters for crossings, each drawing straight onto the canvas in a fixed order so later
 * strokes cover earlier ones. Rope and Hanging step along a sagging curve, drawing a span of rope
 * and a board at each step. Post draws a short rounded post. Stone lays down the bridge's
 * reflection, darkens the arch openings, then covers the rest with brick-textured stone. Hanging
 * also draws from the scene's random source, and how many draws it takes depends on the season.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>Crossings, and the things dressed to hang from them.</summary>
public static class Bridges
{
    /// <summary>A rope bridge: a hand rope above a foot rope, both sagging between
    /// the two ends, with a board at each step and a tie down every third one.</summary>
    public static void Rope(Canvas canvas, UniverseScene scene,
        double u0, double v0, double u1, double v1)
    {
        const int Planks = 20;
        const double Hang = 0.025;

        // The rope sags by 0.035 at mid-span through sin(πt); lift raises a point, so the hand
        // rope follows At(t, Hang).
        Vec At(double t, double lift) => new(
            u0 + (u1 - u0) * t,
            v0 + (v1 - v0) * t - lift + Math.Sin(t * Math.PI) * 0.035);

        Rgb rope = Swatches.Bridges.Rope;
        Rgb plank = scene.Shade(Swatches.Bridges.Plank, 0.1);

        for (var i = 0; i < Planks; i++)
        {
            var t0 = (double)i / Planks;
            var t1 = (i + 1.0) / Planks;

            canvas.DrawLine(At(t0, Hang), At(t1, Hang), 0.0018, rope);
            canvas.DrawLine(At(t0, 0), At(t1, 0), 0.0025, rope);

            // Each board sits at its segment's midpoint. Ties fall on steps 0, 3 and so on up to
            // 18, so the far end has none.
            var board = At(t0 + 0.5 / Planks, 0);
            canvas.FillRect(board.U - 0.004, board.V - 0.002, board.U + 0.004, board.V + 0.003, plank);

            if (i % 3 == 0) canvas.DrawLine(At(t0, 0), At(t0, Hang), 0.0012, rope);
        }
    }

    /// <summary>A wooden post rising from the bed.</summary>
    public static void Post(Canvas canvas, UniverseScene scene, double u, double baseV)
    {
        // The wood is 70% of the post colour and 30% of the ground's bottom colour.
        Rgb wood = scene.Palette.GroundBottom.Lerp(Swatches.Bridges.PostWood, 0.7);
        double top = baseV - 0.036;

        canvas.FillRect(u - 0.0022, top, u + 0.0022, baseV,
            (pu, _) => scene.Shade(wood, scene.Round(pu, u, 0.0022)));
        // The cap is 1.3 times as wide as the post and lighter.
        canvas.FillRect(u - 0.00286, top - 0.002, u + 0.00286, top + 0.002, scene.Shade(wood, 0.25));
    }

    /// <summary>A bridge of stone: three arches over a river, one large in the middle
    /// and a smaller one to each side. Unless the river is frozen
    /// (<paramref name="ice"/>), its reflection is drawn wherever
    /// <paramref name="isWater"/> holds.</summary>
    public static void Stone(Canvas canvas, UniverseScene scene, double u, double waterV,
        double half, double riverHalf, bool ice, Func<double, double, bool> isWater)
    {
        var stone = scene.Palette.Stone.Lerp(Swatches.Bridges.Stone, 0.3);
        var aspect = canvas.Aspect;
        // With riverHalf 0.1 and aspect 1.5 this line sits 0.0945 above the water, the middle arch
        // rises 0.063, and the parapet is a further 0.012 up.
        var crown = waterV - riverHalf * aspect * 0.55 - 0.012;    // tops of the big arches
        var parapetV = crown - 0.012;

        var left = u - half;
        var right = u + half;

        // Cu is the arch centre, Radius is its half width in u, and Rise is how high it rises in
        // v, scaled by aspect.
        var arches = new (double Cu, double Radius, double Rise)[]
        {
            (u, riverHalf * 0.5, riverHalf * aspect * 0.42),
            (u - riverHalf * 0.82, riverHalf * 0.22, riverHalf * aspect * 0.24),
            (u + riverHalf * 0.82, riverHalf * 0.22, riverHalf * aspect * 0.24),
        };

        var mirrored = scene.Shade(stone, -0.4);

        // The bridge's reflection in the water, laid down before the stone itself.
        if (!ice)
        {
            // Drawn first, at 0.35 opacity and only on water pixels, so the stone painted later
            // stays on top.
            canvas.FillPolygon(Span(-1),
                (pu, pv) => isWater(pu, pv) ? mirrored : null, 0.35);
        }

        // The openings under the arches, darkest up at their crowns.
        var vault = scene.Shade(stone, -0.85);
        canvas.Shade((pu, pv, current) =>
        {
            // The middle arch is the tallest, so rows outside its height skip the arch tests.
            if (pv > waterV || pv < waterV - arches[0].Rise) return null;
            foreach (var (cu, halfWidth, rise) in arches)
            {
                var x = (pu - cu) / halfWidth;
                // A pixel is inside an arch when it lies within the arch's half width and below
                // its curve. The darkening is 0.9 at the crown and eases to 0.4 at the waterline.
                if (Math.Abs(x) >= 1 || pv <= waterV - rise * Math.Sqrt(1 - x * x)) continue;
                var depth = (pv - (waterV - rise)) / rise;
                return current.Lerp(vault, 0.9 - Math.Clamp(depth, 0.0, 1.0) * 0.5);
            }
            return null;
        });

        // The stone darkens by up to 0.35 from the parapet down to the water.
        canvas.FillPolygon(Span(1), (pu, pv) => scene.Shade(stone,
            0.05 + Texture.Bricks(pu, pv, aspect, 0.009) * 0.6
                 - (pv - parapetV) / (waterV - parapetV) * 0.35));
        canvas.FillRect(left, parapetV - 0.002, right, parapetV + 0.003, scene.Shade(stone, 0.6));
        canvas.FillRect(left, crown, right, crown + 0.003, scene.Shade(stone, -0.4), 0.7);

        // The bridge's outline, as it stands or mirrored about the water line:
        // the deck, then the underside of each arch from right to left.
        List<Vec> Span(double mirror)
        {
            // The deck runs 0.02 past each end at the water, forming sloping abutments.
            var points = new List<Vec>
            {
                new(left - 0.02, Mirror(waterV + 0.004)),
                new(left, Mirror(parapetV + 0.004)),
                new(right, Mirror(parapetV + 0.004)),
                new(right + 0.02, Mirror(waterV + 0.004)),
            };
            // Arches go right to left and each is traced from angle 0 to π, so the outline keeps
            // one direction. Their feet meet the water line, leaving piers between them.
            foreach (var (cu, radius, rise) in arches.OrderByDescending(a => a.Cu))
            {
                for (var i = 0; i <= 12; i++)
                {
                    var angle = Math.PI * i / 12;
                    points.Add(new Vec(cu + Math.Cos(angle) * radius, Mirror(waterV - Math.Sin(angle) * rise)));
                }
            }
            return points;

            // Reflects v about waterV: a point 0.05 above the water maps to 0.05 below it.
            double Mirror(double v) => mirror > 0 ? v : waterV + (waterV - v);
        }
    }

    /// <summary>A rope walkway slung between two points with the given sag: a foot
    /// rope of boards, a hand rope above it tied down every other board, leaves caught
    /// along the hand rope, and vines hanging from it. <paramref name="leaves"/> colours
    /// the leaves and vines; in winter there are none.</summary>
    public static void Hanging(Canvas canvas, UniverseScene scene, Vec from, Vec to, double sag, Rgb leaves)
    {
        // The sag term 4t(1 − t) is 0 at both ends and 1 at t 0.5, so the middle hangs down by
        // exactly sag.
        Vec At(double t, double lift) => new(
            from.U + (to.U - from.U) * t,
            from.V + (to.V - from.V) * t + sag * 4 * t * (1 - t) - lift);

        var random = scene.Random;
        var aspect = canvas.Aspect;
        // The span's length in aspect-corrected units; rope widths, board size and hand-rope
        // height all scale with it.
        var run = Math.Sqrt(Math.Pow((to.U - from.U) * aspect, 2) + Math.Pow(to.V - from.V, 2));

        Rgb rope = Tint.Field(scene, Swatches.Bridges.HangingRope, 1);
        Rgb plank = Tint.Field(scene, Swatches.Bridges.HangingPlank, 1);

        var drop = run * 0.10;
        var thickness = Math.Max(0.003, run * 0.014);

        // About 90 boards per unit of run, kept between 16 and 70; a run of 0.5 gives 45.
        var boards = Math.Clamp((int)(run * 90), 16, 70);
        for (var i = 0; i < boards; i++)
        {
            var t0 = (double)i / boards;
            var t1 = (i + 1.0) / boards;

            canvas.DrawLine(At(t0, drop), At(t1, drop), Math.Max(0.0015, run * 0.005), rope);
            // Ties on even boards join the foot rope to the hand rope.
            if (i % 2 == 0) canvas.DrawLine(At(t0, 0), At(t0, drop), Math.Max(0.001, run * 0.0018), rope);

            var board = At(t0 + 0.5 / boards, 0);
            var boardHalf = thickness * 0.8 / aspect;
            // A board's dark body reaches from 0.4 of thickness above the rope to a full thickness
            // below it. The lit strip over its upper part reads as the board's top face.
            canvas.FillRect(board.U - boardHalf, board.V - thickness * 0.4, board.U + boardHalf, board.V + thickness,
                scene.Shade(plank, random.Range(-0.3, 0.1)));
            canvas.FillRect(board.U - boardHalf, board.V - thickness * 0.4, board.U + boardHalf, board.V,
                scene.Shade(plank, 0.4));

            // In winter Chance is never called, so a winter scene takes fewer random draws and
            // everything later drawn from the same source differs.
            if (!scene.IsWinter && random.Chance(0.35))
            {
                var leaf = At(t0, drop * random.Range(0.0, 1.0));
                canvas.FillCircle(leaf, Math.Max(0.002, run * 0.007), scene.Shade(leaves, random.Range(-0.4, 0.3)));
            }
        }

        // The foot rope is drawn last, over the boards, in a darker shade than the hand rope.
        canvas.DrawLine(At(0, 0), At(1, 0), Math.Max(0.0012, run * 0.0025), rope.Darken(0.2));

        if (scene.IsWinter) return;

        // Each vine hangs from a random point between 10% and 90% of the span, with a length of 4%
        // to 16% of the run.
        var vines = 3 + random.Next(5);
        for (var i = 0; i < vines; i++)
        {
            var t = random.Range(0.1, 0.9);
            var anchor = At(t, 0);

            JunglePlants.HangingVine(canvas, scene, anchor.U, anchor.V,
                run * random.Range(0.04, 0.16), leaves);
        }
    }
}
