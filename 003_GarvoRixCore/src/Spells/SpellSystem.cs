/*
 * Runs the spells for one run. Each Update advances time and the active spells, then settles the
 * orb on the board by expiry or reach, and otherwise asks the schedule for a new one; OnRevealed
 * settles the orb by a reveal. One random source is shared by the schedule, locator, picker,
 * effects and erosion, so keeping the call order keeps seeded runs repeatable. Whether an orb is a
 * curse is drawn when it spawns, but which spell it casts is drawn only at collection, against the
 * wisp count and win percent of that moment. CaptureProgress and RestoreProgress round-trip this
 * state.
 */
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Wisps;

namespace GarvoRix.Core.Spells;

/// <summary>
/// The spell layer: magic orbs appearing on the board, their expiry, collection, and the
/// good/bad draw.
/// </summary>
/// <remarks>
/// Timed spells keep their own list (<see cref="Active"/>). Good orbs are taken in reach; a curse
/// reached in time is dispelled, one that runs out strikes.
/// </remarks>
public sealed class SpellSystem
{
    private readonly ISpellWorld world;
    private readonly IRandomSource random;
    private readonly SpellSchedule schedule;
    private readonly SpellOrbLocator locator;
    private readonly SpellPicker picker;
    private readonly SpellEffects effects;
    private readonly SpellModifiers modifiers;
    /// <summary>
    /// Seconds since the run began, summed from Update's deltas; the schedule is asked in these
    /// terms.
    /// </summary>
    private double elapsedSeconds;

    public SpellSystem(ISpellWorld world, int timeLimitSeconds, IRandomSource random, SpellModifiers? modifiers = null)
    {
        modifiers ??= SpellModifiers.Normal;
        this.world = world ?? throw new ArgumentNullException(nameof(world));
        this.random = random ?? throw new ArgumentNullException(nameof(random));
        // The schedule is built first, and it spends one draw booking the first attempt.
        schedule = new SpellSchedule(timeLimitSeconds, random, modifiers.ExtraOrbChance);
        locator = new SpellOrbLocator(random);
        picker = new SpellPicker(random, modifiers.GoodChance);
        this.modifiers = modifiers;
        effects = new SpellEffects(random);
    }

    /// <summary>A spell taken; raised once per collection, after its effects are applied.</summary>
    public event Action<SpellKind>? SpellCast;

    /// <summary>A curse orb uncovered by a reveal before it struck; it's removed without effect.</summary>
    public event Action? CurseBroken;

    /// <summary>A curse orb reached by the player before it ran out; it's removed without effect.</summary>
    public event Action? CurseDispelled;

    /// <summary>Curses broken or dispelled this run.</summary>
    public int CursesBroken { get; private set; }

    /// <summary>The orb on the board right now, or null.</summary>
    public SpellOrb? Orb { get; private set; }

    // --- Spell effects ---

    /// <summary>The active timed spells: which ones are running, for how much longer.</summary>
    public ActiveSpells Active { get; } = new();

    /// <summary>Advances time, spell durations, and the orb's timer: a curse that runs out strikes, one the player reaches is dispelled, a good orb in reach is taken. Otherwise tries to spawn an orb.</summary>
    public void Update(double deltaSeconds)
    {
        elapsedSeconds += deltaSeconds;
        Active.Tick(deltaSeconds);

        if (Orb is not null)
        {
            Orb.Tick(deltaSeconds);

            // A curse that's run out its countdown strikes
            if (Orb.IsExpired && Orb.IsCurse)
            {
                // An expired curse goes through Collect, which draws from the bad pool, and
                // returns before any spawn attempt.
                Collect();
                return;
            }

            // An expired good orb only disappears and control falls through to TrySpawn. OrbGone
            // has already booked the next attempt at least 8 s on, so nothing spawns this frame.
            if (Orb.IsExpired)
                RemoveOrb();

            else if (Orb.IsCurse && Orb.IsInReach(world.PlayerPosition))
            {
                // A curse within the default reach of 1 (the 3×3 square around it) is dispelled
                // and counted with broken curses. Good orbs use the modifiers' radius instead.
                RemoveOrb();
                CursesBroken++;
                CurseDispelled?.Invoke();
                return;
            }

            // A good spell taken in reach
            else if (!Orb.IsCurse && Orb.IsInReach(world.PlayerPosition, modifiers.GoldOrbCollectRadius))
            {
                Collect();
                return;
            }
        }

        TrySpawn();
    }

