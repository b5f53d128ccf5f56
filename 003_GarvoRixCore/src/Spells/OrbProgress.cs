using GarvoRix.Core.Playfield;

namespace GarvoRix.Core.Spells;

/// <summary>An orb expecting collection, for <see cref="SpellProgress.Orb"/>.</summary>
public sealed record OrbProgress(GridPosition Position, double RemainingSeconds, bool IsCurse = false);
