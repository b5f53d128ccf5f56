/*
 * Collects the props of a scene and decides whether each may stand where it is asked: on solid
 * floor if its kind needs that, and clear of earlier props and reserved areas that PlacementRules
 * do not allow it to share. Paint then draws them sorted by how low their base sits on the floor,
 * then by placement order. Each prop gets its own seeded randomness built from the scene seed, its
 * order and the stage's stream. Props that cast a shadow paint through a ShadowPass, which is
 * applied at the end unless the caller supplied it.
 */
using GarvoRix.Core.Randomness;
using GarvoRix.Core.Run;

namespace GarvoRix.Universe.Staging;

public sealed class Stage
{
    private readonly Canvas _canvas;
    private readonly UniverseScene _scene;
    private readonly List<Prop> _props = [];
    private readonly List<(PropKind Kind, Func<double, double, bool> Contains)> _areas = [];
    private readonly Func<double, double, bool>? _raisedFloor;
    private readonly ShadowPass? _shadows;
    /// <summary>
    /// Mixed into every prop's seed together with the scene seed and the prop's order.
    /// </summary>
    private readonly int _stream;
    /// <summary>
    /// The next order number. Every placement attempt takes one, including rejected ones, and Paint
    /// does not reset it.
    /// </summary>
    private int _nextOrder;

    public Stage(
        Canvas canvas,
        UniverseScene scene,
        Func<double, double, bool>? raisedFloor = null,
        ShadowPass? shadows = null)
    {
        _canvas = canvas;
        _scene = scene;
        _raisedFloor = raisedFloor;
        _shadows = shadows;
        // Combines a fixed offset with what scene.OpenStage returns into the stage's stream.
        _stream = Salts.StageProps + scene.OpenStage();
        Floor = new PerspectiveFloor(scene);
    }

    public PerspectiveFloor Floor { get; }

    /// <summary>The world the props are placed in — models live here.</summary>
    public UniverseScene Scene => _scene;

    /// <summary>Width over height of the canvas, for treating the ground as a square.</summary>
    public double Aspect => _canvas.Aspect;

    /// <summary>How many props have been placed, reserved, or given a fixed position.</summary>
    public int Count => _props.Count;

