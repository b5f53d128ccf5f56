/*
 * Draws the moving actors over the play field each frame and steps the player's trailing sparks.
 * Update trickles and moves the sparks. HoldBackLineHead has to run before Draw: it stores the
 * line head in _lineHead, which DrawLineHead reads, and passes that head's cell to the grid
 * renderer. Draw paints in a fixed order (orb, line head, wisps, sparks, player, start beacon), so
 * each later layer covers the earlier ones. Blinking of dormant wisps and of a respawning player
 * follows their remaining seconds rather than the clock.
 */
using GarvoRix.Core.Player;
using GarvoRix.Core.Playfield;
using GarvoRix.Core.Run;
using GarvoRix.Core.Spells;
using GarvoRix.Core.Universes;
using GarvoRix.Core.Wisps;
using GarvoRix.Rendering;
using GarvoRix.Scripts.Hud;
using GarvoRix.Universe;
using Godot;

namespace GarvoRix.Scripts.Rendering;

/// <summary>
/// Everything that moves over the mask: the player, wisps, the line being drawn and the spell orb.
/// </summary>
public sealed partial class PlayfieldActorsRenderer
{
    /// <summary>
    /// With 4 blinks a second, each on or off half lasts an eighth of a second, as IsBlinkOn works
    /// out.
    /// </summary>
    private const double BlinksPerSecond = 4;
    private const float PetrifyPulsesPerSecond = 2f;

    private static readonly Color PetrifyColor = Colors.White;
    private static readonly Color WispColor = Colors.White;
    private static readonly Color PlayerColor = MagicWand.TipColor;
    private static readonly Color PlayerOutline = UiColors.Ink;

    // How far a line body reaches in from its cell's edge.
    private const double LineBandFrom = 0.25;
    /// <summary>
    /// 1 - 2 * 0.25 = 0.5, so the band runs from 0.25 to 0.75 of the cell, centred across the
    /// line's travel.
    /// </summary>
    private const double LineBandWidth = 1.0 - 2 * LineBandFrom;
    private const float DotRadius = 2f;
    private readonly SparkField _playerSparks = new();
    private readonly WandTipImage _tipEnergy = new();
    /// <summary>
    /// Set by HoldBackLineHead and read by the next DrawLineHead; null outside the InUniverse state or
    /// when LineHead.Find returns none.
    /// </summary>
    private LineHead? _lineHead;

    /// <summary>Drops the player's sparks.</summary>
    public void Clear() => _playerSparks.Clear();

    /// <summary>
    /// Steps the player's sparks. New ones only trickle out while the run is playing, no cards
    /// are showing and the player is neither respawning nor frozen; sparks already out keep moving.
    /// </summary>
    public void Update(double delta, ExplorationRun run, bool cardsShowing)
    {
        var player = run.Universe.Simulation.Player;
        // A universe without spells counts as not frozen.
        var frozen = run.Universe.Spells?.Active.PlayerFrozen ?? false;
        // Only emitting is gated; the Update below always runs, so sparks already out keep falling
        // and expire even while cards show or the player is frozen.
        if (run.State == RunState.InUniverse && !cardsShowing && !player.IsRespawning && !frozen)
            _playerSparks.Trickle(PlayfieldLayout.CellCenter(player.DisplayPosition), delta);
        _playerSparks.Update(delta);
    }

    /// <summary>
    /// Finds the cell the line is being drawn into while the run is playing and has the grid
    /// renderer hold that cell back, so it is drawn here instead.
    /// </summary>
    public void HoldBackLineHead(ExplorationRun run, GridTextureRenderer renderer)
    {
        // Outside InUniverse no head is kept, and HoldBack is given null.
        _lineHead = run.State == RunState.InUniverse
            ? LineHead.Find(run.Universe.Simulation.Player, run.Universe.Simulation.Grid)
            : null;
        renderer.HoldBack(_lineHead?.Cell);
    }

    /// <summary>
    /// The actors drawn on top of the mask picture: the orb, the line head, the wisps, the player's
    /// sparks, the player and the start beacon.
    /// </summary>
    public void Draw(CanvasItem canvas, UniverseSession universe, SpellOrb? orb, double now,
        float wardGlow)
    {
        var simulation = universe.Simulation;
        if (orb != null)
            SpellOrbRenderer.Draw(canvas, orb, now);
        DrawLineHead(canvas, wardGlow);

        // Active wisps are always drawn; dormant ones blink from their remaining dormant time.
        foreach (var wisp in simulation.Wisps.Wisps)
            if (!wisp.IsDormant || IsBlinkOn(wisp.DormantSecondsLeft))
                DrawDot(canvas, PlayfieldLayout.CellCenter(wisp.DisplayPosition), DotRadius, WispColor);

        _playerSparks.Draw(canvas, DotRadius);
        // Being frozen takes precedence, so a frozen player is drawn even while respawning and
        // does not blink.
        if (universe.Spells?.Active.PlayerFrozen ?? false)
            DrawFrozenPlayer(canvas, simulation.Player.DisplayPosition, now);
        else if (IsPlayerVisible(simulation.Player))
            DrawPlayer(canvas, simulation.Player.DisplayPosition, now);

        // The beacon uses the whole-cell Position rather than DisplayPosition, so it sits on the
        // grid cell.
        if (universe.AwaitsFirstMove)
            StartBeacon.Draw(canvas, simulation.Player.Position, now);
    }

