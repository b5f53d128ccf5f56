/*
 * Draws the glowing crystal pieces onto a Canvas: a single spire, a fixed-size finial, and a
 * cluster of leaning prisms that sits on its own shadow pool and rock bed. Facets are lit by the
 * sign of scene.LightSide, so flipping the light swaps which side is bright. Spire takes one value
 * from scene.Random and Cluster several, while Finial, Shadow and Bed take none. Cluster paints
 * Shadow before the prisms and Bed after them.
 */
using System;
using System.Linq;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>The reliquary's crystals: the small spires underground, the glowing finial on the
/// tower, the angled cluster on the Fallow Altar, and the bed of stone the cluster lies on.</summary>
public static class Crystals
{
    /// <summary>A small crystal spire of <paramref name="color"/>, lit from the scene's light side.</summary>
    public static void Spire(Canvas canvas, UniverseScene scene, double u, double baseV, double half, double height, Rgb color)
    {
        var lean = scene.Random.Range(-0.02, 0.02);
        var tip = new Vec(u + lean, baseV - height);
        var lit = scene.LightSide > 0;
        // The spire is split down the middle into two triangles that share the tip. The face
        // toward the light gets +0.4 and the other -0.4, and each lightens by up to 0.3 toward the
        // tip.
        canvas.FillPolygon(new Vec[] { new(u - half, baseV), new(u, baseV), tip },
            (_, pv) => scene.Shade(color, (lit ? 0.4 : -0.4) + (baseV - pv) / height * 0.3));
        canvas.FillPolygon(new Vec[] { new(u, baseV), new(u + half, baseV), tip },
            (_, pv) => scene.Shade(color, (lit ? -0.4 : 0.4) + (baseV - pv) / height * 0.3));
        canvas.DrawLine(new Vec(u, baseV), tip, 0.0015, color.Lighten(0.6), 0.6);
        canvas.AddGlow(tip, 0.03, color.Lighten(0.4), 0.5);
    }

    /// <summary>The glowing finial on the tower's top — the blue crystal of the night's node.</summary>
    public static void Finial(Canvas canvas, UniverseScene scene, double u, double baseV)
    {
        // The finial makes no random draws and has a fixed height of 0.04 and width of 0.016.
        var c = scene.Palette.Accent.Lerp(Swatches.Crystals.CrystalCyan, 0.4);
        var topV = baseV - 0.04;
        var west = new Vec[] { new(u - 0.008, baseV - 0.014), new(u, topV), new(u, baseV) };
        var east = new Vec[] { new(u, topV), new(u + 0.008, baseV - 0.014), new(u, baseV) };
        canvas.FillPolygon(west, scene.Shade(c, scene.LightSide > 0 ? 0.5 : -0.2));
        canvas.FillPolygon(east, scene.Shade(c, scene.LightSide > 0 ? -0.2 : 0.5));
        // The glow is brighter when scene.LightsOn is set.
        canvas.AddGlow(new Vec(u, baseV - 0.02), 0.08, c, scene.LightsOn ? 0.55 : 0.25);
    }

