/*
 * Names the three high-score lists and maps an explorer rank to the list that counts for it.
 */
using GarvoRix.Core.Difficulty;

namespace GarvoRix.Core.HighScores;

/// <summary>
/// Three separate standings, one per explorer rank, since each measures a harder job.
/// </summary>
public enum ScoreList
{
    /// <summary>
    /// Saved books store these by name, so renaming a member drops its stored list on the next
    /// read.
    /// </summary>
    Apprentice,
    Adept,
    Archmage
}

/// <summary>
/// All comes from Enum.GetValues, which orders by value, so the screen follows the member order
/// above; Title gives, for example, "Adept Exploration".
/// </summary>
public static class ScoreListExtensions
{
    /// <summary>Every list, in the order the screen shows them.</summary>
    public static IReadOnlyList<ScoreList> All { get; } = Enum.GetValues<ScoreList>();

    /// <summary>
    /// The standing that counts for a score taken at a rank; any rank other than Adept or
    /// Archmage goes on the Apprentice list.
    /// </summary>
    public static ScoreList For(this ExplorerRank rank) => rank switch
    {
        ExplorerRank.Archmage => ScoreList.Archmage,
        ExplorerRank.Adept => ScoreList.Adept,
        _ => ScoreList.Apprentice,
    };

    /// <summary>How a list reads on screen.</summary>
    public static string Title(this ScoreList list) => $"{list} Exploration";
}
