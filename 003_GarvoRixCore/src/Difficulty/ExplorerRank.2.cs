/*
 * Lists the ranks an explorer can hold, numbered from zero in the order shown.
 */
namespace GarvoRix.Core.Difficulty;

/// <summary>
/// The three named ranks an explorer can hold.
/// </summary>
public enum ExplorerRank
{
    Apprentice,
    Adept,
    Archmage,
}
