/*
 * Draws a sailing ship on the water line: the hull first, then masts and sails on top, then a
 * lantern if lights are on. The rig decides the deck height, the mast count and heights, and
 * whether the sails are triangles or stacked squares. Hull and sail colours are pulled toward the
 * palette haze by haze, so distant ships fade. Facing only contributes its sign, which mirrors
 * every U offset.
 */
using GarvoRix.Core;

namespace GarvoRix.Universe.Detail;

public static class Ships
{
    /// <summary>A ship hull-on: flat against the calm water, the hull between its sheer line and the waves, rigging above;
    /// a galleon down its whole length, a cog across its two masts, a caravel at its single slender one.</summary>
    public static void Ship(Canvas canvas, UniverseScene scene, double u, double waterV, double length,
        ShipRig rig, double facing, double haze)
    {
        UniversePalette palette = scene.Palette;
        double aspect = canvas.Aspect;
        double half = length / 2 / aspect;
        double ahead = facing < 0 ? -1 : 1;
        Rgb hull = Tint.Field(scene, Swatches.Ships.Hull, 1).Lerp(palette.Haze, haze);
        Rgb sail = Tint.Field(scene, Swatches.Ships.Sail, 1).Lerp(palette.Haze, haze * 0.8);
        Rgb rigging = hull.Darken(0.2);
        double sheer = waterV - length * 0.1;
        // A galleon's deck rises a further 8% of length above the sheer at the -ahead end, and
        // the lantern follows that height.
        double deckV = rig == ShipRig.Galleon ? sheer - length * 0.08 : sheer;

        // The +ahead end reaches 1.1 half lengths out to a raised point, and the -ahead
        // end carries the stepped deck.
        canvas.FillPolygon([
            new Vec(u - ahead * half, deckV),
            new Vec(u - ahead * half * 0.82, waterV),
            new Vec(u + ahead * half * 0.7, waterV),
            new Vec(u + ahead * half * 1.1, sheer - length * 0.04),
            new Vec(u + ahead * half * 0.5, sheer),
            new Vec(u - ahead * half * 0.6, sheer),
            new Vec(u - ahead * half * 0.6, deckV)],
            (pu, _) => scene.Shade(hull, scene.Round(pu, u, half) * 0.3));

        // Masthead is a V value, so a larger fraction gives a taller mast: the sloop's 0.85
        // beats the others' 0.75.
        double masthead = sheer - length * (rig == ShipRig.Sloop ? 0.85 : 0.75);
        if (rig == ShipRig.Sloop)
        {
            Mast(canvas, u, sheer, masthead, rigging);
            // The two triangles sit just either side of the mast line, one reaching -ahead and
            // a slightly lower, darker one reaching +ahead.
            canvas.FillPolygon([
                new Vec(u + ahead * 0.001, masthead),
                new Vec(u + ahead * 0.001, sheer - length * 0.06),
                new Vec(u - ahead * half * 0.75, sheer - length * 0.06)], sail);
            canvas.FillPolygon([
                new Vec(u + ahead * 0.002, masthead + length * 0.05),
                new Vec(u + ahead * half * 0.95, sheer - length * 0.06),
                new Vec(u + ahead * 0.002, sheer - length * 0.06)], sail.Darken(0.08));
        }
        else
        {
            int masts = rig == ShipRig.Galleon ? 3 : 2;
            for (int mast = 0; mast < masts; mast++)
            {
                // Three masts stand at -0.45, 0 and 0.45 half lengths, and two at -0.3 and 0.3.
                double mastU = u + ahead * half * (masts == 3 ? -0.45 + mast * 0.45 : -0.3 + mast * 0.6);
                // Only the mast at index masts - 2 reaches masthead; each other mast is 8% of
                // length lower, since V grows downward.
                double topMast = masthead + (mast == masts - 2 ? 0 : length * 0.08);
                Mast(canvas, mastU, sheer, topMast, rigging);
                SquareSails(canvas, scene, mastU, sheer - length * 0.08, topMast + length * 0.04,
                    half * 0.32, sail);
            }
            // A short line from the raised hull point outward and up.
            canvas.DrawLine(new Vec(u + ahead * half * 1.1, sheer - length * 0.04),
                new Vec(u + ahead * half * 1.45, sheer - length * 0.16), 0.0012, rigging);
        }
        if (scene.LightsOn)
        {
            var lantern = new Vec(u - ahead * half * 0.85, deckV - length * 0.05);
            canvas.FillCircle(lantern, 0.0016, Swatches.Ships.LanternFlame);
            canvas.AddGlow(lantern, 0.01, Swatches.Flame, scene.IsNight ? 0.5 : 0.25);
        }
    }

    private static void Mast(Canvas canvas, double u, double deck, double top, Rgb color) =>
        canvas.DrawLine(new Vec(u, deck), new Vec(u, top), 0.0012, color);

    private static void SquareSails(Canvas canvas, UniverseScene scene, double u, double bottom, double top,
        double halfWidth, Rgb color)
    {
        const int panels = 3;
        double panelHeight = (bottom - top) / panels;
        for (int panel = 0; panel < panels; panel++)
        {
            // Panels stack upward from the bottom, each filling 86% of its slot so gaps show
            // between them. Each is 18% narrower than the one below: widths are halfWidth, 0.82
            // and 0.64 of it, and the lower edge is flared by 12%.
            double panelBottom = bottom - panel * panelHeight;
            double panelTop = panelBottom - panelHeight * 0.86;
            double width = halfWidth * (1 - panel * 0.18);
            double sag = width * 0.12;
            canvas.FillPolygon([
                new Vec(u - width, panelTop), new Vec(u + width, panelTop),
                new Vec(u + width + sag, panelBottom), new Vec(u - width - sag, panelBottom)],
                (pu, _) => scene.Shade(color, scene.Round(pu, u, width) * 0.4));
        }
    }
}
