/*
 * Lists three scaling choices; Auto, at zero, is the default value.
 */
namespace GarvoRix.Core.Settings;

/// <summary>Desktop picture scaling strategy; pure CLR so Core stays device-free.</summary>
public enum ScreenScaling
{
    Auto,
    Sharp,
    Fill,
}
