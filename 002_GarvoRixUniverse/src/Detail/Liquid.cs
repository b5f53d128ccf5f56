namespace GarvoRix.Universe.Detail;

/// <summary>
/// The sheet style a fall is painted in — see <see cref="Waterfall.Fall"/>.
/// </summary>
public enum Liquid
{
    /// <summary>
    /// A cool clean sheet fanning out and breaking up toward the foot.
    /// </summary>
    Water,

    /// <summary>
    /// Hot constant-colour bands with a darker crust between and toward the edges.
    /// </summary>
    Lava,
}
