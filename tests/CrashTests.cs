/*
 * Runs whole races to check how riders are eliminated and who wins. Game.Race puts the local rider
 * Ann at a chosen start as the countdown ends. Bob is remote, so RideBob moves him by setting his
 * position each frame. Results are read from the scene: bike visibility by view id (1001 for Ann,
 * 2001 for Bob, from (i + 1) * 1000 + 1), the centre HUD text and named effect objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class CrashTests
{
    // Moves the remote rider Bob as the network would: along x = -40 toward -z at 10 m/s, from z = fromZ.
    private static void RideBob(float fromZ, float seconds)
    {
        Transform bob = Game.Avatar(1).transform;
        // The position is written before each 0.02 s of frames, so z falls 10 m for each second:
        // from 3 over 1.5 s it ends at -12.
        for (float t = 0f; t < seconds; t += Time.deltaTime)
        {
            bob.position = new Vector3(-40f, 1f, fromZ - 10f * t);
            Game.Frames(0.02f);
        }
    }

    [Fact]
    public void EachRiderLeavesAFadingWallWithoutCollidersAndTouchingAnothersNewestWallEliminates()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2, trailLifetime: 1f);
        RideBob(3f, 1.5f);
        Transform[] walls = Game.Named("Trail Body");
        Assert.InRange(walls.Length, 80, 110);
        Assert.All(walls, wall => Assert.Null(wall.GetComponent<Collider>()));
        // Only Ann's trail lies below z = -15, because Bob's first leg stops at -12.
        Assert.All(walls.Where(w => w.position.z < -15f), wall => Assert.InRange(wall.position.x, -64f, -30f));
        Assert.True(Game.BikeShown(2001));

        // Starting at -12 continues Bob's first leg, and ending at -22 crosses Ann's row at z =
        // -20 on x = -40.
        RideBob(3f - 15f, 1f);
        Assert.False(Game.BikeShown(2001));
        Assert.True(Game.BikeShown(1001));
        Assert.Equal("YOU WIN", Game.Center);
        Assert.Equal(3, Game.Named("Alranix Grid ").Count(t => t.name is "Alranix Grid Shockwave" or "Alranix Grid Flash") + Game.Named("One shot audio").Length);
    }

    [Fact]
    public void AWallOlderThanItsLifetimeNoLongerEliminates()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2, trailLifetime: 1f);
        // Bob reaches z = -20 only after 3.3 s (13 - 10 × 3.3), well past the 1 s lifetime.
        RideBob(13f, 4f);
        Assert.True(Game.BikeShown(2001));
        Assert.Equal(string.Empty, Game.Center);
    }

    [Fact]
    public void AStalledRiderIsEliminatedOnlyOnceTheRaceIsArmedAndTheSurvivorWins()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2);
        // Bob is never moved, so he stays stalled: he must still be shown at 1.1 s and gone by 1.9
        // s.
        Game.Frames(1.1f);
        Assert.True(Game.BikeShown(2001));
        Game.Frames(0.8f);
        Assert.False(Game.BikeShown(2001));
        Assert.Equal("YOU WIN", Game.Center);
    }

    [Fact]
    public void ALocalRiderStalledAgainstAWallIsKilledAndTheOtherRiderWins()
    {
        Game.Race(new Vector3(66f, 1f, -20f), players: 2);
        RideBob(30f, 1.4f);
        Assert.False(Game.BikeShown(1001));
        Assert.True(Game.Avatar(0).deadSet);
        Assert.Equal("BOB WINS", Game.Center);
        Assert.Equal(24, Game.Named("Alranix Grid Shard").Length);
        Assert.Same(GridAudio.ExplosionClip, Game.Named("One shot audio").Single().GetComponent<AudioSource>().clip);
    }

    [Fact]
    public void ADeadRiderIsEliminated()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2);
        // 100 damage drops health to 0 and sets deadSet, and moving him afterwards rules out a
        // stall as the cause.
        Game.Avatar(1).playerHealth.Hurt(100, false);
        RideBob(30f, 1.3f);
        Assert.False(Game.BikeShown(2001));
    }

    [Fact]
    public void ARiderWhoLeavesTheRoomNoLongerCountsAndTheOtherWins()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2);
        Object.Destroy(Game.Avatar(1).gameObject);
        Game.Until(() => Game.Center == "YOU WIN", 2f);
    }

    [Fact]
    public void ARiderTurningIntoItsOwnWallIsEliminated()
    {
        Game.Race(new Vector3(26f, 1f, 0f));
        Input.HeldKeys.Add(KeyCode.A);
        Input.HeldKeys.Add(KeyCode.W);
        Game.Until(() => Game.Center == "GAME OVER", 5f);
        Assert.InRange(Game.Local.position.x, 13f, 40f);
        Assert.InRange(Game.Local.position.z, -1f, 25f);
    }
}
