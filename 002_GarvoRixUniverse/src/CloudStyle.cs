namespace GarvoRix.Universe;

/// <summary>
/// The shape of a world's sky — what the clouds are doing overhead.
/// </summary>
public enum CloudStyle
{
    /// <summary>Round puffed cumulus — the default sky of a fair day.</summary>
    Fleecy,

    /// <summary>Thin horizontal high cirrus, jet-streams of ice.</summary>
    Streaks,

    /// <summary>Cumulus bulking into towering anvils and castles that lean and grow.</summary>
    Towers,

    /// <summary>Small scattered cotton-puff cumulus — a puff here, a scatter there.</summary>
    Dappled,

    /// <summary>Open sky — no clouds.</summary>
    Clear,

    /// <summary>A low flat deck of overcast — stratiform gloom.</summary>
    Deck,
}
