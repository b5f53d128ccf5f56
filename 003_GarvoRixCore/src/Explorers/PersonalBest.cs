namespace GarvoRix.Core.Explorers;

/// <summary>One explorer's best finished exploration: its score and the universe it was on.</summary>
public sealed record PersonalBest(long Score, int Universe);
