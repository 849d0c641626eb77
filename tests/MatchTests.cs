/*
 * Follows a single-player grid match from the countdown through game over to the next level. It
 * also checks the rider's turning, camera limits, speed and steering during the countdown and the
 * race, and that an ordinary level keeps the game's own movement. Timing is checked by stepping
 * Game.Frames and by bounded Game.Until waits, and held keys are fed through Input.HeldKeys.
 */
using UnityEngine;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class MatchTests
{
    [Fact]
    public void AMatchGoesFromGetReadyThroughTheCountdownAndRaceToGameOverAndTheNextLevel()
    {
        Game.Load(grid: true);
        int scene = Game.Scene;
        Game.Until(() => Game.Center != string.Empty);
        Assert.Equal("3 | GET READY", Game.Center);
        Assert.False(LoadingUI.instance.gameObject.activeInHierarchy);
        // Each countdown step must follow within 1.1 s, which is one second plus a margin.
        Game.Until(() => Game.Center == "2 | GET READY", 1.1f);
        Game.Until(() => Game.Center == "1 | GET READY", 1.1f);
        Game.Until(() => Game.Center == string.Empty, 1.1f);
        Game.Frames(0.5f);
        Assert.NotEmpty(Game.Named("Trail Body"));

        Game.Until(() => Game.Center == "GAME OVER", 10f);
        Assert.True(Game.Avatar(0).deadSet);
        // 5.5 s after game over the scene must be unchanged, and it must change within the next
        // second, in line with the default WinExitDelay of 6.
        Game.Frames(5.5f);
        Assert.Equal(scene, Game.Scene);
        Game.Until(() => Game.Scene != scene, 1f);
        Assert.Same(CaldeVelPlugin.GridLevel, Game.Run.levelCurrent);
    }

    [Fact]
    public void TheRiderTurnsInPlaceDuringTheCountdownThenCruisesBoostsAndSteers()
    {
        Game.Load(grid: true);
        Game.Until(() => Game.Center.StartsWith("3"));
        Vector3 start = Game.Local.position;
        Input.HeldKeys.Add(KeyCode.A);
        Game.Frames(0.5f);
        Input.HeldKeys.Clear();
        // Holding A for 0.5 s turns the rider from yaw 90 to 25 without moving it, 65 degrees or
        // 130 degrees per second, and the camera's horizontal aim follows the yaw.
        Assert.Equal(90f - 65f, Game.Local.eulerAngles.y, 1f);
        Assert.Equal(0f, Vector3.Distance(start, Game.Local.position), 2);
        Assert.Equal(25f, CameraAim.Instance.aimHorizontal, 1f);
        CameraAim.Instance.aimVertical = 60f;
        Game.Frames(0.02f);
        // A vertical aim set to 60 must be held to 35 after one frame.
        Assert.Equal(35f, CameraAim.Instance.aimVertical);

        Game.Until(() => Game.Center == string.Empty);
        Game.Frames(0.1f);
        Assert.Equal(40, Game.Mph);
        Input.HeldKeys.Add(KeyCode.W);
        Game.Frames(0.5f);
        Assert.Equal(54, Game.Mph);
        Vector3 before = Game.Local.position;
        Game.Frames(0.5f);
        // At the boost speed of 54 mph the bike covers 12 units in 0.5 s, which is 24 units per
        // second.
        Assert.Equal(12f, Vector3.Distance(before, Game.Local.position), 0);
        Input.HeldKeys.Add(KeyCode.D);
        Game.Frames(0.2f);
        // Steering right for 0.2 s adds 26 degrees, the same 130 degrees per second as in the
        // countdown.
        Assert.Equal(25f + 26f, Game.Local.eulerAngles.y, 1.5f);
    }

    [Fact]
    public void OtherLevelsKeepTheGamesOwnMovement()
    {
        Game.Load(grid: false);
        Game.Until(() => LevelGenerator.Instance.Generated);
        Input.HeldKeys.Add(KeyCode.A);
        Quaternion rotation = Game.Local.rotation;
        Game.Frames(1f);
        Assert.Equal(rotation, Game.Local.rotation);
        Assert.InRange(Game.Local.position.y, 0.99f, 1.02f);
    }
}
