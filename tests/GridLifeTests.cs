/*
 * Checks what the grid level changes in the running game around a race, and that leaving the grid
 * undoes each change. The areas covered are the speed HUD, engine and music audio, flashlights,
 * tumbling and impact hurt, hidden avatars and the camera. Each test starts from Game.Race or
 * Game.Load and then steps time with Game.Frames or Game.Until before it asserts, so every
 * assertion depends on the frames stepped before it. LeaveTheGrid is the shared way out of the
 * grid for the teardown test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class GridLifeTests
{
    /// <summary>
    /// Shared race start; MultiplayerTests writes the same coordinates out literally.
    /// </summary>
    private static readonly Vector3 Start = new(-68f, 1f, -20f);

    /// <summary>
    /// Single throws unless exactly one AudioSource in the scene has this name, so a duplicated or
    /// missing sound fails the test here.
    /// </summary>
    private static AudioSource Sound(string name) => Object.FindObjectsOfType<AudioSource>().Single(a => a.name == name);

    /// <summary>
    /// The teardown assertions rely on the grid's restoring work happening within this 0.1 s step
    /// after levelCurrent is switched to the first ordinary level.
    /// </summary>
    private static void LeaveTheGrid()
    {
        Game.Run.levelCurrent = Game.Run.levels[0];
        Game.Frames(0.1f);
    }

    [Fact]
    public void TheHudShowsTheSpeedWhileTheGameHudIsHidden()
    {
        Game.Race(Start);
        Assert.True(HUD.instance.hidden);
        // Four labels are expected in exactly this order, with each value drawn twice.
        Assert.Equal(new[] { "40", "40", "MPH", "MPH" }, GUI.Drawn.Select(l => l.text).ToArray());
    }

    [Fact]
    public void EachBikeHumsWithItsSpeedAndTheMusicLoops()
    {
        Game.Load(true, 2, 0, new Photon.Realtime.Room { PlayerCount = 2 });
        Game.Until(() => Game.Center.StartsWith("3"));
        AudioSource ann = Sound("Alranix Light Bike 1001");
        AudioSource bob = Sound("Alranix Light Bike 2001");
        Assert.All(new[] { ann, bob }, engine => Assert.True(engine.isPlaying && engine.loop && engine.clip == GridAudio.EngineClip));
        // 0.6 is the engine pitch before release; after a second of racing the moved local bike is
        // at 1.5, while the other bike, which is not moved, stays at 0.6.
        Assert.Equal(0.6f, ann.pitch, 2);
        float[] hum = new float[GridAudio.EngineClip.samples];
        GridAudio.EngineClip.GetData(hum, 0);
        // The generated engine clip must be audible but not clipped: its loudest sample lies
        // between 0.3 and 1.
        Assert.InRange(hum.Max(), 0.3f, 1f);
        AudioSource music = Sound("Alranix Grid Music");
        Assert.True(music.isPlaying && music.loop && music.clip == GridAudio.MusicClip);

        // Moving the local rider before the countdown ends sets where the race begins.
        Game.Local.position = Start;
        Game.Until(() => Game.Center == string.Empty);
        Game.Frames(1f);
        Assert.Equal(1.5f, ann.pitch, 1);
        Assert.Equal(0.6f, bob.pitch, 2);
    }

    [Fact]
    public void FlashlightsStayOffWhileTheGridRuns()
    {
        Game.Race(Start, players: 2);
        FlashlightController[] lights = Object.FindObjectsOfType<FlashlightController>();
        Assert.Equal(2, lights.Length);
        Assert.All(lights, light => Assert.False(light.enabled || light.spotlight.enabled));

        // A light switched back on mid-race must be off again within about a second.
        lights[1].enabled = true;
        Game.Frames(1.02f);
        Assert.All(lights, light => Assert.False(light.enabled || light.spotlight.enabled));
    }

    [Fact]
    public void TumbleAndImpactHurtAreRefusedOnTheGridOnly()
    {
        Game.Load(grid: true);
        PlayerAvatar avatar = Game.Avatar(0);
        avatar.tumble.TumbleRequest(true, false);
        avatar.tumble.ImpactHurtSet(2f, 10);
        // On the grid both calls are expected to have no effect: no tumbling and an impact hurt
        // timer of 0.
        Assert.Equal((false, 0f), (avatar.isTumbling, avatar.tumble.impactHurtTimer));

        Game.Load(grid: false);
        avatar = Game.Avatar(0);
        avatar.tumble.TumbleRequest(true, false);
        avatar.tumble.ImpactHurtSet(2f, 10);
        // Off the grid the same calls take effect, giving tumbling and a timer of 2.
        Assert.Equal((true, 2f), (avatar.isTumbling, avatar.tumble.impactHurtTimer));
    }

    [Fact]
    public void LeavingTheGridPutsTheGameBackAsItWas()
    {
        Game.Race(Start, players: 2);
        Renderer body = Game.Avatar(1).GetComponentsInChildren<Renderer>(true).Single();
        Assert.False(body.enabled);
        AudioSource music = Sound("Alranix Grid Music");

        LeaveTheGrid();
        Assert.True(body.enabled);
        // The name prefixes cover bikes and trails, and no object with either prefix may remain.
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Alranix Light") || t.name.StartsWith("Trail"));
        Assert.False(HUD.instance.hidden);
        Assert.Empty(GUI.Drawn);
        Assert.False(music.isPlaying);
        Assert.All(Object.FindObjectsOfType<FlashlightController>(), light => Assert.True(light.enabled && light.spotlight.enabled));
        Assert.Equal(CameraClearFlags.Skybox, Camera.main.clearFlags);
    }
}
