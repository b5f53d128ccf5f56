/*
 * Reads the version string from the project's application/config/version setting each time Number
 * is read.
 */
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>The game's version number, read from Project Settings.</summary>
public static class GameVersion
{
    public const string SettingPath = "application/config/version";

    public static string Number
    {
        get
        {
            return ProjectSettings.GetSetting(SettingPath).AsString();
        }
    }
}
