/*
 * Turns a scene recipe into eleven named colours. For computes a daylight factor from the time of
 * day, builds the sky gradient, greys it for overcast weather, derives haze and the sun or moon,
 * then picks ground and foliage by season. If the layout has a colour script, it blends that in
 * last and recasts haze, ground and ridges through one shared function. Paved ground is set after
 * that cast, and stone, foliage and accent never pass through it. The palette depends only on the
 * recipe, so an equal recipe gives an equal palette.
 */
using GarvoRix.Universe.Themes;

namespace GarvoRix.Universe;

public sealed record UniversePalette(
    Rgb SkyTop,
    Rgb SkyHorizon,
    Rgb Celestial,
    Rgb FarRidge,
    Rgb NearRidge,
    Rgb GroundTop,
    Rgb GroundBottom,
    Rgb Stone,
    Rgb Foliage,
    Rgb Accent,
    Rgb Haze)
{
    public static UniversePalette For(UniverseRecipe recipe)
    {
        var profile = recipe.Profile;
        // A theme may derive its hues from the seed; otherwise its fixed hue set is used.
        var hues = profile.HuesForSeed?.Invoke(recipe.Seed) ?? profile.Hues;
        var hueShift = recipe.HueShift;
        var skyHue = hues.Sky + hueShift;
        var groundHue = hues.Ground + hueShift;
        var foliageHue = hues.Foliage + hueShift;
        // The accent moves half as far as the other hues, so a shift of 0.04 moves it by 0.02.
        var accentHue = hues.Accent + hueShift / 2;
        var light = Daylight(recipe.Time);
        var (skyTop, skyHorizon) = Sky(recipe, profile, skyHue, hueShift, light);
        // Overcast greying runs before the haze is derived, so the haze inherits the greyed sky.
        if (recipe.Conditions.IsOvercast)
        {
            (skyTop, skyHorizon) = Overcast(skyTop, skyHorizon, recipe.Conditions.Weather);
        }
        var haze = HorizonHaze(skyHorizon, skyTop, recipe.Conditions);
        var celestial = SunOrMoon(recipe, skyHue);
        // Themes without a sky always get Summer season colours, so their ground never shows snow,
        // spring or autumn tones.
        var (groundTop, groundBottom) = Ground(groundHue, light, profile.HasSky ? recipe.Conditions.Season : Season.Summer, hueShift);
        var foliage = FoliageColour(foliageHue, light, profile.HasSky ? recipe.Conditions.Season : Season.Summer, hueShift);
        var scriptLook = ColourScripts.For(recipe.Layout.Script);
        // With no script this stays the identity, so the later cast calls leave colours unchanged.
        Func<Rgb, Rgb> cast = color => color;
        if (scriptLook is not null)
        {
            // These two scripts keep full brightness at every hour. Other scripts are dimmed by
            // time: at night b is 0.5 for the top, and the horizon uses sqrt(0.5), about 0.71, so
            // it dims less.
            var b = recipe.Layout.Script is ColourScript.AbyssTeal or ColourScript.MidnightBlue
                ? 1.0 : ScriptDimming(recipe.Time);
            const double strength = 0.55;
            // With a SkyMix of 1, the blend weight is 0.55 under a clear sky and about 0.19 under
            // an overcast one.
            var mix = scriptLook.SkyMix * strength * (recipe.Conditions.IsOvercast ? 0.35 : 1.0);
            skyTop = skyTop.Lerp(Rgb.FromHsv(scriptLook.SkyTop.H, scriptLook.SkyTop.S, scriptLook.SkyTop.V * b), mix);
            skyHorizon = skyHorizon.Lerp(Rgb.FromHsv(scriptLook.SkyHorizon.H, scriptLook.SkyHorizon.S,
                scriptLook.SkyHorizon.V * Math.Sqrt(b)), mix);
            // The haze is pulled toward a mix rebuilt from the blended sky, so it follows the
            // script's sky colours.
            haze = haze.Lerp(skyHorizon.Lerp(skyTop, 0.3), mix);
            // The sun or moon takes only half the cast strength that the other colours get.
            celestial = ColourScripts.Recolor(celestial, scriptLook.Cast, scriptLook.CastMix * 0.5 * strength);
            cast = color => ColourScripts.Recolor(color, scriptLook.Cast, scriptLook.CastMix * strength);
        }
        haze = cast(haze);
        groundTop = cast(groundTop);
        groundBottom = cast(groundBottom);

        // Paved ground overrides the ground after the cast, so it ignores season, hue and colour
        // script.
        if (profile.PavedGround)
        {
            groundTop = Rgb.FromHsv(0.7, 0.25, 0.22 * light + 0.06);
            groundBottom = groundTop.Darken(0.5);
        }

        return new UniversePalette(
            SkyTop: skyTop,
            SkyHorizon: skyHorizon,
            Celestial: recipe.Conditions.IsOvercast ? Grey(celestial, 0.6) : celestial,
            FarRidge: profile.WarmFarRidge
                ? cast(Rgb.FromHsv(0.05 + hueShift / 2, 0.4, 0.62 * light + 0.05)).Lerp(haze, 0.3)
                : cast(Rgb.FromHsv(skyHue + 0.05, 0.42, 0.55 * light + 0.05)).Lerp(haze, 0.22),
            NearRidge: cast(Rgb.FromHsv(groundHue + 0.05, 0.45, 0.4 * light + 0.04)),
            GroundTop: groundTop,
            GroundBottom: groundBottom,
            Stone: Rgb.FromHsv(hues.Stone, hues.StoneSaturation, 0.72 * light + 0.08),
            Foliage: foliage,
            Accent: Rgb.FromHsv(accentHue, 0.8, 1.0),
            Haze: haze);
    }

    /// <summary>
    /// Whether this night's moon is turning red, a function of the seed. It is deterministic
    /// but not stored in the recipe, so it does not take part in recipe equality.
    /// </summary>
    public static bool IsRedMoon(UniverseRecipe recipe) =>
        recipe.Time == TimeOfDay.Night
        && recipe.Profile.RedMoonChance > 0
        && new GarvoRix.Core.Randomness.SeededRandomSource(recipe.Seed ^ Salts.RedMoon).NextDouble()
            < recipe.Profile.RedMoonChance;

    /// <summary>
    /// Any time other than Day or Dusk, Night included, gives 0.4. Each lightness below is light
    /// times a factor plus a small offset, so it stays above zero.
    /// </summary>
    private static double Daylight(TimeOfDay time) => time switch
    {
        TimeOfDay.Day => 1.0,
        TimeOfDay.Dusk => 0.75,
        _ => 0.4
    };

    /// <summary>
    /// The sky's gradient at this time of day. Most themes reuse their own sky hue and only
    /// change how light it is, but a few have a palette of their own that has to survive the
    /// day and night cycle rather than being darkened away: <see cref="ThemeProfile.BlueHourHue"/>
    /// picks that blue at night, and the water and cave settings answer with their own light.
    /// </summary>
    private static (Rgb Top, Rgb Horizon) Sky(
        UniverseRecipe recipe, ThemeProfile profile, double skyHue, double hueShift, double light)
    {
        // At dusk, light is 0.75, so the top's value is 0.55 × 0.75 + 0.05 = 0.4625.
        var top = Rgb.FromHsv(skyHue, 0.6, 0.55 * light + 0.05);
        var horizon = recipe.Time == TimeOfDay.Dusk
            ? Rgb.FromHsv(0.06 + hueShift / 2, 0.6, 0.95)
            : Rgb.FromHsv(skyHue + 0.03, 0.35, 0.9 * light + 0.05);

        if (recipe.Time == TimeOfDay.Night && profile.BlueHourNights)
        {
            // Without a set BlueHourHue, the sky hue moves 60% of the way toward 0.64; for
            // example, 0.5 becomes 0.5 + 0.14 × 0.6 = 0.584.
            var blue = profile.BlueHourHue ?? skyHue + (0.64 - skyHue) * 0.6;
            top = Rgb.FromHsv(blue, 0.78, 0.26);
            horizon = Rgb.FromHsv(blue - 0.02, 0.6, 0.52);
        }

        // This check comes after the blue-hour block, so the underwater and cavern colours replace
        // the blue-hour ones.
        if (profile.Setting == ThemeSetting.Underwater)
        {
            top = Rgb.FromHsv(skyHue, 0.65, 0.5 * light + 0.06);
            horizon = Rgb.FromHsv(skyHue - 0.02, 0.5, 0.72 * light + 0.1);
        }

        if (profile.Setting == ThemeSetting.Cavern)
        {
            top = Rgb.FromHsv(skyHue, 0.6, 0.5 * light + 0.06);
            horizon = Rgb.FromHsv(skyHue - 0.02, 0.5, 0.7 * light + 0.08);
        }

        return (top, horizon);
    }

    private static (Rgb Top, Rgb Horizon) Overcast(Rgb top, Rgb horizon, Weather weather)
    {
        // In a storm the sky is greyed by 0.65, the top is darkened by 0.45 and the horizon by
        // 0.315. Other overcast weather greys by 0.5 and darkens by 0.2 and 0.14.
        var greyness = weather == Weather.Storm ? 0.65 : 0.5;
        var darkening = weather == Weather.Storm ? 0.45 : 0.2;
        return (Grey(top, greyness).Darken(darkening), Grey(horizon, greyness).Darken(darkening * 0.7));
    }

    private static Rgb SunOrMoon(UniverseRecipe recipe, double skyHue)
    {
        var celestial = recipe.Time switch
        {
            TimeOfDay.Day => Swatches.Celestial.DaySun,
            TimeOfDay.Dusk => Swatches.Celestial.DuskSun,
            _ => Rgb.FromHsv(skyHue, 0.1, 0.95)
        };

        // At night, a red moon replaces the pale moon whose hue comes from the sky.
        if (recipe.Time != TimeOfDay.Night || !IsRedMoon(recipe))
        {
            return celestial;
        }

        return Swatches.Celestial.BloodMoon;
    }

    private static Rgb HorizonHaze(Rgb skyHorizon, Rgb skyTop, UniverseConditions conditions)
    {
        var haze = skyHorizon.Lerp(skyTop, 0.3);
        // Mist lightens the haze; all other weather keeps the plain blend.
        return conditions.Weather == Weather.Mist ? haze.Lighten(0.25) : haze;
    }

    private static (Rgb Top, Rgb Bottom) Ground(double hue, double light, Season season, double hueShift)
    {
        // Winter ignores the hue and the hue shift. Lower light raises saturation: at night the
        // top's saturation is 0.08 + 0.6 × 0.3 = 0.26.
        if (season == Season.Winter)
        {
            var snowTop = Rgb.FromHsv(0.6, 0.08 + (1 - light) * 0.3, 0.72 * light + 0.27);
            var snowBottom = Rgb.FromHsv(0.62, 0.2 + (1 - light) * 0.2, 0.55 * light + 0.15);
            return (snowTop, snowBottom);
        }

        var top = season switch
        {
            Season.Spring => Rgb.FromHsv(0.27 + hueShift, 0.55, 0.68 * light + 0.05),
            Season.Autumn => Rgb.FromHsv(0.13 + hueShift / 2, 0.55, 0.58 * light + 0.05),
            _ => Rgb.FromHsv(hue, 0.55, 0.6 * light + 0.05)
        };

        // The bottom is a darkened copy of the top, and spring uses a slightly different amount.
        return (top, top.Darken(season == Season.Spring ? 0.55 : 0.6));
    }

    /// <summary>
    /// Spring and autumn use fixed base hues plus the shift, and winter ignores the shift, so only
    /// Summer follows the theme's foliage hue.
    /// </summary>
    private static Rgb FoliageColour(double hue, double light, Season season, double hueShift) => season switch
    {
        Season.Spring => Rgb.FromHsv(0.27 + hueShift, 0.6, 0.55 * light + 0.05),
        Season.Autumn => Rgb.FromHsv(0.07 + hueShift / 2, 0.75, 0.6 * light + 0.05),
        Season.Winter => Rgb.FromHsv(0.38, 0.35, 0.3 * light + 0.05),
        _ => Rgb.FromHsv(hue, 0.6, 0.45 * light + 0.05)
    };

    /// <summary>
    /// How much a colour script keeps of its own colours at a particular time of day. By day the
    /// script is left alone, at dusk it is a little dimmer and by night it is turned well down.
    /// </summary>
    private static double ScriptDimming(TimeOfDay time) => time switch
    {
        TimeOfDay.Day => 1.0,
        TimeOfDay.Dusk => 0.85,
        _ => 0.5
    };

    private static Rgb Grey(Rgb color, double amount)
    {
        // The grey level is the plain average of the three channels, and amount sets how far the
        // colour moves toward it.
        var luminance = (color.R + color.G + color.B) / 3f;
        return color.Lerp(new Rgb(luminance, luminance, luminance), amount);
    }
}
