/*
 * Holds fixed facts about the game, such as where crash reports ask to be sent.
 */
namespace GarvoRix.Core;

/// <summary>Facts about the game itself.</summary>
public static class GameInfo
{
    public const string BugReportEmail = "bugs@game.example";
}
