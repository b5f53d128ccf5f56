/*
 * Four outcomes with fixed numeric values from 0 to 3, Ignored first.
 */
namespace GarvoRix.Scripts.Hud;

public enum RuneChoiceAction
{
    Ignored = 0,
    Handled = 1,
    Choose = 2,
    Reroll = 3,
}
