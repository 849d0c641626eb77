/*
 * Covers the networked match through Photon room events. The master caches event 195 with the
 * start time, 196 with the eliminated bike and 197 with the winning bike, using ids such as 1001
 * and 2001. A client waits for the master's GenerateDone and then follows the events delivered to
 * it. A master holds generation until the room's player count has spawned.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class MultiplayerTests
{
    [Fact]
    public void TheMasterCachesTheStartTheEliminatedAndTheWinnerAndClearsThemForANewMatch()
    {
        Game.Race(new Vector3(-68f, 1f, -20f), players: 2);
        double end = PhotonNetwork.Time;
        Game.Until(() => Game.Center == "YOU WIN", 3f);
        Assert.Equal(3, PhotonNetwork.RoomCache.Count);
        Assert.Equal((byte)195, PhotonNetwork.RoomCache[0].code);
        // The race starts in the first frame at or after the cached end time; 0.021 s is one frame with float clock rounding.
        Assert.InRange(end - (double)PhotonNetwork.RoomCache[0].content, 0.0, 0.021);
        // 2001 is cached as eliminated and 1001 as the winner, in that order after the start time.
        Assert.Equal(((byte)196, (object)2001), PhotonNetwork.RoomCache[1]);
        Assert.Equal(((byte)197, (object)1001), PhotonNetwork.RoomCache[2]);

        int scene = Game.Scene;
        Game.Until(() => Game.Scene != scene, 7f);
        Game.Until(() => Game.Center.StartsWith("3"));
        // Once the next scene has loaded, only a fresh start time is cached, so the previous
        // match's results are cleared.
        Assert.Equal((byte)195, Assert.Single(PhotonNetwork.RoomCache).code);
    }

    [Fact]
    public void AClientWaitsForTheMastersGenerateDoneAndFollowsTheMastersMatch()
    {
        Game.Load(true, 2, 1, new Room { PlayerCount = 2 }, master: false);
        LevelGenerator generator = LevelGenerator.Instance;
        // Without the master's GenerateDone, a client is still ungenerated after three seconds.
        Game.Frames(3f);
        Assert.False(generator.Generated);
        generator.PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
        Game.Frames(0.1f);
        float delivered = Time.time;
        // A start time 8 s ahead shows "3" five seconds later, because the countdown text appears
        // only for the final three seconds.
        PhotonNetwork.NetworkingClient.Deliver(195, PhotonNetwork.Time + 8.0);
        Game.Until(() => Game.Center != string.Empty);
        Assert.Equal("3", Game.Center);
        Assert.Equal(5f, Time.time - delivered, 0.1f);
        Game.Until(() => Game.Center == string.Empty, 3.1f);
        Assert.Equal(40, Game.Mph);

        Assert.True(Game.BikeShown(1001));
        // BikeShown changes before any frame is stepped, so each delivered event is handled inside
        // the Deliver call.
        PhotonNetwork.NetworkingClient.Deliver(196, 1001);
        Assert.False(Game.BikeShown(1001));
        PhotonNetwork.NetworkingClient.Deliver(197, 2001);
        Game.Frames(0.02f);
        Assert.Equal("YOU WIN", Game.Center);
        // The client must cache nothing of its own.
        Assert.Empty(PhotonNetwork.RoomCache);
        int scene = Game.Scene;
        Game.Frames(7f);
        // The client must not change scene by itself during the seven seconds after winning.
        Assert.Equal(scene, Game.Scene);
    }

    [Fact]
    public void AMasterWaitsForEveryPlayerOfTheRoomBeforeGenerating()
    {
        Game.Load(true, 2, 0, new Room { PlayerCount = 3 });
        Game.Frames(2f);
        Assert.Equal(LevelGenerator.LevelState.WaitingForPlayers, LevelGenerator.Instance.State);

        // Spawning the third player must let generation finish within three seconds.
        GameDirector.instance.SpawnPlayer("Cid", 3001, false);
        Game.Until(() => LevelGenerator.Instance.Generated, 3f);
        Assert.Equal(3, LevelGenerator.Instance.playerSpawned);
    }
}
