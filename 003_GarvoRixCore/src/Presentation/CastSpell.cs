/*
 * Keeps the HUD's list of cast spells in step with the game. Cast adds or restarts a row. Tick,
 * called each frame after the game has stepped, counts instant rows down on their own clock while
 * timed rows copy their time from ActiveSpells. Tick also adds any running spell missing from the
 * list, so a spell started without Cast still shows.
 */
namespace GarvoRix.Core.Presentation;
using GarvoRix.Core.Spells;

/// <summary>One spell on the HUD.</summary>
public readonly record struct CastSpell(SpellKind Kind, double SecondsLeft)
{
    public bool IsTimed => Kind.IsTimed();
}

/// <summary>
/// The spells on the HUD, in the order they were cast. Timed spells follow the game's
/// remaining time; instant ones show for <see cref="InstantSeconds"/>.
/// </summary>
public sealed class CastSpellList
{
    public const double InstantSeconds = 4.0;

    private readonly List<CastSpell> _spells = [];

    public IReadOnlyList<CastSpell> Spells => _spells;

    public void Cast(SpellKind kind)
    {
        // Casting a spell again replaces its clock rather than stacking a second row for it.
        _spells.RemoveAll(spell => spell.Kind == kind);
        _spells.Add(new CastSpell(
            kind,
            kind.IsTimed() ? SpellRules.DurationSeconds(kind) : InstantSeconds));
    }

    public void Clear() => _spells.Clear();

    /// <summary>The screen's frame, after the game has stepped.</summary>
    public void Tick(double deltaSeconds, ActiveSpells? active)
    {
        // Walks backwards so RemoveAt never shifts an unvisited row into an index already passed.
        for (int index = _spells.Count - 1; index >= 0; index--)
        {
            CastSpell spell = _spells[index];
            // A timed row whose kind is missing from active, or that has no active at all, reads
            // as zero and is dropped.
            double left = spell.IsTimed
                ? active?.Remaining.GetValueOrDefault(spell.Kind) ?? 0.0
                : spell.SecondsLeft - deltaSeconds;
            if (left > 0)
                _spells[index] = spell with { SecondsLeft = left };
            else
                _spells.RemoveAt(index);
        }

        // Add any spell the game has running that isn't shown yet.
        if (active is null) return;
        foreach ((SpellKind kind, double remaining) in active.Remaining)
        {
            if (!_spells.Exists(spell => spell.Kind == kind))
                _spells.Add(new CastSpell(kind, remaining));
        }
    }
}