    /// <summary>Whether a prop of this kind would stand on its ground and not bump into anything.</summary>
    public bool Fits(PropKind kind, Footprint footprint)
    {
        // Only a kind that needs solid floor is held to the floor under it; every kind
        // is measured against what has been placed and the areas kept clear.
        var standable = IsFloor(footprint.U, footprint.BaseV);
        // The floor is tested at a single point, the footprint's U and BaseV, not over its whole
        // area.
        if (PlacementRules.NeedsSolidFloor(kind) && !standable)
        {
            return false;
        }

        foreach (var other in _props)
        {
            // A pair that PlacementRules allows may overlap. Reserved footprints are in _props
            // too, so they block here like painted props.
            if (!PlacementRules.Allows(kind, other.Kind) && other.Footprint.Overlaps(footprint))
            {
                return false;
            }
        }

        foreach (var (otherKind, contains) in _areas)
        {
            if (PlacementRules.Allows(kind, otherKind))
            {
                continue;
            }

            // An area is a shape, not a rectangle, so it is tested at the footprint's sample
            // points. A footprint that straddles an area between samples is not caught.
            foreach (var (u, v) in footprint.Samples())
            {
                if (contains(u, v))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool Place(PropKind kind, Footprint footprint, Action<Canvas, UniverseScene> paint, ShadowCast? shadow = null)
    {
        // The order is taken before Fits runs, so a rejected attempt still uses a number. Later
        // props' orders, and so their seeds, depend on every attempt made.
        var order = _nextOrder++;

        if (!Fits(kind, footprint))
        {
            return false;
        }

        _props.Add(new Prop(kind, footprint, paint, order, shadow));
        return true;
    }

    /// <summary>
    /// Place a prop where it is without asking whether it fits. It still takes its place
    /// in the order, and props placed later are kept off its footprint.
    /// </summary>
    public void PlaceFixed(PropKind kind, Footprint footprint, Action<Canvas, UniverseScene> paint, ShadowCast? shadow = null)
        => _props.Add(new Prop(kind, footprint, paint, _nextOrder++, shadow));

    /// <summary>
    /// Claim a piece of the ground for <paramref name="kind"/> without painting anything there:
    /// a clearing the furniture is placed around, or space kept open for the hero to walk
    /// across. Nothing of a kind placed afterwards may stand on it.
    /// </summary>
    public void Reserve(PropKind kind, Footprint footprint)
        => _props.Add(new Prop(kind, footprint, null, _nextOrder++));

    /// <summary>
    /// Keep the ground inside a shape clear for a kind, without writing that shape down as
    /// a footprint: a path runs through a garden, so the path overlaps the beds and its own
    /// rectangle would not say what the ground is. The shape is asked, where
    /// <see cref="Reserve"/> asks a rectangle.
    /// </summary>
    public void ReserveArea(PropKind kind, Func<double, double, bool> contains)
        => _areas.Add((kind, contains));

    /// <summary>
    /// Paint something that is not a thing in the room: a light on a wall, or anything else
    /// without a shadow and without a place to stand. It still takes its place in the order,
    /// so it is not painted over by the things behind it.
    /// </summary>
    public void Effect(double v, Action<Canvas, UniverseScene> paint)
        => _props.Add(new Prop(PropKind.Effect, Footprint.Point(0.5, v), paint, _nextOrder++));

    /// <summary>
    /// Paint draws every prop once and then clears the list. Reserved areas stay, and order numbers
    /// keep counting up.
    /// </summary>
    public void Paint()
    {
        // A building already drawing through a pass casts through it, so the two composites
        // stay nested instead of interleaving, which is what would darken a shadow twice
        // wherever a prop's falls over the building's.
        var shadows = _shadows ?? (_props.Any(p => p.Shadow is not null)
            ? new ShadowPass(_canvas, _scene, IsFloor)
            : null);

        // Paint row-major from the top, so what sits lower draws over what sits higher.
        foreach (var (kind, footprint, paint, order, shadow) in _props.OrderBy(p => p.Footprint.BaseV).ThenBy(p => p.Order))
        {
            // Reserved footprints have no paint action; they only ever blocked placement.
            if (paint is null)
            {
                continue;
            }

            // A prop's randomness is its own, not drawn from one stream shared by
            // everything placed. Same seed and the same build order still give
            // the same room, because the order is part of the stream.
            var random = new SeededRandomSource(RunRandom.Mix(_scene.Recipe.Seed, order, _stream));

            void PaintOne() => _scene.PaintWith(random, () => paint(_canvas, _scene));

            // An effect is a light, not something standing in the room: it casts nothing,
            // so it takes the canvas as it finds it.
            if (shadows is null || kind == PropKind.Effect)
            {
                PaintOne();
            }
            else
            {
                // The foot defaults to a level line at the footprint's base; ShadowPass uses the
                // cast's own Foot in its place when the cast has one.
                shadows.Paint(FootLine.Level(footprint.BaseV), WithFootprintDepth(shadow, footprint), PaintOne);
            }
        }

        // A pass handed in by the caller is left for the caller to apply; only a pass made here is
        // applied here.
        if (_shadows is null)
        {
            shadows?.Apply();
        }

        _props.Clear();
    }

    /// <summary>Give a cast the depth of its footprint, unless it has a depth already.</summary>
    private static ShadowCast? WithFootprintDepth(ShadowCast? shadow, Footprint footprint)
    {
        // Example: Back 0.02 and Front 0.03 give a Deepest of 0.05, which is set only when the
        // cast has neither a Depth nor a Deepest yet.
        var deepest = footprint.Back + footprint.Front;
        return shadow is { Depth: null, Deepest: null } && deepest > 0
            ? shadow with { Deepest = deepest }
            : shadow;
    }

    /// <summary>
    /// A raised floor, when given, replaces the perspective floor for both placement and shadow
    /// landing.
    /// </summary>
    private bool IsFloor(double u, double v) => _raisedFloor?.Invoke(u, v) ?? Floor.IsSolid(u, v);

    private sealed record Prop(PropKind Kind, Footprint Footprint, Action<Canvas, UniverseScene>? Paint, int Order, ShadowCast? Shadow = null);
}
