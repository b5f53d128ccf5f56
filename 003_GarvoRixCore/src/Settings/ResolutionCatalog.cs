/*
 * Lists the fixed window sizes the game offers and picks the ones that fit a given monitor.
 * AvailableFor filters All and keeps its ascending order, so the last fitting entry is the
 * largest, and BestFor returns that entry for full screen.
 */
namespace GarvoRix.Core.Settings;

/// <summary>
/// The window sizes the settings offer, smallest first: the base 640 by 400 and common sizes
/// above it, mostly 16:10 with two 16:9 ones. A list, not a range: an arrow press lands on
/// the same stop every time.
/// </summary>
public static class ResolutionCatalog
{
    /// <summary>
    /// Must stay sorted from smallest to largest, because BestFor takes the last fitting entry as
    /// the biggest.
    /// </summary>
    public static readonly IReadOnlyList<Resolution> All =
    [
        new Resolution(640, 400),   // base, 1:1
        new Resolution(800, 500),   // 1.25×
        new Resolution(1280, 720),  // 2×, 16:9
        new Resolution(1280, 800),  // 2×
        new Resolution(1440, 900),  // 2.25×
        new Resolution(1680, 1050), // 2.625×
        new Resolution(1920, 1080), // 3×, 16:9
        new Resolution(1920, 1200), // 3×
        new Resolution(2560, 1600), // 4×
        new Resolution(3840, 2400), // 6× 4K
    ];

    /// <summary>What fits a monitor, or the base size itself when nothing does.</summary>
    public static IReadOnlyList<Resolution> AvailableFor(Resolution screen)
    {
        var fitting = All.Where(resolution => resolution.FitsIn(screen)).ToList();
        // A monitor smaller than 640x400 still gets the base size, so the list is never empty and
        // the [^1] in BestFor always finds an entry.
        return fitting.Count > 0 ? fitting : [Resolution.Base];
    }

    /// <summary>The biggest entry the monitor reaches: full screen's window.</summary>
    public static Resolution BestFor(Resolution screen) => AvailableFor(screen)[^1];
}
