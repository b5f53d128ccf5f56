namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The difficulty title an explorer chooses under. Play mechanics and wisp colors never read it.
/// </summary>
public enum ExplorerRank
{
    /// <summary>The easiest title.</summary>
    Kid,

    /// <summary>The default title.</summary>
    Apprentice,

    /// <summary>The hardest title.</summary>
    Wizard
}

/// <summary>Helpers for <see cref="ExplorerRank"/>.</summary>
public static class ExplorerRankExtensions
{
    /// <summary>Every rank, in declaration order.</summary>
    public static IReadOnlyList<ExplorerRank> All { get; } = Enum.GetValues<ExplorerRank>();
}
