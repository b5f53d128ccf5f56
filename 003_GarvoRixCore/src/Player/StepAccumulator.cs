/*
 * Converts frame time into grid steps at a fixed rate, carrying the leftover fraction into the
 * next frame. Long frames are capped, and idle time can bank at most one step. The held fraction
 * also serves as the interpolation factor for drawing the player between cells.
 */
namespace GarvoRix.Core.Player;

/// <summary>
/// Turns elapsed frame time into whole grid steps and carries the fractional
/// remainder, so the number of steps per second is fixed however many frames
/// the display runs at.
/// </summary>
public sealed class StepAccumulator
{
    /// <summary>A frame longer than this is treated as exactly this long.</summary>
    public const double MaxDeltaSeconds = 0.25;

    private double _cellsPerSecond;
    /// <summary>
    /// Starting at a full step makes the first held direction move immediately.
    /// </summary>
    private double _progress = 1.0;

    public StepAccumulator(double cellsPerSecond)
    {
        CellsPerSecond = cellsPerSecond;
    }

    public double CellsPerSecond
    {
        get => _cellsPerSecond;
        set
        {
            // Negative infinity is caught by the "<= 0" case.
            if (value is <= 0 or double.NaN or double.PositiveInfinity)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Speed must be a positive number.");
            }

            _cellsPerSecond = value;
        }
    }

    /// <summary>
    /// Moves the accumulator forward and reports how many whole steps are owed
    /// this frame. A steppable held direction has them stacked up and returned together so the player
    /// doesn't wait a whole cell before a new one lands; what's left over is step progress.
    /// </summary>
    public int Advance(double deltaSeconds, bool moving)
    {
        // A negative delta counts as zero, and a 1 s stall counts as 0.25 s, which is 3.75 cells'
        // worth at 15 cells/s.
        double span = Math.Clamp(deltaSeconds, 0.0, MaxDeltaSeconds);

        _progress += span * _cellsPerSecond;

        // Standing still has nothing to tick over, so don't stack up steps
        // for a direction pressed a moment later.
        if (!moving)
        {
            // Capping at 1 while idle leaves exactly one step due when a direction is pressed.
            _progress = Math.Min(_progress, 1.0);
            return 0;
        }

        // For example, 0.6 + 0.05 s × 15 gives 1.35, so one step is returned and 0.35 is carried
        // over.
        int count = (int)Math.Floor(_progress);
        _progress -= count;
        return count;
    }

    /// <summary>Fraction of the way from the last completed step to the next, in the range 0–1.</summary>
    public double Progress => Math.Clamp(_progress, 0.0, 1.0);

    /// <summary>Makes the next step due at once.</summary>
    public void Reset() => _progress = 1.0;

    /// <summary>Puts the step back where a save left it, rather than at a fresh step.</summary>
    public void Restore(double progress)
    {
        // Both 0 and 1 are accepted.
        if (progress is < 0 or > 1 || double.IsNaN(progress))
        {
            throw new ArgumentOutOfRangeException(nameof(progress), progress, "Progress must be between 0 and 1.");
        }

        _progress = progress;
    }
}
