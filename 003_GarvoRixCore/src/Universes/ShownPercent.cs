/*
 * Turns a revealed share into the numbers the player sees: whole percent on the HUD, tenths on the
 * score receipt. Both floor rather than round, so a share shows only once it has really been
 * reached.
 */
namespace GarvoRix.Core.Universes;

/// <summary>
/// The revealed share as shown on screen. Rules that compare against a shown number read it
/// through here, so they agree with what the player reads.
/// </summary>
public static class ShownPercent
{
    /// <summary>
    /// Absorbs the binary error of a share such as 12.3, held as 12.299999..., so it still shows as
    /// 12.3 and not 12.2.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>The whole percent shown: 94.9 shows as 94.</summary>
    public static int Whole(double percent) => (int)Math.Floor(percent + Tolerance);

    /// <summary>The percent in whole tenths: 87.5 gives 875.</summary>
    public static long Tenths(double percent) => (long)Math.Floor(percent * 10 + Tolerance);
}
