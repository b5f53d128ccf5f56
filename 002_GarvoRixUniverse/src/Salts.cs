/*
 * Fixed integer salts, one named for each random decision of the scene, gathered in one internal
 * class so that any file in the assembly refers to the same value.
 */
namespace GarvoRix.Universe;

/// <summary>
/// Seed salts for the random sub-decisions in the universe scene, kept in one place so two
/// files can't drift apart on their own salt constants and a search for any decision finds
/// every place that uses its salt.
/// </summary>
internal static class Salts
{
    public const int Scene = 0x5bd1e995;

    public const int GiantSky = 399911;

    public const int RedMoon = 7019790;

    public const int NeonNight = 188585;

    public const int Conditions = 747796405;

    public const int Clouds = 2887893;

    public const int Layout = 1374496523;

    public const int LayoutSky = 2887477;

    public const int Rocks = 442565;

    public const int Nebula = 5156890;

    public const int Planet = 9544935;

    public const int StageProps = 359022;

    public const int PlannerOrder = 24301;

    public const int PlannerCandidates = 51789;

    public const int ChimneySmoke = 340094;

    public const int AlienPlanets = 5351399;

    public const int DesertDunes = 53477;

    public const int SkyShipLook = 1511108775;

    public const int ColossusHead = 7281211;

    public const int StrangePlanet = 358990;

    public const int StrangeEye = 3710;

    public const int StrangeCloudSwirl = 49421;

    public const int StrangeSkin = 1473;

    public const int SunkenAmphorae = 671498;

    public const int SunkenShells = 6070544;
}
