// Stand-in for R.E.P.O.'s run flow (RunManager, SemiFunc): picks the run's level among the game's and REPOLib's, and loads a level scene the way the game does.
using System.Collections.Generic;
using Photon.Pun;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType
    {
        Normal
    }

    public static RunManager instance;

    public Level levelCurrent;
    public Level levelPrevious;
    public Level levelShop;
    public Level levelMenu;
    public List<Level> levels;
    public List<string> playerNames = new List<string> { "Player" };
    public int localPlayerIndex;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        levels = new List<Level>
        {
            NewLevel("Level - Manor", "Headman Manor", new Color(0.1f, 0.08f, 0.06f)),
            NewLevel("Level - Wizard", "Swiftbroom Academy", new Color(0.06f, 0.05f, 0.12f)),
            NewLevel("Level - Arctic", "McJannek Station", new Color(0.5f, 0.6f, 0.7f))
        };
        levelShop = NewLevel("Level - Shop", "Service Station", Color.black);
        levelMenu = NewLevel("Level - Main Menu", "Main Menu", Color.black);
    }

    public void SetRunLevel()
    {
        List<Level> pool = new List<Level>(levels);
        pool.AddRange(REPOLib.Modules.Levels.RegisteredLevels);
        pool.Remove(levelCurrent);
        levelPrevious = levelCurrent;
        levelCurrent = pool[Random.Range(0, pool.Count)];
    }

    /// <summary>
    /// All three arguments are ignored in this stub, and a new run level is always loaded, while
    /// the game uses them to choose between the shop, the next level and other outcomes.
    /// </summary>
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        SetRunLevel();
        LoadLevel();
    }

    public void LoadLevel()
    {
        SceneManager.LoadScene(levelCurrent.name);
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Camera Aim").AddComponent<CameraAim>();
        GameObject generator = new GameObject("Level Generator");
        generator.AddComponent<PhotonView>().ViewID = 1;
        generator.AddComponent<NavMeshSurface>();
        generator.AddComponent<LevelGenerator>();
        new GameObject("Environment Director").AddComponent<EnvironmentDirector>();
        new GameObject("Post Processing").AddComponent<PostProcessing>();
        new GameObject("Level Music").AddComponent<LevelMusic>();
        new GameObject("Constant Music").AddComponent<ConstantMusic>();
        new GameObject("Valuable Director").AddComponent<ValuableDirector>();
        new GameObject("Round Director").AddComponent<RoundDirector>();
        new GameObject("Loading UI").AddComponent<LoadingUI>();
        new GameObject("Item Manager").AddComponent<ItemManager>();
        new GameObject("HUD").AddComponent<HUD>();
        GameDirector director = new GameObject("Game Director").AddComponent<GameDirector>();
        for (int i = 0; i < playerNames.Count; i++)
        {
            director.SpawnPlayer(playerNames[i], (i + 1) * 1000 + 1, i == localPlayerIndex);
        }
    }

    private static Level NewLevel(string name, string narrativeName, Color fog)
    {
        Level level = ScriptableObject.CreateInstance<Level>();
        level.name = name;
        level.NarrativeName = narrativeName;
        level.FogColor = fog;
        return level;
    }
}

public static class SemiFunc
{
    public static bool TextInputActive;

    public static bool IsMultiplayer()
    {
        return PhotonNetwork.InRoom;
    }

    public static bool IsMasterClientOrSingleplayer()
    {
        return !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    }

    public static bool NoTextInputsActive()
    {
        return !TextInputActive;
    }

    public static bool RunIsShop()
    {
        return RunManager.instance && RunManager.instance.levelCurrent == RunManager.instance.levelShop;
    }

    public static bool MenuLevel()
    {
        return RunManager.instance && RunManager.instance.levelCurrent == RunManager.instance.levelMenu;
    }
}
