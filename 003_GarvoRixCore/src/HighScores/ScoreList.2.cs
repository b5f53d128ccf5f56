/*
 * Names one board per rank, with the same three names as ExplorerRank.
 */
namespace GarvoRix.Core.HighScores;

/// <summary>
/// One rank's high-score board.
/// </summary>
public enum ScoreList
{
    Apprentice,
    Adept,
    Archmage,
}
