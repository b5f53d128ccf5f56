/*
 * Builds a name one character at a time under the typing rules, and cleans stored names by the
 * same path. Clean types every character of a string into a fresh NameEntry, trims the result and
 * falls back to the default name when nothing is left.
 */
namespace GarvoRix.Core.HighScores;

/// <summary>
/// The name being written at the high-scores prompt:
/// the plain letters from the typing panel, digits, spaces, and accented letters - but never two
/// spaces together, never a space first, and never more than <see cref="MaxLength" /> characters.
/// </summary>
public sealed class NameEntry
{
    /// <summary>The longest name the game keeps.</summary>
    public const int MaxLength = 20;

    /// <summary>What an explorer with no name is written as.</summary>
    public const string DefaultName = "Wizard";

    /// <summary>
    /// Whether a character may be typed - the plain letters, digits and space, plus the accented
    /// set and the extra letters of <see cref="NameAlphabet" />, which is what lets names be
    /// written from the other languages that run on the Latin alphabet. No punctuation, no emoji.
    /// </summary>
    public static bool IsAllowed(char c) => NameAlphabet.IsAllowed(c);

    /// <summary>Keep a stored name to what could be typed, falling back to <see cref="DefaultName" />.</summary>
    public static string Clean(string? name)
    {
        // For "  Ana  María!" the leading spaces, the second inner space and the mark are refused,
        // giving "Ana María"; "!!!" gives an empty string and so the default name.
        string result = new NameEntry(name).Text.Trim();
        return result.Length > 0 ? result : DefaultName;
    }

    private readonly System.Text.StringBuilder _text = new();

    public NameEntry(string? initial = null)
    {
        foreach (char c in initial ?? string.Empty)
            Type(c);
    }

    public string Text => _text.ToString();

    /// <summary>True once something other than spaces has been typed.</summary>
    public bool HasName => Text.Trim().Length > 0;

    /// <summary>What would be kept, with <see cref="DefaultName" /> standing in if nothing has been typed.</summary>
    public string Result => Clean(Text);

    /// <summary>Add a character if it is allowed and fits. True when the name changed.</summary>
    public bool Type(char c)
    {
        // The length check counts a trailing space, which Clean later trims, so a cleaned name can
        // be shorter than twenty characters.
        if (!IsAllowed(c) || _text.Length >= MaxLength)
            return false;

        // Never a space right after another space, and never a space first.
        if (c == ' ' && (_text.Length == 0 || _text[^1] == ' '))
            return false;

        _text.Append(c);
        return true;
    }

    /// <summary>Take the last character away. True when there was one.</summary>
    public bool Backspace()
    {
        if (_text.Length == 0)
            return false;

        // Only the last character goes, so the rules against a leading or doubled space still hold
        // afterwards.
        _text.Length--;
        return true;
    }
}
