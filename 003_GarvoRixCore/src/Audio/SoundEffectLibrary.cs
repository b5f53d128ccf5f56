/*
 * Holds each sound effect as a list of tones, either fixed notes or glides, placed on one timeline
 * so they can overlap. A start time sooner than the previous note's end makes notes run together:
 * in the revealed-area chime each 0.10 s note starts 0.05 s after the one before, and the last
 * ends at 0.26 s. Overlapping volumes may sum past 1, which SfxSynth clamps. An effect with no
 * recipe throws, and DucksMusic marks three effects, each over a second long.
 */
namespace GarvoRix.Core.Audio;

/// <summary>
/// The recipes for the game's sound effects, rendered by <see cref="SfxSynth"/>.
/// </summary>
public static class SoundEffectLibrary
{
    /// <summary>
    /// Pitches are in hertz; doubling one raises it an octave and halving lowers it, as C6 * 2, A5
    /// * 2 and C4 / 2 do in the recipes.
    /// </summary>
    private const double C4 = 261.63;
    private const double Eb4 = 311.13;
    private const double G4 = 392;
    private const double C5 = 523.25;
    private const double E5 = 659.25;
    private const double G5 = 783.99;
    /// <summary>
    /// A5 * 2 is 1760 Hz, higher than every named constant here.
    /// </summary>
    private const double A5 = 880;
    private const double C6 = 1046.5;
    private const double D6 = 1174.66;
    private const double E6 = 1318.51;
    /// <summary>
    /// The highest named pitch; C6 * 2, at about 2093 Hz, goes above it.
    /// </summary>
    private const double G6 = 1567.98;

    /// <summary>The notes of a sound, in the order they sound.</summary>
    public static IReadOnlyList<Tone> Recipe(SoundEffect effect) => effect switch
    {
        // Rising three-note chime.
        SoundEffect.AreaRevealed =>
        [
            Tone.Note(0.00, 0.10, C6, Wave.Triangle, 0.55),
            Tone.Note(0.05, 0.10, E6, Wave.Triangle, 0.50),
            Tone.Note(0.10, 0.16, G6, Wave.Triangle, 0.45),
        ],

        // A noise burst over a falling dive.
        SoundEffect.LifeLost =>
        [
            new Tone(0.00, 0.08, 4000, 2000, Wave.Noise, 0.35),
            new Tone(0.02, 0.45, 620, 140, Wave.Square, 0.28),
        ],

        // Arcane chime: a rising sweep under a quick run of high notes.
        SoundEffect.SpellCast =>
        [
            new Tone(0.00, 0.35, 400, 1200, Wave.Triangle, 0.40),   // the chime's own note
            Tone.Note(0.00, 0.08, C6, Wave.Square, 0.12),
            Tone.Note(0.06, 0.08, D6, Wave.Square, 0.12),
            Tone.Note(0.12, 0.08, E6, Wave.Square, 0.12),
            Tone.Note(0.18, 0.08, G6, Wave.Square, 0.12),
            Tone.Note(0.24, 0.12, A5 * 2, Wave.Square, 0.10),
        ],

        // Three rising notes, then a held note over a quiet square.
        SoundEffect.UniverseComplete =>
        [
            Tone.Note(0.00, 0.16, C5, Wave.Triangle, 0.55),
            Tone.Note(0.14, 0.16, E5, Wave.Triangle, 0.55),
            Tone.Note(0.28, 0.16, G5, Wave.Triangle, 0.55),
            Tone.Note(0.42, 0.90, C6, Wave.Triangle, 0.6),
            Tone.Note(0.42, 0.90, C5, Wave.Square, 0.12),
        ],

        // The fast variant: a faster arpeggio, an extra octave on the sustain, and a higher overtone.
        SoundEffect.UniverseInOneStroke =>
        [
            Tone.Note(0.00, 0.12, C5, Wave.Triangle, 0.55),
            Tone.Note(0.10, 0.12, E5, Wave.Triangle, 0.55),
            Tone.Note(0.20, 0.12, G5, Wave.Triangle, 0.55),
            Tone.Note(0.30, 0.14, C6, Wave.Triangle, 0.60),
            Tone.Note(0.42, 0.08, E6, Wave.Triangle, 0.45),
            Tone.Note(0.48, 0.08, G6, Wave.Triangle, 0.45),
            Tone.Note(0.54, 0.90, C6 * 2, Wave.Triangle, 0.40),
            Tone.Note(0.54, 0.90, C5, Wave.Square, 0.12),
            Tone.Note(0.54, 0.90, G5, Wave.Square, 0.08),
        ],

        // A falling three-note figure, the last held over a low octave.
        SoundEffect.ExplorationLost =>
        [
            Tone.Note(0.00, 0.35, G4, Wave.Triangle, 0.60),
            Tone.Note(0.32, 0.35, Eb4, Wave.Triangle, 0.60),
            Tone.Note(0.64, 0.80, C4, Wave.Triangle, 0.65),
            Tone.Note(0.64, 0.80, C4 / 2, Wave.Square, 0.10),
        ],

        // Four rising notes up to a held high note over a quiet square.
        SoundEffect.RunWon =>
        [
            Tone.Note(0.00, 0.12, G5, Wave.Triangle, 0.55),
            Tone.Note(0.10, 0.12, C6, Wave.Triangle, 0.55),
            Tone.Note(0.20, 0.12, E6, Wave.Triangle, 0.55),
            Tone.Note(0.30, 0.70, G6, Wave.Triangle, 0.5),
            Tone.Note(0.30, 0.70, C5, Wave.Square, 0.12),
        ],

        // A single short square blip, quiet enough to repeat on every key.
        SoundEffect.MenuMove =>
        [
            Tone.Note(0.00, 0.05, E6, Wave.Square, 0.15),
        ],

        _ => throw new ArgumentOutOfRangeException(nameof(effect), effect, null),
    };

    /// <summary>Sounds that duck the music behind them.</summary>
    public static bool DucksMusic(SoundEffect effect) => effect switch
    {
        SoundEffect.UniverseComplete => true,

        SoundEffect.UniverseInOneStroke => true,

        SoundEffect.ExplorationLost => true,

        _ => false,
    };
}
