/*
 * Checks what the plug-in does when it loads: the log lines, the settings file with its seven
 * keys, the registered grid level's values and the Harmony patches. The first and third tests read
 * state from the shared Game host. The second test copies the binaries into a fresh folder and
 * runs them in a separate process. That isolates the config it writes and reads, and shows user
 * values being clamped and the missing-music warning.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace Alranix.REPO.TheGrid.Tests;

public class LoadTests
{
    [Fact]
    public void LoadingThePlugInWritesTheSettingsRegistersTheGridAndPatchesTheGame()
    {
        string log = Game.Log.ToString();
        Assert.Contains("[Info   :CaldeVel] CaldeVel v1.0.0 loaded. Level registered: Level - CaldeVel", log);
        Assert.Contains("CaldeVel loaded music clip \"alranixtronaudio\".", log);
        Assert.Equal("alranixtronaudio", GridAudio.MusicClip.name);

        // The settings file is written on load, and each key must start its own line followed by "
        // = ".
        string config = File.ReadAllText(Path.Combine("BepInEx", "config", "com.alranix.repo.thegrid.cfg"));
        foreach (string key in new[] { "ForceGridLevel", "CountdownSeconds", "CruiseSpeed", "BoostSpeed", "TurnRate", "TrailLifetime", "WinExitDelay" })
        {
            Assert.Contains("\n" + key + " = ", config);
        }
        // The countdown entry documents a default of 10 and a range of 3 to 30, the range the
        // second test clamps into.
        Assert.Contains("## Countdown length before the riders are released.\n# Setting type: Int32\n# Default value: 10\n# Acceptable value range: From 3 to 30", config);

        Level level = Assert.Single(REPOLib.Modules.Levels.RegisteredLevels);
        Assert.Same(CaldeVelPlugin.GridLevel, level);
        Assert.Equal(("Level - CaldeVel", "Alranix - The Grid"), (level.name, level.NarrativeName));
        Assert.False(level.HasEnemies);
        Assert.Equal((0, 0), (level.ModuleAmount, level.PassageMaxAmount));
        Assert.Equal((20f, 220f, 7.5f), (level.FogStartDistance, level.FogEndDistance, level.BloomIntensity));
        Assert.Equal(new UnityEngine.Color(0.040f, 0.120f, 0.220f), level.AmbientColor);
        // The level's single valuable preset must have no tiny valuables.
        Assert.Empty(Assert.Single(level.ValuablePresets).tiny);

        string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType!.Name + "." + m.Name).ToArray();
        // Exactly ten methods must be patched in total, so adding or removing a patch changes this
        // count.
        Assert.Equal(10, patched.Length);
        Assert.Contains("LevelGenerator.Generate", patched);
        Assert.NotNull(GridRuntime.Instance);
    }

    [Fact]
    public void TheUsersSettingsAreReadAndKeptInRangeAndTheMissingMusicIsWarnedOf()
    {
        // A random temporary folder keeps this run away from the shared config.
        string folder = Path.Combine(Path.GetTempPath(), "caldevel-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        foreach (string file in new[] { "Example.dll", "Example.runtimeconfig.json", "Example.deps.json", "CaldeVel.dll", "Stubs.dll", "0Harmony.dll" })
        {
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, file), Path.Combine(folder, file));
        }
        string config = Path.Combine(folder, "BepInEx", "config", "com.alranix.repo.thegrid.cfg");
        // CountdownSeconds is set to 99, above its 3 to 30 range, and WinExitDelay is left out, so
        // both clamping and default filling can be observed.
        File.WriteAllText(config, "[Match]\n# the user's own\nCountdownSeconds = 99\n[Debug]\nForceGridLevel = true\n");

        ProcessStartInfo start = new("dotnet", "Example.dll load") { WorkingDirectory = folder, RedirectStandardOutput = true };
        using Process process = Process.Start(start)!;
        // Standard output is read to the end before waiting for exit, so the wait cannot stall
        // behind an unread pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Contains("[Warning:CaldeVel] CaldeVel music bundle (alranixtronaudio) not found beside DLL. The grid will run without music.", output);
        string saved = File.ReadAllText(config);
        // 99 comes back as 30, the upper bound; ForceGridLevel keeps the user's value and the
        // missing WinExitDelay is written with its default of 6.
        Assert.Contains("\nCountdownSeconds = 30\n", saved);
        Assert.Contains("\nForceGridLevel = true\n", saved);
        Assert.Contains("\nWinExitDelay = 6\n", saved);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ForceGridLevelMakesEveryRunLevelTheGridAndOtherwiseLeavesTheGamesPick()
    {
        Game.Load(grid: true);
        Assert.Same(CaldeVelPlugin.GridLevel, Game.Run.levelCurrent);
        // Asking the run for a level again must still give the grid.
        Game.Run.SetRunLevel();
        Assert.Same(CaldeVelPlugin.GridLevel, Game.Run.levelCurrent);

        Game.Load(grid: false);
        Assert.Contains(Game.Run.levelCurrent, Game.Run.levels);
    }
}
