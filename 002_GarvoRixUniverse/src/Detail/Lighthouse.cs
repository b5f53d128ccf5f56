/*
 * Paints a lighthouse and its keeper's house as layered fills, so later shapes cover earlier ones.
 * Tower places every part of the tower as a fraction of height above baseV: the shaft, its
 * windows, the gallery, the lantern, the cap and the finial. It then returns the lamp's centre.
 * KeeperHouse derives all its parts from size in the same way. Horizontal sizes are divided by
 * canvas.Aspect, and panes switch to lamp colours when scene.LightsOn.
 */
namespace GarvoRix.Universe.Detail;

public static class Lighthouse
{
    public static Vec Tower(Canvas canvas, UniverseScene scene, double u, double baseV,
        double height, LighthouseLivery livery, Rgb trim)
    {
        double aspect = canvas.Aspect;
        // v grows downward, so the shaft rises from baseV to shaftTop, 0.78 of height above it.
        // For height 0.5 and aspect 1.5, baseHalf is about 0.0283 and topHalf about 0.0187.
        double baseHalf = height * 0.085 / aspect;
        double topHalf = baseHalf * 0.66;
        double shaftTop = baseV - height * 0.78;
        double HalfWidth(double v) => topHalf + (baseHalf - topHalf) * (v - shaftTop) / (baseV - shaftTop);

        Rgb white = Tint.Field(scene, Swatches.Lighthouse.TowerWhite, 1.0);
        Rgb band = Tint.Field(scene, trim, 1.0);
        Rgb ShaftTone(double pu, double pv)
        {
            double level = (baseV - pv) / (baseV - shaftTop);
            // level runs from 0 at the base to 1 at shaftTop. The odd sixths [1/6,2/6), [3/6,4/6)
            // and [5/6,1) take the trim colour, giving three bands unless the livery is White.
            bool inBand = livery != LighthouseLivery.White && (int)(level * 6) % 2 == 1;
            return scene.Shade(inBand ? band : white, scene.Round(pu, u, HalfWidth(pv)) * 0.85);
        }

        canvas.FillPolygon(new[]
        {
            new Vec(u - baseHalf, baseV), new Vec(u - topHalf, shaftTop),
            new Vec(u + topHalf, shaftTop), new Vec(u + baseHalf, baseV),
        }, (pu, pv) => ShaftTone(pu, pv));

        // Narrow windows up the shaft.
        Rgb window = scene.LightsOn ? Swatches.Lighthouse.LampLight.Darken(0.15) : Swatches.Lighthouse.LanternPane;
        for (var i = 1; i <= 3; i++)
        {
            // Windows sit a quarter, a half and three quarters up the shaft, nudged toward
            // scene.LightSide by 15% of the local half width.
            double v = baseV - (baseV - shaftTop) * i / 4;
            double pu = u + scene.LightSide * HalfWidth(v) * 0.15;
            canvas.FillRect(pu - height * 0.008 / aspect, v - height * 0.022, pu + height * 0.008 / aspect, v,
                window);
        }

        // Gallery: a ringed platform with a railing, around the lantern's foot.
        double gallery = height * 0.025;
        double galleryHalf = topHalf * 1.35;
        canvas.FillRect(u - galleryHalf, shaftTop - gallery, u + galleryHalf, shaftTop,
            (pu, _) => scene.Shade(band.Darken(0.35), scene.Round(pu, u, galleryHalf) * 0.6));
        // The rail runs 0.04·height above the gallery deck, and seven posts at thirds of
        // galleryHalf hold it.
        double galleryTop = shaftTop - gallery - height * 0.04;
        canvas.DrawLine(new Vec(u - galleryHalf, galleryTop), new Vec(u + galleryHalf, galleryTop), 0.0012, band.Darken(0.5));
        for (var i = -3; i <= 3; i++) // railing posts
            canvas.DrawLine(new Vec(u + galleryHalf * i / 3.0, shaftTop - gallery), new Vec(u + galleryHalf * i / 3.0, galleryTop), 0.001, band.Darken(0.5));

        // Lantern: glass housing, then cap and finial.
        double glassHalf = topHalf * 0.8;
        double lantern = shaftTop - gallery - height * 0.1;
        Rgb glass = scene.LightsOn ? Swatches.Lighthouse.LampLight : Swatches.Lighthouse.LanternGlass.Lerp(scene.Palette.SkyTop, 0.35);
        // The glass is drawn after the railing, so it hides the rail's middle and the inner three
        // posts. With lights on it is a flat lamp colour; otherwise it is shaded and tinted toward
        // the sky.
        canvas.FillRect(u - glassHalf, lantern, u + glassHalf, shaftTop - gallery,
            (pu, _) => scene.LightsOn ? glass : scene.Shade(glass, scene.Round(pu, u, glassHalf) * 0.5));
        for (var i = -1; i <= 1; i++) // glazing bars
            canvas.DrawLine(new Vec(u + glassHalf * i * 0.7, lantern), new Vec(u + glassHalf * i * 0.7, shaftTop - gallery), 0.001,
                band.Darken(0.55));
        double capHalf = glassHalf * 1.2, capH = height * 0.06;
        canvas.FillEllipse(new Vec(u, lantern), capHalf, capH, band.Darken(0.2));
        canvas.FillRect(u - capHalf, lantern - 0.0005, u + capHalf, lantern + 0.003, band.Darken(0.45));
        // The finial runs from the cap's top to baseV − height, the full tower height. The lantern
        // top is 0.905·height up and the cap adds 0.06, which leaves 0.035·height for the spike.
        canvas.DrawLine(new Vec(u, lantern - capH), new Vec(u, baseV - height), 0.0012, band.Darken(0.5));

        var lampCentre = new Vec(u, (lantern + shaftTop - gallery) / 2);
        if (scene.LightsOn)
            canvas.AddGlow(lampCentre, height * 0.12, Swatches.Lighthouse.LampLight, scene.IsNight ? 0.9 : 0.5);
        // Returns the middle of the glass so the caller can place further light at the lamp.
        return lampCentre;
    }

