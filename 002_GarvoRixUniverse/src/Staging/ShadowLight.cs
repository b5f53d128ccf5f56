/*
 * Turns the pixel positions and lengths that the shadow pass works in into the fractions of canvas
 * width and height that Shadows and PerspectiveFloor take. Stretch and Strength hand the scene
 * straight on to Shadows. World also divides by the floor's scale at the foot's row, so that a
 * length can be compared with model heights.
 */
using GarvoRix.Universe.Detail;

namespace GarvoRix.Universe.Staging;

public sealed class ShadowLight
{
    private readonly UniverseScene _scene;
    private readonly PerspectiveFloor _floor;
    private readonly double _aspect;

    public ShadowLight(Canvas canvas, UniverseScene scene)
    {
        _scene = scene;
        _floor = new PerspectiveFloor(scene);
        // The aspect is stored because Stretch hands it to Shadows.Stretch together with the
        // normalised coordinates.
        _aspect = canvas.Aspect;
        Width = canvas.Width;
        Height = canvas.Height;
    }

    /// <summary>The canvas the prop is painted on, i.e. the frame being made.</summary>
    public int Width { get; }
    public int Height { get; }

    /// <summary>The ray's offset in pixels and its depth, for a silhouette on floor.</summary>
    public (double X, double Y) Stretch(double x, double footY)
        => Shadows.Stretch(_scene, _aspect, x / Width, footY / Height);

    /// <summary>
    /// Pixels measured on the model, where the floor tapers with height.
    /// </summary>
    public double World(double pixels, double footY)
        => pixels / Height / _floor.Scale(footY / Height);

    /// <summary>
    /// Passes the scene and alpha to Shadows.Strength unchanged; nothing is converted to pixels
    /// here.
    /// </summary>
    public double Strength(double alpha) => Shadows.Strength(_scene, alpha);
}
