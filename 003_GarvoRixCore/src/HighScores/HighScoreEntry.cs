namespace GarvoRix.Core.HighScores;

/// <summary>
/// A name and a score - what one place on a list shows.
/// Not an explorer: the name is whoever was at the game when it was put there, and it stays even if
/// the explorer is removed afterwards.
/// </summary>
/// <param name="Name">Cleaned with <see cref="NameEntry.Clean" /> before it is stored.</param>
/// <param name="Score">The exploration's score.</param>
/// <param name="Universe">Which universe it was on, so the list says how far the scores reach.</param>
public sealed record HighScoreEntry(string Name, long Score, int Universe);
