/*
 * Plays the intro clip and then the opening card, all timed by Core's IntroTimeline. While the clip
 * plays, its player fades it in and its sound out, and IntroVideoWatch decides from the player when
 * it is over. From then on the card's own clock runs: the clip's last frame, held paused, fades
 * away; the wand enters, sweeps a circle, holds its tip while the studio's logo is summoned and
 * leaves; "Presents" is spelled out letter by letter under a shimmer; then the logo fades, the
 * game's title fades in and the prompt pulses. Accept ends the intro at any moment.
 */
using System;
using GarvoRix.Core.Presentation;
using GarvoRix.Scripts.App;
using GarvoRix.Scripts.Hud;
using GarvoRix.Scripts.Input;
using GarvoRix.Scripts.Rendering;
using Godot;

namespace GarvoRix.Screens;

/// <summary>
/// The intro shown once at start-up: the clip, then the opening card, until the player accepts.
/// </summary>
public partial class IntroScreen : Node2D
{
    /// <summary>The clip, beside the other art under Assets.</summary>
    private const string ClipPath = "res://Assets/Intro/intro.ogv";

    private const string Presents = "Presents";
    private const string Prompt = "Press Enter or Space";
    private const float WandPixel = 3f;
    private const float TextPixel = 2f;
    /// <summary>The height of the cell the wand's sweep circles in; the sweep's offsets are fractions of it.</summary>
    private const float SymbolCell = 24f;
    /// <summary>How far either side of the shimmer's centre a letter's cells are lit white.</summary>
    private const float ShimmerReach = 6f;

    /// <summary>Where the wand casts from, above and right of the logo.</summary>
    private static readonly Vector2 WandRest = new(440, 110);
    /// <summary>Where the wand comes in from and goes back to, past the right edge.</summary>
    private static readonly Vector2 WandOffstage = new(700, 40);

    private readonly bool _sfxMuted;
    private readonly VideoStreamPlayer _video = new() { Size = new Vector2(PlayfieldLayout.BaseWidth, PlayfieldLayout.BaseHeight), Expand = true };
    private readonly SparkField _sparks = new();
    private readonly bool _builtByGodot;
    private IntroVideoWatch? _watch;
    private double _clipLength;
    private Texture2D? _logo, _title;
    /// <summary>Seconds on the card's clock, from the moment the clip was over; null while it plays.</summary>
    private double? _cardSeconds;

    /// <summary>The clip's sound is an effect, so it follows the effects' mute.</summary>
    public IntroScreen(bool sfxMuted) => _sfxMuted = sfxMuted;

    /// <summary>Only Godot uses this; <see cref="_Ready"/> rejects a node built this way.</summary>
    public IntroScreen() => _builtByGodot = true;

    /// <summary>The player has accepted: the menu may follow.</summary>
    public event Action? Finished;

    public override void _Ready()
    {
        CodeBuiltNode.RequireRealConstructor(this, _builtByGodot);
        // The logo and the title are drawn scaled down, through their mipmaps.
        TextureFilter = TextureFilterEnum.LinearWithMipmaps;
        _logo = SmoothTexture.Load(SmoothTexture.LogoPath);
        _title = SmoothTexture.Load(SmoothTexture.GameTitlePath);
        // Without the clip the player has nothing to play, which the watch takes as the clip over.
        if (ResourceLoader.Exists(ClipPath))
            _video.Stream = GD.Load<VideoStream>(ClipPath);
        AddChild(_video);
        _video.Play();
        _clipLength = _video.GetStreamLength();
        _watch = new IntroVideoWatch(_clipLength);
    }

