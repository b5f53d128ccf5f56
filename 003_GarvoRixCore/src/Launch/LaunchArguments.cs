/*
 * Reads start-up options from the command line: exact flags, and name=value pairs whose value is
 * taken from the first matching argument. Int and Size parse those values invariantly, giving null
 * when the value is missing or malformed.
 */
using System.Globalization;
using GarvoRix.Core.Settings;

namespace GarvoRix.Core.Launch;

/// <summary>
/// Launch options: plain flags and <c>name=value</c> pairs.
/// </summary>
public sealed class LaunchArguments
{
    private readonly string[] _args;

    public LaunchArguments(IEnumerable<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        _args = args.ToArray();
    }

    /// <summary>
    /// The match is exact and case-sensitive, so a flag written with "=value" does not count.
    /// </summary>
    public bool Has(string flag) => _args.Contains(flag, StringComparer.Ordinal);

    /// <param name="name">a name including its leading dashes, without the <c>=</c></param>
    public string? Value(string name)
    {
        string prefix = name + "=";
        // For example, name "--size" with "--size=1280x720" gives "1280x720", and "--size=" gives
        // an empty string.
        return _args.FirstOrDefault(a => a.StartsWith(prefix, StringComparison.Ordinal))?[prefix.Length..];
    }

    /// <summary>
    /// NumberStyles.Integer allows a sign and surrounding whitespace.
    /// </summary>
    public int? Int(string name) =>
        int.TryParse(Value(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
            ? value
            : null;

    public Resolution? Size(string name)
    {
        // NumberStyles.None rejects signs and spaces, so "-1x5" gives null, while "0x0" passes.
        string[] parts = Value(name)?.Split('x') ?? [];
        return parts.Length == 2 &&
               int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int width) &&
               int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int height)
            ? new Resolution(width, height)
            : null;
    }
}
