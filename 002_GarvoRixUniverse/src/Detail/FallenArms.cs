/*
 * Chooses which fallen relics lie at a stop and paints them, handing each shape to GiantSword,
 * GiantShield, GiantHelm or GiantSpear. Choose draws the main relic and an optional smaller one,
 * and HalfWidth gives each relic's sideways reach. Paint then takes further draws from
 * scene.Random, and how many depends on the relic.
 */
using System;
using System.Linq;
using GarvoRix.Core.Randomness;

namespace GarvoRix.Universe.Detail;

/// <summary>The relics the giant's body lies among: the draw of a stop and the paint of each
/// relic — sword, shield, helm, spear — standing in the tower precinct of fallen colossi.</summary>
public static class FallenArms
{
    /// <summary>The stop's relics: a random primary, and sometimes a smaller one beside it.
    /// The order of the draws is fixed.</summary>
    public static (Relic Main, Relic? Second) Choose(IRandomSource r)
    {
        // The draws always run in the order main, second, then chance. second is drawn even when
        // it is discarded, so the number of draws is the same either way.
        var main = (Relic)r.Next(5);
        var smaller = Smaller
            .Where(other => other != main && !(other == Relic.Shield && main == Relic.SwordAndShield))
            .ToArray();
        var second = smaller[r.Next(smaller.Length)];
        return (main, r.Chance(0.45) ? second : null);
    }

    /// <summary>How far a relic of <paramref name="size"/> reaches sideways — the tower's half
    /// gap widens with the biggest piece lying by it, so nothing is drawn into the tower.</summary>
    public static double HalfWidth(Relic relic, double size, double aspect) => relic switch
    {
        Relic.SwordAndShield => size * 0.27 / aspect,
        Relic.Spear => size * 0.45 / aspect,
        _ => size * 0.15 / aspect,
    };

    /// <summary>Draws one relic among the stone, most of it lying on the ground.</summary>
    public static void Paint(Canvas canvas, UniverseScene scene, Rgb stone, Relic relic,
        double baseU, double baseV, double size)
    {
        var r = scene.Random;
        var aspect = canvas.Aspect;
        // Paint always takes one draw here for direction, then a number that depends on the relic:
        // one for SwordAndShield, Sword or Shield, two for Helm, and none for Spear.
        var dir = r.Chance(0.5) ? -1.0 : 1.0;
        var marble = stone.Lerp(Swatches.FallenArms.Marble, 0.45);
        if (relic != Relic.Spear) // the spear's point lies out in the grass, not under it
            canvas.FillCircle(new Vec(baseU, baseV), size * 0.18 / aspect,
                scene.Shade(stone, -0.8), 0.3, 0.8);
        switch (relic)
        {
            case Relic.SwordAndShield:
                GiantSword.Paint(canvas, scene, marble, baseU, baseV, size, dir * r.Range(0.14, 0.3));
                // The shield is set just behind the sword on the side opposite dir, slightly
                // lower.
                GiantShield.Paint(canvas, scene, marble, baseU - dir * size * 0.13 / aspect,
                    baseV + size * 0.01, size * 0.23);
                break;
            case Relic.Sword:
                GiantSword.Paint(canvas, scene, marble, baseU, baseV, size, dir * r.Range(0.05, 0.35));
                break;
            case Relic.Shield:
                GiantShield.Paint(canvas, scene, marble, baseU, baseV, size * r.Range(0.20, 0.25));
                break;
            case Relic.Helm:
                var crest = marble.Lerp(Swatches.FallenArms.Crest, r.Range(0.3, 0.6));
                GiantHelm.Paint(canvas, scene, marble, crest, baseU, baseV,
                    size * r.Range(0.95, 1.15), dir * r.Range(0.1, 0.45));
                break;
            case Relic.Spear:
                GiantSpear.Paint(canvas, scene, marble, baseU, baseV, size, dir);
                break;
        }
    }

    /// <summary>The relics that can lie beside the main one — never a sword.</summary>
    private static readonly Relic[] Smaller = { Relic.Shield, Relic.Helm, Relic.Spear };
}
