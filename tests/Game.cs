using System;
using System.IO;
using System.Linq;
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
        // The folder is removed so the plug-in writes a fresh config with defaults, which
        // LoadTests reads back.
        if (Directory.Exists("BepInEx"))
        {
            Directory.Delete("BepInEx", true);
        }
        TextWriter console = Console.Out;
        // The plug-in logs to the console while it loads, so that output goes into Log. The
        // console is put back right after.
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
        // Statics live for the whole process, so every load resets the network, input and drawn
        // HUD state left by the last test.
        PhotonNetwork.RoomCache.Clear();
        Input.HeldKeys.Clear();
        GUI.Drawn.Clear();
        CaldeVelPlugin.Settings.ForceGridLevel.Value = grid;
        // Each load resets the countdown to 3 s and the trail lifetime to 5 s, so no test inherits
        // another's settings.
        CaldeVelPlugin.Settings.CountdownSeconds.Value = 3;
        CaldeVelPlugin.Settings.TrailLifetime.Value = 5f;
        Run.playerNames = new() { "Ann", "Bob", "Cid" };
        // Keeps the first players names, for example 2 gives Ann and Bob. players outside 0 to 3
        // makes RemoveRange throw.
        Run.playerNames.RemoveRange(players, 3 - players);
        Run.localPlayerIndex = localIndex;
        // SetRunLevel removes the current level from its pool. Starting from the Grid means the
        // pick falls among the game's levels unless ForceGridLevel overrides it.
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
            // The check runs before each step, so the limit is maxSeconds of game time.
            Assert.True(t < maxSeconds, "timed out");
            EngineLoop.Step();
        }
    }

    public static int Scene => SceneManager.GetActiveScene().handle;

    // What the HUD draws in the middle of the screen this frame (countdown, banner), shadows left out.
    public static string Center => string.Join(" | ", GUI.Drawn.Where(l => l.color.a > 0.9f && l.rect.x == 0f).Select(l => l.text));

    /// <summary>
    /// Reads the number labels right of centre, skipping the MPH caption. Gives -1 when no number
    /// is drawn.
    /// </summary>
    public static int Mph => GUI.Drawn.Where(l => l.color.a > 0.9f && l.rect.x > 0f && l.text != "MPH").Select(l => int.Parse(l.text)).FirstOrDefault(-1);

    // Loads the Grid, puts the local rider at start (heading +x) during the countdown and runs to the frame the race starts.
    public static void Race(Vector3 start, int players = 1, float trailLifetime = 5f)
    {
        // A room is given only for more than one rider. Player i gets view id (i + 1) * 1000 + 1,
        // so Ann is 1001 and Bob is 2001.
        Load(true, players, 0, players > 1 ? new Photon.Realtime.Room { PlayerCount = players } : null);
        // Set after Load, because Load resets the lifetime to 5 s.
        CaldeVelPlugin.Settings.TrailLifetime.Value = trailLifetime;
        Until(() => Center.StartsWith("1"));
        // Waiting for "1" places the rider after spawning but before the race starts.
        Local.position = start;
        Until(() => Center == string.Empty);
    }

    public static Transform Local => PlayerController.instance.transform;

    // The active objects whose names start with prefix.
    public static Transform[] Named(string prefix) => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith(prefix)).ToArray();

    // Whether the bike of the rider with this view id is shown.
    public static bool BikeShown(int viewId) => Named("Alranix Grid Trails").Single().GetComponentsInChildren<Transform>(true).Single(t => t.name == "Alranix Light Bike " + viewId).gameObject.activeSelf;

    public static PlayerAvatar Avatar(int index) => GameDirector.instance.PlayerList[index];
}
