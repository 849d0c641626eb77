// Stand-in for R.E.P.O.'s level generation (LevelGenerator, Module, StartRoom, RoomVolume, SpawnPoint, LevelPoint): vanilla Generate builds a plain start room and marks the level generated.
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public enum LevelState
    {
        Load,
        WaitingForPlayers,
        Generate,
        WaitingForPlayersInGame,
        WaitingForPlayersToSpawn,
        Done
    }

    public static LevelGenerator Instance;

    public LevelState State;
    public Level Level;
    public bool Generated;
    public bool AllPlayersReady;
    public bool EnemyReady;
    public int ModulesSpawned;
    public int playerSpawned;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();
    public LevelPoint LevelPathTruck;
    public GameObject LevelParent;
    public PhotonView PhotonView;

    private void Awake()
    {
        Instance = this;
        PhotonView = GetComponent<PhotonView>();
        LevelParent = new GameObject("Level");
        LevelParent.transform.SetParent(transform, false);
    }

    private void Start()
    {
        StartCoroutine(Generate());
    }

    private void Update()
    {
        int expected = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.PlayerCount : 1;
        if (!AllPlayersReady && GameDirector.instance != null && GameDirector.instance.PlayerList.Count >= expected)
        {
            AllPlayersReady = true;
        }
    }

    public IEnumerator Generate()
    {
        while (!AllPlayersReady)
        {
            State = LevelState.WaitingForPlayers;
            yield return new WaitForSeconds(0.1f);
        }
        Level = RunManager.instance.levelCurrent;
        State = LevelState.Generate;
        GameObject room = GameObject.CreatePrimitive(PrimitiveType.Cube);
        room.name = "Start Room";
        room.transform.SetParent(LevelParent.transform, false);
        room.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        room.transform.localScale = new Vector3(30f, 1f, 30f);
        GameObject spawn = new GameObject("Spawn Point");
        spawn.transform.SetParent(LevelParent.transform, false);
        spawn.transform.localPosition = new Vector3(0f, 1f, 0f);
        spawn.AddComponent<SpawnPoint>();
        EnvironmentDirector.Instance.Setup();
        yield return null;
        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            PlayerSpawn();
            PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
        }
    }

    /// <summary>
    /// NavMeshSetup does nothing in this stub, while the game's generator builds the level's
    /// navigation mesh through its NavMeshSurface.
    /// </summary>
    public void NavMeshSetup()
    {
    }

    public void PlayerSpawn()
    {
        SpawnPoint[] points = FindObjectsOfType<SpawnPoint>();
        List<PlayerAvatar> players = GameDirector.instance.PlayerList;
        for (int i = 0; i < players.Count && points.Length > 0; i++)
        {
            Transform point = points[i % points.Length].transform;
            players[i].transform.position = point.position;
            players[i].transform.rotation = point.rotation;
            Rigidbody body = players[i].GetComponent<Rigidbody>();
            if (body != null)
            {
                body.velocity = Vector3.zero;
            }
            playerSpawned++;
        }
    }

    private void GenerateDone(PhotonMessageInfo _info)
    {
        Generated = true;
        State = LevelState.Done;
    }
}

public class Module : MonoBehaviour
{
    public bool SetupDone;
    public bool StartRoom;
    public int GridX;
    public int GridY;
    public bool ChecklistDone;

    private void SetAllChecklist()
    {
        ChecklistDone = true;
    }
}

public class StartRoom : MonoBehaviour
{
}

public class RoomVolume : MonoBehaviour
{
}

public class SpawnPoint : MonoBehaviour
{
}

public class LevelPoint : MonoBehaviour
{
    public List<LevelPoint> ConnectedPoints;
    public RoomVolume Room;
    public bool Truck;
    public bool ModuleConnect;
    public bool inStartRoom;
    public bool NavMeshChecked;

    private void Start()
    {
        StartCoroutine(NavMeshCheck());
    }

    public IEnumerator NavMeshCheck()
    {
        yield return new WaitForSeconds(0.5f);
        NavMeshChecked = true;
    }
}
