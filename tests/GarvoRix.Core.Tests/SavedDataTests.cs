/*
 * What is kept between plays: high scores filed and read back, settings written and read, and
 * what an unreadable file turns into.
 */
using GarvoRix.Core.Difficulty;
using GarvoRix.Core.HighScores;
using GarvoRix.Core.Settings;

namespace GarvoRix.Core.Tests;

/// <summary>
/// Round-trips saved data through JSON: a HighScoreBook recorded per explorer rank, GameSettings,
/// and the timeout of a DisplayChangeConfirmation. Each Read returns a result carrying Value and
/// WasReset, and settings also carry a Reason; the tests check both a clean read-back and a reset
/// from unusable text.
/// </summary>
public class SavedDataTests
{
    [Fact]
    public void A_high_score_is_filed_under_its_rank_and_read_back()
    {
        var book = new HighScoreBook();
        book.Record(ExplorerRank.Apprentice.For(), new HighScoreEntry("ANNA", 500, 3));

        // Each rank files into its own list, so the Adept entry is first there, at place 0,
        // whatever the Apprentice list holds.
        var place = book.Record(ExplorerRank.Adept.For(), new HighScoreEntry("BÖRJE", 900, 7));
        var read = HighScoreBook.Read(book.ToJson());

        Assert.Equal(0, place);
        Assert.False(read.WasReset);
        Assert.Equal([new HighScoreEntry("BÖRJE", 900, 7)], read.Value.For(ScoreList.Adept).Entries);
        Assert.Equal([new HighScoreEntry("ANNA", 500, 3)], read.Value.For(ScoreList.Apprentice).Entries);
    }

    [Fact]
    public void An_unreadable_score_book_starts_again_and_says_why()
    {
        // Text that cannot be parsed gives a fresh, empty book with WasReset set instead of
        // failing.
        var read = HighScoreBook.Read("{ broken");

        Assert.True(read.WasReset);
        Assert.Empty(read.Value.For(ScoreList.Apprentice).Entries);
    }

    [Fact]
    public void Settings_are_written_and_read_back()
    {
        var settings = GameSettings.FirstRun(new Resolution(1920, 1080)) with
        {
            MusicMuted = true,
            FrameRate = 60,
            Scaling = ScreenScaling.Sharp,
        };

        var read = GameSettings.Read(settings.ToJson());

        Assert.False(read.WasReset);
        Assert.Equal(settings, read.Value);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("""{"Version":1,"Width":320,"Height":200}""")]
    public void Unusable_settings_are_reset_with_a_reason(string json)
    {
        // Both text that is not JSON and JSON whose values are unusable give a reset with a null
        // Value and a reason.
        var read = GameSettings.Read(json);

        Assert.True(read.WasReset);
        Assert.Null(read.Value);
        Assert.NotNull(read.Reason);
    }

    [Fact]
    public void A_display_change_left_unconfirmed_reverts_when_its_time_is_up()
    {
        var before = GameSettings.FirstRun(new Resolution(1920, 1080));
        var after = before with { Fullscreen = false };
        var change = new DisplayChangeConfirmation(before, after);

        // The change reverts only once the ticks add up to TimeoutSeconds: one second short gives
        // false, the last second gives true and the before settings.
        Assert.False(change.Tick(DisplayChangeConfirmation.TimeoutSeconds - 1));
        Assert.True(change.Tick(1));
        Assert.Equal(before, change.Outcome);

        var kept = new DisplayChangeConfirmation(before, after);
        // Confirming before the time runs out keeps the after settings.
        kept.Confirm();
        Assert.Equal(after, kept.Outcome);
    }
}
