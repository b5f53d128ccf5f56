/*
 * Keeps saved text by slot name behind an interface rather than in files.
 */
namespace GarvoRix.Core.Run;

/// <summary>Where saved text is kept, by slot name.</summary>
public interface ISaveStore
{
    string? Read(string slot);

    void Write(string slot, string content);

    void Delete(string slot);

    IReadOnlyList<string> Slots();
}
