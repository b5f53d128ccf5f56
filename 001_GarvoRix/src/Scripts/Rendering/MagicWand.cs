/*
 * Draws a pixel-art wand sprite from a character grid, bobbing beside an anchor point, with a
 * spark trail fed from its tip. Update advances the bob clock and the spark field and needs the
 * current tip, which TipFor gives for the same anchor that Draw uses. Passing matching anchors
 * keeps the sparks on the drawn tip. DrawSprite and TipOffset are static, so the sprite can also
 * be drawn rotated, at another pixel size or faded.
 */
using GarvoRix.Core.Presentation;
using GarvoRix.Scripts.Hud;
using Godot;
using Color = Godot.Color;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// A wand cursor: a pixel-art sprite with a sparkling tip that streams off as the cursor
/// moves. Drawn on a CanvasItem.
/// </summary>
public sealed class MagicWand
{
    /// <summary>
    /// Each character picks a colour through the switch in DrawSprite, and any character not listed
    /// there is transparent; rows index y and columns index x, Size by Size.
    /// </summary>
    private static readonly string[] Sprite =
    [
        "......G.G.",
        ".......S..",
        "......SBS.",
        ".....G.S.G",
        ".....D....",
        "....WD....",
        "...WD.....",
        "..WD......",
        ".WD.......",
        "WD........",
    ];

    private const int Size = 10;
    private static readonly Color Wood = UiColors.Wand.Wood;
    private static readonly Color DarkWood = UiColors.Wand.DarkWood;
    public static readonly Color TipColor = UiColors.Wand.Tip;
    private static readonly Color Glow = UiColors.Wand.Glow;
    private static readonly Color Core = UiColors.Wand.Core;

    public const float Pixel = 2f;

    private readonly SparkField _sparks = new();
    private double _time;

    /// <summary>
    /// The tip sits 2.5 texels right of and above the sprite centre, rotated by angle and scaled to
    /// screen units by pixel.
    /// </summary>
    public static Vector2 TipOffset(float angle, float pixel) => new Vector2(2.5f, -2.5f).Rotated(angle) * pixel;

    public static void DrawSprite(CanvasItem canvas, Vector2 center, float angle, float pixel, float alpha = 1f)
    {
        // Snaps the centre to multiples of pixel so sprite cells land on the pixel grid.
        center = (center / pixel).Round() * pixel;
        // A 16 by 16 block of cells is scanned so the rotated 10 by 10 sprite fits at any angle;
        // each cell samples back into the sprite by rotating its centre by -angle, so the rotated
        // sprite has no gaps.
        for (int y = -8; y < 8; y++)
        {
            for (int x = -8; x < 8; x++)
            {
                var texel = new Vector2(x + 0.5f, y + 0.5f).Rotated(-angle) + new Vector2(Size / 2f, Size / 2f);
                int ix = Mathf.FloorToInt(texel.X), iy = Mathf.FloorToInt(texel.Y);
                // Cells whose sample falls outside the sprite are skipped.
                if (ix < 0 || iy < 0 || ix >= Size || iy >= Size) continue;
                Color? color = Sprite[iy][ix] switch
                {
                    'W' => Wood,
                    'D' => DarkWood,
                    'S' => TipColor,
                    'G' => Glow,
                    'B' => Core,
                    _ => null,
                };
                // Rotation is done in texel units and only the cell offset is scaled by pixel;
                // alpha multiplies each colour's own alpha.
                if (color is { } c) canvas.DrawRect(new Rect2(center + new Vector2(x, y) * pixel, new Vector2(pixel, pixel)), c with { A = c.A * alpha });
            }
        }
    }

    public void Update(double delta, Vector2 tip)
    {
        _time += delta;
        _sparks.Trickle(tip, delta);
        _sparks.Update(delta);
    }

    /// <summary>Where the wand's tip sits for the given anchor.</summary>
    public Vector2 TipFor(Vector2 anchor) => MenuCenter(anchor) + TipOffset(0f, Pixel);

    public void Draw(CanvasItem canvas, Vector2 anchor)
    {
        DrawSprite(canvas, MenuCenter(anchor), 0f, Pixel);
        _sparks.Draw(canvas, Pixel);
    }

    /// <summary>Centre of the idle sprite: offset from the anchor, with a vertical bob snapped to whole pixels.</summary>
    private Vector2 MenuCenter(Vector2 anchor)
    {
        // The bob is round(1.5 sin 3t), from -2 to 2 texels; for example, sin = 0.5 gives 0.75,
        // which rounds to 1, or 2 screen units at Pixel 2.
        float bob = Mathf.Round(1.5f * Mathf.Sin((float)_time * 3f)) * Pixel;
        return anchor + new Vector2(6f, -6f + bob);
    }
}
