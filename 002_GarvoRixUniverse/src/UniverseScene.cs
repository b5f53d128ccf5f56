/*
 * Builds one landscape scene from its recipe. The constructor fixes the horizon, the sun or giant
 * sky body, and any lake by drawing from a seeded random stream in a fixed order. GroundV combines
 * fractal value noise with the lake's hollow, and IsLandAt, Round and Shade give painters land
 * tests and light-facing shading. PaintWith lets a painter lend the scene a different random
 * source while it paints. ValueNoise supplies the seeded noise, from 0 to 1, for both the ground
 * and painting.
 */
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe;

public sealed class UniverseScene
{
    public const double LakeDip = 0.06;
    const double PlainsRoll = 0.035;
    const double GroundRoll = 0.08;
    const double GroundBelowHorizon = 0.06;   
    const double GroundRollFrequency = 3; 
    public const double LandmarkHalf = 0.25;

    readonly ValueNoise _groundNoise;
    int _stagesOpened;
    readonly ShadeTones _tones;

    /// <summary>
    /// The order matters. Random must exist before HorizonV, LightPosition and LakePlacement draw
    /// from it, and each draw shifts the values the next one sees. LakePlacement also reads
    /// Layout's FocusU and Scale. HorizonV is drawn only when the recipe has no LayoutChoice.
    /// </summary>
    public UniverseScene(UniverseRecipe recipe)
    {
        Recipe = recipe;
        Palette = UniversePalette.For(recipe);
        _tones = new ShadeTones(Palette, recipe.Time == TimeOfDay.Night);
        Noise = new ValueNoise(recipe.Seed);
        Random = new SeededRandomSource(recipe.Seed ^ Salts.Scene);
        Layout = recipe.Layout;
        HorizonV = recipe.LayoutChoice == null ? Random.Range(0.55, 0.68) : Layout.HorizonV;
        // Seeded apart from Noise, so the ground's roll differs from the painting noise of the
        // same recipe.
        _groundNoise = new ValueNoise(recipe.Seed + 101);
        (Light, CelestialRadius) = LightPosition();
        Clouds = CloudStyles.Choose(recipe.Seed, recipe.Weather);
        // Coast terrain never gets a lake. Without a lake, LakeCenter and LakeHalf stay 0.
        HasLake = recipe.Conditions.HasWater && recipe.Profile.HasLakes && Layout.Terrain != Terrain.Coast;
        if (HasLake)
            (LakeCenter, LakeHalf) = LakePlacement();
    }

    (Vec Point, double Radius) LightPosition()
    {
        // sunHorizon is computed at every time of day, so with LowDuskSun its draw happens even
        // outside dusk. A low dusk sun sits 0.08 to 0.12 above the horizon: with HorizonV 0.6 its
        // v is 0.48 to 0.52.
        var dusk = Recipe.Time == TimeOfDay.Dusk;
        var sunHorizon = Recipe.Profile.LowDuskSun
            ? HorizonV - Random.Range(GroundRoll, 0.12)
            : HorizonV * 0.5;
        var position = new Vec(
            Random.Range(0.15, 0.85),
            dusk ? sunHorizon : Random.Range(0.12, 0.3));
        var radius = dusk ? 0.09 : Random.Range(0.04, 0.065);

        if (Layout.Sky == SkyStyle.Giant && Recipe.Profile.HasSky)
        {
            // Keyed only on the seed, so the giant body doesn't depend on earlier draws. Its
            // center sits 35 to 70 percent of a radius above the horizon: radius 0.16 with factor
            // 0.5 puts it 0.08 above, so the disc's lower half dips below the horizon line.
            var giant = new SeededRandomSource(Recipe.Seed ^ Salts.GiantSky);
            radius = giant.Range(0.14, 0.2);
            position = new Vec(position.U, HorizonV - radius * giant.Range(0.35, 0.7));
        }

        return (position, radius);
    }

    (double Center, double Half) LakePlacement()
    {
        var center = Random.Range(LandmarkHalf, 0.75);
        var half = Random.Range(0.22, 0.38);
        
        if (Recipe.Profile.LakeAvoidsLandmark)
        {
            // With FocusU 0.4, Scale 1 and half 0.3 the clearance is 0.55. A center within 0.55 of
            // 0.4 then moves to 0.95, and a moved center can lie outside 0 to 1.
            var clearance = LandmarkHalf * Scale + half;
            if (Math.Abs(center - FocusU) < clearance)
                center = FocusU + (FocusU <= 0.5 ? clearance : -clearance);
        }
        
        return (center, half);
    }

    public CloudStyle Clouds { get; }
    public UniverseLayout Layout { get; }
    public Terrain Terrain => Layout.Terrain;
    public double FocusU => Layout.FocusU;
    public double Scale => Layout.Scale;

    public bool IsSea(double u, double v) => Layout.IsSea(u, v);

    /// <summary>
    /// Both points, margin to either side, are tested at the ground height under u itself.
    /// </summary>
    public bool IsLandAt(double u, double margin = 0.02) =>
        !Layout.IsSea(u - margin, GroundV(u)) && !Layout.IsSea(u + margin, GroundV(u));
    public bool HasLake { get; }
    public double LakeCenter { get; }
    public double LakeHalf { get; }

    public bool IsLakeAt(double u, double margin = 0.02) =>
        HasLake && Math.Abs(u - LakeCenter) < LakeHalf + margin;

