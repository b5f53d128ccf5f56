using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Run;
using Godot;

namespace GarvoRix.Scripts.Saving;

public sealed class UserFileSaveStore : ISaveStore
{
    private const string Extension = ".json";
    private readonly string _folder;

    /// <summary>
    /// The folder is created on the first Write, not here.
    /// </summary>
    public UserFileSaveStore(string folder = "user://saves") => _folder = folder;

    public string? Read(string slot)
    {
        string path = PathFor(slot);
        if (!FileAccess.FileExists(path)) return null;
        using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        if (file is null)
        {
            GD.PushWarning($"Could not read save '{path}': {FileAccess.GetOpenError()}");
            return null;
        }

        return file.GetAsText();
    }

    public void Write(string slot, string content)
    {
        // Makes sure the folder exists before the temp file is opened inside it.
        DirAccess.MakeDirRecursiveAbsolute(_folder);
        string path = PathFor(slot);
        // Write-then-rename, so a crash mid-write never leaves a truncated save behind.
        string temp = path + ".tmp";
        // The file is disposed at the end of this block, so it is closed before the rename moves
        // it.
        using (var file = FileAccess.Open(temp, FileAccess.ModeFlags.Write))
        {
            if (file is null)
            {
                GD.PushWarning($"Could not write save '{temp}': {FileAccess.GetOpenError()}");
                // If the temp file can't be opened, no rename happens and any existing save is
                // left as it was.
                return;
            }

            file.StoreString(content);
        }

        Error renamed = DirAccess.RenameAbsolute(temp, path);
        // The rename failing is only logged; the temp file is not removed here.
        if (renamed != Error.Ok) GD.PushWarning($"Could not replace save '{path}': {renamed}");
    }

    public void Delete(string slot)
    {
        string path = PathFor(slot);
        if (!FileAccess.FileExists(path)) return;
        Error removed = DirAccess.RemoveAbsolute(path);
        if (removed != Error.Ok) GD.PushWarning($"Could not delete save '{path}': {removed}");
    }

    public IReadOnlyList<string> Slots()
    {
        // No folder yet means no saves, so this returns an empty list instead of failing.
        if (!DirAccess.DirExistsAbsolute(_folder)) return [];

        return [.. DirAccess.GetFilesAt(_folder)
            .Where(name => name.EndsWith(Extension, System.StringComparison.Ordinal))
            .Select(name => name[..^Extension.Length])];
    }

    private string PathFor(string slot) => $"{_folder}/{slot}{Extension}";
}
