/*
 * Deals the offers for a rune choice. Generate draws up to three distinct kinds from those the
 * owned set still allows and gives each one a rolled rarity. With some odds it then hands one
 * non-banish offer to MakePact, which raises that offer's rarity one step and pairs it with a
 * Common curse. All randomness comes from the injected source, so the same draws give the same
 * offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;

namespace GarvoRix.Core.Runes;

/// <summary>Three of these are offered; it is a pact when a curse rides along.</summary>
public sealed record RuneOffer(Rune Boon, Rune? Curse = null)
{
    public bool IsPact => Curse is not null;
    public bool IsBanish => Boon.Kind == RuneKind.Banish;
}

/// <summary>Deals a reveal choice: three boons, and now and then a pact.</summary>
public sealed class RuneOfferGenerator
{
    private static readonly RuneRarity[] Rarities = Enum.GetValues<RuneRarity>();

    private readonly IRandomSource _random;

    public RuneOfferGenerator(IRandomSource random)
    {
        _random = random ?? throw new ArgumentNullException(nameof(random));
    }

    /// <param name="boonsOnly">When set, no offer is turned into a pact.</param>
    public IReadOnlyList<RuneOffer> Generate(RuneSet owned, bool boonsOnly = false)
    {
        ArgumentNullException.ThrowIfNull(owned);

        var pool = BoonKinds(owned).ToList();
        var offers = new List<RuneOffer>(RuneRules.OffersPerChoice);
        // Stops early when fewer kinds qualify than offers are wanted, so fewer than three offers,
        // or none, can come back.
        while (offers.Count < RuneRules.OffersPerChoice && pool.Count > 0)
        {
            var kind = pool[_random.Next(pool.Count)];
            // Removing the drawn kind keeps the offers distinct.
            pool.Remove(kind);
            // Banish always comes as the fixed Common Rune.Banish, so it takes no rarity roll and
            // consumes no draw.
            offers.Add(new RuneOffer(kind == RuneKind.Banish ? Rune.Banish : new Rune(kind, RollRarity(), false)));
        }

        // The pact roll only happens when there is at least one offer, so boonsOnly or an empty
        // list consumes no draw here.
        if (!boonsOnly && offers.Count > 0 && _random.NextDouble() < RuneRules.PactChance)
        {
            MakePact(offers, owned);
        }

        return offers;
    }

    private void MakePact(List<RuneOffer> offers, RuneSet owned)
    {
        var swappable = Enumerable.Range(0, offers.Count).Where(i => !offers[i].IsBanish).ToList();
        if (swappable.Count == 0)
        {
            return;
        }

        var index = swappable[_random.Next(swappable.Count)];
        var boon = offers[index].Boon;
        // The curse may not repeat the boon's kind or be a kind already at its cap; if no kind is
        // left, the offer stays a plain boon.
        var curseKinds = Enum.GetValues<RuneKind>()
            .Where(kind => RuneRules.CanBeCurse(kind) && kind != boon.Kind && !owned.IsAtCap(kind))
            .ToList();
        if (curseKinds.Count == 0)
        {
            return;
        }

        var curseKind = curseKinds[_random.Next(curseKinds.Count)];
        // One step up, capped at Epic: a Rare boon becomes Epic and an Epic boon stays Epic.
        var rarity = (RuneRarity)Math.Min((int)boon.Rarity + 1, (int)RuneRarity.Epic);
        offers[index] = new RuneOffer(boon with { Rarity = rarity }, new Rune(curseKind, RuneRarity.Common, true));
    }

    /// <summary>What a choice may offer: kinds already at their cap drop out, and banish only against a curse.</summary>
    private static IEnumerable<RuneKind> BoonKinds(RuneSet owned)
        => Enum.GetValues<RuneKind>().Where(kind => kind == RuneKind.Banish ? owned.HasCurse : !owned.IsAtCap(kind));

    private RuneRarity RollRarity()
    {
        int total = Rarities.Sum(RuneRules.RarityWeight);
        // With weights 60, 25, 10 and 5 the total is 100; a roll of 70 drops to 10 after Common
        // and to minus 15 after Uncommon, so Uncommon is chosen.
        var roll = _random.Next(total);
        foreach (var rarity in Rarities)
        {
            roll -= RuneRules.RarityWeight(rarity);
            if (roll < 0)
            {
                return rarity;
            }
        }

        return RuneRarity.Common;
    }
}
