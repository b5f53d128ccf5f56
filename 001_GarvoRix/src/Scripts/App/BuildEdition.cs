/*
 * Reports which edition this build is and where it keeps saves: Current always returns Demo, and
 * Mismatch compares that with the export's demo feature tag.
 */
using GarvoRix.Core.Editions;
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>What Godot reports about the running build — the only place the project's feature tags
///  are read; the rest of the game ask this.</summary>
public static class BuildEdition
{
    public const string DemoFeatureTag = "demo";

    /// <summary>Where the full game keeps its save data under the common app_userdata folder — the two
    ///  editions run side by side on one machine, so they must not share files.</summary>
    public const string FullSaveFolder = "user://saves";

    public static GameEdition Current => GameEdition.Demo;

    /// <summary>A message when the build was compiled as the demo but exported without the demo feature
    ///  tag, or null when both sides agree.</summary>
    public static string? Mismatch
    {
        get
        {
            // OS.HasFeature reads the feature tags the build was exported with; if "demo" is not
            // among them, the message is returned, otherwise null.
            if (!OS.HasFeature(DemoFeatureTag))
            {
                return "This build was compiled as the demo but exported as the full game.";
            }

            return null;
        }
    }

    /// <summary>Where the demo keeps its save data.</summary>
    public const string DemoSaveFolder = "user://saves-demo";

    /// <summary>Each edition keeps its own folder under the common app_userdata directory.</summary>
    public static string SaveFolder => Current.IsDemo ? DemoSaveFolder : FullSaveFolder;
}
