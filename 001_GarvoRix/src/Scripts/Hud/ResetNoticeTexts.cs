using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Saving;

namespace GarvoRix.Scripts.Hud;

/// <summary>
/// What the reset notice says, when saved data written by an older version of the game could
/// not be read.
/// </summary>
public static class ResetNoticeTexts
{
    /// <summary>The notice's title line.</summary>
    public const string Title = "Saved data was reset";

    /// <summary>The notice's words, one rendered line each.</summary>
    public static MessageLine[] Lines(IEnumerable<SavedData> reset) =>
    [
        "Some saved data could not be read:",
        "",
        .. reset.Select(data => (MessageLine)LineFor(data)),
        "",
        "It was made by an older version of the game.",
        "",
        "Press {Enter} or {Space} to continue.",
    ];

    /// <summary>One kind of saved data's loss, in the words it is listed by.</summary>
    public static string LineFor(SavedData data) =>
        data switch
        {
            SavedData.Options => "Options are back to their defaults.",
            SavedData.HighScores => "High scores and personal bests start empty.",
            SavedData.Explorers => "Explorers were removed, with their explorations.",
            SavedData.Progress => "An explorer's progress starts over.",
            SavedData.Saves => "A saved exploration was removed.",
            _ => data.ToString(),
        };
}
