/*
 * Paints a beam as one tapered polygon. The polygon's per-pixel function maps each point back into
 * beam coordinates and returns a colour with a brightness weight.
 */
namespace GarvoRix.Universe.Detail;

/// <summary>A tapering ribbon of light reaching out from the lantern, fading with distance
/// and toward its edges.</summary>
public static class LighthouseBeam
{
    public static void Paint(Canvas canvas, UniverseScene scene, Vec lantern, double heading,
        double length, double spread, double strength)
    {
        double aspect = canvas.Aspect;
        double dx = Math.Cos(heading), dy = Math.Sin(heading);
        double nx = -dy, ny = dx; // Unit-ish normal in aspect-scaled space.
        // Maps a distance along and across the beam, in aspect-scaled units, to canvas coordinates
        // by dividing the horizontal part by aspect.
        Vec At(double along, double across) => new(lantern.U + (dx * along + nx * across) / aspect, lantern.V + dy * along + ny * across);

        double endHalf = spread / 2;
        canvas.FillPolygon(new[] { At(0, -0.006), At(length, -endHalf), At(length, endHalf), At(0, 0.006) },
            (pu, pv) =>
            {
                double t = (pu - lantern.U) * aspect, w = pv - lantern.V; // Beam-local coords, metric space.
                double along = (t * dx + w * dy) / length;
                // The polygon only bounds the beam: points beyond its length or width get a null
                // colour and zero weight.
                if (along <= 0 || along >= 1) return (null, 0);
                double halfHere = 0.006 + (endHalf - 0.006) * along;
                double across = Math.Abs(t * nx + w * ny) / halfHere;
                if (across >= 1) return (null, 0);
                // The beam dims with distance, and its breakup keeps it off straight lines.
                double breakup = 0.75 + scene.Noise.Fbm(pu * aspect * 14, pv * 14, 2) * 0.5;
                // Example: with strength 1, along 0.5, across 0.5 and breakup 1, 0.5^1.4 ≈ 0.379,
                // and times 0.75 that gives about 0.28.
                double brightness = strength * Math.Pow(1 - along, 1.4) * (1 - across * across) * breakup;
                return (Swatches.LighthouseBeam.Beam, brightness);
            });
    }
}
