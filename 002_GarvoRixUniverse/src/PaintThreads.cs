/*
 * The one setting every parallel paint loop shares. The loops write disjoint pixels, so the
 * picture is the same whatever number of threads runs them.
 */
namespace GarvoRix.Universe;

/// <summary>How the parallel paint loops spread over the machine's threads.</summary>
internal static class PaintThreads
{
    /// <summary>At most one worker a processor.</summary>
    public static ParallelOptions Options { get; } = new() { MaxDegreeOfParallelism = Environment.ProcessorCount };
}
