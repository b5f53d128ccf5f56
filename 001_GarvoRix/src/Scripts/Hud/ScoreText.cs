/*
 * Formats a score with dots between groups of three digits, so 1234567 becomes 1.234.567.
 */
namespace GarvoRix.Scripts.Hud;

/// <summary>Formats scores with a<c>.</c> thousands separator, readable at a glance.</summary>
public static class ScoreText
{
    private static readonly System.Globalization.NumberFormatInfo Format = new System.Globalization.NumberFormatInfo
    {
        NumberGroupSeparator = ".", NumberGroupSizes = [3],
    };

    public static string Of(long score) => score.ToString("#,0", Format);
}
