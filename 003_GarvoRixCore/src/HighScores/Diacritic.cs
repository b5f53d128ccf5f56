/*
 * Lists fourteen marks, placed above or below a letter, numbered from zero in the order shown.
 */
namespace GarvoRix.Core.HighScores;

/// <summary>A mark that can be added to a letter.</summary>
public enum Diacritic
{
    Grave,
    Acute,
    Circumflex,
    Tilde,
    Macron,
    Breve,
    DotAbove,
    Diaeresis,
    Ring,
    DoubleAcute,
    Caron,
    Cedilla,
    CommaBelow,
    Ogonek,
}
