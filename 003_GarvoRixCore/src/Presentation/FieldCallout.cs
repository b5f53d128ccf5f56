/*
 * Builds an announcement's text, size, start point and heading once at creation, then ages it each
 * frame through Tick so the screen can read Opacity, Scale and Travel. The heading points from the
 * release cell toward the middle of the field, turned by a fan angle chosen by release number, and
 * the start lies three cells along it. Delay holds the callout hidden before its run begins. Its
 * age stops at Seconds, which ends IsShowing.
 */
namespace GarvoRix.Core.Presentation;
using System.Globalization;
using GarvoRix.Core.Playfield;

/// <summary>
/// A short announcement on the field - a sweep's percentage ("94%!"), an Echo's added
/// seconds, or a spell's name. It appears a few cells in from where it was released,
/// heads toward the middle of the field, and grows and fades over its run.
///
/// Plain data, read out by the screen every frame.
/// </summary>
public sealed class FieldCallout
{
    /// <summary>How long a callout runs: 1.5 seconds.</summary>
    public const double Seconds = 1.5;

    /// <summary>The words' opacity at the first frame.</summary>
    public const double StartOpacity = 0.8;

    /// <summary>Above 50%, a sweep earns medium.</summary>
    public const int MediumAbove = 50;

    /// <summary>Above 80%, it earns large.</summary>
    public const int LargeAbove = 80;

    /// <summary>How many cells in from the player the callout appears - toward the middle.</summary>
    public const double StartDistance = 3.0;

    /// <summary>The largest it gets, reached by its end.</summary>
    public const double EndScale = 1.5;

    /// <summary>The step between the directions of simultaneous releases, in degrees.</summary>
    public const double FanStepDegrees = 45.0;

    /// <summary>How long it stays with the player's cell before running out on its own heading.</summary>
    public const double FollowSeconds = 0.5;

    /// <summary>
    /// Example: on a 21 by 21 field the middle is (10, 10); a release at (0, 10) gets heading (1,
    /// 0) and starts at (3, 10), while release 1 turns that heading by -45 degrees.
    /// </summary>
    private FieldCallout(string text, CalloutSize size, CellPoint player,
        int fieldWidth, int fieldHeight, int direction)
    {
        Text = text;
        Size = size;

        (double toMiddleX, double toMiddleY) = Inwards(player, fieldWidth, fieldHeight);
        (double headingX, double headingY) = Rotate(toMiddleX, toMiddleY, FanDegrees(direction));
        HeadingX = headingX;
        HeadingY = headingY;

        Start = new CellPoint(player.X + (HeadingX * StartDistance), player.Y + (HeadingY * StartDistance));
    }

    /// <summary>
    /// "94%!" - with which release this is (default 0), so simultaneous callouts fan out
    /// along their own directions instead of landing on top of one another.
    /// </summary>
    public static FieldCallout Sweep(double percent, CellPoint player,
        int fieldWidth, int fieldHeight, int direction = 0)
    {
        // Floors rather than rounds, so 94.9 shows as "94%!" and its size is chosen from that same
        // whole number.
        int whole = (int)Math.Floor(percent);
        return new FieldCallout(
            text: $"{whole}%!",
            size: SweepSize(whole),
            player, fieldWidth, fieldHeight, direction);
    }

    /// <summary>"Echo +0.7s" - always small.</summary>
    public static FieldCallout Echo(double seconds, CellPoint player,
        int fieldWidth, int fieldHeight, int direction = 0)
    {
        // The invariant culture keeps a dot separator in every locale, and "0.#" drops a trailing
        // zero: 2.0 shows as "Echo +2s", 0.7 as "Echo +0.7s".
        return new FieldCallout(
            text: $"Echo +{seconds.ToString("0.#", CultureInfo.InvariantCulture)}s",
            size: CalloutSize.Small,
            player, fieldWidth, fieldHeight, direction);
    }

    /// <summary>A spell - always small, placed from where it was cast.</summary>
    public static FieldCallout Spell(string text, bool isCurse, CellPoint at,
        int fieldWidth, int fieldHeight, int direction = 0) =>
        new(text, CalloutSize.Small, at, fieldWidth, fieldHeight, direction) { IsCurse = isCurse };

    public string Text { get; }
    /// <summary>
    /// Set only through Spell's object initializer, so sweep and echo callouts leave it false.
    /// </summary>
    public bool IsCurse { get; private init; }
    public CalloutSize Size { get; }

