/*
 * Computes the orb's gas picture as pure functions of a phase. Cycles turns elapsed time into
 * stripe cycles, Phase wraps those cycles to an angle, and Brightness and Push evaluate the
 * picture at that angle. Nothing is stored, so any point can be sampled in any order, and equal
 * inputs always give equal results.
 */
namespace GarvoRix.Core.Presentation;

/// <summary>
/// The gas inside the orb, at one moment, as a brightness for every point of the orb's disc: slowly
/// rolling stripes, with three pinpricks of light riding paths through them, each trailing a fading
/// tail.
/// </summary>
public static class OrbGas
{
    // One stripe pattern goes by every this many seconds.
    public const double LoopSeconds = 3.0;

    // The curse's speed-up: by the end of the lifetime the flow runs this many times faster.
    public const double CurseEndSpeed = 2.5;

    /// <summary>
    /// Motes are numbered 0 to 2 in Mote, each with its own speed, direction and radius rhythm.
    /// </summary>
    private const int Motes = 3;
    /// <summary>
    /// Each tail is drawn from six positions, the current one and five earlier ones along the path.
    /// </summary>
    private const int TailSamples = 6;

    // The phase each tail sample lags the one before by, in radians.
    private const float TailStep = 0.16f;
    /// <summary>
    /// The width of each pinprick's glow in exp(-d²/MoteSpread): the smaller the value, the tighter
    /// the dot.
    /// </summary>
    private const float MoteSpread = 0.03f;
    /// <summary>
    /// This serves two roles. It is the angular width in Push and also the base level and ripple
    /// size in Swirl.
    /// </summary>
    private const float PushWidth = 0.15f;

    // The stripe picture's own clock in cycles, speeding up steadily over the lifetime when the curse
    // is on.
    public static double Cycles(double elapsed, double lifetime, bool speedsUp)
    {
        // Clamping stops the clock at the lifetime. The lifetime must not be negative, or
        // Math.Clamp throws.
        double time = Math.Clamp(elapsed, 0, lifetime);
        // The speed is 1 + 1.5·t/lifetime, which reaches 2.5, the CurseEndSpeed, at the end. For a
        // lifetime of 10 and an elapsed time of 10, this gives (10 + 150/20)/3 ≈ 5.83 cycles.
        return (speedsUp ? time + 1.5 * time * time / (2.0 * lifetime) : time) / LoopSeconds;
    }

    public static float Phase(double cycles)
    {
        // Only the fractional part is kept, so the result lies in [0, 2π). For example, 5.83
        // cycles gives about 0.83·2π ≈ 5.24 rad.
        return (float)(2.0 * Math.PI * (cycles - Math.Floor(cycles)));
    }

    // Brightness over the orb at a point in the plane (centre 0, edge 1): the stripes, the three
    // pinpricks, and each pinprick's trail, clamped below the clear threshold.
    public static float Brightness(float x, float y, float phase)
    {
        // r is capped at 1, so points past the rim use rim values for the radial terms, while x
        // and y still drive the ripple and the tails.
        float r = MathF.Min(1f, MathF.Sqrt(x * x + y * y));
        float brightness = 0.08f + 0.3f * Swirl(r, MathF.Atan2(y, x), x, y, phase);
        for (int m = 0; m < Motes; m++)
        {
            brightness += Tail(m, x, y, phase);
        }
        // The clamp keeps the result strictly under 1, however many tails overlap.
        return Math.Clamp(brightness, 0f, 0.999f);
    }

    // How strongly the motes push at this angle: the strongest mote lying that way, weighted by how far
    // out it has drifted; zero for a mote in the inner half of the orb. Capped at one.
    public static float Push(float angle, float phase)
    {
        float pull = 0f;
        for (int m = 0; m < Motes; m++)
        {
            (float mx, float my) = Mote(m, phase);
            // IEEERemainder gives the signed difference in [-π, π], so a mote lying near the ±π
            // seam still pushes on both sides of it.
            float behind = MathF.IEEERemainder(angle - MathF.Atan2(my, mx), 2f * MathF.PI);
            // This is 0 at radius 0.5 or less and 1 at 0.8, the largest radius Mote produces. A
            // radius of 0.65 gives 0.5.
            float outward = MathF.Max(0f, (MathF.Sqrt(mx * mx + my * my) - 0.5f) / 0.3f);
            // The motes' pushes are combined with a maximum rather than a sum, so two motes
            // pointing the same way don't add up.
            pull = MathF.Max(pull, MathF.Exp(-behind * behind / PushWidth) * outward);
        }
        return MathF.Min(pull, 1f);
    }

    private static float Tail(int mote, float x, float y, float phase)
    {
        float trail = 0f;
        for (int i = 0; i < TailSamples; i++)
        {
            (float mx, float my) = Mote(mote, phase - i * TailStep);
            float d2 = (x - mx) * (x - mx) + (y - my) * (y - my);
            // The weights fall from 0.75 for the current position down to 0.125 for the oldest
            // sample.
            trail += (1f - i / (float)TailSamples) * 0.75f * MathF.Exp(-d2 / MoteSpread);
        }
        return trail;
    }

    // A mote's spot in the orb's plane: its own speed, one turning the other way, and a drift
    // outward and back at its own pace.
    private static (float x, float y) Mote(int k, float phase)
    {
        // Mote 0 turns at 1× the phase, mote 1 at −2×, and mote 2 at 3×. Because these are whole
        // multiples, a path stays continuous when the phase wraps from 2π back to 0.
        float angle = (k == 1 ? -1 : 1) * (k + 1) * phase + k * 2.1f;
        // The radius swings between 0.3 and 0.8, again with a whole multiple of the phase.
        float radius = 0.55f + 0.25f * MathF.Sin((k + 2) * phase + k);
        return (radius * MathF.Cos(angle), radius * MathF.Sin(angle));
    }

    // The stripe picture at a point. A point's stripe runs around the centre, bent by its distance
    // from it, and rolls on with the phase; a slow ripple over the plane breaks the stripes into
    // blobs, and the light thins toward the rim.
    private static float Swirl(float r, float a, float x, float y, float phase)
    {
        // Points nearer the centre are twisted by up to 3.2 rad, which curls the stripes into a
        // spiral.
        float stripe = a - phase - 3.2f * (1f - r);
        // This value stays within 0 to 1, with two stripes per turn.
        float width = 0.5f + 0.5f * MathF.Cos(2f * stripe + 0.6f * MathF.Sin(phase + 3f * r));
        // The ripple adds or takes away up to 0.15, breaking the stripes into blobs.
        float flex = PushWidth * MathF.Sin(5f * x + 2f * phase) * MathF.Cos(5f * y - phase);
        float spread = 0.35f * (1f - r);
        // The light dims by a quarter from the centre to the rim, where r is 1.
        return (PushWidth + 0.55f * width + flex + spread) * (1f - 0.25f * r);
    }
}
