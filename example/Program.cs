// The host's part: BepInEx's chainloader loads the plug-in, the game runs a level, the player holds keys.
using System;
using System.Linq;
using Alranix.REPO.TheGrid;
using UnityEngine;

string mode = args.Length > 0 ? args[0] : "load";

new GameObject("BepInEx_Manager").AddComponent<CaldeVelPlugin>();
if (mode == "load")
{
    return;
}

RunManager run = new GameObject("Run Manager").AddComponent<RunManager>();
run.SetRunLevel();
run.LoadLevel();
Console.WriteLine("Level: " + run.levelCurrent.name + " (" + run.levelCurrent.NarrativeName + ")");

int scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle;
string shown = string.Empty;
string speed = string.Empty;
float speedPrinted = 0f;
bool counting = false;
Input.HeldKeys.Add(KeyCode.W);
for (int frame = 0; frame < 50 * 90 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle == scene; frame++)
{
    EngineLoop.Step();
    var labels = GUI.Drawn.Where(label => label.color.a > 0.9f).ToList();
    string center = string.Join(" | ", labels.Where(label => label.rect.x == 0f).Select(label => label.text));
    string mph = labels.Where(label => label.rect.x > 0f && label.text != "MPH").Select(label => label.text).FirstOrDefault() ?? string.Empty;
    if (center != shown)
    {
        shown = center;
        Console.WriteLine($"{Time.time,6:F2}s HUD: {center}");
        bool digits = center.Any(char.IsDigit);
        if (counting && !digits)
        {
            // The race is on: keep boosting and turn left until the rider meets its own wall.
            Input.HeldKeys.Add(KeyCode.A);
        }
        counting = digits;
    }
    if (mph != speed && mph != "0" && mph != string.Empty && Time.time - speedPrinted >= 1f)
    {
        speed = mph;
        speedPrinted = Time.time;
        Console.WriteLine($"{Time.time,6:F2}s Speed: {mph} MPH");
    }
}
if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle != scene)
{
    Console.WriteLine($"{Time.time,6:F2}s Level changed: {run.levelCurrent.name}");
}
