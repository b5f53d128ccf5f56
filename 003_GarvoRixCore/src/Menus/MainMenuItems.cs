/*
 * Defines the item ids for the main menu and the rank menu, and builds both menus. Rank items
 * carry ids made from a prefix and the rank name, which RankOf turns back into a rank. Callers
 * match a picked item by comparing its id with these constants.
 */
using GarvoRix.Core.Difficulty;

namespace GarvoRix.Core.Menus;

public static class MainMenuItems
{
    public const string NewExploration = "new";
    public const string Continue = "continue";
    public const string HowToPlay = "howtoplay";
    public const string HighScores = "highscores";
    public const string Options = "options";
    public const string Exit = "exit";
    public const string Back = "back";

    /// <summary>Picking the rank an exploration starts at — every rank, then Back.</summary>
    public static MenuModel CreateRankChoice() => new(
        ExplorerRankExtensions.All.Select(rank => new MenuItem(RankPrefix + rank, rank.ToString()))
            .Concat([new MenuItem(Back, "Back")]));

    /// <summary>The prefix of a rank item's id.</summary>
    public const string RankPrefix = "rank-";

    /// <summary>
    /// For example, "rank-Apprentice" gives Apprentice. Enum.TryParse also accepts numbers such as
    /// "rank-7", so IsDefined is needed to reject values no rank declares. Matching is
    /// case-sensitive, and any other id gives null.
    /// </summary>
    public static ExplorerRank? RankOf(string id) =>
        id.StartsWith(RankPrefix, StringComparison.Ordinal) &&
            Enum.TryParse(id[RankPrefix.Length..], out ExplorerRank rank) &&
            Enum.IsDefined(rank)
            ? rank
            : null;

    /// <summary>What each starting point means, under the rank item it belongs to.</summary>
    public static string Describe(ExplorerRank rank) => rank switch
    {
        ExplorerRank.Apprentice => "From a single wisp. For first explorers.",
        _ => ""
    };

    /// <summary>
    /// The main menu. Continue is enabled by <paramref name="canContinue"/> and
    /// High Scores by <paramref name="highScoresAvailable"/>.
    /// </summary>
    public static MenuModel Create(bool canContinue, bool highScoresAvailable = true) => new(
    [
        new MenuItem(NewExploration, "Start new Exploration"),
        new MenuItem(Continue, "Continue Exploration", Enabled: canContinue),
        new MenuItem(HowToPlay, "How to Play"),
        new MenuItem(HighScores, "High Scores", Enabled: highScoresAvailable),
        new MenuItem(Options, "Options"),
        new MenuItem(Exit, "Exit")
    ]);
}
