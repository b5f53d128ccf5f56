namespace GarvoRix.Core.Settings;

/// <summary>Screen pixels, as both the monitor and the game's window are measured.</summary>
/// <param name="Width">Horizontal pixels.</param>
/// <param name="Height">Vertical pixels.</param>
public readonly record struct Resolution(int Width, int Height)
{
    /// <summary>What the game was drawn in: 640 wide and 400 tall. The smallest size the
    /// settings accept.</summary>
    public static readonly Resolution Base = new(640, 400);

    /// <summary>
    /// Fits here: not wider and not taller.
    /// </summary>
    public bool FitsIn(Resolution screen) => Width <= screen.Width && Height <= screen.Height;

    /// <summary>Width by height, as in 1280x800.</summary>
    public override string ToString() => $"{Width}x{Height}";
}
