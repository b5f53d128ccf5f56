/*
 * Five message styles with fixed numeric values from 0 to 4.
 */
namespace GarvoRix.Scripts.Hud;

public enum MessageStyle
{
    Normal = 0,
    Highlight = 1,
    Alert = 2,
    Warning = 3,
    Input = 4,
}
