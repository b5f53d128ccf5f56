/*
 * A stand-in for the Godot engine's C# API: files, folders, project settings and resource loading,
 * on real files. res:// is the project's folder (where project.godot is) and user:// the user folder,
 * both set by the host. Project settings are read from project.godot. Loading makes what the app
 * loads: a PNG becomes a blank texture of the picture's size (read from its header, since drawing is
 * the renderer's), an MP3 a stream of length 0 (not decoded), a .gdshader a shader keeping its code,
 * an .ogv a video stream naming its file.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Godot;

/// <summary>An open file.</summary>
public class FileAccess : RefCounted
{
    /// <summary>How a file is opened.</summary>
    public enum ModeFlags : long
    {
        /// <summary>For reading; the file must exist.</summary>
        Read = 1,
        /// <summary>For writing; the file is created or emptied.</summary>
        Write = 2,
    }

    private static Error _openError;
    private FileStream? _stream;

    private FileAccess(FileStream stream) => _stream = stream;

    /// <summary>Opens a file, or gives null and sets <see cref="GetOpenError"/>.</summary>
    public static FileAccess? Open(string path, ModeFlags flags)
    {
        try
        {
            string full = ProjectSettings.GlobalizePath(path);
            var stream = flags == ModeFlags.Read
                ? new FileStream(full, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(full, FileMode.Create, System.IO.FileAccess.Write);
            _openError = Error.Ok;
            return new FileAccess(stream);
        }
        catch (Exception error)
        {
            _openError = error is FileNotFoundException or DirectoryNotFoundException ? Error.FileNotFound : Error.FileCantOpen;
            return null;
        }
    }

    /// <summary>The result of the last Open.</summary>
    public static Error GetOpenError() => _openError;

    /// <summary>Whether the file exists.</summary>
    public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

    /// <summary>Writes the text as UTF-8.</summary>
    public bool StoreString(string @string)
    {
        if (_stream is not { CanWrite: true })
        {
            return false;
        }

        byte[] bytes = Encoding.UTF8.GetBytes(@string);
        _stream.Write(bytes);
        return true;
    }

    /// <summary>The whole file as UTF-8 text, whatever the read position.</summary>
    public string GetAsText()
    {
        if (_stream is not { CanRead: true })
        {
            return "";
        }

        long position = _stream.Position;
        _stream.Position = 0;
        byte[] bytes = new byte[_stream.Length];
        _stream.ReadExactly(bytes);
        _stream.Position = position;
        // A byte-order mark is not part of the text.
        int start = bytes.AsSpan().StartsWith(Encoding.UTF8.Preamble) ? Encoding.UTF8.Preamble.Length : 0;
        return Encoding.UTF8.GetString(bytes, start, bytes.Length - start);
    }

    /// <summary>Flushes and closes the file.</summary>
    protected override void Dispose(bool disposing)
    {
        _stream?.Dispose();
        _stream = null;
    }
}

/// <summary>Folder operations.</summary>
public class DirAccess : RefCounted
{
    private DirAccess()
    {
    }

    /// <summary>Creates the folder and any missing parents.</summary>
    public static Error MakeDirRecursiveAbsolute(string path)
        => Try(() => Directory.CreateDirectory(ProjectSettings.GlobalizePath(path)), Error.CantCreate);

    /// <summary>Removes a file or an empty folder.</summary>
    public static Error RemoveAbsolute(string path)
    {
        string full = ProjectSettings.GlobalizePath(path);
        return Try(() =>
        {
            if (File.Exists(full))
            {
                File.Delete(full);
            }
            else
            {
                Directory.Delete(full);
            }
        }, Error.Failed);
    }

    /// <summary>Renames or moves a file or folder, replacing a file already at the destination.</summary>
    public static Error RenameAbsolute(string from, string to)
    {
        string source = ProjectSettings.GlobalizePath(from), target = ProjectSettings.GlobalizePath(to);
        return Try(() =>
        {
            if (File.Exists(source))
            {
                File.Move(source, target, overwrite: true);
            }
            else
            {
                Directory.Move(source, target);
            }
        }, Error.Failed);
    }

    /// <summary>Whether the folder exists.</summary>
    public static bool DirExistsAbsolute(string path) => Directory.Exists(ProjectSettings.GlobalizePath(path));

    /// <summary>The names of the files in the folder, hidden ones left out, sorted; a missing folder is an error.</summary>
    public static string[] GetFilesAt(string path)
    {
        string full = ProjectSettings.GlobalizePath(path);
        if (!Directory.Exists(full))
        {
            EngineHost.Error($"Couldn't open directory at path \"{path}\".");
            return [];
        }

        return Directory.GetFiles(full).Select(Path.GetFileName).OfType<string>()
            .Where(name => !name.StartsWith('.')).Order(StringComparer.Ordinal).ToArray();
    }

    private static Error Try(Action action, Error failure)
    {
        try
        {
            action();
            return Error.Ok;
        }
        catch (Exception)
        {
            return failure;
        }
    }
}

/// <summary>The project's settings, from project.godot.</summary>
public static class ProjectSettings
{
    private static Dictionary<string, object?> _settings = new();

    /// <summary>The setting's value, or <paramref name="defaultValue"/> when the project does not set it.</summary>
    public static Variant GetSetting(string name, Variant defaultValue = default)
        => _settings.TryGetValue(name, out var value) ? new Variant(value) : defaultValue;

    /// <summary>The absolute file-system path of a res:// or user:// path; other paths are returned as they are.</summary>
    public static string GlobalizePath(string path)
    {
        if (path.StartsWith("res://", StringComparison.Ordinal))
        {
            return EngineHost.ResFolder + path["res:/".Length..];
        }

        if (path.StartsWith("user://", StringComparison.Ordinal))
        {
            return EngineHost.UserFolder + path["user:/".Length..];
        }

        return path;
    }

    /// <summary>
    /// Reads an engine settings file: "[section]" lines prefix the keys after them ("section/key"),
    /// values are quoted strings, numbers, true or false, or anything else kept as its text, which may
    /// run over several lines until its brackets close.
    /// </summary>
    internal static void Load(string file)
    {
        _settings = new Dictionary<string, object?>();
        if (!File.Exists(file))
        {
            EngineHost.Error($"Couldn't load project settings: {file} is missing.");
            return;
        }

        string section = "";
        var lines = File.ReadAllLines(file);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith(';'))
            {
                continue;
            }

            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1] + "/";
                continue;
            }

            int equals = line.IndexOf('=');
            if (equals <= 0)
            {
                continue;
            }

            string value = line[(equals + 1)..].Trim();
            while (Depth(value) > 0 && i + 1 < lines.Length)
            {
                value += "\n" + lines[++i];
            }

            _settings[section + line[..equals].Trim()] = Parse(value);
        }
    }

    private static object? Parse(string value)
    {
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
        {
            return value[1..^1].Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\\\", "\\");
        }

        if (value is "true" or "false")
        {
            return value == "true";
        }

        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long whole))
        {
            return whole;
        }

        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : value;
    }

    /// <summary>How many brackets the text leaves open, outside quotes.</summary>
    private static int Depth(string text)
    {
        int depth = 0;
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\\' && quoted)
            {
                i++;
            }
            else if (c == '"')
            {
                quoted = !quoted;
            }
            else if (!quoted && c is '{' or '[' or '(')
            {
                depth++;
            }
            else if (!quoted && c is '}' or ']' or ')')
            {
                depth--;
            }
        }

        return depth;
    }
}

/// <summary>Loads resources from files.</summary>
public static class ResourceLoader
{
    /// <summary>Whether a loaded resource is shared with earlier loads of the same path.</summary>
    public enum CacheMode : long
    {
        /// <summary>Shared, the default; the stand-in loads afresh each time, which no caller can tell apart.</summary>
        Reuse = 1,
    }

    /// <summary>Whether the resource file exists.</summary>
    public static bool Exists(string path, string typeHint = "") => File.Exists(ProjectSettings.GlobalizePath(path));

    /// <summary>Loads the resource as <typeparamref name="T"/>; a missing file or unknown kind gives null with an error.</summary>
    public static T? Load<T>(string path, string? typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
    {
        string full = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(full))
        {
            EngineHost.Error($"Resource file not found: {path} (expected type: {typeof(T).Name})");
            return null;
        }

        Resource? resource = Path.GetExtension(full).ToLowerInvariant() switch
        {
            ".png" => Picture(full),
            ".mp3" => new AudioStreamMP3(),
            ".gdshader" => new Shader { Code = File.ReadAllText(full) },
            ".ogv" => new VideoStreamTheora { File = path },
            _ => null,
        };
        if (resource is null)
        {
            EngineHost.Error($"Failed loading resource: {path}.");
            return null;
        }

        return (T)(object)resource;
    }

    /// <summary>A blank texture of the PNG's size, read from its header (signature, then the IHDR chunk's width and height).</summary>
    private static ImageTexture? Picture(string file)
    {
        byte[] head = new byte[24];
        using (var stream = File.OpenRead(file))
        {
            if (stream.Read(head) < head.Length)
            {
                return null;
            }
        }

        ReadOnlySpan<byte> signature = [0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A];
        if (!head.AsSpan(0, 8).SequenceEqual(signature) || Encoding.ASCII.GetString(head, 12, 4) != "IHDR")
        {
            return null;
        }

        int width = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(16)), height = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(20));
        return ImageTexture.CreateFromImage(Image.CreateEmpty(width, height, false, Image.Format.Rgba8));
    }
}
