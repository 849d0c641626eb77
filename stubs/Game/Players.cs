// Stand-in for R.E.P.O.'s players (GameDirector, PlayerAvatar, PlayerHealth, PlayerTumble, PlayerController, CameraAim, FlashlightController).
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class GameDirector : MonoBehaviour
{
    /// <summary>
    /// Only two states exist in this stub, while the game's enum has more, such as the start and
    /// outro phases.
    /// </summary>
    public enum gameState
    {
        Load,
        Main
    }

    public static GameDirector instance;

    public gameState currentState;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (currentState != gameState.Main && LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
        {
            currentState = gameState.Main;
        }
    }

    // The avatar's pivot is its body's centre: a sphere collider of radius 1 keeps it 1 m above the floor.
    public PlayerAvatar SpawnPlayer(string name, int viewId, bool isLocal)
    {
        GameObject go = new GameObject("Player Avatar");
        go.transform.position = new Vector3(PlayerList.Count * 3f, 1f, 0f);
        go.AddComponent<PhotonView>().ViewID = viewId;
        go.AddComponent<SphereCollider>().radius = 1f;
        PlayerAvatar avatar = go.AddComponent<PlayerAvatar>();
        avatar.playerName = name;
        avatar.isLocal = isLocal;
        avatar.photonView = go.GetComponent<PhotonView>();
        avatar.playerHealth = go.AddComponent<PlayerHealth>();
        avatar.tumble = go.AddComponent<PlayerTumble>();
        GameObject body = new GameObject("Body");
        body.transform.SetParent(go.transform, false);
        body.AddComponent<MeshRenderer>();
        GameObject flashlight = new GameObject("Flashlight");
        flashlight.transform.SetParent(go.transform, false);
        FlashlightController controller = flashlight.AddComponent<FlashlightController>();
        controller.spotlight = flashlight.AddComponent<Light>();
        controller.spotlight.type = LightType.Spot;
        if (isLocal)
        {
            PlayerController player = go.AddComponent<PlayerController>();
            player.rb = go.AddComponent<Rigidbody>();
            player.rb.useGravity = false;
            player.playerAvatarScript = avatar;
        }
        PlayerList.Add(avatar);
        return avatar;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
    public PlayerHealth playerHealth;
    public PlayerTumble tumble;
    public string playerName;
    public bool isLocal;
    public bool isDisabled;
    public bool deadSet;
    public bool isTumbling;
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1, bool hurtByHeal = false)
    {
        health = Mathf.Max(0, health - damage);
        if (health == 0)
        {
            PlayerAvatar avatar = GetComponent<PlayerAvatar>();
            avatar.deadSet = true;
            avatar.isDisabled = true;
        }
    }
}

public class PlayerTumble : MonoBehaviour
{
    public float impactHurtTimer;

    public void TumbleRequest(bool _isTumbling, bool _playerInput)
    {
        GetComponent<PlayerAvatar>().isTumbling = _isTumbling;
    }

    public void ImpactHurtSet(float _time, int _damage)
    {
        impactHurtTimer = _time;
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public PlayerAvatar playerAvatarScript;
    public Rigidbody rb;

    private void Awake()
    {
        instance = this;
    }

    private void FixedUpdate()
    {
        rb.velocity += Physics.gravity * Time.fixedDeltaTime;
    }
}

public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;

    public float aimHorizontal;
    public float aimVertical;
    public Quaternion playerAim = Quaternion.identity;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        playerAim = Quaternion.Euler(aimVertical, aimHorizontal, 0f);
        transform.rotation = playerAim;
    }
}

public class FlashlightController : MonoBehaviour
{
    public Light spotlight;

    private void Update()
    {
        spotlight.enabled = true;
    }
}