    public static void KeeperHouse(Canvas canvas, UniverseScene scene, double u, double baseV, double size)
    {
        double aspect = canvas.Aspect;
        double half = size / 2 / aspect;
        double wallTop = baseV - size * 0.38, ridge = wallTop - size * 0.26;
        Rgb wall = Tint.Field(scene, Swatches.Lighthouse.HouseWall, 1.0), roof = Tint.Field(scene, Swatches.Lighthouse.HouseRoof, 1.0);
        double lit = scene.LightSide;

        // Twin chimneys behind the roof.
        foreach (double side in new[] { -0.55, 0.55 })
            canvas.FillRect(u + half * side - size * 0.03 / aspect, ridge - size * 0.08,
                u + half * side + size * 0.03 / aspect, wallTop, scene.Shade(roof.Darken(0.1), 0));

        // The chimneys were drawn first, so this wall and the roof hide their lower parts and only
        // 0.08·size shows above the ridge. The wall's tone runs linearly from +0.25·LightSide at
        // its left edge to −0.25·LightSide at its right.
        canvas.FillRect(u - half, wallTop, u + half, baseV,
            (pu, _) => scene.Shade(wall, -((pu - u) / half) * lit * 0.25));
        // The roof flares 8% past the walls and starts 0.002 below wallTop so it overlaps the
        // wall's top edge. Its tone falls from 0.3 at the ridge to −0.2 at the eaves.
        canvas.FillPolygon(new[]
        {
            new Vec(u - half * 1.08, wallTop + 0.002), new Vec(u - half * 0.7, ridge),
            new Vec(u + half * 0.7, ridge), new Vec(u + half * 1.08, wallTop + 0.002),
        }, (_, pv) => scene.Shade(roof, 0.3 - (pv - ridge) / (wallTop - ridge) * 0.5));

        // Windows and the door.
        Rgb pane = scene.LightsOn ? Swatches.Lighthouse.LampLight.Darken(0.1) : Swatches.Lighthouse.HousePane;
        foreach (double side in new[] { -0.6, -0.25, 0.45 })
        {
            double pu = u + half * side;
            canvas.FillRect(pu - size * 0.04 / aspect, wallTop + size * 0.08,
                pu + size * 0.04 / aspect, wallTop + size * 0.2, pane);
            // The glow follows IsNight while the pane colour follows LightsOn. It is centred on
            // the pane, 0.14·size below wallTop.
            if (scene.IsNight)
                canvas.AddGlow(new Vec(pu, wallTop + size * 0.14), size * 0.12, Swatches.Lighthouse.LampLight, 0.35);
        }
        double doorU = u + half * 0.12;
        canvas.FillRect(doorU - size * 0.045 / aspect, baseV - size * 0.26, doorU + size * 0.045 / aspect, baseV, roof.Darken(0.45));
    }
}
