/*
 * Computes how much a point of cave rock is brightened or darkened. The point is mapped into a
 * grid of cells whose size can grow below FromV. A jittered feature point is found in each
 * neighbouring cell to get the nearest cell's tilt and whether the point sits on a border between
 * two cells. Several noise layers at different stretches are added on top. The private Hash seeds
 * the feature points and tilts from the cell indices and the seed alone, so the same inputs always
 * give the same RockLight.
 */
namespace GarvoRix.Universe.Detail;


/// <summary>The cave rock's facets: a Voronoi pattern in the ground's coordinates,
/// each cell tilted, with dark gullies at the cell edges, streaks, veins and grain.</summary>
public sealed class RockFacets(ValueNoise noise, double aspect, int seed)
{
    //═════════════════════════════════════════════════════════════════
    //
    //  THE CAVE'S ROCK
    //
    //  Each cell of a Voronoi pattern (in the ground's own coordinates,
    //  optionally growing with depth) gets a random tilt, and is edged by a
    //  dark gully where it meets its neighbour. Fractal noise adds cracks,
    //  fine grain, wide streaks and darker veins.
    //
    //═════════════════════════════════════════════════════════════════

    /// <summary>
    /// The cave ground's facet cells — how big, how much wider with the depth, from
    /// where they grow, how tall, how detailed the noise is.
    /// </summary>
    /// <seealso cref="T:GarvoRix.Universe.Detail.RockLight" />
    /// <seealso cref="P:GarvoRix.Universe.Detail.RockFacets.Size" />
    /// <seealso cref="P:GarvoRix.Universe.Detail.RockFacets.Grow" />
    /// <seealso cref="P:GarvoRix.Universe.Detail.RockFacets.Tall" />
    /// <seealso cref="P:GarvoRix.Universe.Detail.RockFacets.Detail" />
    /// <seealso cref="M:GarvoRix.Universe.Detail.RockFacets.At(System.Double,System.Double)" />
    public double Size { get; init; } = 0.012;
    /// <inheritdoc cref="P:GarvoRix.Universe.Detail.RockFacets.Size" />
    public double Grow { get; init; }
    /// <inheritdoc cref="P:GarvoRix.Universe.Detail.RockFacets.Size" />
    public double FromV { get; init; }
    /// <inheritdoc cref="P:GarvoRix.Universe.Detail.RockFacets.Size" />
    public double Tall { get; init; } = 2.6;
    /// <inheritdoc cref="P:GarvoRix.Universe.Detail.RockFacets.Size" />
    public double Detail { get; init; } = 1.0;

    /// <summary>How lit the rock is here — by its cell's tilt, the gullies between
    /// cells, and the noise's cracks, grain, streaks and veins.</summary>
    /// <seealso cref="T:GarvoRix.Universe.Detail.RockLight" />
    public RockLight At(double u, double v)
    {
        // Below FromV the cell size grows linearly with depth. Above it, the cell size stays at
        // Size.
        double cellSize = Size + Grow * Math.Max(v - FromV, 0.0);
        double x        = u * aspect / cellSize;
        // With growth, rows are counted in the logarithm of the cell size. Its slope with respect
        // to v is Grow / cellSize, so dividing by Grow gives 1 / cellSize, the same local row
        // height as the flat case v / cellSize. Tall stretches each cell to Tall times its width.
        double y        = Grow > 0 ? (Math.Log(cellSize) / Grow + Math.Min(v - FromV, 0.0) / Size) / Tall : v / cellSize / Tall;

        int xc = (int)Math.Floor(x), yc = (int)Math.Floor(y);

        double best      = double.MaxValue,
            secondBest = double.MaxValue;
        double tilt       = 0.0;
        // Only the 3 × 3 cells around the point are searched. This is enough because each feature
        // point stays within its own cell.
        for (int cy = yc - 1; cy <= yc + 1; cy++)
        for (int cx = xc - 1; cx <= xc + 1; cx++)
        {
            // The feature point is the cell's corner offset by a Hash value in [0, 1]. Salts 1, 2
            // and 3 give independent x, y and tilt for the same cell.
            double dx = x - (cx + Hash(cx, cy, 1));
            double dy = y - (cy + Hash(cx, cy, 2));
            double d  = dx * dx + dy * dy;
            if (d < best)
            {
                // When a nearer point is found, the old nearest becomes second nearest, so both
                // stay correct in a single pass.
                secondBest = best;
                best       = d;
                // The nearest cell's tilt is mapped from [0, 1] to [-1, 1].
                tilt       = Hash(cx, cy, 3) * 2.0 - 1.0;
            }
            else if (d < secondBest)
                secondBest = d;
        }

        double detail   = Detail;
        // Where the distances to the two nearest points differ by less than 0.05, the point lies
        // close to the border between two cells and is darkened by 0.28.
        double gully     =
            Math.Sqrt(secondBest) - Math.Sqrt(best) < 0.05 ? -0.28 : 0.0;

        // Detail scales every noise frequency together. The differing u and v factors stretch each
        // layer by a different amount.
        double cracked = (noise.Fbm(u * aspect * 70 * detail, v * 6 * detail, 3) - 0.5) * 0.5;
        double grain   =
            (noise.Fbm(u * aspect * 110 * detail, v * 110 * detail, 2) - 0.5) * 0.2;

        // Wide streaks stretched across the rock.
        double streaks =
            Math.Clamp(
                (noise.Fbm(u * aspect * 9 * detail + seed, v * 1.5 * detail, 3) - 0.5)
                    * 2.2,
                -0.6,
                0.5);

        // Darker veins where the noise runs low.
        double vein =
            noise
                .Fbm(u * aspect * 28 * detail + seed, v * 2 * detail, 2) <
            0.33
                ? -0.35
                : 0.0;

        // The tilt becomes an offset within ±0.2. Every term here is an additive brightness
        // offset, and RockLight.Total adds all six.
        return new RockLight(streaks, vein, tilt * 0.2, gully, cracked, grain);
    }

    // A reproducible lattice hash independent of the noise's, per cell and per
    // role (so the cells aren't correlated with the noise).
    private double Hash(int i, int j, int salt)
    {
        // Integer overflow wraps in unchecked arithmetic. The uint casts make the right shifts
        // logical, so no sign bits are shifted in.
        int h = i * 73856093 ^ j * 19349663 ^ (seed + salt * 7919) * 83492791;
        h = (h ^ (int)((uint)h >> 13)) * 1540483477;
        // Masking to the low 16 bits and dividing by 65535 gives a value in [0, 1], including both
        // ends.
        return (int)((uint)(h ^ (int)((uint)h >> 15)) & 65535) / 65535.0;
    }
}

/// <summary>The lighting of one spot of rock — how lit or how shadowed each facet or
/// detail effect makes it, in the same scale.</summary>
/// <param name="Streaks">The wide streaks.</param>
/// <param name="Veins">The darker veins.</param>
/// <param name="Turn">A cell's tilt.</param>
/// <param name="Gully">The dark gully at a cell edge.</param>
/// <param name="Cracks">The cracks.</param>
/// <param name="Grain">The fine grain.</param>
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Streaks" />
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Veins" />
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Turn" />
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Gully" />
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Cracks" />
/// <seealso cref="P:GarvoRix.Universe.Detail.RockLight.Grain" />
public readonly record struct RockLight(
    double Streaks,
    double Veins,
    double Turn,
    double Gully,
    double Cracks,
    double Grain)
{
    /// <summary>All of the above, summed — how much the spot brightens or darkens the
    /// rock over it.</summary>
    public double Total => Streaks + Veins + Turn + Gully + Cracks + Grain;
}
