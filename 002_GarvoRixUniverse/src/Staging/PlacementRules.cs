/*
 * Decides overlap by looking up the incoming kind's list of kinds it may stand on. An effect on
 * either side is always allowed. It also names the three kinds that must stand on solid floor.
 */
namespace GarvoRix.Universe.Staging;

/// <summary>
/// Which kinds of props may stand where another kind already stands, and which kinds need
/// solid floor beneath them.
/// </summary>
public static class PlacementRules
{
    /// <summary>
    /// The lists are not symmetric, so argument order matters. Allows(Crossing, Cover) is true
    /// because Crossing lists Cover, but Allows(Cover, Crossing) is false because Cover's list
    /// leaves out Crossing.
    /// </summary>
    private static readonly Dictionary<PropKind, PropKind[]> MayOverlap = new()
    {
        [PropKind.Cover] = [
            PropKind.Cover, PropKind.Standing, PropKind.Structure, PropKind.Water, PropKind.Effect,
        ],
        [PropKind.Standing] = [PropKind.Cover, PropKind.Effect],
        [PropKind.Structure] = [PropKind.Cover, PropKind.Effect],
        [PropKind.Water] = [PropKind.Cover, PropKind.Crossing, PropKind.Effect],
        [PropKind.Crossing] = [PropKind.Water, PropKind.Cover, PropKind.Path, PropKind.Effect],
        [PropKind.Path] = [PropKind.Crossing, PropKind.Effect],
        [PropKind.Effect] = Enum.GetValues<PropKind>(),
    };

    /// <summary>
    /// Whether a prop of <paramref name="incoming"/> kind may stand where one of
    /// <paramref name="existing"/> kind already blocks.
    /// </summary>
    public static bool Allows(PropKind incoming, PropKind existing) =>
        incoming == PropKind.Effect || existing == PropKind.Effect || MayOverlap[incoming].Contains(existing);

    /// <summary>Whether a prop of this kind needs a solid floor line under its center.</summary>
    public static bool NeedsSolidFloor(PropKind kind) =>
        kind is PropKind.Water or PropKind.Standing or PropKind.Structure;
}
