/*
 * Pairs a loaded value with whether it came from a reset and why. Readers build it through the two
 * factories, so every result is either clean, or reset with a reason attached.
 */
namespace GarvoRix.Core.Saving;

/// <summary>
/// A save reader's two truths at once, so controller and transition cannot
/// disagree about which slots the player may still be shown.
/// </summary>
/// <remarks>
/// <see cref="Value"/> is always safe to act on — it's what a controller needs.
/// Whether it came off disk or off <c>default</c> is a separate question, and
/// only the transition window should hear <em>yes</em>: it's where the player
/// learns their settings were reset. The rule of "no silent resetting policies" is
/// about the <em>policy</em> being visible, not unsolicited popups — months of
/// play just vanished and this was the only place the game could say so.
/// </remarks>
public readonly record struct Loaded<T>(T Value, bool WasReset, string? Reason = null)
{
    /// <summary>
    /// A clean load leaves WasReset false and Reason null.
    /// </summary>
    public static Loaded<T> Fine(T value) => new(value, false);
    /// <summary>
    /// This is the usual way to mark a reset, since it always sets WasReset and a reason together.
    /// </summary>
    public static Loaded<T> Reset(T value, string reason) => new(value, true, reason);

    /// <summary>Reason when the stored content could not be parsed as JSON.</summary>
    public const string NotJson = "not valid JSON";
}
