/*
 * The small rules the jobs rest on: how lives are lost, gained and earned, how a revealed
 * share is shown, and how a score is rounded.
 */
using GarvoRix.Core.Runes;
using GarvoRix.Core.Scoring;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Tests;

/// <summary>
/// Checks the small rules on their own: a Lives counter's loss events and its cap, the three ways
/// Lives.EarnedBy grants a life, how ShownPercent turns a share into whole percents and tenths, and
/// how a score receipt rounds a Glory multiplier. Each test builds its inputs directly and asserts
/// on the returned values, with no state shared between tests.
/// </summary>
public class RuleTests
{
    [Fact]
    public void Lives_are_lost_to_zero_and_gained_up_to_five()
    {
        var lives = new Lives(1);
        var lost = 0;
        lives.Lost += () => lost++;
        Assert.True(lives.IsLast);

        // Losing twice from one life leaves Count at 0, not below, yet Lost is raised on each
        // call, so the handler counts 2.
        lives.LoseOne();
        lives.LoseOne();
        Assert.Equal(0, lives.Count);
        Assert.True(lives.IsOut);
        Assert.Equal(2, lost);

        var full = new Lives(4);
        // From 4 the first gain reaches 5 and returns true; the second returns false and leaves
        // the count at 5.
        Assert.True(full.GainOne());
        Assert.False(full.GainOne());
        Assert.Equal(5, full.Count);
    }

    /// <summary>
    /// 97.9999999999 counts as the 98% shown and earns a life, while 97.9 does not.
    /// </summary>
    [Theory]
    [InlineData(5, 3, 80.0, true)] // every fifth universe
    [InlineData(2, 1, 80.0, true)] // in one stroke
    [InlineData(2, 3, 97.9999999999, true)] // 98% as shown
    [InlineData(2, 3, 97.9, false)]
    public void A_life_is_earned_by_the_fifth_universe_one_stroke_or_98_percent(
        int universe, int closedLines, double revealed, bool earned)
        => Assert.Equal(earned, Lives.EarnedBy(universe, closedLines, revealed));

    [Fact]
    public void The_shown_percent_floors_and_absorbs_binary_error()
    {
        // Whole drops the fraction, so 94.9 gives 94; Tenths gives 12.3 as 123 and 87.5 as 875.
        Assert.Equal(94, ShownPercent.Whole(94.9));
        Assert.Equal(123L, ShownPercent.Tenths(12.3));
        Assert.Equal(875L, ShownPercent.Tenths(87.5));
    }

    [Fact]
    public void An_uncommon_Glory_rounds_a_half_point_away_from_zero()
    {
        // 800 + 29 × 7 + 333 + 1000 / 5 = 1536 points, 1690 in universe 1, and 1690 × 1.15 = 1943.5.
        var glory = new RuneSet([new Rune(RuneKind.Glory, RuneRarity.Uncommon, false)]).ScoreMultiplier;
        var receipt = ScoreReceipt.For(new UniverseResult
        {
            UniverseNumber = 1, RevealedPercent = 80, WinPercent = 80, ClosedLines = 5,
            RemainingSeconds = 29, Lives = 1, GloryMultiplier = glory,
        });
        Assert.Equal(1690, receipt.AfterStreak);
        Assert.Equal(1944, receipt.Total);
    }
}