    /// <summary>Where it appears, in cell coordinates - <see cref="StartDistance"/> cells in from the release along the heading.</summary>
    public CellPoint Start { get; }

    /// <summary>The direction it runs out along, as a unit vector - toward the middle, fanned per release.</summary>
    public double HeadingX { get; }
    public double HeadingY { get; }

    private double _waiting;
    private double _age;

    /// <summary>How long it still waits before its own run begins.</summary>
    public double Waiting => _waiting;

    /// <summary>How long it has been running - capped at its run.</summary>
    public double Age => _age;

    /// <summary>Still running, showing or waiting to.</summary>
    public bool IsShowing => _age < Seconds;

    /// <summary>Its words are up - not waiting and not yet gone.</summary>
    public bool IsVisible => _waiting <= 0 && IsShowing;

    /// <summary>Starts later by that long.</summary>
    public void Delay(double seconds) => _waiting += seconds;

    /// <summary>Spends the frame on its wait first, then the rest on its run, capped at its end.</summary>
    public void Tick(double deltaSeconds)
    {
        // Example: with 0.1 waiting, a 0.25 frame spends 0.1 on the wait and ages the run by 0.15;
        // a frame shorter than the wait only shortens the wait.
        double passed = Math.Min(_waiting, deltaSeconds);
        _waiting -= passed;
        _age = Math.Min(_age + deltaSeconds - passed, Seconds);
    }

    /// <summary>
    /// Falls linearly from 0.8 to 0 as Age reaches Seconds.
    /// </summary>
    public double Opacity => StartOpacity * (1.0 - (Age / Seconds));

    /// <summary>
    /// Grows from 1.0 to 1.5 on the same curve as Travel, reaching 1.375 halfway through the run.
    /// </summary>
    public double Scale => 1.0 + ((EndScale - 1.0) * Travel);

    public double Travel
    {
        get
        {
            // Quadratic ease-out, fast at first and slowing to rest: at 0.75 seconds the remaining
            // fraction is 0.5, so Travel is 0.75.
            double remaining = 1.0 - (Age / Seconds);
            return 1.0 - (remaining * remaining);
        }
    }

    /// <summary>The size a whole percent earns.</summary>
    private static CalloutSize SweepSize(int percent)
    {
        // Both thresholds are strict: 50 is small, 51 to 80 medium, 81 and up large.
        if (percent <= LargeAbove) return percent > MediumAbove ? CalloutSize.Medium : CalloutSize.Small;
        return CalloutSize.Large;
    }

    /// <summary>The direction from the player toward the middle of the field.</summary>
    private static (double X, double Y) Inwards(CellPoint player, int fieldWidth, int fieldHeight)
    {
        // Cells are indexed from 0, so the middle of a width of 21 is cell 10, and on an even
        // width it falls between two cells.
        double middleX = (fieldWidth - 1) / 2.0;
        double middleY = (fieldHeight - 1) / 2.0;
        double dx = middleX - player.X;
        double dy = middleY - player.Y;
        double length = Math.Sqrt((dx * dx) + (dy * dy));

        // Already in the middle: any way in is the way in - straight up.
        if (length < 0.5) return (0.0, -1.0);
        // Dividing by the length gives a unit vector; the guard above keeps the length away from
        // zero.
        return (dx / length, dy / length);
    }

    /// <summary>
    /// Which way, in degrees, a given release's callout leads - the first straight,
    /// later ones alternating sides, one <see cref="FanStepDegrees"/> further out every
    /// second release.
    /// </summary>
    private static double FanDegrees(int direction) => direction < 1
        ? 0
        : ((direction % 2 == 1 ? -1 : 1) * FanStepDegrees * ((direction + 1) / 2));

    /// <summary>
    /// Plain 2D rotation; with y growing downward, as the straight-up fallback of (0, -1) implies,
    /// positive angles turn clockwise on screen. FanDegrees gives 0, -45, 45, -90, 90 for releases
    /// 0 to 4, because integer halving lets each pair share one spread, and a negative release
    /// leads straight.
    /// </summary>
    private static (double X, double Y) Rotate(double x, double y, double degrees)
    {
        // Returns the vector untouched at zero, so the first release keeps its exact heading with
        // no rounding from cos and sin.
        if (degrees == 0) return (x, y);
        double radians = degrees * Math.PI / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        return ((x * cos) - (y * sin), (x * sin) + (y * cos));
    }
}
