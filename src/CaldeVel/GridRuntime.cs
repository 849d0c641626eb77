/*
 * Runs a light-cycle race on a purpose-built arena in place of normal level generation.
 * GenerateGridLevel replaces the generator's work, builds the map, spawn points and level points,
 * then calls Activate. From then on Update moves the shared _phase from Waiting to Countdown to
 * Racing to Finished. TryDriveLocalPlayer and ApplyCameraHeading read the same _phase, _heading
 * and _speed to steer the local player's rigidbody and camera. The host or single player decides
 * eliminations and the winner and raises them through CaldeVelPlugin; clients apply them through
 * the Receive methods. Any change of active scene tears the mode down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.AI.Navigation;
using UnityEngine.AI;
using ExitGames.Client.Photon;

namespace Alranix.REPO.TheGrid
{
    internal sealed class GridRuntime : MonoBehaviour
    {
        /// <summary>
        /// Downward acceleration in units per second squared. It is applied by hand because the
        /// driver overwrites the rigidbody velocity every step. Example: one 0.02 s step lowers
        /// velocity.y by 0.52.
        /// </summary>
        private const float Gravity = 26f;
        /// <summary>
        /// Radius of the probe that is tested against trails. It is also the height above a cycle
        /// at which its explosion is centered.
        /// </summary>
        private const float CollisionRadius = 0.9f;
        /// <summary>
        /// Passed as the skip argument to TrailIntersects when a cycle is tested against its own
        /// trail. Other cycles' trails are tested with 0.
        /// </summary>
        private const int SelfSkipPoints = 38;
        /// <summary>
        /// Grace time after racing begins. During it the host runs no death, stuck, trail or win
        /// checks.
        /// </summary>
        private const float RaceArmSeconds = 1.2f;
        private const float JumpVelocity = 14f;
        /// <summary>
        /// Length of the ground ray. The ray starts 0.5 above the position, so ground up to 1.2
        /// below the position still counts as touching.
        /// </summary>
        private const float GroundProbe = 1.7f;

        private GridHud _hud;
        private AudioSource _music;
        private GridMap _map;
        private Transform _gridRoot;
        private Transform _trailRoot;
        private LevelGenerator _generator;
        /// <summary>
        /// While false, Update only watches for scene changes and the driving entry points return
        /// false.
        /// </summary>
        private bool _active;
        private GridPhase _phase;
        /// <summary>
        /// Keeps the countdown from starting twice. It is reset only by Deactivate, or set by
        /// ReceiveStart on clients.
        /// </summary>
        private bool _countdownStarted;
        /// <summary>
        /// End of the countdown on the clock returned by Now. In multiplayer that clock is shared,
        /// so the host's value can be used directly by clients.
        /// </summary>
        private double _countdownEndTime;
        /// <summary>
        /// Seconds left before the level changes after a finish. Values above 900 mean the change
        /// has already been requested.
        /// </summary>
        private float _winTimer;
        /// <summary>
        /// Yaw in degrees of the local cycle. Only the A and D keys change it, and it is written to
        /// the player transform every drive step.
        /// </summary>
        private float _heading;
        /// <summary>
        /// Forward speed of the local cycle. It is also fed to the HUD.
        /// </summary>
        private float _speed;
        private float _boostTimer;
        private float _jumpCooldown;
        /// <summary>
        /// Upward velocity queued by a jump pad. It is consumed on the next airborne or grounded
        /// step that sees it positive.
        /// </summary>
        private float _pendingJumpVelocity;
        private bool _localEliminated;
        private float _flashlightTimer;
        private float _raceArmTimer;
        private bool _hudShown;

        /// <summary>
        /// Kept in step with _cyclesByViewId: EnsureCycles adds to both and ClearCycles empties
        /// both.
        /// </summary>
        private readonly List<GridCycle> _cycles = new List<GridCycle>();
        private readonly Dictionary<int, GridCycle> _cyclesByViewId = new Dictionary<int, GridCycle>();
        /// <summary>
        /// Last horizontal sample per view id, used by IsStuckOnWall. It is emptied only by
        /// Deactivate.
        /// </summary>
        private readonly Dictionary<int, StuckSample> _stuckSamples = new Dictionary<int, StuckSample>();
        /// <summary>
        /// Handle of the scene the mode belongs to, where -1 means none yet. HandleSceneTransition
        /// compares against it every frame.
        /// </summary>
        private int _sceneHandle = -1;

        public static GridRuntime Instance { get; private set; }

        /// <summary>
        /// Returns the existing singleton, or creates a hidden host object for it. AddComponent
        /// runs Awake at once, and Awake also assigns Instance.
        /// </summary>
        public static GridRuntime EnsureHost()
        {
            if (Instance != null)
            {
                return Instance;
            }

            // The host is hidden and survives scene loads. Scene changes are handled by
            // HandleSceneTransition instead of by destruction.
            GameObject host = new GameObject("CaldeVel Runtime");
            host.transform.SetParent(null);
            host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(host);
            Instance = host.AddComponent<GridRuntime>();
            return Instance;
        }

        public static IEnumerator EmptyCoroutine()
        {
            yield break;
        }

        /// <summary>
        /// Creates the HUD hidden, plus a looping, non-positional music source (spatialBlend 0)
        /// parented to this host.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _hud = GridHud.Create();
            _hud.SetVisible(false);

            GameObject musicObject = new GameObject("Alranix Grid Music");
            musicObject.transform.SetParent(transform, false);
            _music = musicObject.AddComponent<AudioSource>();
            _music.loop = true;
            _music.playOnAwake = false;
            _music.spatialBlend = 0f;
            _music.volume = 0.30f;
        }

        /// <summary>
        /// The order matters. Scene changes are checked first, then the level check, and only then
        /// the phase update, sampling, host judging, HUD and exit timer.
        /// </summary>
        private void Update()
        {
            HandleSceneTransition();
            if (!_active)
            {
                return;
            }
            // Leaving a grid level, for example after the win exit changes levels, shuts the mode
            // down.
            if (!CaldeVelPlugin.IsGridLevel(RunManager.instance ? RunManager.instance.levelCurrent : null))
            {
                Deactivate();
                return;
            }

            // Runs every frame so that players who appear later also get cycles. View ids that
            // already have a cycle are skipped.
            EnsureCycles();
            // Flashlights are switched off again once per second. This also catches any that were
            // turned back on or found after the last pass.
            _flashlightTimer -= Time.deltaTime;
            if (_flashlightTimer <= 0f)
            {
                _flashlightTimer = 1f;
                DisableFlashlights();
            }

            RevealHudWhenReady();
            MaybeBeginCountdown();
            UpdatePhase();
            SampleCycles();
            // Only the host or single player judges collisions and wins. Clients learn the results
            // through ReceiveEliminated and ReceiveWin.
            if (SemiFunc.IsMasterClientOrSingleplayer() && _phase == GridPhase.Racing)
            {
                HostCollisionAndWin();
            }
            UpdateHud();
            UpdateWinExit();
        }

        /// <summary>Returns true when the grid drives the local PlayerController this tick.</summary>
        public bool TryDriveLocalPlayer(PlayerController controller)
        {
            // A false return leaves the player to the game's normal movement. This happens for
            // non-local controllers, before the map exists, outside the Main game state, while
            // tumbling or dead, after elimination, and in the Waiting and Finished phases.
            if (!_active || controller == null || controller != PlayerController.instance)
            {
                return false;
            }
            if (_map == null)
            {
                return false;
            }

            GameDirector director = GameDirector.instance;
            if (director == null || director.currentState != GameDirector.gameState.Main)
            {
                return false;
            }

            PlayerAvatar avatar = controller.playerAvatarScript;
            if (avatar == null || GridAccess.GetIsTumbling(avatar) || GridAccess.GetDeadSet(avatar))
            {
                return false;
            }
            if (_localEliminated)
            {
                return false;
            }

            if (_phase == GridPhase.Countdown)
            {
                DriveCountdown(controller);
                return true;
            }
            if (_phase == GridPhase.Racing)
            {
                DriveRacing(controller);
                return true;
            }
            return false;
        }

        public float LocalHeading => _heading;
        /// <summary>
        /// True only during Countdown or Racing while the local cycle is still alive.
        /// ApplyCameraHeading depends on it.
        /// </summary>
        public bool LocalDriving => _active && !_localEliminated && (_phase == GridPhase.Countdown || _phase == GridPhase.Racing);

        /// <summary>
        /// During the countdown the player may only aim. A and D turn at TurnRate degrees per
        /// second, horizontal velocity is zeroed to hold the cycle on its spawn, and gravity is
        /// still applied to the vertical part.
        /// </summary>
        private void DriveCountdown(PlayerController controller)
        {
            Rigidbody rb = controller.rb;
            if (rb == null)
            {
                return;
            }

            float delta = Time.fixedDeltaTime;
            // When NoTextInputsActive returns false, all steering keys are ignored.
            bool input = SemiFunc.NoTextInputsActive();
            float steer = 0f;
            if (input)
            {
                if (Input.GetKey(KeyCode.A)) steer -= 1f;
                if (Input.GetKey(KeyCode.D)) steer += 1f;
            }

            _heading += steer * CaldeVelPlugin.Settings.TurnRate.Value * delta;
            controller.transform.rotation = Quaternion.Euler(0f, _heading, 0f);

            Vector3 velocity = rb.velocity;
            rb.velocity = new Vector3(0f, velocity.y - Gravity * delta, 0f);
            // The speed is reset here; UpdatePhase sets the starting race speed to cruise.
            _speed = 0f;
        }

        /// <summary>
        /// Moves the cycle forward at all times. Speed eases toward cruise or boost, the heading
        /// turns faster when slow, pads add boost or a jump, and the velocity follows the ground
        /// slope or falls under manual gravity.
        /// </summary>
        private void DriveRacing(PlayerController controller)
        {
            Rigidbody rb = controller.rb;
            if (rb == null)
            {
                return;
            }

            GridSettings settings = CaldeVelPlugin.Settings;
            float delta = Time.fixedDeltaTime;
            bool input = SemiFunc.NoTextInputsActive();

            float steer = 0f;
            bool forward = false;
            if (input)
            {
                if (Input.GetKey(KeyCode.A)) steer -= 1f;
                if (Input.GetKey(KeyCode.D)) steer += 1f;
                if (Input.GetKey(KeyCode.W)) forward = true;
            }

            // Speed as a fraction of boost speed, clamped to 0..1. The divisor is at least 1, so a
            // boost setting of 0 cannot divide by zero.
            float normalized = Mathf.Clamp01(_speed / Mathf.Max(1f, settings.BoostSpeed.Value));
            // Turning is up to 40% faster at low speed. Example: with TurnRate 120, BoostSpeed 30
            // and _speed 15, normalized is 0.5, giving 120 × 1.2 = 144 degrees per second.
            float turnRate = settings.TurnRate.Value * (1f + (1f - normalized) * 0.4f);
            _heading += steer * turnRate * delta;

            float targetCruise = forward ? settings.BoostSpeed.Value : settings.CruiseSpeed.Value;
            Vector3 position = controller.transform.position;

            ApplyBoostPads(position);
            // A pad boost raises the target to at least 1.35 × boost speed while its timer runs.
            // Example: boost 30 gives 40.5.
            if (_boostTimer > 0f)
            {
                targetCruise = Mathf.Max(targetCruise, settings.BoostSpeed.Value * 1.35f);
                _boostTimer -= delta;
            }

            // The target is never below cruise, so the cycle never stops during racing. The speed
            // changes by at most 24 units per second. Example: going from 20 to 30 takes about
            // 0.42 s.
            _speed = Mathf.MoveTowards(_speed, Mathf.Max(settings.CruiseSpeed.Value, targetCruise), 24f * delta);

            // Ground is checked before the jump pads, because a pad only fires while grounded.
            bool grounded = GroundInfo(position, out Vector3 groundNormal);
            ApplyJumpPads(position, grounded);

            Quaternion yaw = Quaternion.Euler(0f, _heading, 0f);
            controller.transform.rotation = yaw;
            Vector3 forwardDir = yaw * Vector3.forward;

            if (_jumpCooldown > 0f)
            {
                _jumpCooldown -= delta;
            }

            Vector3 velocity;
            // When grounded with no queued jump, the velocity comes entirely from the forward
            // direction projected on the ground plane, so the cycle follows ramps with no gravity
            // term. If forward is parallel to the normal, the projection is near zero and flat
            // forward is used instead.
            if (grounded && _pendingJumpVelocity <= 0f)
            {
                Vector3 onSlope = Vector3.ProjectOnPlane(forwardDir, groundNormal).normalized;
                if (onSlope.sqrMagnitude < 0.001f)
                {
                    onSlope = forwardDir;
                }
                velocity = onSlope * _speed;
            }
            else
            {
                // When airborne or jumping, the previous vertical velocity is kept minus gravity.
                // A queued jump replaces y once and is then cleared.
                velocity = forwardDir * _speed;
                velocity.y = rb.velocity.y - Gravity * delta;
                if (_pendingJumpVelocity > 0f)
                {
                    velocity.y = _pendingJumpVelocity;
                    _pendingJumpVelocity = 0f;
                }
            }

            rb.velocity = velocity;
        }

        /// <summary>
        /// Each pad acts as a vertical cylinder: within 3.5 vertically and within BoostRadius
        /// horizontally. The first pad hit resets the timer to 2.5 s, so staying on a pad keeps the
        /// boost topped up.
        /// </summary>
        private void ApplyBoostPads(Vector3 position)
        {
            for (int i = 0; i < _map.BoostPads.Count; i++)
            {
                Vector3 pad = _map.BoostPads[i];
                if (Mathf.Abs(position.y - pad.y) > 3.5f)
                {
                    continue;
                }
                float dx = position.x - pad.x;
                float dz = position.z - pad.z;
                if (dx * dx + dz * dz <= _map.BoostRadius * _map.BoostRadius)
                {
                    _boostTimer = 2.5f;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same cylinder test as the boost pads, with JumpRadius. The 1.2 s cooldown stops
        /// the pad from firing again on the next steps while the cycle is still over it.
        /// </summary>
        private void ApplyJumpPads(Vector3 position, bool grounded)
        {
            if (!grounded || _jumpCooldown > 0f)
            {
                return;
            }
            for (int i = 0; i < _map.JumpPads.Count; i++)
            {
                Vector3 pad = _map.JumpPads[i];
                if (Mathf.Abs(position.y - pad.y) > 3.5f)
                {
                    continue;
                }
                float dx = position.x - pad.x;
                float dz = position.z - pad.z;
                if (dx * dx + dz * dz <= _map.JumpRadius * _map.JumpRadius)
                {
                    _pendingJumpVelocity = JumpVelocity;
                    _jumpCooldown = 1.2f;
                    return;
                }
            }
        }

        /// <summary>
        /// Casts against every layer and ignores triggers. Only the first hit counts. If that hit
        /// belongs to any player avatar, including the player's own body, the result is not
        /// grounded and the normal stays up.
        /// </summary>
        private static bool GroundInfo(Vector3 position, out Vector3 normal)
        {
            normal = Vector3.up;
            Ray ray = new Ray(position + Vector3.up * 0.5f, Vector3.down);
            if (Physics.Raycast(ray, out RaycastHit hit, GroundProbe, ~0, QueryTriggerInteraction.Ignore))
            {
                PlayerAvatar owner = hit.collider.GetComponentInParent<PlayerAvatar>();
                if (owner == null)
                {
                    normal = hit.normal;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// While driving, the camera yaw is locked to the cycle heading. The player's current pitch
        /// is kept but clamped to -10..35 degrees.
        /// </summary>
        public void ApplyCameraHeading()
        {
            if (!LocalDriving)
            {
                return;
            }
            CameraAim aim = CameraAim.Instance;
            if (aim == null)
            {
                return;
            }

            float vertical = GridAccess.GetCameraVertical(aim);
            vertical = Mathf.Clamp(vertical, -10f, 35f);
            GridAccess.SetCameraHeading(aim, _heading, vertical);
        }

        /// <summary>
        /// A coroutine that stands in for the generator's level build. It mirrors the generator's
        /// waiting states, builds the arena, sets up the directors, and on the host bakes the
        /// navmesh and spawns players. Clients instead wait for the host's completion. It finishes
        /// by activating the mode.
        /// </summary>
        public IEnumerator GenerateGridLevel(LevelGenerator generator)
        {
            _generator = generator;
            CaldeVelPlugin.EnsurePhotonEventHooked();

            yield return new WaitForSeconds(0.2f);

            // In single player the ready flag is set at once, so the wait loop below exits
            // immediately.
            if (!SemiFunc.IsMultiplayer())
            {
                GridAccess.SetAllPlayersReady(generator, true);
            }
            // The waiting state is reasserted on every poll while players get ready.
            while (!GridAccess.GetAllPlayersReady(generator))
            {
                generator.State = LevelGenerator.LevelState.WaitingForPlayers;
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForSeconds(0.2f);
            generator.Level = RunManager.instance.levelCurrent;
            GridAccess.SetLevelPrevious(RunManager.instance, generator.Level);
            // Enemy and valuable setup are flagged done and the spawn counters are zeroed, since
            // neither enemies nor valuables are spawned here.
            generator.Generated = false;
            GridAccess.SetEnemyReady(generator, true);
            GridAccess.SetModulesSpawned(generator, 0);
            GridAccess.SetPlayerSpawnedCount(generator, 0);
            generator.LevelPathPoints = new List<LevelPoint>();
            generator.LevelPathTruck = null;

            if (ValuableDirector.instance)
            {
                GridAccess.SetValuableSetupComplete(ValuableDirector.instance, true);
                GridAccess.SetValuableValuablesSpawned(ValuableDirector.instance, true);
            }
            if (RoundDirector.instance)
            {
                GridAccess.ResetRoundExtraction(RoundDirector.instance);
            }

            generator.State = LevelGenerator.LevelState.Generate;
            BuildGrid(generator);

            // The scene handle is recorded so that HandleSceneTransition does not treat the
            // freshly built level as a new scene and tear it down.
            _sceneHandle = SceneManager.GetActiveScene().handle;
            yield return new WaitForSeconds(0.2f);

            if (EnvironmentDirector.Instance)
            {
                EnvironmentDirector.Instance.Setup();
            }
            if (PostProcessing.Instance)
            {
                PostProcessing.Instance.Setup();
            }
            if (LevelMusic.instance)
            {
                LevelMusic.instance.Setup();
            }
            if (ConstantMusic.instance)
            {
                ConstantMusic.instance.Setup();
            }
            GridVisuals.Apply(_gridRoot);

            // The host bakes the navmesh from physics colliders on every layer, then waits for a
            // non-empty player list. It spawns players and waits until the spawned count matches
            // the list. Finally it signals completion, through a buffered RPC in multiplayer so
            // that later joiners also receive it.
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                NavMeshSurface surface = generator.GetComponent<NavMeshSurface>();
                if (surface != null)
                {
                    surface.collectObjects = CollectObjects.All;
                    surface.useGeometry = NavMeshCollectGeometry.PhysicsColliders;
                    surface.layerMask = ~0;
                    surface.defaultArea = 0;
                }
                generator.NavMeshSetup();
                yield return null;

                while (GameDirector.instance == null || GameDirector.instance.PlayerList.Count == 0)
                {
                    generator.State = LevelGenerator.LevelState.WaitingForPlayersInGame;
                    yield return new WaitForSeconds(0.1f);
                }

                generator.PlayerSpawn();
                yield return null;

                while (GridAccess.GetPlayerSpawnedCount(generator) < GameDirector.instance.PlayerList.Count)
                {
                    generator.State = LevelGenerator.LevelState.WaitingForPlayersToSpawn;
                    yield return new WaitForSeconds(0.1f);
                }

                if (SemiFunc.IsMultiplayer())
                {
                    generator.PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
                }
                else
                {
                    GridAccess.GenerateDone(generator);
                }
            }
            else
            {
                // Clients wait for the Generated flag, which the host's GenerateDone sets.
                while (!generator.Generated)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            yield return new WaitForSeconds(0.5f);
            Activate();
        }

        /// <summary>
        /// Removes all existing children of the level parent, then builds a root, a start-room
        /// module with a PhotonView observing nothing, and a trigger room volume. It builds the map
        /// geometry under the module, adds a trails root, and creates the spawn and level points.
        /// </summary>
        private void BuildGrid(LevelGenerator generator)
        {
            if (generator.LevelParent != null)
            {
                for (int i = generator.LevelParent.transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(generator.LevelParent.transform.GetChild(i).gameObject);
                }
            }

            GameObject gridRoot = new GameObject("Alranix Grid Root");
            gridRoot.transform.SetParent(generator.LevelParent.transform, false);
            _gridRoot = gridRoot.transform;

            GameObject module = new GameObject("Alranix Grid Module");
            module.transform.SetParent(gridRoot.transform, false);
            PhotonView modulePhoton = module.AddComponent<PhotonView>();
            modulePhoton.ObservedComponents = new List<Component>();
            Module moduleComponent = module.AddComponent<Module>();
            GridAccess.ConfigureStartRoomModule(moduleComponent, 0, 0);
            module.AddComponent<StartRoom>();

            GameObject volumeObject = new GameObject("Alranix Grid Room Volume");
            volumeObject.transform.SetParent(module.transform, false);
            RoomVolume roomVolume = volumeObject.AddComponent<RoomVolume>();
            BoxCollider bounds = volumeObject.AddComponent<BoxCollider>();
            bounds.isTrigger = true;
            // In local space the trigger box spans x and z from -90 to 90 and y from -10 to 50.
            bounds.size = new Vector3(180f, 60f, 180f);
            bounds.center = new Vector3(0f, 20f, 0f);

            // _map must be set before BuildSpawnPoints reads its spawn positions.
            // TryDriveLocalPlayer returns false while it is null.
            _map = GridMapBuilder.Build(module.transform);

            GameObject trailRoot = new GameObject("Alranix Grid Trails");
            trailRoot.transform.SetParent(gridRoot.transform, false);
            // A non-null _trailRoot is what lets EnsureCycles start creating cycles.
            _trailRoot = trailRoot.transform;

            BuildSpawnPoints(module.transform, roomVolume, generator);
        }

        /// <summary>
        /// Adds one SpawnPoint for each map spawn position, turned to face outward from the arena
        /// center in the horizontal plane. Example: (10, 1, 0) faces +x. A spawn at the center
        /// faces forward. It then links two level points: a truck point at the center and one 20
        /// units ahead.
        /// </summary>
        private void BuildSpawnPoints(Transform parent, RoomVolume roomVolume, LevelGenerator generator)
        {
            for (int spawnIndex = 0; spawnIndex < _map.SpawnPositions.Count; spawnIndex++)
            {
                Vector3 localPosition = _map.SpawnPositions[spawnIndex];
                GameObject spawn = new GameObject("Alranix Grid Spawn");
                spawn.transform.SetParent(parent, false);
                spawn.transform.localPosition = localPosition;
                Vector3 toward = new Vector3(localPosition.x, 0f, localPosition.z);
                if (toward.sqrMagnitude < 0.01f)
                {
                    toward = Vector3.forward;
                }
                spawn.transform.localRotation = Quaternion.LookRotation(toward.normalized, Vector3.up);
                spawn.AddComponent<SpawnPoint>();
            }

            LevelPoint truckPoint = CreateLevelPoint(parent, roomVolume, generator, new Vector3(0f, 1f, 0f), true);
            LevelPoint backPoint = CreateLevelPoint(parent, roomVolume, generator, new Vector3(0f, 1f, 20f), false);
            truckPoint.ConnectedPoints = new List<LevelPoint> { backPoint };
            backPoint.ConnectedPoints = new List<LevelPoint> { truckPoint };
        }

        /// <summary>
        /// Creates a small trigger sphere with radius 0.35 on the "Other" layer and marks it as in
        /// the start room with no connections. It also makes sure the generator's path list exists.
        /// </summary>
        private static LevelPoint CreateLevelPoint(Transform parent, RoomVolume roomVolume, LevelGenerator generator, Vector3 localPosition, bool truck)
        {
            GameObject pointObject = new GameObject("Alranix Grid Level Point");
            pointObject.transform.SetParent(parent, false);
            pointObject.transform.localPosition = localPosition;
            pointObject.layer = LayerMask.NameToLayer("Other");
            SphereCollider collider = pointObject.AddComponent<SphereCollider>();
            collider.isTrigger = true;
            collider.radius = 0.35f;
            LevelPoint point = pointObject.AddComponent<LevelPoint>();
            point.ConnectedPoints = new List<LevelPoint>();
            point.Room = roomVolume;
            point.Truck = truck;
            point.ModuleConnect = false;
            GridAccess.MarkLevelPointInStartRoom(point, true);
            if (generator.LevelPathPoints == null)
            {
                generator.LevelPathPoints = new List<LevelPoint>();
            }
            return point;
        }

        /// <summary>
        /// Resets all per-race state. The heading is taken from the player's current yaw, so
        /// steering starts from the direction the spawn faces. The game HUD is hidden, and the
        /// mode's HUD stays hidden until RevealHudWhenReady. Setting _flashlightTimer to 0 makes
        /// the next Update disable flashlights again.
        /// </summary>
        private void Activate()
        {
            _active = true;
            _localEliminated = false;
            _winTimer = 0f;
            _speed = 0f;
            _boostTimer = 0f;
            _jumpCooldown = 0f;
            _pendingJumpVelocity = 0f;
            _flashlightTimer = 0f;

            PlayerController controller = PlayerController.instance;
            if (controller != null)
            {
                _heading = controller.transform.eulerAngles.y;
            }

            _hud.HideRepoHud();
            _hud.SetVisible(false);
            _hudShown = false;
            _hud.SetBanner(string.Empty, Color.white);
            _hud.SetCountdown(string.Empty);
            DisableFlashlights();
            EnsureCycles();
            StartMusic();

            CaldeVelPlugin.Log.LogInfo("CaldeVel activated (" + (SemiFunc.IsMasterClientOrSingleplayer() ? "host" : "client") + ").");
        }

        /// <summary>
        /// Does nothing without a clip. It assigns the clip only when it differs and starts
        /// playback only when stopped, so calling it again does not restart the track.
        /// </summary>
        private void StartMusic()
        {
            if (_music == null || GridAudio.MusicClip == null)
            {
                return;
            }
            if (_music.clip != GridAudio.MusicClip)
            {
                _music.clip = GridAudio.MusicClip;
            }
            _music.volume = 0.30f;
            if (!_music.isPlaying)
            {
                _music.Play();
            }
        }

        private void StopMusic()
        {
            if (_music != null && _music.isPlaying)
            {
                _music.Stop();
            }
        }

        /// <summary>
        /// Calling this when already inactive does nothing. It returns the phase to Waiting and
        /// clears the countdown flag so the next activation starts fresh. It disposes all cycles,
        /// restores flashlights, visuals and the game HUD, and drops the map references so driving
        /// and cycle creation stop.
        /// </summary>
        private void Deactivate()
        {
            if (!_active)
            {
                return;
            }
            _active = false;
            _phase = GridPhase.Waiting;
            _countdownStarted = false;
            _raceArmTimer = 0f;
            _stuckSamples.Clear();
            StopMusic();
            ClearCycles();
            RestoreFlashlights();
            GridVisuals.Restore();
            _hud.SetVisible(false);
            _hud.ShowRepoHud();
            _map = null;
            _gridRoot = null;
            _trailRoot = null;
        }

        /// <summary>
        /// Turns off both the spotlight and the FlashlightController component on every controller
        /// found in the loaded scenes.
        /// </summary>
        private static void DisableFlashlights()
        {
            FlashlightController[] lights = UnityEngine.Object.FindObjectsOfType<FlashlightController>();
            for (int i = 0; i < lights.Length; i++)
            {
                FlashlightController light = lights[i];
                if (light == null)
                {
                    continue;
                }
                if (light.spotlight != null)
                {
                    light.spotlight.enabled = false;
                }
                light.enabled = false;
            }
        }

        /// <summary>
        /// Only the FlashlightController components are re-enabled; the spotlight's enabled state
        /// is not touched here.
        /// </summary>
        private static void RestoreFlashlights()
        {
            FlashlightController[] lights = UnityEngine.Object.FindObjectsOfType<FlashlightController>();
            for (int i = 0; i < lights.Length; i++)
            {
                FlashlightController light = lights[i];
                if (light == null)
                {
                    continue;
                }
                light.enabled = true;
            }
        }

        /// <summary>
        /// On any change of active scene, an active mode is fully deactivated. An inactive one
        /// still disposes its cycles and restores the game HUD.
        /// </summary>
        private void HandleSceneTransition()
        {
            int handle = SceneManager.GetActiveScene().handle;
            if (handle == _sceneHandle)
            {
                return;
            }
            _sceneHandle = handle;
            if (_active)
            {
                Deactivate();
            }
            else
            {
                ClearCycles();
                _hud.SetVisible(false);
                _hud.ShowRepoHud();
            }
        }

        private void RevealHudWhenReady()
        {
            // The HUD is shown once per activation, after the loading screen is gone. The ready
            // banner appears only if the race has not started.
            if (_hudShown || !LoadingFinished())
            {
                return;
            }
            _hudShown = true;
            _hud.SetVisible(true);
            if (_phase == GridPhase.Waiting)
            {
                _hud.SetBanner("GET READY", new Color(0.5f, 0.95f, 1f));
            }
        }

        /// <summary>
        /// Loading counts as finished when there is no loading UI or when it is inactive.
        /// </summary>
        private static bool LoadingFinished()
        {
            LoadingUI loading = LoadingUI.instance;
            return loading == null || !loading.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Starts the countdown once the level is generated, the game is in Main and loading has
        /// ended. Example: with CountdownSeconds 3 and Now() at 100, the end time is 103. Clients
        /// compute their own end time too, but ReceiveStart replaces it with the host's value.
        /// </summary>
        private void MaybeBeginCountdown()
        {
            if (_countdownStarted || _phase != GridPhase.Waiting)
            {
                return;
            }
            if (!LevelReady() || !LoadingFinished())
            {
                return;
            }

            _countdownStarted = true;
            _countdownEndTime = Now() + CaldeVelPlugin.Settings.CountdownSeconds.Value;
            _phase = GridPhase.Countdown;

            // The host clears the mode's cached events before raising the new start time.
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                CaldeVelPlugin.ClearGridPhotonCache();
                CaldeVelPlugin.RaiseStart(_countdownEndTime);
            }

            CaldeVelPlugin.Log.LogInfo("CaldeVel countdown started (" + (SemiFunc.IsMasterClientOrSingleplayer() ? "host" : "client") + ").");
        }

        private static bool LevelReady()
        {
            return LevelGenerator.Instance != null
                && LevelGenerator.Instance.Generated
                && GameDirector.instance != null
                && GameDirector.instance.currentState == GameDirector.gameState.Main;
        }

        /// <summary>
        /// The host ignores its own start event. A client takes the host's end time and marks
        /// itself active, possibly before its own Activate; driving still waits for _map. The phase
        /// only moves forward from Waiting, so a repeated start cannot rewind a running race.
        /// </summary>
        internal void ReceiveStart(double endTime)
        {
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                return;
            }
            _countdownEndTime = endTime;
            _countdownStarted = true;
            _active = true;
            if (_phase == GridPhase.Waiting)
            {
                _phase = GridPhase.Countdown;
            }
        }

        /// <summary>
        /// broadcast is false, so a received elimination is never raised again.
        /// </summary>
        internal void ReceiveEliminated(int viewId)
        {
            EliminateCycle(viewId, broadcast: false);
        }

        internal void ReceiveWin(int viewId)
        {
            FinishMatch(viewId, broadcast: false);
        }

        /// <summary>
        /// At the end time, racing begins. Speed starts at cruise, the grace timer is armed, and
        /// every cycle starts recording its trail.
        /// </summary>
        private void UpdatePhase()
        {
            if (_phase == GridPhase.Countdown && Now() >= _countdownEndTime)
            {
                _phase = GridPhase.Racing;
                _speed = CaldeVelPlugin.Settings.CruiseSpeed.Value;
                _raceArmTimer = RaceArmSeconds;
                for (int i = 0; i < _cycles.Count; i++)
                {
                    _cycles[i].SetRecording(true);
                }
                _hud.SetBanner(string.Empty, Color.white);
            }
        }

        private void SampleCycles()
        {
            for (int i = 0; i < _cycles.Count; i++)
            {
                GridCycle cycle = _cycles[i];
                if (cycle.IsValid)
                {
                    cycle.Sample();
                }
            }
        }

        /// <summary>
        /// After the grace time, each live cycle is tested in list order. It is eliminated if its
        /// avatar is disabled or dead, if it is stuck, or if a probe 0.6 above it is within
        /// CollisionRadius of any valid trail. Eliminated cycles' trails still count. The win check
        /// runs only after the grace time.
        /// </summary>
        private void HostCollisionAndWin()
        {
            if (_raceArmTimer > 0f)
            {
                _raceArmTimer -= Time.deltaTime;
                return;
            }

            for (int i = 0; i < _cycles.Count; i++)
            {
                GridCycle cycle = _cycles[i];
                if (cycle.Eliminated || !cycle.IsValid)
                {
                    continue;
                }

                if (GridAccess.GetIsDisabled(cycle.Avatar) || GridAccess.GetDeadSet(cycle.Avatar))
                {
                    EliminateCycle(cycle.ViewId, broadcast: true);
                    continue;
                }

                if (IsStuckOnWall(cycle))
                {
                    EliminateCycle(cycle.ViewId, broadcast: true);
                    continue;
                }

                Vector3 probe = cycle.Position + Vector3.up * 0.6f;
                for (int j = 0; j < _cycles.Count; j++)
                {
                    GridCycle other = _cycles[j];
                    if (!other.IsValid)
                    {
                        continue;
                    }
                    int skip = ReferenceEquals(other, cycle) ? SelfSkipPoints : 0;
                    if (other.TrailIntersects(probe, CollisionRadius, skip))
                    {
                        EliminateCycle(cycle.ViewId, broadcast: true);
                        break;
                    }
                }
            }

            CheckWinCondition();
        }

        /// <summary>
        /// The first call for a cycle only stores a sample. After that, a new sample is taken once
        /// at least 0.5 s have passed, and the cycle counts as stuck if it moved less than 1.5
        /// units horizontally. Example: averaging under about 3 units per second over a 0.5 s
        /// window counts as stuck.
        /// </summary>
        private bool IsStuckOnWall(GridCycle cycle)
        {
            Vector3 position = cycle.Position;
            float now = Time.time;
            if (!_stuckSamples.TryGetValue(cycle.ViewId, out StuckSample sample))
            {
                _stuckSamples[cycle.ViewId] = new StuckSample { Position = position, Time = now };
                return false;
            }
            if (now - sample.Time < 0.5f)
            {
                return false;
            }
            Vector3 delta = position - sample.Position;
            delta.y = 0f;
            bool stuck = delta.magnitude < 1.5f;
            _stuckSamples[cycle.ViewId] = new StuckSample { Position = position, Time = now };
            return stuck;
        }

        private struct StuckSample
        {
            public Vector3 Position;
            public float Time;
        }

        /// <summary>
        /// total counts every cycle, valid or not. Example: with three cycles and one alive, that
        /// cycle wins. With none alive the winner is -1 and GAME OVER is shown. A lone cycle ends
        /// the match only when it is no longer alive.
        /// </summary>
        private void CheckWinCondition()
        {
            if (_phase != GridPhase.Racing)
            {
                return;
            }
            int total = _cycles.Count;
            int alive = 0;
            int lastAlive = -1;
            for (int i = 0; i < _cycles.Count; i++)
            {
                if (!_cycles[i].Eliminated && _cycles[i].IsValid)
                {
                    alive++;
                    lastAlive = _cycles[i].ViewId;
                }
            }

            if (total >= 2 && alive <= 1)
            {
                FinishMatch(alive == 1 ? lastAlive : -1, broadcast: true);
            }
            else if (total == 1 && alive == 0)
            {
                FinishMatch(-1, broadcast: true);
            }
        }

        /// <summary>
        /// Unknown or already eliminated view ids are ignored, so the host's own call and a
        /// repeated event have no extra effect. The local player also gets a banner and is killed.
        /// Only the host raises the event.
        /// </summary>
        private void EliminateCycle(int viewId, bool broadcast)
        {
            if (!_cyclesByViewId.TryGetValue(viewId, out GridCycle cycle) || cycle.Eliminated)
            {
                return;
            }

            cycle.Eliminate();
            SpawnExplosion(cycle.Position, cycle.Color);

            if (cycle.IsLocal)
            {
                _localEliminated = true;
                _hud.SetBanner("ELIMINATED", new Color(1f, 0.4f, 0.35f));
                SelfDestructLocalPlayer(cycle.Avatar);
            }

            if (broadcast && SemiFunc.IsMasterClientOrSingleplayer())
            {
                CaldeVelPlugin.RaiseEliminated(viewId);
            }
        }

        /// <summary>
        /// Does nothing for an avatar that is missing, has no health component or is already dead.
        /// Otherwise it applies 1000 damage through Hurt.
        /// </summary>
        private static void SelfDestructLocalPlayer(PlayerAvatar avatar)
        {
            if (avatar == null || avatar.playerHealth == null)
            {
                return;
            }
            if (GridAccess.GetDeadSet(avatar))
            {
                return;
            }
            avatar.playerHealth.Hurt(1000, false, -1, false);
        }

        /// <summary>
        /// Plays the sound and adds a point light faded by FlashRoutine. It adds a collider-free
        /// sphere that ShockwaveRoutine grows and removes. It also adds 24 cube shards with gravity
        /// and disabled colliders, each destroyed after 1.6 s. A new material in the cycle's color
        /// is created for each explosion.
        /// </summary>
        private void SpawnExplosion(Vector3 position, Color color)
        {
            Vector3 origin = position + Vector3.up * CollisionRadius;
            GridAudio.PlayExplosion(origin);

            Material mat = GridMaterials.CreateTrailMaterial(color);

            GameObject flashObject = new GameObject("Alranix Grid Flash");
            flashObject.transform.position = origin;
            Light flash = flashObject.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = color;
            flash.intensity = 28f;
            flash.range = 30f;
            StartCoroutine(FlashRoutine(flash));

            GameObject ring = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            ring.name = "Alranix Grid Shockwave";
            Collider ringCollider = ring.GetComponent<Collider>();
            if (ringCollider != null)
            {
                Destroy(ringCollider);
            }
            ring.transform.position = origin;
            ring.transform.localScale = Vector3.one * 1.2f;
            MeshRenderer ringRenderer = ring.GetComponent<MeshRenderer>();
            if (ringRenderer != null)
            {
                ringRenderer.sharedMaterial = mat;
            }
            StartCoroutine(ShockwaveRoutine(ring.transform));

            const int shardCount = 24;
            for (int i = 0; i < shardCount; i++)
            {
                GameObject shard = GameObject.CreatePrimitive(PrimitiveType.Cube);
                shard.name = "Alranix Grid Shard";
                shard.transform.position = origin;
                shard.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.25f, 0.7f);
                shard.transform.rotation = UnityEngine.Random.rotation;
                MeshRenderer renderer = shard.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    renderer.sharedMaterial = mat;
                }
                Collider shardCollider = shard.GetComponent<Collider>();
                if (shardCollider != null)
                {
                    shardCollider.enabled = false;
                }
                Rigidbody rb = shard.AddComponent<Rigidbody>();
                rb.useGravity = true;
                // Adding the up vector before normalizing tilts the burst directions upward.
                Vector3 burst = (UnityEngine.Random.onUnitSphere + Vector3.up).normalized;
                rb.velocity = burst * UnityEngine.Random.Range(6f, 13f);
                rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 12f;
                Destroy(shard, 1.6f);
            }
        }

        /// <summary>
        /// Fades the intensity linearly to 0 over 0.4 s, then destroys the light object. It stops
        /// early if the light has already been destroyed.
        /// </summary>
        private static IEnumerator FlashRoutine(Light flash)
        {
            float elapsed = 0f;
            while (elapsed < 0.4f && flash != null)
            {
                elapsed += Time.deltaTime;
                flash.intensity = Mathf.Lerp(22f, 0f, elapsed / 0.4f);
                yield return null;
            }
            if (flash != null)
            {
                Destroy(flash.gameObject);
            }
        }

        /// <summary>
        /// Grows the sphere from 1.2 to 9 over 0.55 s, then destroys it. Example: at 0.275 s the
        /// scale is 5.1.
        /// </summary>
        private static IEnumerator ShockwaveRoutine(Transform ring)
        {
            float elapsed = 0f;
            while (elapsed < 0.55f && ring != null)
            {
                elapsed += Time.deltaTime;
                float size = Mathf.Lerp(1.2f, 9f, elapsed / 0.55f);
                ring.localScale = Vector3.one * size;
                yield return null;
            }
            if (ring != null)
            {
                Destroy(ring.gameObject);
            }
        }

        /// <summary>
        /// Runs once per match because of the Finished phase check. It stops all trail recording
        /// and starts the exit timer. It shows GAME OVER for -1, YOU WIN for the local cycle, or
        /// the winner's name in capitals. An unknown winner id leaves the banner unchanged.
        /// </summary>
        private void FinishMatch(int winnerViewId, bool broadcast)
        {
            if (_phase == GridPhase.Finished)
            {
                return;
            }

            _phase = GridPhase.Finished;
            _winTimer = CaldeVelPlugin.Settings.WinExitDelay.Value;

            for (int i = 0; i < _cycles.Count; i++)
            {
                _cycles[i].SetRecording(false);
            }

            if (winnerViewId < 0)
            {
                _hud.SetBanner("GAME OVER", new Color(1f, 0.5f, 0.4f));
            }
            else if (_cyclesByViewId.TryGetValue(winnerViewId, out GridCycle winner))
            {
                if (winner.IsLocal)
                {
                    _hud.SetBanner("YOU WIN", new Color(0.5f, 1f, 0.6f));
                }
                else
                {
                    _hud.SetBanner(GridAccess.GetPlayerName(winner.Avatar).ToUpperInvariant() + " WINS", winner.Color);
                }
            }

            if (broadcast && SemiFunc.IsMasterClientOrSingleplayer())
            {
                CaldeVelPlugin.RaiseWin(winnerViewId);
            }
        }

        /// <summary>
        /// Counts down in unscaled time. When the timer reaches zero it is set to 999, so the
        /// &gt;900 check skips every later frame and the level change is requested only once, and
        /// only by the host.
        /// </summary>
        private void UpdateWinExit()
        {
            if (_phase != GridPhase.Finished)
            {
                return;
            }
            if (_winTimer > 900f)
            {
                return;
            }
            _winTimer -= Time.unscaledDeltaTime;
            if (_winTimer > 0f)
            {
                return;
            }
            _winTimer = 999f;
            if (SemiFunc.IsMasterClientOrSingleplayer() && RunManager.instance != null)
            {
                RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            }
        }

        private void UpdateHud()
        {
            // Shows whole seconds rounded up. Example: 2.3 s remaining shows "3". The display is
            // blank when more than the configured countdown remains, such as for a received end
            // time further away, and when none remains.
            if (_phase == GridPhase.Countdown)
            {
                double remaining = _countdownEndTime - Now();
                if (remaining > CaldeVelPlugin.Settings.CountdownSeconds.Value)
                {
                    _hud.SetCountdown(string.Empty);
                }
                else if (remaining > 0)
                {
                    _hud.SetCountdown(Mathf.CeilToInt((float)remaining).ToString());
                }
                else
                {
                    _hud.SetCountdown(string.Empty);
                }
            }
            else if (_phase == GridPhase.Racing)
            {
                _hud.SetCountdown(string.Empty);
            }
            // Speed reads 0 after elimination.
            _hud.SetSpeed(_localEliminated ? 0f : _speed);
        }

        /// <summary>
        /// Sorts by view id so that the index passed to GridCycle.Create for a player is the same
        /// on every machine with the same player list. New cycles record only if racing has already
        /// begun.
        /// </summary>
        private void EnsureCycles()
        {
            if (GameDirector.instance == null || GameDirector.instance.PlayerList == null || _trailRoot == null)
            {
                return;
            }
            List<PlayerAvatar> avatars = new List<PlayerAvatar>(GameDirector.instance.PlayerList);
            avatars.Sort((a, b) => ViewIdOf(a).CompareTo(ViewIdOf(b)));

            PlayerAvatar localAvatar = PlayerController.instance != null ? PlayerController.instance.playerAvatarScript : null;
            float lifetime = CaldeVelPlugin.Settings.TrailLifetime.Value;

            for (int i = 0; i < avatars.Count; i++)
            {
                PlayerAvatar avatar = avatars[i];
                int viewId = ViewIdOf(avatar);
                if (viewId < 0 || _cyclesByViewId.ContainsKey(viewId))
                {
                    continue;
                }
                bool isLocal = avatar == localAvatar;
                GridCycle cycle = GridCycle.Create(avatar, viewId, i, isLocal, _trailRoot, lifetime);
                cycle.SetRecording(_phase == GridPhase.Racing);
                _cycles.Add(cycle);
                _cyclesByViewId[viewId] = cycle;
            }
        }

        /// <summary>
        /// Returns -1 for a missing avatar or view. EnsureCycles skips those, and the sort puts
        /// them first.
        /// </summary>
        private static int ViewIdOf(PlayerAvatar avatar)
        {
            if (avatar == null || avatar.photonView == null)
            {
                return -1;
            }
            return avatar.photonView.ViewID;
        }

        /// <summary>
        /// Disposes each cycle before emptying both collections, so no lookup entry outlives its
        /// cycle.
        /// </summary>
        private void ClearCycles()
        {
            for (int i = 0; i < _cycles.Count; i++)
            {
                _cycles[i].Dispose();
            }
            _cycles.Clear();
            _cyclesByViewId.Clear();
        }

        /// <summary>
        /// In multiplayer this uses PhotonNetwork.Time, the clock shared by everyone in the room,
        /// so the host's countdown end time is valid on clients. Single player uses local game
        /// time.
        /// </summary>
        private static double Now()
        {
            if (SemiFunc.IsMultiplayer())
            {
                return PhotonNetwork.Time;
            }
            return Time.timeAsDouble;
        }
    }
}
