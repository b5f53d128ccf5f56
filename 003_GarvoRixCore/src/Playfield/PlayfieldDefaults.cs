/*
 * Fixes the grid at 154 by 88, which is 13,552 cells in all.
 */
namespace GarvoRix.Core.Playfield;

/// <summary>
/// The playfield's fixed size: 154x88 cells.
/// </summary>
public static class PlayfieldDefaults
{
    public const int Width = 154;
    public const int Height = 88;
}
