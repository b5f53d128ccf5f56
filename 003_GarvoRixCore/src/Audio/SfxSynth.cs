/*
 * Turns a list of tones into one mono float buffer. Render sizes the buffer to the latest tone
 * end, Add mixes each tone in by summing, and Render then clamps the mix. Each tone runs its own
 * phase, wave shape and rise-then-fall envelope, and noise is seeded the same for every tone, so
 * the output depends only on the recipe.
 */
namespace GarvoRix.Core.Audio;

/// <summary>One note or sweep of a sound: a frequency glide over a stretch of time.</summary>
public sealed record Tone(
    double StartSeconds,
    double DurationSeconds,
    double StartHz,
    double EndHz,
    Wave Wave,
    double Volume)
{
    public static Tone Note(double start, double duration, double hz, Wave wave, double volume) =>
        new(start, duration, hz, hz, wave, volume);

    public double EndSeconds => StartSeconds + DurationSeconds;
}

/// <summary>
/// Renders tone recipes into sample arrays — nothing to ship, nothing to load, the same
/// arrays every run.
/// </summary>
public static class SfxSynth
{
    /// <summary>22.05 kHz mono, the rate every recipe is written against.</summary>
    public const int SampleRate = 22_050;

    /// <summary>A short attack, so a tone starts without a click.</summary>
    private const double AttackSeconds = 0.004;

    public static float[] Render(IReadOnlyList<Tone> tones)
    {
        ArgumentNullException.ThrowIfNull(tones);

        if (tones.Count == 0) return [];

        // Example: a tone ending at 0.5 s needs 0.5 × 22 050 = 11 025 samples; Ceiling keeps room
        // for a fractional last sample.
        var total = (int)Math.Ceiling(tones.Max(tone => tone.EndSeconds) * SampleRate);
        var samples = new float[total];

        foreach (var tone in tones) Add(samples, tone);

        // Overlapping tones add up: the sum is held to -1..1.
        for (int i = 0; i < samples.Length; i++)
            samples[i] = Math.Clamp(samples[i], -1f, 1f);

        return samples;
    }

    private static void Add(float[] samples, Tone tone)
    {
        // Start and length are truncated to whole samples, and the loop's bound stops any write
        // past the buffer.
        int start = (int)(tone.StartSeconds * SampleRate);
        int length = (int)(tone.DurationSeconds * SampleRate);

        double phase = 0;
        uint noise = 0x9E3779B9u;
        double noiseValue = 0;

        for (int i = 0; i < length && start + i < samples.Length; i++)
        {
            double progress = (double)i / length;
            double hz = tone.StartHz + (tone.EndHz - tone.StartHz) * progress;

            double lastPhase = phase;
            // The phase advances by hz / SampleRate per sample: at 441 Hz that is 0.02, so it
            // wraps every 50 samples.
            phase = (phase + hz / SampleRate) % 1.0;

            // Noise takes a new level each time the phase wraps, so its pitch follows the tone's.
            if (tone.Wave is not (Wave.Square or Wave.Triangle) && phase < lastPhase)
            {
                noise = noise * 1664525u + 1013904223u;
                // The top 24 bits divided by 2^24 give 0..1, which is then mapped to -1..1.
                noiseValue = (noise >> 8) / 16_777_216.0 * 2 - 1;
            }

            // Triangle runs from -1 at phase 0 up to 1 at 0.5 and back down; square is +1 for the
            // first half and -1 for the second.
            double amplitude = tone.Wave switch
            {
                Wave.Square => phase < 0.5 ? 1.0 : -1.0,
                Wave.Triangle => phase < 0.5 ? 4 * phase - 1 : 3 - 4 * phase,
                _ => noiseValue,
            };

            samples[start + i] += (float)(amplitude * tone.Volume *
                Envelope(i / (double)SampleRate, tone.DurationSeconds));
        }
    }

    private static double Envelope(double seconds, double duration)
    {
        // The rise lasts 4 ms, or a quarter of the tone if the tone is shorter than 16 ms.
        double attack = Math.Min(AttackSeconds, duration / 4);

        if (seconds < attack) return seconds / attack;

        double falling = 1 - (seconds - attack) / (duration - attack);
        // The fall is squared: halfway through it the gain is 0.25, and it reaches 0 at the tone's
        // end.
        return Math.Max(falling, 0) * Math.Max(falling, 0);
    }
}
