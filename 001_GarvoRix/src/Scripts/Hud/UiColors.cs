/*
 * Holds the game's fixed colour palette as static readonly Godot colours, grouped into nested
 * static classes by the screen or element that uses them, with shared accents at the top level.
 * The values are set once when the type initialises and never change, so every read gives the same
 * colour. The three-argument constructor leaves alpha at 1, so only entries given a fourth
 * argument blend with what is drawn beneath them. DisplayApplier also reads Board.WindowFiller and
 * uses it as the engine's clear colour.
 */
using System.Collections.Generic;
using Godot;

namespace GarvoRix.Scripts.Hud;

/// <summary>Per-site fills and accents the UI shares, so two surfaces meld without a literal being typed
///  twice.</summary>
public static class UiColors
{
    /// <summary>
    /// Components are red, green and blue in the 0 to 1 range: full red with 0.85 green and 0.3
    /// blue gives a warm yellow.
    /// </summary>
    public static readonly Color Gold = new(1.0f, 0.85f, 0.3f);
    public static readonly Color Frame = new(0.85f, 0.65f, 0.3f);
    public static readonly Color Alert = new(1.0f, 0.45f, 0.35f);
    public static readonly Color Target = new(1.0f, 0.96f, 0.84f);
    /// <summary>
    /// Panel, Night, Void and Ink are all below 0.1 in every channel, so they are near-black and
    /// differ only slightly in tint.
    /// </summary>
    public static readonly Color Panel = new(0.06f, 0.04f, 0.08f);
    public static readonly Color Dim = new(0.65f, 0.6f, 0.55f);
    public static readonly Color Info = new(0.85f, 0.85f, 0.9f);
    public static readonly Color Night = new(0.05f, 0.03f, 0.07f);
    public static readonly Color Void = new(0.04f, 0.03f, 0.06f);
    public static readonly Color Ink = new(0.02f, 0.02f, 0.05f);

    public static readonly Color Value = new(1.0f, 0.9f, 0.55f);

    public static readonly Color WarmGold = new(0.95f, 0.72f, 0.3f);

    /// <summary>
    /// The only top-level entry with alpha below 1: pure black at 0.75 opacity, so a quarter of
    /// what lies beneath shows through.
    /// </summary>
    public static readonly Color Shadow = new(0.0f, 0.0f, 0.0f, 0.75f);

    /// <summary>The HUD plate: parchment labels on dark, numbers in gold.</summary>
    public static class Hud
    {
        public static readonly Color Label = new(0.85f, 0.7f, 0.45f);

        public static readonly Color Held = new(0.55f, 0.85f, 1.0f);

        /// <summary>
        /// DangerDim keeps red dominant at a lower level than DangerBright: 0.6 against 0.1 and
        /// 0.06.
        /// </summary>
        public static readonly Color DangerBright = new(1.0f, 0.3f, 0.2f);
        public static readonly Color DangerDim = new(0.6f, 0.1f, 0.06f);

        public static readonly Color HeartFill = new(0.95f, 0.22f, 0.2f);
        public static readonly Color HeartLight = new(1.0f, 0.75f, 0.7f);
        public static readonly Color HeartHollow = new(0.5f, 0.3f, 0.22f);

        public static readonly Color Sand = new(1.0f, 0.82f, 0.4f);
    }

    /// <summary>The playing board: parchment wood, engraved bevels, and the dark well beneath.</summary>
    public static class Board
    {
        /// <summary>
        /// Light and Dark bracket Wood in every channel, for example red 0.66, 0.42 and 0.2, giving
        /// the raised and sunken sides of one base colour.
        /// </summary>
        public static readonly Color Wood = new(0.42f, 0.27f, 0.15f);
        public static readonly Color Light = new(0.66f, 0.47f, 0.28f);
        public static readonly Color Dark = new(0.2f, 0.12f, 0.06f);
        /// <summary>
        /// Darker still, under 0.1 in each channel.
        /// </summary>
        public static readonly Color Inset = new(0.08f, 0.05f, 0.04f);

        /// <summary>The scene's clear colour — the frame around the canvas.</summary>
        public static readonly Color WindowFiller = new(0.12f, 0.07f, 0.04f);
    }