    /// <summary>
    /// Draws the piece of its cell the line has filled so far, narrowed across its direction of
    /// travel to the line's band, and warmed towards the ward colour as a reveal nears.
    /// </summary>
    private void DrawLineHead(CanvasItem canvas, float wardGlow)
    {
        var lineHead = _lineHead;
        // Nothing is drawn when there is no head or the line has not yet filled any of its cell.
        if (lineHead is null || lineHead.Fill <= 0)
            return;
        // Piece is in cell units, where (0, 0, 1, 1) is the whole cell, as CellPieceRect expects.
        var (x, y, width, height) = lineHead.Piece;

        // The reveal is getting close to this tile: warm the end of the line that is doing it.
        if (wardGlow > 0)
        {
            var glowRectangle = PlayfieldLayout.CellPieceRect(lineHead.Cell, x, y, width, height);
            // The glow uses the piece before it is narrowed, so it spans the filled piece's full
            // width and the line band is drawn over it. Its alpha is 0.4 * wardGlow, so a glow of
            // 0.5 gives 0.2.
            canvas.DrawRect(glowRectangle, new Color(RevealLayer.WardColor, 0.4f * wardGlow));
        }

        // Across its direction of travel the line only fills its band of the cell.
        var lineColor = CellPalette.InPlay.Line.Lerp(RevealLayer.WardColor, wardGlow);
        // Travelling sideways narrows the vertical extent, and travelling up or down narrows the
        // horizontal one. For example, entering Right with piece (0, 0, 0.3, 1) becomes (0, 0.25,
        // 0.3, 0.5).
        if (lineHead.Entering is Direction.Left or Direction.Right)
            (y, height) = (LineBandFrom, LineBandWidth);
        else
            (x, width) = (LineBandFrom, LineBandWidth);
        var lineRectangle = PlayfieldLayout.CellPieceRect(lineHead.Cell, x, y, width, height);
        canvas.DrawRect(lineRectangle, lineColor);
    }

    /// <summary>
    /// The player-controlled explorer: the wand tip's glow with a dot on it, rimmed dark.
    /// </summary>
    private void DrawPlayer(CanvasItem canvas, CellPoint position, double timeSeconds)
    {
        var center = PlayfieldLayout.CellCenter(position);
        // The tip image is repainted from the clock on every call, which is what animates it.
        _tipEnergy.Paint(PlayerColor, timeSeconds);
        // The centre is rounded so the 16-pixel texture lands on whole pixels.
        _tipEnergy.Draw(canvas, center.Round());
        DrawDot(canvas, center, DotRadius, PlayerColor);
    }

    /// <summary>
    /// A frozen player: no tip glow, only the dot, pulsing between its own colour and the petrify
    /// colour.
    /// </summary>
    private static void DrawFrozenPlayer(CanvasItem canvas, CellPoint position, double timeSeconds)
    {
        var pulse = 0.5f + 0.5f * Mathf.Sin((float)timeSeconds * PetrifyPulsesPerSecond * Mathf.Tau);
        DrawDot(canvas, PlayfieldLayout.CellCenter(position), DotRadius, PlayerColor.Lerp(PetrifyColor, pulse));
    }

    /// <summary>
    /// A dark disc one pixel wider is drawn first, leaving a one-pixel rim around the coloured
    /// disc; wisps and the player share this.
    /// </summary>
    private static void DrawDot(CanvasItem canvas, Vector2 center, float radius, Color color)
    {
        canvas.DrawCircle(center, radius + 1, PlayerOutline, antialiased: true);
        canvas.DrawCircle(center, radius, color, antialiased: true);
    }

    private static bool IsPlayerVisible(PlayerController player) =>
        !player.IsRespawning || IsBlinkOn(player.RespawnSecondsLeft);

    /// <summary>
    /// The remaining seconds times 8 are truncated, and an even result means visible. For example,
    /// 0.3 s gives 2.4, then 2, so visible; 0.2 s gives 1.6, then 1, so hidden. The state flips
    /// every eighth of a second as the countdown runs.
    /// </summary>
    private static bool IsBlinkOn(double secondsLeft) =>
        (int)(secondsLeft * BlinksPerSecond * 2) % 2 == 0;
}
