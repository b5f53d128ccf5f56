/*
 * Collects the kinds of saved data that were reset, so the player can be told about them once.
 * Readers pass their Loaded results through Note, which reports any reset. Every report is logged
 * straight away through Logged, but Pending only holds each kind once until Dismiss clears it.
 */
using System;
using System.Collections.Generic;

namespace GarvoRix.Core.Saving;

/// <summary>
/// What a session has reset since it last spoke, for the transition window to
/// read when it comes up — so each reset is said at most once.
/// </summary>
/// <remarks>
/// A true path must hear these <em>synchronously</em>, off the <c>Loaded</c>
/// each reader returns. The seam — and so everything over it — is tied to
/// the start option firing, so a subscription announced at the window doesn't
/// exist yet; a noise machine wants them sooner than the player's first
/// keypress anyway.
/// </remarks>
public sealed class ResetNotices
{
    /// <summary>
    /// A sorted set, so a kind reported from several slots or loads appears only once, and Pending
    /// lists kinds in their sort order.
    /// </summary>
    private readonly SortedSet<SavedData> _pending = new();

    /// <summary>Fires on every report — the machine logs it as it happens.</summary>
    public event Action<string>? Logged;

    public IReadOnlyCollection<SavedData> Pending => _pending;
    /// <summary>
    /// Becomes true again after Dismiss as soon as a new reset is reported.
    /// </summary>
    public bool Any => _pending.Count > 0;

    public void Report(SavedData data, string slot, string reason)
    {
        // Adding a kind that is already pending does nothing, but the log event below still fires
        // for every report.
        _pending.Add(data);
        Logged?.Invoke(LogLine(data, slot, reason));
    }

    /// <summary>
    /// Unwrap a reader's result and pass it through: a reset is reported,
    /// everything else is returned as-is. True paths use this on what
    /// each reader's <c>Read</c> gives them.
    /// </summary>
    public T Note<T>(Loaded<T> loaded, SavedData data, string slot)
    {
        // The ! only silences the nullable warning. If a reset somehow arrives with no reason,
        // LogLine writes "unreadable" in its place.
        if (loaded.WasReset) Report(data, slot, loaded.Reason!);
        return loaded.Value;
    }

    /// <summary>Everything has been acknowledged — don't nag again.</summary>
    public void Dismiss() => _pending.Clear();

    /// <summary>The log line only; the player-facing wording is the UI's.</summary>
    public static string LogLine(SavedData data, string slot, string? reason)
        => $"Saved data reset: {data}, slot '{slot}': {reason ?? "unreadable"}";
}
