/*
 * Draws the castle scenery as layered fills on a Canvas, with colour, light side, night lighting
 * and randomness all taken from the UniverseScene. Each routine paints back to front: first the
 * body, then trim such as battlements and bands, then openings and glows. Later fills cover
 * earlier ones, so the order of calls inside a method decides what shows. RoundTower and Keep
 * reuse ArchedWindows and Banner, and pass their windowsAbove limit through so windows can stop
 * above a given level. All sizes are in canvas u/v units, with v growing downward, so a
 * structure's top is baseV minus its height.
 */

namespace GarvoRix.Universe.Detail;

/// <summary>
/// Stone structures of the realm.
/// </summary>
public static class Castles
{
    /// <summary>Tall slim tower with a conical slate roof.</summary>
    public static void WizardTower(Canvas canvas, UniverseScene scene, double u, double baseV, double size, double far)
    {
        double aspect = canvas.Aspect;
        // far is the Lerp weight toward Haze, so 0 keeps the palette stone and 1 gives pure haze;
        // the roof gets the same blend after mixing the accent 60% toward BlueRoof.
        Rgb stone = scene.Palette.Stone.Lerp(scene.Palette.Haze, far);
        Rgb roof = scene.Palette.Accent.Lerp(Swatches.Castles.BlueRoof, 0.6)
            .Lerp(scene.Palette.Haze, far);
        double half = size * 0.18;
        // Height grows with the canvas aspect. For example, size 0.1 and aspect 1.5 give half
        // 0.018 and height 1.4·1.5·0.6·0.1 = 0.126.
        double height = size * 1.4 * aspect * 0.6;
        double top = baseV - height;
        canvas.FillRect(u - half, top, u + half, baseV, (pu, pv) => scene.Shade(stone,
            scene.Round(pu, u, half) + Texture.Bricks(pu, pv, aspect, 0.008) * 0.8));
        canvas.FillPolygon(Shapes.Triangle(u, top, half * 2.8, height * 0.6), (pu, pv) => scene.Shade(roof,
            scene.Round(pu, u, half * 1.4) * 0.7 + Texture.Tiles(pu, pv, aspect, 0.007) * 0.8));
        // With the lights off the window is a near-black stone shade, so the glow below is only
        // added when it is lit.
        Rgb window = scene.LightsOn ? Swatches.WindowLight : scene.Shade(stone, -0.8);
        canvas.FillRect(u - half * 0.25, top + height * 0.25, u + half * 0.25, top + height * 0.45, window);
        if (scene.LightsOn)
        {
            canvas.AddGlow(new Vec(u, top + height * 0.35), 0.03, window, 0.25);
        }
    }

