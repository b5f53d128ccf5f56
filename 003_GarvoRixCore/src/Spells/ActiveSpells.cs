/*
 * Maps each running timed spell to its seconds left; the multiplier and flag properties only ask
 * whether a kind is present, and the session reads them every frame.
 */
namespace GarvoRix.Core.Spells;

/// <summary>
/// Which timed spells are in effect on the current universe, and how long each has left. Timed
/// spells go through here; one-shot spells just do something and are consumed.
/// </summary>
public sealed class ActiveSpells
{
    private readonly Dictionary<SpellKind, double> _remaining = new();

    public IReadOnlyDictionary<SpellKind, double> Remaining => _remaining;
    public double PlayerSpeedMultiplier => IsActive(SpellKind.Swiftness) ? SpellRules.SwiftnessSpeedFactor : 1.0;
    public double WispSpeedMultiplier => IsActive(SpellKind.Frost) ? SpellRules.FrostWispSpeedFactor : 1.0;
    public bool Warded => IsActive(SpellKind.Ward);
    public bool PlayerFrozen => IsActive(SpellKind.Petrify);
    public bool WispsErode => IsActive(SpellKind.Blight);

    public bool IsActive(SpellKind kind) => _remaining.ContainsKey(kind);

    /// <summary>
    /// Only kinds with a duration are accepted; casting one again resets it to its full duration
    /// instead of stacking.
    /// </summary>
    public void Activate(SpellKind kind)
    {
        if (!kind.IsTimed())
        {
            throw new ArgumentException($"{kind} is not a timed spell.", nameof(kind));
        }
        _remaining[kind] = SpellRules.DurationSeconds(kind);
    }

    /// <summary>
    /// Checks every entry before touching anything, so a bad save leaves the current spells as they
    /// were; the !(Value &gt; 0) form also rejects NaN.
    /// </summary>
    public void Restore(IReadOnlyDictionary<SpellKind, double> remaining)
    {
        ArgumentNullException.ThrowIfNull(remaining);
        if (remaining.Any(spell => !Enum.IsDefined(spell.Key)
                                    || !spell.Key.IsTimed()
                                    || !(spell.Value > 0)))
        {
            throw new ArgumentException("Only timed spells with time left can be restored.",
                nameof(remaining));
        }
        _remaining.Clear();
        foreach (var (kind, seconds) in remaining)
        {
            _remaining[kind] = seconds;
        }
    }

    /// <summary>
    /// Counts every active spell down by <paramref name="deltaSeconds"/> and removes the ones that
    /// ran out.
    /// </summary>
    public void Tick(double deltaSeconds)
    {
        // Loops over a copy of the keys because entries are removed or rewritten inside. A spell
        // with 3 seconds left keeps 2 after a 1-second tick and is removed by a 3-second one.
        foreach (var kind in _remaining.Keys.ToArray())
        {
            var left = _remaining[kind] - deltaSeconds;
            if (left <= 0)
            {
                _remaining.Remove(kind);
            }
            else
            {
                _remaining[kind] = left;
            }
        }
    }
}
