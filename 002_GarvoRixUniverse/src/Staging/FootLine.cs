namespace GarvoRix.Universe.Staging;

/// <summary>
/// The ground line a shadow falls to, given by two points on it; its height varies linearly
/// with the horizontal position.
/// </summary>
public readonly record struct FootLine(double U0, double V0, double U1, double V1)
{
    /// <summary>A level line through one horizontal.</summary>
    public static FootLine Level(double v) => new(0, v, 1, v);

    /// <summary>The line through two points on it.</summary>
    public static FootLine Through(Vec a, Vec b) => new(a.U, a.V, b.U, b.V);

    /// <summary>Its height at u.</summary>
    public double At(double u) => U1 == U0 ? V0 : V0 + (V1 - V0) * (u - U0) / (U1 - U0);
}
