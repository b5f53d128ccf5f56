/*
 * Names the wave shapes; SfxSynth renders anything else as noise.
 */
namespace GarvoRix.Core.Audio;

/// <summary>The shape of a tone's wave.</summary>
public enum Wave
{
    Square,
    Triangle,
    Noise,
}
