using System;
using System.IO;
using System.Text;
using Alranix.REPO.TheGrid;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alranix.REPO.TheGrid.Tests;

// The host for every test: the plug-in is loaded once per process, as BepInEx would, and each test runs a level the game loads.
internal static class Game
{
    public static readonly StringBuilder Log = new();
    public static readonly RunManager Run;

    static Game()
    {
        if (Directory.Exists("BepInEx"))
        {
            Directory.Delete("BepInEx", true);
        }
        TextWriter console = Console.Out;
        Console.SetOut(new StringWriter(Log));
        new GameObject("BepInEx_Manager").AddComponent<CaldeVelPlugin>();
        Console.SetOut(console);
        Run = new GameObject("Run Manager").AddComponent<RunManager>();
    }

    // Loads a level with the given players (the first is local unless localIndex says otherwise), as single player unless a room is given.
    public static void Load(bool grid, int players = 1, int localIndex = 0, Photon.Realtime.Room? room = null, bool master = true)
    {
        PhotonNetwork.CurrentRoom = room;
        PhotonNetwork.IsMasterClient = master;
        PhotonNetwork.RoomCache.Clear();
        Input.HeldKeys.Clear();
        CaldeVelPlugin.Settings.ForceGridLevel.Value = grid;
        CaldeVelPlugin.Settings.CountdownSeconds.Value = 3;
        Run.playerNames = new() { "Ann", "Bob", "Cid" };
        Run.playerNames.RemoveRange(players, 3 - players);
        Run.localPlayerIndex = localIndex;
        Run.levelCurrent = CaldeVelPlugin.GridLevel;
        Run.SetRunLevel();
        Run.LoadLevel();
    }

    public static void Frames(float seconds)
    {
        EngineLoop.Run(seconds);
    }

    public static void Until(Func<bool> condition, float maxSeconds = 30f)
    {
        for (float t = 0f; !condition(); t += Time.deltaTime)
        {
            Assert.True(t < maxSeconds, "timed out");
            EngineLoop.Step();
        }
    }

    public static int Scene => SceneManager.GetActiveScene().handle;
}
