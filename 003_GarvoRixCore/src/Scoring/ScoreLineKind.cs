/*
 * Names the lines a universe's score can be broken into, eight in all.
 */
namespace GarvoRix.Core.Scoring;

/// <summary>One line of a universe's score.</summary>
public enum ScoreLineKind
{
    Revealed,
    TimeLeft,
    Lives,
    AboveTarget,
    Precision,
    GrandSweep,
    JustInTime,
    CurseBroken,
}
