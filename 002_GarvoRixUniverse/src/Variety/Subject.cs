namespace GarvoRix.Universe.Variety;

/// <summary>
/// A day's story — what the scene is about.
/// </summary>
public enum Subject
{
    /// <summary>
    /// A castle.
    /// </summary>
    Castle,

    /// <summary>
    /// A town of buildings along the horizon.
    /// </summary>
    Town,

    /// <summary>
    /// Houses only.
    /// </summary>
    House,

    /// <summary>
    /// The city's own outline only.
    /// </summary>
    Skyline,

    /// <summary>
    /// A street with people along the way.
    /// </summary>
    Street,

    /// <summary>
    /// A tower, round or square.
    /// </summary>
    Tower,

    /// <summary>Background trees instead of a castle or town.</summary>
    Tree,

    /// <summary>
    /// Forest either way — the magic or simple kind of tree.
    /// </summary>
    Woods,

    /// <summary>
    /// A temple.
    /// </summary>
    Temple,

    /// <summary>A pyramid, standing with a column to either side.</summary>
    Pyramid,

    /// <summary>A single statue.</summary>
    Statue,

    /// <summary>
    /// Standing stones — a henge on the ground.
    /// </summary>
    Stones,

    /// <summary>A doorway arch with the scene through it, or a ring of arches.</summary>
    Arches,

    /// <summary>
    /// A ruin — standing columns and fallen slabs.
    /// </summary>
    Ruins,

    /// <summary>
    /// Open water.
    /// </summary>
    Lake,

    /// <summary>
    /// A waterfall.
    /// </summary>
    Waterfall,

    /// <summary>
    /// A bridge.
    /// </summary>
    Bridge,

    /// <summary>
    /// Vehicles passing through.
    /// </summary>
    Vehicle,

    /// <summary>
    /// Nothing standing in the scene at all — just the plain ground, everywhere.
    /// </summary>
    Fields,

    /// <summary>Sand dunes.</summary>
    Dunes,

    /// <summary>Crystals standing on the ground, or hung overhead on a cave's ceiling.</summary>
    Crystals,

    /// <summary>
    /// Giant mushrooms with glowing toadstools round the base.
    /// </summary>
    Fungi,

    /// <summary>
    /// Islands floating in the sky.
    /// </summary>
    Islands,

    /// <summary>
    /// A smoking volcano in the distance.
    /// </summary>
    Volcano,

    /// <summary>
    /// A tall structure left standing at the end of the road.
    /// </summary>
    Gate,

    /// <summary>
    /// The ground gives way to water.
    /// </summary>
    Reef,

    /// <summary>
    /// Kelp and creatures submerged in the water.
    /// </summary>
    Kelp,

    /// <summary>A shrine.</summary>
    Shrine,

    /// <summary>A single tall peak standing on its own against the sky.</summary>
    Peak,

    /// <summary>Steep ground and still water running between it.</summary>
    Fjord,

    /// <summary>Long ground dropping flat into a quiet sea with sky above it.</summary>
    Shore,

    /// <summary>Sea, steep ground, and a tentacle on the water near the horizon.</summary>
    Tentacles,

    /// <summary>
    /// Steep ground and water, with a great eye on the water near the horizon.
    /// </summary>
    Eye,

    /// <summary>Spires rising into the sky.</summary>
    Spires,
}
