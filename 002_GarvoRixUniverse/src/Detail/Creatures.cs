/*
 * Draws the creature details onto a Canvas, except the sheep flock, whose sheep are queued on a
 * Staging.Stage as draw callbacks and painted later by the stage. Horizontal distances are divided
 * by canvas.Aspect throughout so shapes keep their proportions, and a smaller V is higher in the
 * picture. Birds, Flock and Tentacle take values from scene.Random, so how many draws they make
 * and in what order shapes the rest of the scene's random stream. Camel, FoldedLegs, Sheep and Eye
 * make no random draws. Camel hands off to FoldedLegs when kneeling, and Tentacle returns its tip
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>Small inhabitants and their surroundings: birds, livestock and domestic flocks,
/// the camel with its folded legs, the sheep flock, cephalopod tentacles and the great eye.
/// Creatures standing within a landmark's ground are registered with that landmark's
/// <see cref="Staging"/> so overlaps are resolved by depth.</summary>
public static class Creatures
{
    /// <summary>A flight of birds, small chevrons scattered near <paramref name="center"/>.</summary>
    public static void Birds(Canvas canvas, UniverseScene scene, Vec center, int count, double spread, double wing, Rgb color)
    {
        // Each bird takes five draws in a fixed order: the two offsets, then width, drop and rise.
        var random = scene.Random;
        var aspect = canvas.Aspect;
        for (var i = 0; i < count; i++)
        {
            // Horizontal scatter is divided by aspect and vertical scatter is halved, so the
            // flight spreads wider than it is tall.
            var body = new Vec(center.U + random.Range(-spread, spread) / aspect,
                center.V + random.Range(-spread, spread) * 0.5);
            var width = wing * random.Range(0.7, 1.2);
            var drop = width * random.Range(0.25, 0.6);
            var rise = width * random.Range(-0.1, 0.15);
            // Each bird is a four-segment M: tip, crest, body, mirrored crest, tip. For example,
            // width 0.02 and drop 0.008 put the tips 0.008 and the crests 0.0032 (plus rise) above
            // the body point, so the wings read as raised.
            var crest = new Vec(body.U - width * 0.4 / aspect, body.V - drop * 0.4 + rise);
            var wingTip = new Vec(body.U - width / aspect, body.V - drop);
            var rightTip = new Vec(body.U + width / aspect, body.V - drop);
            canvas.DrawLine(wingTip, crest, 0.0016, color);
            canvas.DrawLine(crest, body, 0.0016, color);
            // The right crest mirrors the left crest about the body point, so both wings share the
            // same rise.
            canvas.DrawLine(body, new Vec(body.U + width * 0.4 / aspect, body.V - drop * 0.4 + rise), 0.0016, color);
            canvas.DrawLine(new Vec(body.U + width * 0.4 / aspect, body.V - drop * 0.4 + rise), rightTip, 0.0016, color);
        }
    }

    /// <summary>A camel: <paramref name="kneeling"/> folds it to the ground instead of standing.</summary>
    public static void Camel(Canvas canvas, double u, double baseV, double size, double facing, Rgb color, bool kneeling)
    {
        var aspect = canvas.Aspect;
        // Kneeling sets hipRise to zero, so the belly's lowest point lands 0.02·size above baseV
        // instead of 0.85·size higher.
        var hipRise = kneeling ? 0.0 : size * 0.85;
        var bodyV = baseV - hipRise - size * 0.3;
        const int steps = 16;
        var body = new List<Vec>();
        // The outline is one closed polygon: this loop walks the back from left to right and the
        // next walks the belly back, so the points go round once without crossing.
        for (var i = 0; i <= steps; i++)
        {
            var local = (i / (double)steps - 0.5) * 2.0;
            // The hump is a Gaussian bump peaking at local = -0.1·facing, just behind the middle
            // and away from the head. At its peak it adds 0.45·size on top of the 0.3·size
            // half-ellipse back.
            var hump = Math.Exp(-Math.Pow((local + 0.1 * facing) / 0.35, 2)) * size * 0.45;
            body.Add(new Vec(u + local * size * 0.75 / aspect,
                bodyV - Math.Sqrt(Math.Max(0, 1 - local * local)) * size * 0.3 - hump));
        }
        for (var i = steps; i >= 0; i--)
        {
            var local = (i / (double)steps - 0.5) * 2.0;
            body.Add(new Vec(u + local * size * 0.75 / aspect,
                bodyV + Math.Sqrt(Math.Max(0, 1 - local * local)) * size * 0.28));
        }
        canvas.FillPolygon(body, color);

        // The neck and head are thick lines rather than polygons, and the head line runs forward
        // and slightly down from headTop in the facing direction.
        var neckBase = new Vec(u + facing * size * 0.6 / aspect, bodyV - size * 0.05);
        var headTop = new Vec(u + facing * size * 1.05 / aspect, bodyV - size * 0.55);
        canvas.DrawLine(neckBase, headTop, size * 0.22, color);
        canvas.DrawLine(headTop, new Vec(headTop.U + facing * size * 0.3 / aspect, headTop.V + size * 0.05), size * 0.18, color);
        // A kneeling camel gets the folded legs and returns early, so the four standing legs are
        // drawn only when it stands.
        if (kneeling) { FoldedLegs(canvas, u, baseV, size, facing, color); return; }
        foreach (var legOffset in new[] { -0.55, -0.4, 0.4, 0.55 })
        {
            // Each leg splays outward by 5% of its offset between body and ground, so the outer
            // pair leans more than the inner pair.
            var leg = u + legOffset * size / aspect;
            canvas.DrawLine(new Vec(leg, bodyV + size * 0.15),
                new Vec(leg + legOffset * size * 0.05 / aspect, baseV), size * 0.09, color);
        }
    }

    /// <summary>The legs of a kneeling camel: folded forward legs ending in a round knee,
    /// and the hind legs tucked flat along the ground.</summary>
    private static void FoldedLegs(Canvas canvas, double u, double baseV, double size, double facing, Rgb color)
    {
        var aspect = canvas.Aspect;
        var groundV = baseV - size * 0.06;
        var reach = new Vec(u + facing * size * 0.82 / aspect, groundV);
        canvas.DrawLine(new Vec(u + facing * size * 0.2 / aspect, groundV), reach, size * 0.12, color);
        canvas.FillCircle(reach, size * 0.08, color);
        canvas.DrawLine(new Vec(u - facing * size * 0.75 / aspect, groundV),
            new Vec(u - facing * size * 0.1 / aspect, groundV), size * 0.12, color);
    }

    /// <summary>A small flock of sheep scattered along the ground, each registered on stage so
    /// overlaps are resolved by depth.</summary>
    public static void Flock(Staging.Stage stage, int count)
    {
        var scene = stage.Scene;
        var random = scene.Random;
        // Every random draw happens here, three per sheep (position, depth, facing), rather than
        // when the stage later paints the sheep.
        for (var i = 0; i < count; i++)
        {
            var u = random.Range(0.08, 0.92);
            var depth = random.Range(0.08, 0.3);
            var ground = scene.GroundV(u);
            // Depth moves v from just below the ground line toward 1.03, past the bottom edge. For
            // example, ground 0.6 and depth 0.2 give v = 0.61 + 0.2·0.42 = 0.694 and size 0.012 +
            // 0.007 = 0.019, so lower sheep are larger and nearer.
            var v = ground + 0.01 + depth * (1.03 - ground - 0.01);
            var size = 0.012 + depth * 0.035;
            var facing = random.Chance(0.5) ? 1.0 : -1.0;
            // The footprint radius is the sheep's half width. The lambda captures this iteration's
            // own locals, so each queued callback paints its own sheep.
            stage.Place(Staging.PropKind.Standing, Staging.Footprint.Round(u, v, size * 0.9 / stage.Aspect, stage.Aspect),
                (canvas, scene) => Sheep(canvas, scene, u, v, size, facing, depth));
        }
    }

    /// <summary>A sheep standing foreshortened with its legs receding, tucked into the terrain.</summary>
    public static void Sheep(Canvas canvas, UniverseScene scene, double u, double v, double size, double facing, double depth)
    {
        var aspect = canvas.Aspect;
        // Tint strength rises with depth, from about 0.63 to 0.72 over the depth range Flock uses.
        var wool = Tint.Field(scene, Swatches.Creatures.Wool, 0.6 + depth * 0.4);
        var dark = Tint.Field(scene, Swatches.Soot, 0.6 + depth * 0.4);
        // The parts are painted back to front: a faint black ground shadow, the legs, the wool
        // circles over the leg tops, then the head.
        canvas.FillRect(u - size * 0.9 / aspect, v - size * 0.12, u + size * 0.9 / aspect, v + size * 0.08, Rgb.Black, 0.2);
        foreach (var legOffset in new[] { -0.45, -0.2, 0.25, 0.5 })
        {
            canvas.DrawLine(new Vec(u + legOffset * size / aspect, v - size * 0.4),
                new Vec(u + legOffset * size / aspect, v), size * 0.12, dark);
        }
        for (var i = 0; i < 4; i++)
        {
            // Four overlapping wool circles sit 0.32·size apart, and the odd ones sit 0.1·size
            // higher, giving a lumpy back.
            var at = new Vec(u + (i - 1.5) * size * 0.32 / aspect, v - size * (0.62 + (i % 2) * 0.1));
            var radius = size * 0.34;
            // The per-pixel light combines scene.Round across the circle with a term that
            // brightens toward the top, reaching +0.3 one radius above the centre.
            canvas.FillCircle(at, radius, (pu, pv) => scene.Shade(wool,
                scene.Round(pu, at.U, radius / aspect) * 0.5 + (at.V - pv) / radius * 0.3));
        }
        var head = new Vec(u + facing * size * 0.75 / aspect, v - size * 0.4);
        canvas.FillCircle(head, size * 0.2, dark);
    }

    /// <summary>A cephalopod arm curling from <paramref name="root"/>: heading at the root, a
    /// pre-mid swing then a strong tilt at the tip, sucker bumps on the underside.</summary>
    /// <returns>The tip of the tentacle.</returns>
    public static Vec Tentacle(Canvas canvas, UniverseScene scene, Vec root, double length, double thickness,
        double heading, double bend, double curl, Rgb skin)
    {
        // Each tentacle takes two draws, the phase and then the amplitude of a sideways wobble
        // that fades toward the tip.
        var random = scene.Random;
        var aspect = canvas.Aspect;
        var wavePhase = random.Range(0, Math.PI * 2);
        var waveAmp = random.Range(0.15, 0.35);
        const int steps = 44;
        // lengthTotal sums every step's taper factor. Dividing each step's length by it makes the
        // steps add up to exactly length while they shrink toward the tip, down to 40% of the
        // first step.
        var lengthTotal = Enumerable.Range(1, steps).Sum(s => 1.0 - 0.6 * s / steps);
        var points = new Vec[steps + 1];
        points[0] = root;
        for (var s = 1; s <= steps; s++)
        {
            var t = s / (double)steps;
            // The heading at fraction t adds a linear bend and a cubic curl, so the curl acts
            // mostly near the tip, plus the wobble scaled by 1 - t.
            var direction = heading + bend * t + curl * Math.Pow(t, 3) + waveAmp * Math.Sin(t * Math.PI * 2 + wavePhase) * (1 - t);
            // start pointing straight up and ease into the heading over the opening stretch,
            // so the tentacle reads as one smooth stem before it swings — a little smoothstep ramp
            var hold = Math.Min(1, t / 0.10);
            // For t ≥ 0.1, hold is 1 and the heading is unchanged. At t = 0.05, hold is 0.5, the
            // smoothstep gives 0.5, and the heading lies halfway between straight up (-π/2) and
            // the computed heading.
            direction = -Math.PI / 2 + (direction - -Math.PI / 2) * hold * hold * (3 - 2 * hold);
            var stepLength = length * (1 - 0.6 * t) / lengthTotal;
            // Each point is built from the previous one, so changing an early step shifts every
            // point after it.
            points[s] = new Vec(points[s - 1].U + Math.Cos(direction) * stepLength / aspect,
                points[s - 1].V + Math.Sin(direction) * stepLength);
        }
        var suckerSkin = skin.Lerp(Swatches.Creatures.Belly, 0.45);
        // Width tapers as thickness·(1 - 0.92t)^0.85 with a floor of 0.0015, which is about 12% of
        // thickness at the tip. The shade darkens by up to 0.4 over the first 8% of the length.
        Shapes.Tube(canvas, scene, points,
            t => Math.Max(0.0015, thickness * Math.Pow(1 - 0.92 * t, 0.85)),
            (t, light) => scene.Shade(skin, light - (t < 0.08 ? (0.08 - t) * 5 : 0)));

        // suckers on the concave side: the underside of the curl as it moves
        var curlSign = curl + bend >= 0 ? 1.0 : -1.0;
        // Suckers go on every third point from s = 5 to s = 38, twelve in all. This keeps s ± 1
        // inside points and leaves the thin tip bare.
        for (var s = 5; s < steps * 0.88; s += 3)
        {
            var t = s / (double)steps;
            var behind = points[s - 1];
            var ahead = points[s + 1];
            // The tangent between the neighbouring points is taken in aspect-corrected units.
            // Turning it a quarter turn gives the normal, and curlSign picks which side the
            // suckers go on.
            var directionU = (ahead.U - behind.U) * aspect;
            var directionV = ahead.V - behind.V;
            var normalLength = Math.Max(1e-9, Math.Sqrt(directionU * directionU + directionV * directionV));
            // Each sucker sits 72% of the way from the axis to the tube's edge, using the same
            // width formula that is passed to Shapes.Tube.
            var reach = Math.Max(0.0015, thickness * Math.Pow(1 - 0.92 * t, 0.85)) * 0.5 * 0.72 * curlSign;
            var sucker = new Vec(points[s].U + -directionV / normalLength * reach / aspect,
                points[s].V + directionU / normalLength * reach);
            var size = Math.Max(0.0015, thickness * Math.Pow(1 - 0.92 * t, 0.85)) * 0.17;
            // A light disc with a darker disc 45% of its size inside it forms each sucker's cup.
            canvas.FillCircle(sucker, size, scene.Shade(suckerSkin, 0.15));
            canvas.FillCircle(sucker, size * 0.45, scene.Shade(suckerSkin, -0.45));
        }
        return points[steps];
    }

    /// <summary>The great eye with its lids: shut when
    /// <paramref name="open"/> is 0, open when 1. A bloom of light softens it behind.</summary>
    public static void Eye(Canvas canvas, UniverseScene scene, Vec center, double radius, Rgb iris, double open)
    {
        var aspect = canvas.Aspect;
        var palette = scene.Palette;
        // The lids span 1.7 radii on each side of center.
        var half = radius * 1.7;
        var celestial = palette.Celestial.Lerp(palette.Haze, 0.35);
        var white = celestial.Lerp(Rgb.White, scene.IsNight ? 0.1 : 0.35);
        var haze = palette.Haze.Lerp(palette.SkyTop, 0.25);
        var lid = haze.Lighten(scene.IsNight ? 0.08 : 0.2);
        var irisV = center.V + radius * 0.12;
        var irisR = radius * 0.6;
        var glintU = center.U - scene.LightSide * irisR * 0.38 / aspect;
        var glintV = irisV - irisR * 0.4;
        // The glow reaches 3.2 radii and is stronger at night.
        canvas.AddGlow(center, radius * 3.2, iris.Lighten(0.3), scene.IsNight ? 0.35 : 0.2);
        canvas.FillRect(center.U - half * 1.05 / aspect, center.V - radius * 1.6,
            center.U + half * 1.05 / aspect, center.V + radius * 1.2, (pu, pv) =>
        {
            // uE runs from -1 to 1 across the eye and vE measures height in radii. Both lid lines
            // follow curve = 1 - uE², which is zero at the corners.
            var uE = (pu - center.U) * aspect / half;
            if (Math.Abs(uE) >= 1) return null;
            var vE = (pv - center.V) / radius;
            var curve = 1 - uE * uE;
            // open moves only the upper lid edge: at uE = 0 it sits one radius above center when
            // open is 1 and on the centre line when open is 0. The lower lid edge stays at
            // 0.85·curve.
            var upper = -open * curve;
            var lower = 0.85 * curve;
            // lip is the top of the upper lid's skin. For example, at uE = 0 and open = 1, lip is
            // -1.46, upper is -1, lower is 0.85, and the rim ends at 0.99.
            var lip = upper - 0.42 * curve - 0.04;
            // shading just below the upper lid and toward the corners of the eye
            var lobe = vE < upper + 0.3 ? -0.45 * (1 - (vE - upper) / 0.3) : 0.0;
            var lobeFall = Math.Abs(uE) > 0.75 ? (Math.Abs(uE) - 0.75) * 1.2 : 0.0;
            // Regions are tested top to bottom: null outside the lid skin and the lower rim, then
            // the upper lid, then the lower rim, and only then the eyeball.
            if (vE < lip || vE > lower + 0.14 * curve) return null;
            if (vE < upper)
            {
                // the upper lid with its fold
                var below = (vE - lip) / Math.Max(1e-6, upper - lip);
                var fold = Math.Abs(below - 0.45) < 0.08 ? -0.35 : 0.0;
                return scene.Shade(lid, 0.25 - below * 0.4 + fold);
            }
            if (vE > lower)
            {
                // rim of the lower lid
                return scene.Shade(lid, -0.05 - (vE - lower) / (0.14 * Math.Max(0.05, curve)) * 0.2);
            }
            var shade = lobe - lobeFall;
            var du = (pu - center.U) * aspect;
            var dv = pv - irisV;
            // d is the distance from the iris centre in iris radii, measured in aspect-corrected
            // units so the iris stays round.
            var d = Math.Sqrt(du * du + dv * dv) / irisR;
            // The glint is tested before the pupil and iris so it shows over them, and its centre
            // is shifted against the sign of scene.LightSide.
            var glint = Math.Sqrt(Math.Pow((pu - glintU) * aspect, 2) + Math.Pow(pv - glintV, 2)) < irisR * 0.13;
            if (glint) return Rgb.White.Lerp(white, 0.2);
            // Inside 0.38 is the dark pupil. From 0.38 to 0.6 a light inner ring fades out, from
            // 0.6 to 1 the iris darkens outward, and Fbm noise on the angle brightens radial
            // streaks.
            if (d < 0.38) return palette.SkyTop.Darken(0.75).Lerp(iris.Darken(0.8), 0.4);
            if (d < 1)
            {
                var angle = Math.Atan2(dv, du);
                var ray = scene.Noise.Fbm(Math.Cos(angle) * 5 + 40, Math.Sin(angle) * 5 + d * 1.5, 3);
                var c = d < 0.6 ? iris.Lighten(0.45 * (1 - (d - 0.38) / 0.22)) : iris.Darken((d - 0.6) * 1.1);
                c = c.Lerp(c.Lighten(0.3), Math.Clamp((ray - 0.4) * 2, 0, 1));
                return scene.Shade(c, shade * 0.8);
            }
            // Outside the iris lies the white of the eye, with a darker ring out to 1.08 iris
            // radii.
            return scene.Shade(white, shade * 0.9 - (d < 1.08 ? 0.25 : 0.0));
        });
    }

    /// <summary>The shadow cast by a tentacle.</summary>
    public static Staging.ShadowCast TentacleShadow { get; } = new(0.25, null);
}
