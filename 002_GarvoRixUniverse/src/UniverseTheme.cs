namespace GarvoRix.Universe;

/// <summary>
/// Which theme a rendered day uses.
/// </summary>
public enum UniverseTheme
{
    /// <summary>
    /// A walled kingdom.
    /// </summary>
    Kingdom,

    /// <summary>
    /// Trees closing in on either edge.
    /// </summary>
    EnchantedForest,

    /// <summary>
    /// Broken stone and teal water.
    /// </summary>
    AncientRuins,

    /// <summary>
    /// Islands of grass with waterfalls between them.
    /// </summary>
    FloatingIslands,

    /// <summary>Towers lit by dusk over a city street.</summary>
    MagicalCity,

    /// <summary>A cone in the far ridge, trailing lava down the slope.</summary>
    Volcanic,

    /// <summary>
    /// A cavern filled with fungi.
    /// </summary>
    Underground,

    /// <summary>
    /// A violet sky of aurora and floating crystals.
    /// </summary>
    AlienDimension,

    /// <summary>
    /// The futuristic metropolis, lit with neon.
    /// </summary>
    Cyberpunk,

    /// <summary>An alternate city of brick and iron, with gas lamps and double-decker buses.</summary>
    Steampunk,

    /// <summary>Wildflowers as far as the eye goes.</summary>
    Meadow,

    /// <summary>A desert of sand-crests and dunes under a hot sun.</summary>
    Desert,

    /// <summary>The old world under the sea grown over with kelp — a sunken temple, doorways and standing stones, with soft blue light dropping through the water from above.</summary>
    SunkenRealm,

    /// <summary>Silver birch and moss under strange lights, with glowing mushroom rings and low cold mist.</summary>
    SpiritRealm,

    /// <summary>A cold, high world of stone and snow — jagged peaks cutting a thin, bright sky.</summary>
    WildPeaks,

    /// <summary>A quiet sea where the water itself is the whole view — ships on it, and weather, but no land at all.</summary>
    OpenSea,

    /// <summary>Close-packed green under a broken canopy — deep shadow, vines, dappled light.</summary>
    Jungle,

    /// <summary>A strange, uncanny world.</summary>
    Strange,
}
