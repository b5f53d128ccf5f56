/*
 * The Universe part's jobs: a seed renders to a picture of the asked size, the same seed renders
 * the same bytes, the game's mosaics come from a game-size picture, and every theme's layouts
 * paint without error.
 */
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe.Tests;

public class UniverseGeneratorTests
{
    [Fact]
    public void A_universe_renders_to_width_by_height_rgb_bytes_that_show_a_scene()
    {
        var bytes = UniverseGenerator.Render(42, 96, 54, universe: 3);

        Assert.Equal(96 * 54 * 3, bytes.Length);
        var colours = Enumerable.Range(0, 96 * 54).Select(i => (bytes[i * 3], bytes[i * 3 + 1], bytes[i * 3 + 2])).Distinct();
        Assert.True(colours.Count() > 50);
    }

    [Fact]
    public void The_same_seed_renders_the_same_bytes()
    {
        Assert.Equal(UniverseGenerator.Render(1234, 80, 45, universe: 9), UniverseGenerator.Render(1234, 80, 45, universe: 9));
    }

    [Fact]
    public void RenderMosaics_gives_the_in_play_and_revealed_mosaics()
    {
        var mosaics = UniverseGenerator.RenderMosaics(UniverseRecipe.FromSeed(77, 5));

        Assert.Equal((77, 44), (mosaics.InPlay.Width, mosaics.InPlay.Height));
        Assert.InRange(mosaics.InPlay.CountColours(), 2, 32);
        Assert.Equal((308, 176), (mosaics.Revealed.Width, mosaics.Revealed.Height));
    }

    public static TheoryData<UniverseTheme> Themes() => new(Enum.GetValues<UniverseTheme>());

    [Theory]
    [MemberData(nameof(Themes))]
    public void Every_layout_of_a_theme_paints_by_day_and_on_a_winter_night(UniverseTheme theme)
    {
        var profile = ThemeCatalog.For(theme);
        for (var variant = 0; variant < profile.LayoutCount; variant++)
        {
            var day = UniverseRecipe.FromSeed(11, 40, theme) with { Time = TimeOfDay.Day };
            // A winter night opens the snow mask and turns the lights on; themes without seasons
            // keep their own.
            var night = day with
            {
                Time = TimeOfDay.Night,
                Conditions = profile.HasSeasons ? day.Conditions with { Season = Season.Winter, Weather = Weather.Snow } : day.Conditions,
            };
            foreach (var recipe in new[] { day, night })
            {
                var laidOut = recipe with { LayoutChoice = UniverseLayout.Choose(recipe.Seed, theme, recipe.Time, variant) };
                Assert.Equal(120 * 68 * 3, UniverseGenerator.Render(laidOut, 120, 68).Length);
            }
        }
    }
}
