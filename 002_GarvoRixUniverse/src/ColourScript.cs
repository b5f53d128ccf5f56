namespace GarvoRix.Universe;

/// <summary>
/// Which colouring a world can be lit in — the same scene, a whole chord apart: a set palette,
/// lit by its own sky.
/// </summary>
public enum ColourScript
{
    /// <summary>The world in its own colours.</summary>
    Natural,

    /// <summary>Everything shifted to honey and long amber shadows.</summary>
    GoldenHour,

    /// <summary>A red sun over russets and burnt sienna.</summary>
    CrimsonSun,

    /// <summary>Blossom pinks and cream over soft skies.</summary>
    BlossomPink,

    /// <summary>Mauve and plum lit from a lilac sky.</summary>
    VioletDream,

    /// <summary>Pale ice and cyan over deep blue water.</summary>
    IceCyan,

    /// <summary>A near-monochrome world of whites and slate.</summary>
    AlpineWhite,

    /// <summary>A greyscale day under a hard slate sky.</summary>
    StormSlate,

    /// <summary>Deep greens under a pine-green sky.</summary>
    EmeraldShade,

    /// <summary>Deep teal, like water lit from below.</summary>
    AbyssTeal,

    /// <summary>The whole scene in deep blues under a midnight sky.</summary>
    MidnightBlue,
}
