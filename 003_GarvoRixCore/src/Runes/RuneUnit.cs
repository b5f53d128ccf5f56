/*
 * Each unit has an explicit number, with None at zero as the default.
 */
namespace GarvoRix.Core.Runes;

/// <summary>
/// The unit a rune's value is stated in.
/// </summary>
public enum RuneUnit
{
    /// <summary>No measurement.</summary>
    None = 0,

    Percent = 1,
    Seconds = 2,
    Points = 3,
    Cells = 4,
}
