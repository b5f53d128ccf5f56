namespace GarvoRix.Core.Explorers;

/// <summary>
/// One explorer on this device.
/// Yours alone - two explorers on the one device each keep their own exploration save and their
/// own progress.
/// </summary>
public sealed record Explorer(string Id, string Name);
