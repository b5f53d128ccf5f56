namespace GarvoRix.Universe.Detail;

/// <summary>
/// The kind of relic a find shows.
/// </summary>
public enum Relic
{
    /// <summary>
    /// Sword and shield together.
    /// </summary>
    SwordAndShield,

    /// <summary>
    /// The blade alone, drawn blade-up.
    /// </summary>
    Sword,

    /// <summary>
    /// The shield alone.
    /// </summary>
    Shield,

    /// <summary>
    /// The helm alone.
    /// </summary>
    Helm,

    /// <summary>
    /// The spearhead alone, blade-up.
    /// </summary>
    Spear,
}
