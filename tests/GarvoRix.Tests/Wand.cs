/*
 * What the playfield, tutorial and spell tests share: waiting for a universe's picture on the
 * reveal layer, reading the layer's shader parameters, and steering the wand by holding the arrow
 * keys toward a cell, as a player does.
 */
using System;
using System.Linq;
using GarvoRix.Core.Playfield;
using GarvoRix.Rendering;
using Godot;

namespace GarvoRix.Tests;

/// <summary>The player's wand on the playfield, driven by keys.</summary>
internal static class Wand
{
    /// <summary>The reveal layer's material: it is on the shaded canvas inside the layer's viewport.</summary>
    public static ShaderMaterial Material(Game game) =>
        (ShaderMaterial)((CanvasItem)game.Screen!.Children.OfType<RevealLayer>().Single().Children[0].Children[0]).Material!;

    /// <summary>The texture the reveal layer's shader has as <paramref name="name"/>.</summary>
    public static Texture2D Texture(Game game, string name) => (Texture2D)Material(game).Parameters[name].Value!;

    /// <summary>
    /// Runs frames until the universe's picture, painted on the thread pool, is on the reveal
    /// layer in place of the one-pixel waiting picture; the run stands still until then.
    /// </summary>
    public static Game WaitForPicture(this Game game) => game.Until(() => Texture(game, "in_play").GetSize().X > 1);

    /// <summary>
    /// Holds the arrow key toward <paramref name="target"/>, along one axis and then the other,
    /// until the wand is there or <paramref name="stop"/> holds (at most a minute of frames).
    /// </summary>
    public static Game Go(this Game game, GridPosition target, bool horizontalFirst, Func<bool>? stop = null)
    {
        var player = game.Run!.Universe.Simulation.Player;
        var held = Key.None;
        for (var frame = 0; frame < 3600 && player.Position != target && stop?.Invoke() != true; frame++)
        {
            var at = player.Position;
            var horizontal = horizontalFirst ? at.X != target.X : at.Y == target.Y;
            var key = horizontal ? (target.X > at.X ? Key.Right : Key.Left) : (target.Y > at.Y ? Key.Down : Key.Up);
            if (key != held)
            {
                Release(held);
                EngineHost.KeyDown(key);
                held = key;
            }
            game.Wait(1.0 / 60);
        }
        Release(held);
        return game.Wait(1.0 / 60);
    }

    /// <summary>
    /// Along the border, which is revealed ground, to its top left corner: a wand on the bottom
    /// edge goes left first, any other goes up first.
    /// </summary>
    public static Game ToCorner(this Game game)
    {
        var simulation = game.Run!.Universe.Simulation;
        return game.Go(new GridPosition(0, 0), simulation.Player.Position.Y == simulation.Grid.Height - 1);
    }

    private static void Release(Key key)
    {
        if (key != Key.None)
        {
            EngineHost.KeyUp(key);
        }
    }
}
