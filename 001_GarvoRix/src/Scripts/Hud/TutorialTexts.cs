/*
 * Holds every tutorial sentence and footer as constants, plus the per-hint sentences and the goal
 * sentence that are built from the win percentage. Words in braces, such as {Esc}, are key names.
 * PauseLine, for example, is passed to KeyCapText, so braces should be kept when changing the
 * wording.
 */
using GarvoRix.Core.Tutorial;

namespace GarvoRix.Scripts.Hud;

/// <summary>Every sentence the tutorial cards and hints print, in one place.</summary>
public static class TutorialTexts
{
    // The four walk-through cards, in reading order.
    public const string MoveTitle = "How to move";
    /// <summary>
    /// Each braced token names one key: W, A, S and D, then the four arrows.
    /// </summary>
    public const string MoveKeys = "{W} {A} {S} {D}   or   {↑} {↓} {←} {→}";
    public const string MoveOtherKeys = "The numpad and gamepads work too";
    public static readonly string[] MoveLines =
    [
        "Leave the revealed part to draw a line.",
        "Reach it again: every area without a wisp is revealed.",
        "Never cross your own line or turn back!",
    ];

    public const string GoalTitle = "The goal";
    public const string ClockLine = "The clock starts with your first move.";
    public const string WispLine = "Wisps bounce through the void. If one touches your line, you lose a life.";
    public const string GoldOrbLine = "Gold orbs help: touch one or enclose it to cast its spell.";
    public const string VioletOrbLine = "Violet orbs hurt: touch or enclose one before it bursts.";

    public const string LivesTitle = "Lives";
    /// <summary>
    /// LivesEarnedLines below is drawn as bullets under LivesEarnedHeading, so its items read as
    /// endings of that sentence.
    /// </summary>
    public static readonly string LivesIntro = "You start with 3 lives and can hold up to 5.";
    public const string TimeoutLine = "Running out of time costs a life and replays the universe from the start.";
    public const string LivesEarnedHeading = "Earn a life by completing a universe:";
    public static readonly string[] LivesEarnedLines =
    [
        "every 5th universe,",
        "In One Stroke - reveal the universe with a single line,",
        "by revealing 98% or more of the universe.",
    ];

    public const string RunesTitle = "Runes and score";
    public static readonly string[] RunesLines =
    [
        "After every 5th universe choose 1 of 3 runes. It lasts the whole exploration.",
        "A pact is a stronger rune bound to a curse. Reveal 98% for a choice without pacts.",
        "Fewer lines score more points, and so does touching or enclosing a violet orb.",
    ];
    public const string PauseLine = "{Esc} pauses the game.";
    public const string HowToPlayLine = "How to Play in the menus shows these cards again.";

    // The footer on every card, and the two ways out of the cards.
    public const string NextFooter = "{Enter} or {Space} next     {Esc} skip tutorial";
    public const string StartFooter = "Press {Enter} or {Space} to start exploring";
    public const string HowToPlayNextFooter = "{Enter} or {Space} next     {Esc} close";
    public const string HowToPlayLastFooter = "Press {Enter} or {Space} to close";

    /// <summary>
    /// Maps each hint to its sentence; only NearTarget uses the win percentage. Any hint
    /// value without a case here throws ArgumentOutOfRangeException, which reaches every hint
    /// drawing call.
    /// </summary>
    public static string Hint(TutorialHint hint, int winPercent)
    {
        return hint switch
        {
            TutorialHint.LineStarted => "You're drawing a line - reach the revealed part again to close it.",
            TutorialHint.FirstReveal => "A glimpse of the universe! Close more lines to reveal the rest.",
            TutorialHint.WispNearLine => "Careful! A wisp touching your line costs a life.",
            TutorialHint.SpellAppeared => "A spell orb! Gold ones help: touch or enclose them. Violet ones curse: touch or enclose them before they burst.",
            TutorialHint.LifeLost => "You lost a life. You start again where your line began.",
            TutorialHint.OwnLineCrossed => "You crossed your own line - that costs a life. Never turn back onto it.",
            TutorialHint.NearTarget => $"Almost there: reveal {winPercent}% to discover this universe.",
            _ => throw new System.ArgumentOutOfRangeException(nameof(hint), hint, "Unknown hint."),
        };
    }

    /// <summary>
    /// A win percentage of 75 gives "Reveal 75% of the universe before the time runs out."
    /// </summary>
    public static string GoalLine(int winPercent)
    {
        return $"Reveal {winPercent}% of the universe before the time runs out.";
    }
}
