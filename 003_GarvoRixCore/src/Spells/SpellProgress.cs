namespace GarvoRix.Core.Spells;

/// <summary>What there is of spell logic, for <see cref="SpellSystem.CaptureProgress"/>.</summary>
public sealed record SpellProgress(
    double ElapsedSeconds, bool FirstOrbPending, double NextAttemptAt,
    OrbProgress? Orb, IReadOnlyDictionary<SpellKind, double> Active,
    int CursesBroken = 0);
