/*
 * Holds the rune offer made between universes: which universe it follows, whether a boon was
 * earned, whether it was rerolled or reopened from a save, and the run's remaining rerolls. Offers
 * are drawn through randomFor, keyed by that universe number and a RunStream, so a first offer and
 * a reroll come from separate streams. ExplorationRun calls Completed, then Open or
 * OpenBeforeUniverse, then Reroll and Take, then FinishForNextUniverse or ClearOffers, and reads
 * the flags between calls when saving.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Runes;

namespace GarvoRix.Core.Run;

/// <summary>
/// Offers runes after a universe is won and takes the one the player chooses.
/// </summary>
internal sealed class RuneChoice
{
    public RuneChoice(RuneSet runes, Func<int, RunStream, IRandomSource> randomFor, int rerollsLeft)
    {
        _runes = runes;
        _randomFor = randomFor;
        Offers = [];
        RerollsLeft = rerollsLeft;
    }

    private readonly RuneSet _runes;
    private readonly Func<int, RunStream, IRandomSource> _randomFor;
    /// <summary>
    /// Set only by Open and OpenBeforeUniverse, and read by every Generate, Reroll included, so a
    /// reroll draws for the same universe as the offer it replaces.
    /// </summary>
    private int _universe;

    /// <summary>The runes on offer now, ready for the player to choose between.</summary>
    public IReadOnlyList<RuneOffer> Offers { get; private set; }

    /// <summary>Whether the universe just won earned the choice of a boon.</summary>
    public bool EarnedBoon { get; private set; }

    /// <summary>Whether the open choice comes before a universe rather than after one is won.</summary>
    public bool IsBeforeUniverse { get; private set; }

    /// <summary>Whether the offer on screen is one the reroll has chosen again.</summary>
    public bool OfferRerolled { get; private set; }

    /// <summary>How many rerolls are still left.</summary>
    public int RerollsLeft { get; private set; }

    /// <summary>Remembers the outcome of a completed universe, to be offered after it is won.</summary>
    public void Completed(bool earned) => EarnedBoon = earned;

    /// <summary>Opens a choice after <paramref name="universe"/>, with whatever the universe just won earned.</summary>
    /// <returns>Whether there was anything to offer.</returns>
    public bool Open(int universe)
    {
        _universe = universe;
        // EarnedBoon must already have been set by Completed, since Generate passes it to the
        // generator.
        Offers = Generate(RunStream.Runes);
        return Offers.Count > 0;
    }

    /// <summary>
    /// Opens the choice that comes before a universe, from a save standing at one: the universe the
    /// choice follows, and what that universe earned.
    /// </summary>
    /// <returns>Whether the choice still had anything to offer.</returns>
    public bool OpenBeforeUniverse(int universe, bool boons, bool rerolled)
    {
        _universe = universe;
        // The flags are set before Generate because the generator reads EarnedBoon.
        EarnedBoon = boons;
        IsBeforeUniverse = true;
        OfferRerolled = rerolled;

        // A reroll is a different draw from the first offer, wherever the choice reappears.
        Offers = Generate(rerolled ? RunStream.RuneReroll : RunStream.Runes);
        // With no offers, every flag is reset, so ToSnapshot sees no open choice and Resume falls
        // back to the saved universe.
        if (Offers.Count == 0)
        {
            IsBeforeUniverse = false; // nothing open: the universe just saved still opens
            EarnedBoon = false;
            OfferRerolled = false;
            return false;
        }

        return true;
    }

    /// <summary>Redraws the offer, consuming one of the run's limited rerolls.</summary>
    /// <returns>Whether a reroll could be taken at all.</returns>
    public bool Reroll()
    {
        // RerollsLeft is not checked here; ExplorationRun.RerollRunes checks it first. An empty
        // redraw leaves the current offers and the count untouched.
        var redrawn = Generate(RunStream.RuneReroll);
        if (redrawn.Count == 0)
        {
            return false;
        }

        RerollsLeft--;
        Offers = redrawn;
        OfferRerolled = true;
        return true;
    }

    /// <summary>Takes one of the offers.</summary>
    /// <remarks>A boon is added to the player's runes, or a banish removes one of the player's curses;
    /// a curse that comes with the offer is added either way.</remarks>
    /// <param name="offerIndex">The index of the offer to take, in <see cref="Offers"/>.</param>
    /// <param name="curseToBanish">The curse a banish offer removes, ignored for any other rune.</param>
    public void Take(int offerIndex, Rune? curseToBanish)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(offerIndex);
        // The index must be within 0 to Offers.Count - 1. With no offers open, every index throws.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(offerIndex, Offers.Count);

        var offer = Offers[offerIndex];
        var boon = offer.Boon;
        if (boon.Kind == RuneKind.Banish)
        {
            // A banish needs a rune that is a curse and that Remove actually finds among the
            // player's runes. Otherwise it throws before anything is added, leaving the runes
            // unchanged.
            if (curseToBanish is null || !curseToBanish.IsCurse || !_runes.Remove(curseToBanish))
            {
                throw new ArgumentException("Banish needs one of the player's curses to remove.", nameof(curseToBanish));
            }
        }
        else
        {
            _runes.Add(boon);
        }

        // A curse attached to the offer is added whichever branch ran above.
        if (offer.Curse is { } curse)
        {
            _runes.Add(curse);
        }
    }

    /// <summary>Clears any open offer without taking one, for when a run has come to its end.</summary>
    public void ClearOffers() => Offers = [];

    /// <summary>Clears the choice as the next universe starts.</summary>
    public void FinishForNextUniverse()
    {
        Offers = [];
        OfferRerolled = false;
        EarnedBoon = false;
        IsBeforeUniverse = false; // the universe is underway, and the next save must not reopen the choice
    }

    /// <summary>
    /// A new generator is built on each call from a fresh stream for the universe and stream kind
    /// given.
    /// </summary>
    private IReadOnlyList<RuneOffer> Generate(RunStream stream)
        => new RuneOfferGenerator(_randomFor(_universe, stream)).Generate(_runes, EarnedBoon);
}