    public UniverseRecipe Recipe { get; }
    public UniversePalette Palette { get; }
    public ValueNoise Noise { get; }
    public IRandomSource Random { get; private set; }

    /// <summary>
    /// Returns the count before incrementing, so the first stage gets 0.
    /// </summary>
    internal int OpenStage() => _stagesOpened++;

    /// <summary>
    /// The finally restores the scene's own source even if paint throws, and nested calls unwind in
    /// order.
    /// </summary>
    internal void PaintWith(IRandomSource random, Action paint)
    {
        var own = Random;
        Random = random;
        try { paint(); }
        finally { Random = own; }
    }

    public double HorizonV { get; }
    public Vec Light { get; }
    public double CelestialRadius { get; }
    public double LightSide => Light.U < 0.5 ? 1 : -1;

    /// <summary>
    /// The solid ground under a point of the image. The lake's hollow is laid on top,
    /// so the ground falls back to its own line where the water ends.
    /// </summary>
    public double GroundV(double u)
    {
        // Fbm1D lies in 0 to 1, so subtracting 0.5 centers it. The ground then wanders within
        // 0.0175 of its base line on plains and within 0.04 elsewhere.
        var lift = Terrain == Terrain.Plains ? PlainsRoll : GroundRoll;
        var ground = HorizonV + GroundBelowHorizon +
                     (_groundNoise.Fbm1D(u * GroundRollFrequency, 3) - 0.5) * lift;
        if (HasLake)
        {
            // Adds 0.06 at the lake center and 0.03 halfway to the edge, since cos² of π/4 is 0.5.
            // It adds 0 from the edge on, with zero slope there, so the shore joins the ground
            // smoothly.
            var reach = Math.Abs(u - LakeCenter) / LakeHalf;
            ground += reach < 1 ? LakeDip * Math.Pow(Math.Cos(reach * Math.PI / 2), 2) : 0;
        }
        return ground;
    }

    public Season Season => Recipe.Season;
    public Weather Weather => Recipe.Weather;
    public bool IsOvercast => Recipe.Conditions.IsOvercast;
    public bool IsWinter => Recipe.Season == Season.Winter;
    public bool IsNight => Recipe.Time == TimeOfDay.Night;
    public bool SunInView => Recipe.SkyEvent != SkyEvent.Rainbow || IsNight;
    public bool LightsOn => Recipe.Time != TimeOfDay.Day;

    public Rgb Shade(Rgb color, double light) => _tones.Apply(color, light);

    /// <summary>
    /// With the light on the left, the left edge gives 1.05, clamped to 1. The center gives 0.15
    /// and the right edge gives -0.75.
    /// </summary>
    public double Round(double u, double centerU, double halfWidth)
    {
        var across = Math.Clamp((u - centerU) / halfWidth, -1, 1);
        return Math.Clamp(-across * LightSide * 0.9 + 0.15, -1, 1);
    }
}

public sealed class ValueNoise
{
    readonly uint _seed;

    public ValueNoise(int seed) => _seed = unchecked((uint)(seed * unchecked((int)0x9E3779B1)));

    /// <summary>
    /// Floor keeps negative coordinates in the right cell: x = -0.3 uses cell -1 with fraction 0.7.
    /// Bilinear blending keeps the result between the four corner values.
    /// </summary>
    public double Sample(double x, double y)
    {
        var cellX = Math.Floor(x);
        var cellY = Math.Floor(y);
        var ix = (int)cellX;
        var iy = (int)cellY;
        var fx = Smooth(x - cellX);
        var fy = Smooth(y - cellY);

        var a = Hash(ix, iy);
        var b = Hash(ix + 1, iy);
        var c = Hash(ix, iy + 1);
        var d = Hash(ix + 1, iy + 1);

        var top = a + (b - a) * fx;
        var bottom = c + (d - c) * fx;
        return top + (bottom - top) * fy;
    }

    /// <summary>
    /// The offsets shift each octave off the previous lattice. Dividing by the summed weights keeps
    /// the result in 0 to 1: four octaves divide by 0.9375.
    /// </summary>
    public double Fbm(double x, double y, int octaves = 4)
    {
        double value = 0, amplitude = 0.5, total = 0;
        for (int i = 0; i < octaves; i++)
        {
            value += Sample(x, y) * amplitude;
            total += amplitude;
            x = x * 2 + 17.3;
            y = y * 2 + 9.1;
            amplitude *= 0.5;
        }
        return value / total;
    }

    public double Fbm1D(double x, int octaves = 4) => Fbm(x, 0.5, octaves);

    /// <summary>
    /// Zero slope at 0 and 1 leaves no creases at cell borders.
    /// </summary>
    static double Smooth(double t) => t * t * (3 - 2 * t);

    /// <summary>
    /// Keeps the low 24 bits and divides by their maximum, giving 0 to 1 inclusive, fixed by seed,
    /// x and y alone.
    /// </summary>
    double Hash(int x, int y)
    {
        var hash = unchecked((int)_seed ^ (x * 668265261) ^ (y * 374761393));
        hash = unchecked((int)((uint)(hash ^ (hash >>> 15)) * 0x2c1b3c6d));
        hash = unchecked((int)((uint)(hash ^ (hash >>> 12)) * 0x297a2d39));
        return unchecked((int)((uint)(hash ^ (hash >>> 15)) & 0xFFFFFF)) / (double)0xFFFFFF;
    }
}
