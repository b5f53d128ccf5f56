/*
 * Describes what an edition allows: whether it is the demo, its universe cap, whether ranks and
 * scores exist, and whether the rune choice follows the last universe. All of these derive from
 * the demo flag and the cap given to the private constructor. Difficulty builds the demo's ride
 * afresh on each call as a compressed curve slice. That slice has ten universes from position 1 to
 * 40 with a step of 39 / 9 ≈ 4.33, so universe 2 plays at about 5.33 and universe 10 at 40.
 */
using GarvoRix.Core.Difficulty;

namespace GarvoRix.Core.Editions;

/// <summary>
/// The build being played — the shipping difference between the downloadable DEMO and the FULL
/// product. The learning screens, controls walkthrough, first-encounter explanations, and
/// colored-attack guidance are core behavior and appear in both.
/// </summary>
/// <remarks>
/// The demo is still GarvoRix <b>proper</b>: the same mechanics and screens, the learning
/// path included — its cuts are in its LENGTH. It has no ranks or scores, is capped at
/// <see cref="DemoUniverses"/> universes, offers the rune choice after its final universe, and
/// plays its own compressed ride (<see cref="DemoRun"/>).
/// </remarks>
public sealed record GameEdition
{
    /// <summary>The Demo edition — capped at <see cref="DemoUniverses"/> universes.</summary>
    public static GameEdition Demo { get; } = new(isDemo: true, finalUniverse: DemoUniverses);

    /// <summary>The demo's universe cap.</summary>
    public const int DemoUniverses = 10;

    /// <summary>
    /// The difficulty position the demo's tenth universe is played at: its universes are spread
    /// evenly from the curve's start up to this position (<see cref="CurveSlice.Compressed"/>).
    /// </summary>
    public const double DemoLastCurvePosition = 40;

    /// <summary>The ride the demo builds every run from: its ten universes across to <see cref="DemoLastCurvePosition"/>.</summary>
    private static CurveSlice DemoRun => CurveSlice.Compressed(DemoUniverses, DemoLastCurvePosition);

    /// <summary>
    /// Private: other code does not construct editions directly. The demo passes a cap of 10, and
    /// null stands for no cap.
    /// </summary>
    private GameEdition(bool isDemo, int? finalUniverse)
    {
        IsDemo = isDemo;
        FinalUniverse = finalUniverse;
    }

    /// <summary>Whether these are the demo's restrictions rather than the full game's.</summary>
    public bool IsDemo { get; }

    /// <summary>The edition's name — "Demo" or "Full".</summary>
    public string Name => IsDemo ? "Demo" : "Full";

    /// <summary>The demo's universe cap, or <see langword="null"/> for the Full edition (no cap).</summary>
    public int? FinalUniverse { get; }

    /// <summary>Whether ranks and scores exist at all in this build (the demo has no ranks or scores).</summary>
    public bool HasRanks => !IsDemo;

    /// <summary>
    /// Whether the demo offers the rune-unlock choice after its tenth universe.
    /// </summary>
    public bool RuneChoiceAfterFinalUniverse => IsDemo;

    /// <summary>
    /// The difficulty of this build at <paramref name="rank"/>: the demo's ride, the SAME at
    /// every rank.
    /// </summary>
    public IUniverseDifficulty Difficulty(ExplorerRank rank = ExplorerRank.Apprentice) => DemoRun;
}
