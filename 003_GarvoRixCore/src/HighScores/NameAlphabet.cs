/*
 * Decides which characters a name may hold, and splits an accented letter into its plain letter
 * and its accent. A lookup from each accented letter to its plain letter and Diacritic is built
 * once from Table, and both IsAllowed and TryDecompose read it. ExtraLetters covers letters that
 * are allowed as they are but have no such split.
 */
namespace GarvoRix.Core.HighScores;

/// <summary>
/// The characters a name may be written in, and how an accented one is worked out from the plain
/// letter and the accent, so that names from languages written in the Latin alphabet can be
/// typed. The accents are named in <see cref="Diacritic" />.
/// </summary>
public static class NameAlphabet
{
    /// <summary>
    /// Letters that are allowed as they are, with no plain letter and accent to be worked out from:
    /// <c>Æ</c>/<c>æ</c>, <c>Ð</c>/<c>ð</c>, <c>Ø</c>/<c>ø</c>, <c>Þ</c>/<c>þ</c>, <c>ß</c>,
    /// <c>Đ</c>/<c>đ</c>, <c>Ħ</c>/<c>ħ</c>, <c>ı</c>, <c>Ł</c>/<c>ł</c>, <c>Œ</c>/<c>œ</c>,
    /// <c>Ŧ</c>/<c>ŧ</c> and <c>Ŋ</c>/<c>ŋ</c>.
    /// </summary>
    public const string ExtraLetters = "ÆæÐðØøÞþßĐđĦħıŁłŒœŦŧŊŋ";

    /// <summary>The letters of the accented set, each standing for its accent.</summary>
    public static IEnumerable<char> AccentedLetters => Accented.Keys;

    /// <summary>Whether a character may be typed into a name.</summary>
    public static bool IsAllowed(char c) => c is
        >= 'A' and <= 'Z' or
        >= 'a' and <= 'z' or
        >= '0' and <= '9' or
        ' ' ||
        Accented.ContainsKey(c) ||
        ExtraLetters.Contains(c);

    /// <summary>
    /// An accented letter split into its plain letter and its accent. Any other character gives
    /// false, and comes back as itself under <see cref="Diacritic.Grave" />.
    /// </summary>
    public static bool TryDecompose(char c, out char letter, out Diacritic mark)
    {
        if (Accented.TryGetValue(c, out (char Letter, Diacritic Mark) found))
        {
            letter = found.Letter;
            mark = found.Mark;
            return true;
        }

        // A character outside the set comes back unchanged, with Grave only as a filler, so
        // callers must check the return value rather than the mark.
        letter = c;
        mark = Diacritic.Grave;
        return false;
    }

    private static Dictionary<char, (char Letter, Diacritic Mark)> BuildAccented()
    {
        Dictionary<char, (char Letter, Diacritic Mark)> set = new();
        // Each string is read two characters at a time, so its length must be even; "ÀAÈE" gives À
        // as A with Grave and È as E with Grave.
        foreach ((Diacritic mark, string pairs) in Table)
            for (int i = 0; i < pairs.Length; i += 2)
                set.Add(pairs[i], (pairs[i + 1], mark));
        return set;
    }

    /// <summary>
    /// The accented set, one accent to a row: each accented letter followed by the plain letter
    /// it is built on.
    /// </summary>
    private static readonly (Diacritic Mark, string Pairs)[] Table =
    {
        (Diacritic.Grave,       "ÀAÈEÌIÒOÙUàaèeìiòoùu"),
        (Diacritic.Acute,       "ÁAÉEÍIÓOÚUÝYáaéeíióoúuýyĆCćcĹLĺlŃNńnŔRŕrŚSśsŹZźz"),
        (Diacritic.Circumflex,  "ÂAÊEÎIÔOÛUâaêeîiôoûuĈCĉcĜGĝgĤHĥhĴJĵjŜSŝsŴWŵwŶYŷy"),
        (Diacritic.Tilde,       "ÃAÑNÕOãañnõoĨIĩiŨUũu"),
        (Diacritic.Diaeresis,   "ÄAËEÏIÖOÜUäaëeïiöoüuÿyŸY"),
        (Diacritic.Ring,        "ÅAåaŮUůu"),
        (Diacritic.Cedilla,     "ÇCçcĢGģgĶKķkĻLļlŅNņnŖRŗrŞSşsŢTţt"),
        (Diacritic.Macron,      "ĀAāaĒEēeĪIīiŌOōoŪUūu"),
        (Diacritic.Breve,       "ĂAăaĔEĕeĞGğgĬIĭiŎOŏoŬUŭu"),
        (Diacritic.Ogonek,      "ĄAąaĘEęeĮIįiŲUųu"),
        (Diacritic.DotAbove,    "ĊCċcĖEėeĠGġgİIŻZżz"),
        (Diacritic.Caron,       "ČCčcĎDďdĚEěeĽLľlŇNňnŘRřrŠSšsŤTťtŽZžz"),
        (Diacritic.DoubleAcute, "ŐOőoŰUűu"),
        (Diacritic.CommaBelow,  "ȘSșsȚTțt")
    };

    /// <summary>
    /// Static fields initialise in textual order, so this must stay below Table; if it were moved
    /// above, BuildAccented would read a null Table and the type would fail to initialise.
    /// </summary>
    private static readonly Dictionary<char, (char Letter, Diacritic Mark)> Accented = BuildAccented();
}
