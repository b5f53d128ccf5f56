/*
 * Centres the 640x400 game view on whole pixels by shifting the viewport's canvas transform, then
 * paints the margin around it in the chosen style. Recentre stores the visible size and offset
 * that _Draw reads, so the fill only matches the window after Recentre has run. Setting Style
 * queues a redraw, and DrawGrain scatters random grain streaks and an occasional knot across one
 * plank row.
 */
using Godot;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Rendering;

namespace GarvoRix.Rendering;

// When the window is bigger than the game's natural screen, the extra margin is
// filled instead of left undrawn: plain black, the night colour, or a board of
// planks running right to the edge of the window.
public partial class ScreenFiller : Node2D
{
  public enum Kind { Black, Night, Wood }

  public Kind Style { get { return _style; } set { _style = value; QueueRedraw(); } }

  private Kind _style = Kind.Black;
  private Vector2 _offset = Vector2.Zero;
  // The game's natural 640x400 until the viewport is known.
  private Vector2 _visible = new Vector2(PlayfieldLayout.BaseWidth, PlayfieldLayout.BaseHeight);

  private const float PlankHeight = 22;
  private const int Seed = 1994;

  private static readonly Color Night = UiColors.Night;
  private static readonly Color Shadow = new Color(Colors.Black, 0.45f);

  public override void _Ready()
  {
    // Behind every child, to stay the table's spare margin and nothing more.
    ZIndex = -100;
    Recentre();
  }

  // Does nothing until the node is in the tree; call it again when the window is
  // resized so the fill follows it.
  public void Recentre()
  {
    if (!IsInsideTree()) return;
    _visible = GetViewport().GetVisibleRect().Size;
    // Centred on and whole-pixel, like all the rest.
    _offset = ((_visible - new Vector2(PlayfieldLayout.BaseWidth, PlayfieldLayout.BaseHeight)) / 2).Floor().Max(Vector2.Zero);
    // This moves everything drawn in the viewport, which is why _Draw starts its area at -_offset
    // to reach the window's top-left corner.
    GetViewport().CanvasTransform = Transform2D.Identity.Translated(_offset);
    QueueRedraw();
  }

  public override void _Draw()
  {
    // The whole visible canvas, shifted back by the centring offset; nothing to fill
    // unless it is wider than 640 or taller than 400.
    var area = new Rect2(-_offset, _visible);
    // The area's size is the visible size, so a window that fits within 640x400 gets no fill.
    if (area.Size.X <= PlayfieldLayout.BaseWidth && area.Size.Y <= PlayfieldLayout.BaseHeight) return;

    switch (_style)
    {
      case Kind.Night:
        DrawRect(area, Night);
        break;
      case Kind.Wood: DrawBoard(area); break;
      default: DrawRect(area, Colors.Black); break;
    }
  }

  // Planks run the whole width, one row every PlankHeight from the top of the area down. The
  // grain comes from a generator seeded afresh on every draw, so it stays put from one redraw to
  // the next.
  private void DrawBoard(Rect2 area)
  {
    var random = new System.Random(Seed);
    for (float top = area.Position.Y; top < area.End.Y; top += PlankHeight)
    {
      // Every other plank a shade darker, so the rows read as separate boards.
      var plank = (int)((top - area.Position.Y) / PlankHeight) % 2 == 0
        ? UiColors.Board.Wood : UiColors.Board.Wood.Darkened(0.08f);
      DrawRect(new Rect2(area.Position.X, top, area.Size.X, PlankHeight), plank);
      DrawGrain(random, area, top, plank);
      // A dark seam along the foot of each plank.
      DrawRect(new Rect2(area.Position.X, top + PlankHeight - 2, area.Size.X, 2), Shadow);
    }
  }

  private void DrawGrain(System.Random random, Rect2 area, float plankTop, Color plank)
  {
    // One streak per 40 pixels of width plus four, so a 1000-wide area draws 29.
    for (int count = (int)(area.Size.X / 40) + 4; count > 0; count--)
    {
      float x = area.Position.X + (float)(random.NextDouble() * area.Size.X);
      // Next(17) returns 0 to 16, placing streaks between plankTop+3 and plankTop+19 inside the
      // 22-pixel plank.
      float y = plankTop + 3 + random.Next((int)PlankHeight - 5);
      float length = 20 + (float)(random.NextDouble() * 90);
      var grain = random.Next(2) == 0 ? plank.Darkened(0.18f) : plank.Lightened(0.07f);
      DrawRect(new Rect2(x, y, length, 1), grain);
    }

    // Now and then a knot, with a streak of grain on either side.
    if (random.Next(4) == 0)
    {
      float x = area.Position.X + (float)(random.NextDouble() * area.Size.X);
      // With y from plankTop+7 to plankTop+14, the knot and its streaks stay between plankTop+4
      // and plankTop+16.
      float y = plankTop + 7 + random.Next(8);
      DrawRect(new Rect2(x - 4, y - 2, 8, 4), plank.Darkened(0.30f));
      DrawRect(new Rect2(x - 2, y - 1, 4, 2), plank.Darkened(0.5f));
      DrawRect(new Rect2(x - 12, y - 3, 8, 1), plank.Darkened(0.18f));
      DrawRect(new Rect2(x + 4, y + 2, 8, 1), plank.Darkened(0.18f));
    }
  }
}