    /// <summary>Low battlemented curtain wall with a gatehouse.</summary>
    public static void Wall(Canvas canvas, UniverseScene scene, double center, double width, double baseV, double height, Rgb stone)
    {
        double aspect = canvas.Aspect;
        double left = center - width / 2, right = center + width / 2, top = baseV - height;
        Rgb face = scene.Shade(stone, -0.1);
        // The second term darkens the face linearly from 0 at the top to -0.25 at baseV.
        canvas.FillRect(left, top, right, baseV, (u, v) => scene.Shade(face,
            Texture.Bricks(u, v, aspect, 0.011) + (v - top) / height * -0.25));
        // Battlements: alternating crenels.
        for (double u = left; u < right - 0.011; u += 0.022)
        {
            canvas.FillRect(u, top - 0.013, u + 0.011, top, face);
            // Repaints the top 0.003 of each merlon lighter as a lit cap.
            canvas.FillRect(u, top - 0.013, u + 0.011, top - 0.01, scene.Shade(stone, 0.5));
        }
        canvas.FillRect(left, top - 0.002, right, top + 0.003, scene.Shade(stone, -0.5));
        // Darker plinth along the foot of the wall.
        double plinthTop = baseV - height * 0.16;
        // The plinth covers the bottom 16% of the height and sticks out 0.004 past each end of the
        // wall.
        canvas.FillRect(left - 0.004, plinthTop, right + 0.004, baseV,
            (u, v) => scene.Shade(face, Texture.Bricks(u, v, aspect, 0.011) * 0.5 - 0.3));
        canvas.FillRect(left - 0.004, plinthTop, right + 0.004, plinthTop + 0.003, scene.Shade(stone, -0.45));
        // Arrow slits.
        Rgb slit = scene.Shade(stone, -0.85);
        // Slits sit at 18% and 34% of the width either side of the gate, from 30% to 55% down the
        // wall.
        foreach (double offset in new[] { -0.34, -0.18, 0.18, 0.34 })
        {
            double u = center + offset * width;
            canvas.FillRect(u - 0.0012, top + height * 0.30, u + 0.0012, top + height * 0.55, slit);
        }

        // Gatehouse: arch with portcullis glimpse.
        double archBase = baseV - height * 0.75;
        // The arc points go between two foot points on baseV, which closes the arch outline. The
        // surround repeats this at 1.3 times the width and rise.
        var opening = new List<Vec> { new(center - 0.022, baseV) };
        opening.AddRange(Shapes.ArcTop(center, archBase + 0.022 * aspect * 0.8, 0.022, 0.022 * aspect * 0.8));
        opening.Add(new Vec(center + 0.022, baseV));
        var surround = new List<Vec> { new(center - 0.0286, baseV) };
        surround.AddRange(Shapes.ArcTop(center, archBase + 0.022 * aspect * 0.8 * 1.3, 0.0286, 0.022 * aspect * 0.8 * 1.3));
        surround.Add(new Vec(center + 0.0286, baseV));
        // The light surround must be filled before the dark opening and then the inset doorway,
        // because each one paints over the one before.
        canvas.FillPolygon(surround, scene.Shade(stone, 0.2));
        canvas.FillPolygon(opening, scene.Shade(stone, -0.9));
        Rgb doorway = scene.LightsOn ? Swatches.Firelight : Swatches.DarkWood;
        canvas.FillPolygon(Shapes.Inset(opening, center, baseV, 0.8), doorway.Darken(scene.LightsOn ? 0.1 : 0.2));
        for (int bar = -2; bar <= 2; bar++)
        {
            // The bars are spaced 0.0077 apart, so the outer ones at ±0.0154 stay inside the 0.022
            // half-width of the opening.
            double u = center + bar * 0.022 * 0.35;
            canvas.DrawLine(new Vec(u, archBase), new Vec(u, baseV), 0.0025, Swatches.Soot, 0.9);
        }
        if (scene.LightsOn)
        {
            canvas.AddGlow(new Vec(center, baseV - height * 0.3), 0.06, Swatches.FireGlow, 0.25);
        }
    }

    /// <summary>Cylindrical tower with a tiled conical roof and arched windows.</summary>
    public static void RoundTower(Canvas canvas, UniverseScene scene, double u, double baseV, double towerWidth, double height, Rgb stone, Rgb roof, double windowsAbove = double.MaxValue)
    {
        double aspect = canvas.Aspect;
        double half = towerWidth / 2;
        double top = baseV - height;
        canvas.FillRect(u - half, top, u + half, baseV, (pu, pv) => scene.Shade(stone,
            scene.Round(pu, u, half) + Texture.Bricks(pu, pv, aspect, 0.011)));
        // Crenellated parapet ring.
        double band = half * 1.18;
        canvas.FillRect(u - band, top - 0.014, u + band, top + 0.004, (pu, pv) => scene.Shade(stone, scene.Round(pu, u, band) + 0.1));
        // Dark crenel slots are band/6 wide every band/3, which gives about six across the 2·band
        // width.
        for (double c = u - band; c < u + band; c += band / 3)
        {
            canvas.FillRect(c, top + 0.004, c + band / 6, top + 0.012, scene.Shade(stone, -0.6));
        }
        // Conical roof.
        double roofHalf = band * 1.15, roofHeight = height * 0.5, roofBase = top - 0.012;
        canvas.FillPolygon(Shapes.Triangle(u, roofBase, roofHalf * 2, roofHeight), (pu, pv) =>
        {
            // Gives the roof's half-width at row pv: 0 at the apex (roofBase - roofHeight), rising
            // linearly to roofHalf at roofBase, and half of that midway down.
            double halfAt = roofHalf * (pv - (roofBase - roofHeight)) / roofHeight;
            // At the apex halfAt is 0, so Round is skipped there instead of being given a zero
            // half-width.
            double round = halfAt > 0 ? scene.Round(pu, u, halfAt) : 0;
            return scene.Shade(roof, round * 0.8 + Texture.Tiles(pu, pv, aspect, 0.009));
        });
        canvas.FillCircle(new Vec(u, roofBase - roofHeight), 0.005, scene.Shade(Swatches.Castles.Finial, 0.3));
        ArchedWindows(canvas, scene, u, top + height * 0.15, height * 0.6, towerWidth, stone, windowsAbove);
        // Only 60% of round towers get a banner, drawn from the tip of the roof.
        if (scene.Random.Chance(0.6))
        {
            Banner(canvas, scene, u, roofBase - roofHeight, scene.Palette.Accent);
        }
    }

