// The host's part: BepInEx's chainloader loads the plug-in, the game runs a level, the player holds keys, the network moves the other rider and delivers the master's messages.
using System;
using System.Linq;
using Alranix.REPO.TheGrid;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

string mode = args.Length > 0 ? args[0] : "load";

new GameObject("BepInEx_Manager").AddComponent<CaldeVelPlugin>();
if (mode == "load")
{
    return;
}

RunManager run = new GameObject("Run Manager").AddComponent<RunManager>();
if (mode != "solo")
{
    PhotonNetwork.CurrentRoom = new Photon.Realtime.Room { PlayerCount = 2 };
    PhotonNetwork.IsMasterClient = mode == "host";
    run.playerNames = new() { "Ann", "Bob" };
    run.localPlayerIndex = mode == "host" ? 0 : 1;
}
run.SetRunLevel();
run.LoadLevel();
Console.WriteLine("Level: " + run.levelCurrent.name + " (" + run.levelCurrent.NarrativeName + ")");

int scene = SceneManager.GetActiveScene().handle;
string shown = string.Empty;
string speed = string.Empty;
float speedPrinted = 0f;
float raceStart = -1f;
bool counting = false;
if (mode != "host")
{
    Input.HeldKeys.Add(KeyCode.W);
}
for (int frame = 0; frame < 50 * 60 && SceneManager.GetActiveScene().handle == scene; frame++)
{
    EngineLoop.Step();
    float now = Time.time;
    if (mode == "host" && raceStart >= 0f && now - raceStart < 1.5f)
    {
        // Bob rides out from his spawn point at 18 m/s, then his bike stalls where it is.
        Transform bob = GameDirector.instance.PlayerList[1].transform;
        bob.position += bob.rotation * Vector3.forward * 18f * Time.deltaTime;
    }
    if (mode == "client")
    {
        // The master's messages, as the network delivers them: GenerateDone, the start (code 195) with its countdown's
        // end time, Bob out (196 with his view id), Ann the winner (197).
        LevelGenerator generator = LevelGenerator.Instance;
        if (!generator.Generated && generator.State == LevelGenerator.LevelState.Generate && now > 1.5f)
        {
            generator.PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
        }
        if (frame == 200)
        {
            PhotonNetwork.NetworkingClient.Deliver(195, PhotonNetwork.Time + 7.0);
        }
        if (raceStart >= 0f && now - raceStart >= 2f && now - raceStart < 2f + Time.deltaTime)
        {
            PhotonNetwork.NetworkingClient.Deliver(196, 2001);
            PhotonNetwork.NetworkingClient.Deliver(197, 1001);
        }
        if (raceStart >= 0f && now > raceStart + 10f)
        {
            break;
        }
    }

    var labels = GUI.Drawn.Where(label => label.color.a > 0.9f).ToList();
    string center = string.Join(" | ", labels.Where(label => label.rect.x == 0f).Select(label => label.text));
    string mph = labels.Where(label => label.rect.x > 0f && label.text != "MPH").Select(label => label.text).FirstOrDefault() ?? string.Empty;
    if (center != shown)
    {
        shown = center;
        Console.WriteLine($"{now,6:F2}s HUD: {center}");
        bool digits = center.Any(char.IsDigit);
        if (counting && !digits)
        {
            raceStart = now;
            // The race is on: turn left (solo: and keep boosting until the rider meets its own wall).
            Input.HeldKeys.Add(mode == "client" ? KeyCode.W : KeyCode.A);
        }
        counting = digits;
    }
    if (mph != speed && mph != "0" && mph != string.Empty && now - speedPrinted >= 1f)
    {
        speed = mph;
        speedPrinted = now;
        Console.WriteLine($"{now,6:F2}s Speed: {mph} MPH");
    }
}
if (SceneManager.GetActiveScene().handle != scene)
{
    Console.WriteLine($"{Time.time,6:F2}s Level changed: {run.levelCurrent.name}");
}
if (mode == "host")
{
    Console.WriteLine("Room cache: " + string.Join(", ", PhotonNetwork.RoomCache.Select(e => e.code + " = " + e.content)));
}