    /// <summary>The Esc prompt's small keycap: a bone face rimmed light-top, dark-bottom.</summary>
    public static class KeyCap
    {
        /// <summary>
        /// Light sits above Face and Dark below it in every channel, which gives the light-top,
        /// dark-bottom rim named in the summary.
        /// </summary>
        public static readonly Color Face = new(0.86f, 0.82f, 0.72f);
        public static readonly Color Light = new(1.0f, 0.97f, 0.9f);
        public static readonly Color Dark = new(0.45f, 0.4f, 0.32f);
        public static readonly Color Text = new(0.12f, 0.08f, 0.05f);
    }

    /// <summary>The full-screen messages: cyan prompts over near-black.</summary>
    public static class Message
    {
        /// <summary>
        /// InputFill is almost black with a slight blue tint, and InputText is the cyan named in
        /// the summary.
        /// </summary>
        public static readonly Color InputFill = new(0.01f, 0.01f, 0.03f);
        public static readonly Color InputText = new(0.75f, 0.95f, 1.0f);
    }

    /// <summary>The tutorial's sunset and counter.</summary>
    public static class Tutorial
    {
        public static readonly Color SunsetTop = new(0.95f, 0.6f, 0.35f);
        public static readonly Color SunsetBottom = new(0.45f, 0.25f, 0.55f);
        public static readonly Color Counter = new(0.6f, 0.55f, 0.5f);
    }

    /// <summary>The rune pick.</summary>
    public static class Runes
    {
        /// <summary>
        /// There is no Common entry; CommonAccent below is a near-neutral grey-white.
        /// </summary>
        public static readonly Color Uncommon = new(0.4f, 0.9f, 0.4f);
        public static readonly Color Rare = new(1.0f, 0.78f, 0.2f);
        public static readonly Color Epic = new(0.75f, 0.45f, 1.0f);

        public static readonly Color CommonAccent = new(0.82f, 0.82f, 0.86f);

        /// <summary>A curse seal, lightest to darkest in its signed tier's colour.</summary>
        public static readonly Color CurseCommon = new(1.0f, 0.72f, 0.6f);
        /// <summary>
        /// Red holds at 1 across the four curse tiers while green drops from 0.72 to 0.55, 0.32 and
        /// 0.12, and that drop is what makes each tier darker.
        /// </summary>
        public static readonly Color CurseUncommon = new(1.0f, 0.55f, 0.35f);
        public static readonly Color CurseRare = new(1.0f, 0.32f, 0.25f);
        public static readonly Color CurseEpic = new(1.0f, 0.12f, 0.3f);

        /// <summary>
        /// FaceSelected raises each channel of Face by 0.07 to 0.11, so a selected face is slightly
        /// lighter.
        /// </summary>
        public static readonly Color Face = new(0.15f, 0.1f, 0.19f);
        public static readonly Color FaceSelected = new(0.24f, 0.17f, 0.3f);

        public static readonly Color StarFill = new(1.0f, 0.82f, 0.25f);
        public static readonly Color StarLight = new(1.0f, 0.96f, 0.7f);
        /// <summary>
        /// StarShadow and CurseDisc are the only translucent rune colours, at 0.9 and 0.95 alpha.
        /// </summary>
        public static readonly Color StarShadow = new(0.3f, 0.17f, 0.02f, 0.9f);
        public static readonly Color CurseLine = new(1.0f, 0.3f, 0.25f);
        public static readonly Color CurseDisc = new(0.1f, 0.01f, 0.03f, 0.95f);
    }

    /// <summary>The receipt column: warm gold for bonus, red for curse.</summary>
    public static class Receipt
    {
        public static readonly Color Calculation = new(0.68f, 0.66f, 0.74f);

        public static readonly Color BonusText = new(1.0f, 0.86f, 0.35f);
        /// <summary>
        /// The bands use alpha 0.16, so they tint the row behind the text; TotalBand uses
        /// BonusBand's RGB at 0.1 alpha.
        /// </summary>
        public static readonly Color BonusBand = new(1.0f, 0.78f, 0.2f, 0.16f);

        public static readonly Color CurseText = new(1.0f, 0.45f, 0.4f);
        public static readonly Color CurseBand = new(1.0f, 0.25f, 0.2f, 0.16f);

        /// <summary>The total row's band: fainter than the bonus band.</summary>
        public static readonly Color TotalBand = new(1.0f, 0.78f, 0.2f, 0.1f);
    }

    /// <summary>The playing board's lines.</summary>
    public static class Playfield
    {
        public static readonly Color Revealed = new(0.42f, 0.29f, 0.17f);
        public static readonly Color Line = new(0.49f, 0.99f, 0.35f);
        public static readonly Color Ward = new(1.0f, 0.82f, 0.35f);
        public static readonly Color Waiting = new(0.25f, 0.2f, 0.3f);
    }