    /// <summary>Square keep with a lit front face and a shaded side wall.</summary>
    public static void Keep(Canvas canvas, UniverseScene scene, double u, double baseV, double keepWidth, double height, Rgb stone, double windowsAbove = double.MaxValue)
    {
        double aspect = canvas.Aspect;
        double half = keepWidth / 2, top = baseV - height;
        double side = keepWidth * 0.35;
        // depth is the opposite sign of LightSide, so the side wall is put on the side away from
        // the light. With LightSide +1, the wall spans from u - half out to u - half - side.
        double depth = -scene.LightSide;
        // Visible side wall, turned away from the key light.
        double outerU = u + depth * (half + side), sideU = u + depth * half;
        // The top edge rises 0.012 toward the outer edge and the foot lifts 0.006, which slants
        // the side wall. It is drawn before the front face so the front covers their shared edge.
        canvas.FillPolygon(new[]
        {
            new Vec(sideU, top), new Vec(outerU, top - 0.012), new Vec(outerU, baseV - 0.006), new Vec(sideU, baseV),
        }, (pu, pv) => scene.Shade(stone, -0.55 + Texture.Bricks(pu, pv, aspect, 0.011)));
        // Front face, side-lit.
        canvas.FillRect(u - half, top, u + half, baseV, (pu, pv) => scene.Shade(stone,
            0.25 + Texture.Bricks(pu, pv, aspect, 0.011) - (pv - top) / height * 0.2));
        // Merlons along the top of the side wall.
        for (int band = 0; band < 2; band++)
        {
            // The two side merlons cover fractions 0.125–0.375 and 0.625–0.875 along the slanted
            // top. Their corners follow the same 0.012 rise.
            double t0 = (band * 2 + 0.5) / 4, t1 = t0 + 0.25;
            double u0 = sideU + (outerU - sideU) * t0, v0 = top - 0.012 * t0;
            double u1 = sideU + (outerU - sideU) * t1, v1 = top - 0.012 * t1;
            canvas.FillPolygon(new[] { new Vec(u0, v0), new Vec(u1, v1), new Vec(u1, v1 - 0.014), new Vec(u0, v0 - 0.014) }, scene.Shade(stone, -0.45));
        }
        // Crenellations.
        double slot = keepWidth / 9;
        // With slot = width/9 the bound keeps merlons at slots 0, 2, 4, 6 and 8, so five fit and
        // the last ends exactly at the right edge.
        for (double c = u - half; c < u + half - slot / 2; c += slot * 2)
        {
            canvas.FillRect(c, top - 0.014, c + slot, top, scene.Shade(stone, 0.35));
            canvas.FillRect(c, top - 0.014, c + slot, top - 0.014 + 0.003, scene.Shade(stone, 0.6));
        }
        canvas.FillRect(u - half, top - 0.002, u + half, top + 0.003, scene.Shade(stone, -0.3));
        // The two window columns sit at ±45% of the half-width, and each is sized as if its tower
        // were half the keep.
        ArchedWindows(canvas, scene, u - half * 0.45, top + height * 0.12, height * 0.55, keepWidth * 0.5, stone, windowsAbove);
        ArchedWindows(canvas, scene, u + half * 0.45, top + height * 0.12, height * 0.55, keepWidth * 0.5, stone, windowsAbove);
        // The banner pole stands midway along the side wall's outward offset.
        Banner(canvas, scene, u + depth * side * 0.5, top - 0.014, scene.Palette.Accent);
    }

    /// <summary>Column of small arched windows; lit ones glow by night.</summary>
    public static void ArchedWindows(Canvas canvas, UniverseScene scene, double u, double topV, double height, double towerWidth, Rgb stone, double lowest = double.MaxValue)
    {
        double aspect = canvas.Aspect;
        // The window half-width is capped at 0.006. Count is one per 0.045 of height, and never
        // less than one: height 0.1 gives two windows, at topV and topV + 0.045.
        double windowHalf = Math.Min(towerWidth * 0.14, 0.006);
        int count = Math.Max(1, (int)(height / 0.045));
        Rgb glow = Swatches.Castles.WindowGlow;
        for (int i = 0; i < count; i++)
        {
            // lit is decided before the skip test below, so the number of Chance calls does not
            // depend on lowest.
            bool lit = scene.LightsOn && scene.Random.Chance(0.7);
            double v = topV + i * 0.045;
            // Skips windows whose bottom (v + 0.022), plus a 0.004 margin, would fall below
            // lowest. The default MaxValue skips none.
            if (v + 0.022 + 0.004 > lowest)
            {
                continue;
            }
            List<Vec> arch = new() { new Vec(u - windowHalf, v + 0.022) };
            arch.AddRange(Shapes.ArcTop(u, v + windowHalf * aspect, windowHalf, windowHalf * aspect, 8));
            arch.Add(new Vec(u + windowHalf, v + 0.022));
            // The frame is the arch outline scaled by 1.35 about its midpoint v + 0.011, and it is
            // filled before the opening.
            canvas.FillPolygon(Shapes.Outline(arch, u, v + 0.011, 1.35), scene.Shade(stone, -0.35));
            canvas.FillPolygon(arch, lit ? glow : scene.Shade(stone, -0.85));
            if (lit)
            {
                // A thin darker bar down the middle of a lit window reads as a mullion.
                canvas.FillRect(u - windowHalf * 0.12, v, u + windowHalf * 0.12, v + 0.022, glow.Darken(0.4));
                canvas.AddGlow(new Vec(u, v + 0.011), 0.03, glow, 0.18);
            }
        }
    }