    public override void _Process(double delta)
    {
        if (_cardSeconds is not { } t)
        {
            double position = _video.GetStreamPosition();
            _video.Modulate = new Color(Colors.White, (float)IntroTimeline.VideoAlpha(position));
            _video.Volume = _sfxMuted ? 0f : (float)IntroTimeline.VideoVolume(position, _clipLength);
            if (_watch!.Update(delta, position, _video.IsPlaying()))
            {
                // The last frame stays up, paused, to fade out on the card's clock.
                _video.Paused = true;
                _cardSeconds = 0;
            }
        }
        else
        {
            _cardSeconds = t += delta;
            _video.Modulate = new Color(Colors.White, (float)IntroTimeline.LastFrameAlpha(t));
            // Sparks stream off the tip while it casts and while it is held.
            if (IntroTimeline.IsCasting(t) || IntroTimeline.IsSummoning(t))
                _sparks.Trickle(WandTip(t), delta);
        }

        _sparks.Update(delta);
        QueueRedraw();
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (!@event.IsActionPressed(UiActions.Accept))
            return;

        GetViewport().SetInputAsHandled();
        _video.Stop();
        Finished?.Invoke();
    }

    public override void _Draw()
    {
        // The intro owns the whole screen; the clip, a child, is drawn over this.
        DrawRect(PlayfieldLayout.BaseRect, Colors.Black);
        if (_cardSeconds is not { } t)
            return;

        DrawPicture(_logo, 200, 150, IntroTimeline.Alpha(t));
        DrawPresents(t);
        if (IntroTimeline.WandVisible(t))
        {
            // While the tip is held a glow swells from it and fades as the logo comes through.
            if (IntroTimeline.IsSummoning(t))
            {
                float summon = (float)IntroTimeline.Summon(t);
                DrawCircle(WandTip(t), 2 + 10 * summon, new Color(UiColors.Wand.Glow, UiColors.Wand.Glow.A * (1 - summon)));
            }

            MagicWand.DrawSprite(this, WandCenter(t), (float)IntroTimeline.WandAngle(t), WandPixel);
        }

        _sparks.Draw(this, 2f);
        DrawPicture(_title, 400, 160, IntroTimeline.TitleAlpha(t));
        PixelFont.DrawCentered(this, Prompt, 320, 320, TextPixel, new Color(Colors.White, (float)IntroTimeline.PromptAlpha(t)));
    }

    /// <summary>The wand's centre: sliding in from off stage, circling through the sweep, sliding back out.</summary>
    private static Vector2 WandCenter(double t)
    {
        (double dx, double dy) = IntroTimeline.SweepOffset(t);
        Vector2 casting = WandOffstage.Lerp(WandRest, (float)IntroTimeline.WandEnter(t))
            + new Vector2((float)dx, (float)dy) * SymbolCell;
        return casting.Lerp(WandOffstage, (float)IntroTimeline.WandExit(t));
    }

    private static Vector2 WandTip(double t) =>
        WandCenter(t) + MagicWand.TipOffset((float)IntroTimeline.WandAngle(t), WandPixel);

    /// <summary>
    /// "Presents" under the logo, each letter faded in on its own and lit white where the shimmer
    /// passes over it.
    /// </summary>
    private void DrawPresents(double t)
    {
        float width = PixelFont.Measure(Presents, TextPixel);
        float left = Mathf.Round(320 - width / 2);
        double shimmer = IntroTimeline.Shimmer(t);
        float band = left + (float)shimmer * width;
        for (int index = 0; index < Presents.Length; index++)
        {
            string letter = Presents[index].ToString();
            float alpha = (float)IntroTimeline.LetterAlpha(t, index, Presents.Length);
            PixelFont.Draw(this, letter, new Vector2(left, 232), TextPixel, x => new Color(
                shimmer >= 0 && Mathf.Abs(x - band) <= ShimmerReach ? Colors.White : UiColors.Gold, alpha));
            // Measure leaves out the gap after the last glyph, so one letter's advance adds it back.
            left += PixelFont.Measure(letter, TextPixel) + TextPixel;
        }
    }

    /// <summary>A picture centred across the screen at the given width, keeping its proportions; nothing when it is missing.</summary>
    private void DrawPicture(Texture2D? picture, float width, float centerY, double alpha)
    {
        if (picture is null)
            return;

        Vector2 size = picture.GetSize();
        float height = width * size.Y / size.X;
        DrawTextureRect(picture, new Rect2(320 - width / 2, centerY - height / 2, width, height), false,
            new Color(Colors.White, (float)alpha));
    }
}