    /// <summary>The wand drawn on the playfield.</summary>
    public static class Wand
    {
        public static readonly Color Wood = new(0.6f, 0.38f, 0.18f);
        public static readonly Color DarkWood = new(0.35f, 0.2f, 0.1f);
        public static readonly Color Tip = new(0.25f, 0.95f, 1.0f);
        /// <summary>
        /// The only translucent wand colour, at 0.55 alpha.
        /// </summary>
        public static readonly Color Glow = new(0.6f, 1.0f, 1.0f, 0.55f);
        public static readonly Color Core = new(0.9f, 1.0f, 1.0f);
    }

    /// <summary>A point collector's gas, dark to hot — one gradient per currency, so gold and
    ///  violet points can never blend along a line.</summary>
    public static class Orb
    {
        /// <summary>
        /// Five stops, darkest first, and every channel rises or holds from one stop to the next,
        /// so index 4 is nearly white. The getter returns the same list on every read.
        /// </summary>
        public static IReadOnlyList<Color> GoldGas { get; } =
        [
            new Color(0.36f, 0.17f, 0.04f),
            new Color(0.66f, 0.37f, 0.07f),
            new Color(0.93f, 0.64f, 0.16f),
            new Color(1.0f, 0.84f, 0.36f),
            new Color(1.0f, 0.97f, 0.8f),
        ];

        /// <summary>
        /// Follows the same five-stop shape as GoldGas, but in violet: blue reaches 1 at the fourth
        /// stop while red and green keep climbing.
        /// </summary>
        public static IReadOnlyList<Color> VioletGas { get; } =
        [
            new Color(0.13f, 0.03f, 0.21f),
            new Color(0.30f, 0.09f, 0.46f),
            new Color(0.50f, 0.20f, 0.72f),
            new Color(0.76f, 0.46f, 1.0f),
            new Color(0.98f, 0.87f, 1.0f),
        ];

        /// <summary>The reward glow, one per currency.</summary>
        public static readonly Color GoldGlow = new(1.0f, 0.8f, 0.25f);
        public static readonly Color VioletGlow = new(0.75f, 0.4f, 1.0f);
    }

    /// <summary>The title menu: its dark violet panel, bottom bar and version line.</summary>
    public static class Menu
    {
        /// <summary>
        /// PanelFill and BottomBar are translucent, at 0.72 and 0.7 alpha, so whatever is drawn
        /// beneath them shows faintly.
        /// </summary>
        public static readonly Color PanelFill = new(0.04f, 0.02f, 0.1f, 0.72f);

        public static readonly Color Disabled = new(0.5f, 0.47f, 0.55f);
        public static readonly Color Demo = new(0.75f, 0.85f, 1.0f);

        public static readonly Color BottomBar = new(0.03f, 0.02f, 0.08f, 0.7f);
        public static readonly Color Version = new(0.6f, 0.58f, 0.68f);
    }

    /// <summary>The high-score board's dimmed sky, faded lines and bright scores.</summary>
    public static class HighScores
    {
        /// <summary>
        /// Dimmer is near-black at 0.82 alpha; Faded sets alpha to 1 explicitly, which is the same
        /// as leaving it out.
        /// </summary>
        public static readonly Color Dimmer = new(0.02f, 0.01f, 0.05f, 0.82f);
        public static readonly Color Faded = new(0.55f, 0.52f, 0.6f, 1.0f);

        public static readonly Color Text = new(0.9f, 0.9f, 0.95f);
    }

    /// <summary>The settings screens.</summary>
    public static class Options
    {
        public static readonly Color Pending = new(0.45f, 0.95f, 1.0f);
        public static readonly Color Hint = new(0.75f, 0.75f, 0.75f);

        /// <summary>
        /// BoxSelected moves from Box's dark purple-grey toward dark amber, and BoxBorder is a
        /// lighter brown.
        /// </summary>
        public static readonly Color Box = new(0.1f, 0.07f, 0.1f);
        public static readonly Color BoxSelected = new(0.25f, 0.17f, 0.06f);
        public static readonly Color BoxBorder = new(0.5f, 0.4f, 0.3f);
    }

    /// <summary>The pause menu.</summary>
    public static class Pause
    {
        public static readonly Color Good = new(0.55f, 0.9f, 0.5f);
    }
}