    /// <summary>Small pennant whipping off a pole.</summary>
    public static void Banner(Canvas canvas, UniverseScene scene, double u, double poleBase, Rgb color)
    {
        double poleTop = poleBase - 0.06;
        canvas.DrawLine(new Vec(u, poleBase), new Vec(u, poleTop), 0.0025, scene.Shade(scene.Palette.Stone, -0.7));
        double flutter = scene.Random.Range(0.6, 1.0);
        var outline = new List<Vec>();
        // Walks the top edge from pole to tip, then walks back along the bottom edge, so the
        // points trace one closed outline.
        for (int i = 0; i <= 10; i++)
        {
            double t = i / 10.0;
            double wave = Math.Sin(t * Math.PI * 2 + 0.5) * 0.005 * flutter;
            outline.Add(new Vec(u + t * 0.032, poleTop + 0.002 + wave + t * 0.006));
        }
        for (int i = 10; i >= 0; i--)
        {
            double t = i / 10.0;
            double wave = Math.Sin(t * Math.PI * 2 + 0.5) * 0.005 * flutter;
            // The pennant tapers from 0.016 tall at the pole to a quarter of that at the tip. It
            // runs 0.032 long and droops 0.006.
            double halfHeight = 0.016 * (1 - t * 0.75);
            outline.Add(new Vec(u + t * 0.032, poleTop + 0.002 + wave + t * 0.006 + halfHeight));
        }
        // The shading uses the wave's phase shifted by π/2, which is its slope. flutter scales
        // both the ripple and its light and dark bands.
        canvas.FillPolygon(outline, (pu, _) => scene.Shade(color, Math.Sin((pu - u) / 0.032 * Math.PI * 2 + 0.5 + Math.PI / 2) * 0.45 * flutter));
    }

    /// <summary>A silhouetted castle across the valley: flat, desaturated, nearly featureless.</summary>
    public static void DistantCastle(Canvas canvas, UniverseScene scene, double u, double baseV, double height)
    {
        double aspect = canvas.Aspect;
        Rgb silhouette = scene.Palette.Stone.Lerp(scene.Palette.SkyHorizon, 0.55);
        // Curtain wall spanning the valley.
        double span = height * 0.9 / aspect;
        canvas.FillRect(u - span, baseV - height * 0.45, u + span, baseV, scene.Shade(silhouette, -0.1));
        // Towers at both ends and two in between.
        foreach (double t in new[] { -1.0, -0.35, 0.4, 1.0 })
        {
            // The end towers (t = ±1) are 0.75 of the height, the left inner tower is the full
            // height, and the right inner tower is 0.85.
            double towerHeight = height * (t is > 0.9 or < -0.9 ? 0.75 : t < 0 ? 1.0 : 0.85);
            double towerHalf = height * 0.13 / aspect;
            double tu = u + t * span;
            canvas.FillRect(tu - towerHalf, baseV - towerHeight, tu + towerHalf, baseV,
                scene.Shade(silhouette, scene.LightSide * t > 0 ? 0.1 : -0.15));
            canvas.FillPolygon(Shapes.Triangle(tu, baseV - towerHeight, towerHalf * 2.6, height * 0.3),
                scene.Shade(silhouette.Lerp(Swatches.Castles.DistantRoof, 0.3), 0));
            if (scene.LightsOn)
            {
                canvas.FillRect(tu - towerHalf * 0.3, baseV - towerHeight * 0.7, tu + towerHalf * 0.3, baseV - towerHeight * 0.62, Swatches.WindowLight);
            }
        }
    }
}
