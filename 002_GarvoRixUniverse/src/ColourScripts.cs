/*
 * The looks of the colour scripts: for each script but Natural, the sky it pulls the gradient
 * toward, how far, and the colour it casts over the land (one of Swatches.Grades). Recolor tints
 * a colour with a cast at the colour's own luma, so a script changes hue without lightening or
 * darkening the scene; Grade is the same tint, lighter, laid over the finished picture.
 */
namespace GarvoRix.Universe;

/// <summary>How each <see cref="ColourScript"/> colours a scene.</summary>
internal static class ColourScripts
{
    private static readonly Dictionary<ColourScript, Look> Looks = new()
    {
        [ColourScript.GoldenHour] = new((0.09, 0.55, 0.85), (0.11, 0.6, 0.98), 0.9, Swatches.Grades.GoldenHour, 0.35),
        [ColourScript.CrimsonSun] = new((0.99, 0.6, 0.55), (0.03, 0.7, 0.95), 1.0, Swatches.Grades.CrimsonSun, 0.4),
        [ColourScript.BlossomPink] = new((0.93, 0.3, 0.9), (0.96, 0.22, 1.0), 0.8, Swatches.Grades.BlossomPink, 0.3),
        [ColourScript.VioletDream] = new((0.77, 0.45, 0.7), (0.83, 0.35, 0.92), 0.9, Swatches.Grades.VioletDream, 0.35),
        [ColourScript.IceCyan] = new((0.55, 0.45, 0.9), (0.51, 0.25, 1.0), 0.8, Swatches.Grades.IceCyan, 0.35),
        [ColourScript.AlpineWhite] = new((0.6, 0.12, 0.92), (0.58, 0.06, 1.0), 0.9, Swatches.Grades.AlpineWhite, 0.55),
        [ColourScript.StormSlate] = new((0.6, 0.15, 0.5), (0.58, 0.1, 0.7), 1.0, Swatches.Grades.StormSlate, 0.6),
        [ColourScript.EmeraldShade] = new((0.42, 0.55, 0.5), (0.36, 0.4, 0.8), 0.9, Swatches.Grades.EmeraldShade, 0.4),
        [ColourScript.AbyssTeal] = new((0.5, 0.75, 0.45), (0.47, 0.55, 0.75), 1.0, Swatches.Grades.AbyssTeal, 0.45),
        [ColourScript.MidnightBlue] = new((0.64, 0.8, 0.3), (0.62, 0.6, 0.55), 1.0, Swatches.Grades.MidnightBlue, 0.5),
    };

    /// <summary>The look of a script, or null for <see cref="ColourScript.Natural"/>.</summary>
    public static Look? For(ColourScript script) => Looks.GetValueOrDefault(script);

    /// <summary>
    /// The colour moved a share <paramref name="mix"/> of the way to the cast, the cast first
    /// brought to the colour's luma.
    /// </summary>
    public static Rgb Recolor(Rgb colour, Rgb cast, double mix)
    {
        var castLuma = Luma(cast);
        return castLuma > 0 ? colour.Lerp(cast.Scale(Luma(colour) / castLuma), mix) : colour;
    }

    /// <summary>The script's final grade over a finished pixel: its cast at a third of its mix.</summary>
    public static Rgb Grade(Rgb colour, Look look) => Recolor(colour, look.Cast, look.CastMix / 3);

    /// <summary>The perceived brightness of a colour, 0..1 for colours in range.</summary>
    public static double Luma(Rgb colour) => (0.299 * colour.R) + (0.587 * colour.G) + (0.114 * colour.B);

    /// <summary>
    /// A script's look: the hue, saturation and value of the sky's top and horizon it pulls
    /// toward, how strongly (<see cref="SkyMix"/>), and the cast it lays over the land.
    /// </summary>
    public sealed record Look(
        (double H, double S, double V) SkyTop,
        (double H, double S, double V) SkyHorizon,
        double SkyMix,
        Rgb Cast,
        double CastMix);
}