    /// <summary>The Fallow Altar's crystal cluster lying on its platform: a few faceted prisms
    /// leaning apart over a soft glow, one of them tipped with a bright point, all resting on a
    /// low bed of rock. Drawn from the scene's own random stream; <paramref name="scale"/> sizes
    /// the prisms, the glow and the bed.</summary>
    public static void Cluster(Canvas canvas, UniverseScene scene, double u, double baseV,
        Rgb crystal, double scale)
    {
        var random = scene.Random;
        var aspect = canvas.Aspect;
        // The layers are painted in this order: glow, soft disc, shadow pool, prisms, then the
        // rock bed over the prism roots.
        canvas.AddGlow(new Vec(u, baseV - 0.04), 0.18 * scale, crystal, 0.35);
        canvas.FillCircle(new Vec(u, baseV + 0.005), 0.05 * scale, crystal, 0.18, 1.0);

        var count = 4 + random.Next(4);
        // Each shard takes four draws in tuple order. Sorting by descending |lean| paints the most
        // tipped shards first, so the upright ones end on top, and the stable OrderBy keeps draw
        // order among equal leans.
        var shards = Enumerable.Range(0, count).Select(_ => (
            lean: random.Range(-0.6, 0.6),
            height: random.Range(0.05, 0.16) * scale,
            width: random.Range(0.01, 0.02) * scale,
            offset: random.Range(-0.03, 0.03) * scale
        )).OrderBy(shard => -Math.Abs(shard.lean)).ToList();
        // The bright point goes to a randomly drawn index in the sorted list, not chosen by
        // height.
        var brightIndex = random.Next(shards.Count);
        // The shadow and bed widths cover the widest shard base plus a margin of 0.012·scale.
        var halfWidth = shards.Max(shard => Math.Abs(shard.offset) + shard.width / 2)
            + 0.012 * scale;
        var halfHeight = 0.034 * scale;
        Shadow(canvas, u, baseV + halfHeight * 0.2, halfWidth * 1.1, halfHeight * 0.35);

        for (var i = 0; i < shards.Count; i++)
        {
            var (lean, height, width, offset) = shards[i];
            var center = u + offset;
            var flat = width / 2;
            // lean tilts the shard away from vertical. For example, lean 0.5 and height 0.1 put
            // the tip 0.048/aspect sideways and 0.088 up, and the west and east shoulders sit 70%
            // of the way along.
            var reach = Math.Sin(lean) * height / aspect;
            var drop = Math.Cos(lean) * height;
            var tip = new Vec(center + reach, baseV - drop);
            var west = new Vec(center - flat + reach * 0.7, baseV - drop * 0.7);
            var east = new Vec(center + flat + reach * 0.7, baseV - drop * 0.7);
            // root and rootTop form a crease just right of centre that splits each shard into a
            // lit side and a shadowed side.
            var root = new Vec(center + flat * 0.2, baseV);
            var rootTop = new Vec(center + flat * 0.2 + reach * 0.7, baseV - drop * 0.7);
            var lit = scene.LightSide > 0 ? crystal.Lighten(0.35) : crystal.Darken(0.35);
            var shadow = scene.LightSide > 0 ? crystal.Darken(0.35) : crystal.Lighten(0.35);
            // a flat root at the bed with two lit faces catching the light above it
            canvas.FillPolygon(new Vec[] { new(center - flat, baseV), root, rootTop, west },
                (_, pv) => lit.Lerp(crystal, (baseV - pv) / drop), 0.92);
            canvas.FillPolygon(new Vec[] { root, new(center + flat, baseV), east, rootTop },
                (_, pv) => shadow.Lerp(crystal, (baseV - pv) / drop * 0.6), 0.92);
            // the prism proper: a lit upper facet and a shadowed lower one meeting at the crease
            canvas.FillPolygon(new Vec[] { west, rootTop, tip }, crystal.Lighten(scene.LightSide > 0 ? 0.6 : 0.1), 0.95);
            canvas.FillPolygon(new Vec[] { rootTop, east, tip }, crystal.Lighten(scene.LightSide > 0 ? 0.1 : 0.6), 0.95);
            canvas.DrawLine(root, rootTop, 0.0015, Rgb.White, 0.55);
            if (i == brightIndex) canvas.FillCircle(tip, 0.004, Rgb.White, 0.9);
        }

        // The bed is painted last, so its rock edge covers the prisms' roots.
        Bed(canvas, scene, u, baseV, halfWidth, halfHeight, crystal);
    }

    /// <summary>A shadow pool the cluster throws onto its own bed.</summary>
    private static void Shadow(Canvas canvas, double u, double baseV, double halfWidth, double halfHeight)
    {
        // The inner oval, at 80% size, overlaps the outer one, so the pool is darkest in the
        // middle.
        var void_ = Swatches.Crystals.Void;
        canvas.FillPolygon(Shapes.Oval(u, baseV, halfWidth, halfHeight), void_, 0.18);
        canvas.FillPolygon(Shapes.Oval(u, baseV, halfWidth * 0.8, halfHeight * 0.8), void_, 0.22);
    }

    /// <summary>The crystal bed: a low cradle of rock the cluster sits in and glows from below.</summary>
    private static void Bed(Canvas canvas, UniverseScene scene, double u, double baseV,
        double halfWidth, double height, Rgb crystal)
    {
        // The seed comes from u rather than from scene.Random, so the same position always gives
        // the same bed outline.
        var seed = u * 97.3;
        const int samples = 14;
        var arc = new Vec[samples + 1];
        for (var i = 0; i <= samples; i++)
        {
            var t = i / (double)samples;
            var ang = Math.PI - Math.PI * t;
            // wave ranges from 0.35 to 1.15, which varies the rim height along the arc. The arc
            // runs from the left end (angle π) to the right end (angle 0).
            var wave = 0.75 + 0.25 * Math.Sin(t * 17 + seed) + 0.15 * Math.Sin(t * 41 + seed * 1.7);
            arc[i] = new Vec(u + Math.Cos(ang) * halfWidth, baseV - Math.Pow(Math.Sin(ang), 0.8) * height * wave);
        }
        var rock = scene.Palette.Stone.Darken(0.45);
        var floor = baseV + height * 0.25;
        // The arc is closed below by two corners at floor, a quarter of the height under baseV.
        var bed = arc.Append(new Vec(u + halfWidth, floor)).Append(new Vec(u - halfWidth, floor)).ToArray();
        canvas.FillPolygon(bed, (pu, pv) =>
        {
            var horizontal = (pu - u) / halfWidth;
            var vertical = (baseV - pv) / height;
            // Higher rock is lighter, and the side toward scene.LightSide is brighter. Crystal
            // colour is blended in above 40% of the height and reaches its 0.3 cap at full height.
            return scene.Shade(rock, vertical * 0.35 - horizontal * scene.LightSide * 0.3 - 0.1)
                .Lerp(crystal, Math.Clamp((vertical - 0.4) * 0.5, 0, 0.3));
        });
    }
}