    /// <summary>The spell logic's part of a run save.</summary>
    public SpellProgress CaptureProgress() => new(
        elapsedSeconds,
        schedule.FirstPending,
        schedule.NextAttemptAt,
        Orb is null ? null : new OrbProgress(Orb.Position, Orb.RemainingSeconds, Orb.IsCurse),
        new Dictionary<SpellKind, double>(Active.Remaining),
        CursesBroken);

    /// <summary>
    /// Puts back what <see cref="CaptureProgress"/> recorded.
    /// </summary>
    public void RestoreProgress(SpellProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);
        // Everything is checked before any state changes, so a rejected save leaves the system as
        // it was.
        if (progress.ElapsedSeconds < 0 || double.IsNaN(progress.ElapsedSeconds)
            || progress.Orb is { } orb
                && (!world.Grid.IsInside(orb.Position) || orb.RemainingSeconds <= 0)
            || progress.CursesBroken < 0)
            throw new ArgumentException("The saved spells are out of range.", nameof(progress));

        schedule.Restore(progress.FirstOrbPending, progress.NextAttemptAt);
        Active.Restore(progress.Active);
        elapsedSeconds = progress.ElapsedSeconds;
        CursesBroken = progress.CursesBroken;

        Orb = null;
        if (progress.Orb is { } o)
        {
            // The lifetime isn't saved, so the orb gets its flavour's default and RestoreRemaining
            // caps the saved time at it.
            Orb = NewOrb(o.Position, o.IsCurse);
            Orb.RestoreRemaining(o.RemainingSeconds);
        }
    }

    /// <summary>When the orb's cell has been revealed: a curse is broken without effect, a good spell is taken.</summary>
    public void OnRevealed()
    {
        // Only a cell now in the Revealed state counts, so the caller may call this after any
        // reveal.
        if (Orb is null || world.Grid.Get(Orb.Position) != CellState.Revealed)
            return;

        if (Orb.IsCurse)
        {
            RemoveOrb();
            CursesBroken++;
            CurseBroken?.Invoke();
        }
        else
            Collect();
    }

    /// <summary>Spawns an orb when the schedule says one is due and there's a clear cell for it - see <see cref="SpellSchedule"/> for the rules.</summary>
    private void TrySpawn()
    {
        // Read before ShouldSpawn, which clears the flag, so that SpawnFailed can restore it.
        var wasFirst = schedule.FirstPending;
        if (!schedule.ShouldSpawn(elapsedSeconds, Orb is not null, world.RevealedPercent))
            return;

        var position = locator.Find(world.Grid);
        if (position is null)
        {
            schedule.SpawnFailed(elapsedSeconds, wasFirst);
            return;
        }

        // This RollGood draw fixes only whether the orb is good or a curse.
        Orb = NewOrb(position.Value, !picker.RollGood());
    }

    private static SpellOrb NewOrb(GridPosition position, bool isCurse)
        => new(position, isCurse);

    private void RemoveOrb()
    {
        Orb = null;
        schedule.OrbGone(elapsedSeconds);
    }

    // --- Collection ---

    private void Collect()
    {
        // Read before RemoveOrb clears Orb. A curse that reaches here has struck, so it draws from
        // the bad pool.
        var wasGood = Orb is not null && !Orb.IsCurse;
        RemoveOrb();

        var kind = picker.Pick(wasGood, world.Wisps.Count, world.WinPercent);

        // By the time effects apply and listeners hear of the spell, the orb is gone and the next
        // attempt is booked.
        effects.Apply(kind, world, Active);
        SpellCast?.Invoke(kind);
    }

    /// <summary>
    /// Reacts to a wisp bouncing at <paramref name="cell"/> - what
    /// <see cref="SpellKind.Blight"/> erodes with. Does nothing when the spell isn't
    /// running or the run is over.
    /// </summary>
    public void OnWispBounced(GridPosition cell, WispHeading incoming)
    {
        if (!Active.WispsErode || world.IsOver)
            return;

        // The player's position and safe position are passed to the erosion, along with a block
        // size that costs one more draw from the shared source.
        BlightErosion.Erode(world.Grid, cell, incoming, BlightErosion.RollBlockSize(random),
            [world.PlayerPosition, world.PlayerSafePosition]);
    }
}
