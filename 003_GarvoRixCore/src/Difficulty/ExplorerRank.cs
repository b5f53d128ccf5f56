/*
 * Lists the ranks an explorer can hold, numbered from zero in the order shown.
 */
namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The difficulty title an explorer chooses under. Play mechanics and wisp colors never read it.
/// </summary>
public enum ExplorerRank
{
    /// <summary>The default title.</summary>
    Apprentice,

    Adept,

    /// <summary>The hardest title.</summary>
    Archmage,
}

/// <summary>Helpers for <see cref="ExplorerRank"/>.</summary>
public static class ExplorerRankExtensions
{
    /// <summary>Every rank, in declaration order.</summary>
    public static IReadOnlyList<ExplorerRank> All { get; } = Enum.GetValues<ExplorerRank>();
}
