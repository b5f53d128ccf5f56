/*
 * A wisp's diagonal heading, one cell along each axis per step.
 */
namespace GarvoRix.Core.Wisps;

/// <summary>
/// Which way a wisp drifts: each component is +1 or -1, so every step is diagonal. A bounce flips
/// the component of the axis that would have entered blocked ground.
/// </summary>
public readonly record struct WispHeading(int Dx, int Dy)
{
    /// <summary>Whether both components are +1 or -1, as every heading a wisp can hold is.</summary>
    internal bool IsDiagonal => Math.Abs(Dx) == 1 && Math.Abs(Dy) == 1;
}
