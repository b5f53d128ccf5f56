namespace GarvoRix.Core.Explorers;

/// <summary>
/// Why a candidate name can or cannot be saved as a new explorer.
/// </summary>
public enum ExplorerNameCheck
{
    /// <summary>The name can be saved.</summary>
    Ok,

    /// <summary>No visible character at all.</summary>
    Empty,

    /// <summary>Another explorer already has that name.</summary>
    Taken,

    /// <summary>The chosen slot holds someone else.</summary>
    Full,
}
