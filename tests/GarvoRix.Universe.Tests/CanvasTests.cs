/*
 * The rules of the canvas the layers rest on: shapes blend by their alpha times how much of each
 * pixel they cover, shaders may leave a pixel or give their own alpha, masks and the recorder hold
 * what shapes drew but not what the floor or a shading pass did, glows add light, the blur keeps a
 * flat border as bright, and ToRgb8 rounds and clamps.
 */
using GarvoRix.Universe.Staging;

namespace GarvoRix.Universe.Tests;

public class CanvasTests
{
    /// <summary>A pixel's red channel to three decimals, so sums of shares compare exactly.</summary>
    private static float Red(Canvas canvas, int x, int y) => MathF.Round(canvas.Get(x, y).R, 3);

    [Fact]
    public void A_rect_blends_by_its_alpha_times_the_share_of_each_pixel_it_covers()
    {
        var canvas = new Canvas(4, 2);
        // From x = 0.5 px to 2 px: half of pixel 0, all of pixel 1, none of pixel 2.
        canvas.FillRect(0.125, 0, 0.5, 1, Rgb.White, alpha: 0.5);

        Assert.Equal([0.25f, 0.5f, 0f], new[] { Red(canvas, 0, 0), Red(canvas, 1, 1), Red(canvas, 2, 0) });
    }

    [Fact]
    public void A_polygon_covers_exactly_its_area_also_past_the_canvas()
    {
        var triangle = new Canvas(8, 8);
        triangle.FillPolygon([new Vec(0, 0), new Vec(1, 1), new Vec(0, 1)], Rgb.White);
        var beyond = new Canvas(8, 8);
        beyond.FillPolygon([new Vec(-1, -1), new Vec(2, -1), new Vec(2, 2), new Vec(-1, 2)], Rgb.White);

        // The lower-left half is 32 pixels' worth, the diagonal pixels half covered.
        Assert.Equal(32, Enumerable.Range(0, 64).Sum(i => Red(triangle, i % 8, i / 8)), 2);
        Assert.Equal((0.5f, 1f, 0f), (Red(triangle, 3, 3), Red(triangle, 0, 7), Red(triangle, 7, 0)));
        Assert.All(Enumerable.Range(0, 64), i => Assert.Equal(1f, Red(beyond, i % 8, i / 8)));
    }

    [Fact]
    public void A_circle_is_half_covered_on_its_rim_and_softness_fades_it_from_the_centre()
    {
        var crisp = new Canvas(11, 11);
        var soft = new Canvas(11, 11);
        // Centred on pixel (5, 5) with a radius of 3 pixels, so pixel 8's centre lies on the rim.
        crisp.FillCircle(new Vec(0.5, 0.5), 3.0 / 11, Rgb.White);
        soft.FillCircle(new Vec(0.5, 0.5), 3.0 / 11, Rgb.White, softness: 1);

        Assert.Equal((1f, 1f, 0.5f, 0f), (Red(crisp, 5, 5), Red(crisp, 6, 5), Red(crisp, 8, 5), Red(crisp, 9, 5)));
        Assert.Equal(1f, Red(soft, 5, 5));
        Assert.InRange(Red(soft, 6, 5), 0.5f, 0.9f);
    }

    [Fact]
    public void A_line_thinner_than_a_pixel_shows_at_its_share()
    {
        var canvas = new Canvas(10, 10);
        // Half a pixel wide along the centres of row 5.
        canvas.DrawLine(new Vec(0.1, 0.55), new Vec(0.9, 0.55), 0.05, Rgb.White);

        Assert.Equal((0.5f, 0f), (Red(canvas, 5, 5), Red(canvas, 5, 4)));
    }

    [Fact]
    public void Shaders_may_leave_a_pixel_or_give_their_own_alpha()
    {
        var canvas = new Canvas(2, 1);
        canvas.FillRect(0, 0, 1, 1, (u, _) => u < 0.5 ? null : Rgb.White);
        Assert.Equal((0f, 1f), (Red(canvas, 0, 0), Red(canvas, 1, 0)));

        canvas.FillRect(0, 0, 1, 1, (u, _) => (Rgb.White, 0.5));
        canvas.Shade((u, _, current) => u < 0.5 ? null : current.Darken(1));
        Assert.Equal((0.5f, 0f), (Red(canvas, 0, 0), Red(canvas, 1, 0)));
    }

    [Fact]
    public void Masks_and_the_recorder_hold_what_shapes_drew_but_not_the_floor_or_shading()
    {
        var canvas = new Canvas(4, 1);
        var recorder = new CoverageRecorder(4, 1);
        canvas.Recorder = recorder;
        canvas.BeginMask();
        canvas.FillRect(0, 0, 0.25, 1, Rgb.White);
        // A veil too faint to count as drawn, a floor shadow and a shading pass.
        canvas.FillRect(0.25, 0, 0.5, 1, Rgb.White, alpha: 0.3);
        canvas.OnFloor(() => canvas.FillRect(0.5, 0, 0.75, 1, Rgb.White));
        canvas.Shade((_, _, _) => Rgb.White);

        Assert.Equal([true, false, false, false], canvas.EndMask());
        var silhouette = recorder.End()!;
        Assert.Equal((0, 1), (silhouette.Left, silhouette.Width));
    }

    [Fact]
    public void Blur_softens_an_edge_but_keeps_a_flat_border_as_bright()
    {
        var canvas = new Canvas(20, 10);
        canvas.FillRect(0, 0, 1, 1, Rgb.White, alpha: 0.6);
        canvas.FillRect(0.5, 0, 1, 1, Rgb.White);
        // A sigma of 0.1 of the height is one pixel.
        canvas.Blur(0.1);

        Assert.Equal((0.6f, 1f), (Red(canvas, 0, 0), Red(canvas, 19, 9)));
        Assert.InRange(Red(canvas, 9, 5), 0.61f, 0.99f);
    }

    [Fact]
    public void ToRgb8_rounds_halves_up_and_clamps_what_a_glow_pushes_past_white()
    {
        var canvas = new Canvas(3, 1);
        canvas.Shade((_, _, _) => new Rgb(0.5f, 1f, -0.2f));
        // A glow a fifth of a pixel wide reaches only the middle pixel, whose centre it sits on.
        canvas.AddGlow(new Vec(0.5, 0.5), 0.2, new Rgb(1f, 1f, 0f), 1);

        Assert.Equal([128, 255, 0, 255, 255, 0, 128, 255, 0], canvas.ToRgb8());
    }
}
