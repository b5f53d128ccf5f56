/*
 * Names the kinds of saved data, numbered from zero in the order shown; Options, listed first, is
 * the default value.
 */
namespace GarvoRix.Core.Saving;

/// <summary>
/// One kind of saved data.
/// </summary>
public enum SavedData
{
    Options,

    /// <summary>The high-score board.</summary>
    HighScores,

    /// <summary>Every saved explorer.</summary>
    Explorers,

    /// <summary>An explorer's progress.</summary>
    Progress,

    /// <summary>An explorer's saved games.</summary>
    Saves,
}
