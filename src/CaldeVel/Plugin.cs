/*
 * Serves as the BepInEx entry point: Awake publishes the static instance, log and settings, keeps
 * its GameObject across scene loads, registers the grid level, loads music, applies every Harmony
 * patch in the assembly and makes sure the runtime host exists. Match start, elimination and win
 * are sent to other clients as Photon custom events with codes 195 to 197. They are added to the
 * room cache and routed on receipt to GridRuntime.Instance. GridSettings binds the config entries
 * that tune the match and the cycles.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Alranix.REPO.TheGrid
{
    /// <summary>
    /// The hard dependency makes BepInEx skip this plugin when REPOLib is not loaded.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class CaldeVelPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.alranix.repo.thegrid";
        public const string PluginName = "CaldeVel";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// IsGridLevel compares a Level's name against this exact string.
        /// </summary>
        public const string GridLevelName = "Level - CaldeVel";
        public const string GridDisplayName = "Alranix - The Grid";

        /// <summary>
        /// Sending, receiving and cache clearing all match on these codes, so they must stay
        /// distinct from any other custom events used in the room.
        /// </summary>
        internal const byte StartEventCode = 195;
        internal const byte EliminatedEventCode = 196;
        internal const byte WinEventCode = 197;

        /// <summary>
        /// Tracks whether OnPhotonEvent is attached to the networking client; it is static because
        /// the handler and its hook helpers are static.
        /// </summary>
        private static bool _photonEventsHooked;
        private Harmony _harmony;

        internal static CaldeVelPlugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }
        internal static GridSettings Settings { get; private set; }
        internal static Level GridLevel { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Settings = new GridSettings(Config);

            // DontDestroyOnLoad only applies to root objects, so the object is detached from any
            // parent first.
            gameObject.transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(gameObject);

            GridLevel = GridLevelRegistry.RegisterGridLevel();
            GridAudio.InitializeMusic(System.IO.Path.GetDirectoryName(Info.Location), Logger);

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(CaldeVelPlugin).Assembly);
            GridRuntime.EnsureHost();

            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded. Level registered: {GridLevelName}");
        }

        private void OnDestroy()
        {
            RemovePhotonEventHook();
        }

        internal static bool IsGridLevel(Level level)
        {
            return level != null && level.name == GridLevelName;
        }

        internal static void EnsurePhotonEventHooked()
        {
            // With no networking client yet, the method returns with the flag still false, so a
            // later call tries again.
            if (_photonEventsHooked)
            {
                return;
            }

            LoadBalancingClient client = PhotonNetwork.NetworkingClient;
            if (client == null)
            {
                return;
            }

            // Removing before adding keeps the handler from being attached twice to the same
            // client.
            client.EventReceived -= OnPhotonEvent;
            client.EventReceived += OnPhotonEvent;
            _photonEventsHooked = true;
        }

        internal static void RemovePhotonEventHook()
        {
            if (!_photonEventsHooked)
            {
                return;
            }

            LoadBalancingClient client = PhotonNetwork.NetworkingClient;
            if (client != null)
            {
                client.EventReceived -= OnPhotonEvent;
            }

            _photonEventsHooked = false;
        }

        /// <summary>
        /// Ignored when there is no runtime. Every other event code passes through untouched, and a
        /// payload of the wrong type (not a double start time or an int view id) is dropped.
        /// </summary>
        private static void OnPhotonEvent(EventData ev)
        {
            GridRuntime runtime = GridRuntime.Instance;
            if (runtime == null)
            {
                return;
            }

            switch (ev.Code)
            {
                case StartEventCode:
                    if (ev.CustomData is double startTime)
                    {
                        runtime.ReceiveStart(startTime);
                    }
                    break;

                case EliminatedEventCode:
                    if (ev.CustomData is int eliminatedViewId)
                    {
                        runtime.ReceiveEliminated(eliminatedViewId);
                    }
                    break;

                case WinEventCode:
                    if (ev.CustomData is int winnerViewId)
                    {
                        runtime.ReceiveWin(winnerViewId);
                    }
                    break;
            }
        }

        internal static void RaiseStart(double startTime)
        {
            // AddToRoomCache makes Photon replay the event to players who join the room later.
            RaisePhotonEvent(StartEventCode, startTime, EventCaching.AddToRoomCache);
        }

        internal static void RaiseEliminated(int viewId)
        {
            RaisePhotonEvent(EliminatedEventCode, viewId, EventCaching.AddToRoomCache);
        }

        internal static void RaiseWin(int viewId)
        {
            RaisePhotonEvent(WinEventCode, viewId, EventCaching.AddToRoomCache);
        }

        /// <summary>
        /// Nothing is sent outside a room. Each call asks Photon to drop cached events under one of
        /// the three codes, so a later joiner is not replayed an old start, elimination or win.
        /// </summary>
        internal static void ClearGridPhotonCache()
        {
            if (!PhotonNetwork.InRoom)
            {
                return;
            }

            RaiseEventOptions options = new RaiseEventOptions
            {
                CachingOption = EventCaching.RemoveFromRoomCache
            };

            PhotonNetwork.RaiseEvent(StartEventCode, null, options, SendOptions.SendReliable);
            PhotonNetwork.RaiseEvent(EliminatedEventCode, null, options, SendOptions.SendReliable);
            PhotonNetwork.RaiseEvent(WinEventCode, null, options, SendOptions.SendReliable);
        }

        /// <summary>
        /// The hook is made before the room check so incoming events are handled even when this
        /// send is skipped. With Receivers set to Others, the sender never gets its own event back
        /// through OnPhotonEvent.
        /// </summary>
        private static void RaisePhotonEvent(byte code, object payload, EventCaching caching)
        {
            EnsurePhotonEventHooked();
            if (!PhotonNetwork.InRoom)
            {
                return;
            }

            RaiseEventOptions options = new RaiseEventOptions
            {
                Receivers = ReceiverGroup.Others,
                CachingOption = caching
            };

            PhotonNetwork.RaiseEvent(code, payload, options, SendOptions.SendReliable);
        }
    }

    /// <summary>
    /// Config entries bound under the Debug, Match and Cycle sections; each AcceptableValueRange
    /// makes BepInEx clamp an out-of-range value read from the file. Example: a CountdownSeconds of
    /// 50 is held at 30.
    /// </summary>
    internal sealed class GridSettings
    {
        public readonly ConfigEntry<bool> ForceGridLevel;
        public readonly ConfigEntry<int> CountdownSeconds;
        public readonly ConfigEntry<float> CruiseSpeed;
        public readonly ConfigEntry<float> BoostSpeed;
        public readonly ConfigEntry<float> TurnRate;
        public readonly ConfigEntry<float> TrailLifetime;
        public readonly ConfigEntry<float> WinExitDelay;

        public GridSettings(ConfigFile config)
        {
            ForceGridLevel = config.Bind("Debug", "ForceGridLevel", false,
                "Forces every real run level to load Alranix - The Grid. Useful for testing.");
            CountdownSeconds = config.Bind("Match", "CountdownSeconds", 10,
                new ConfigDescription("Countdown length before the riders are released.", new AcceptableValueRange<int>(3, 30)));
            CruiseSpeed = config.Bind("Cycle", "CruiseSpeed", 18f,
                new ConfigDescription("Constant forward speed of a light cycle in meters per second.", new AcceptableValueRange<float>(5f, 40f)));
            BoostSpeed = config.Bind("Cycle", "BoostSpeed", 24f,
                new ConfigDescription("Forward speed while holding boost.", new AcceptableValueRange<float>(8f, 55f)));
            TurnRate = config.Bind("Cycle", "TurnRate", 130f,
                new ConfigDescription("Steering rate in degrees per second.", new AcceptableValueRange<float>(40f, 260f)));
            TrailLifetime = config.Bind("Cycle", "TrailLifetime", 5f,
                new ConfigDescription("Seconds before the tail of a light trail fades away.", new AcceptableValueRange<float>(1f, 20f)));
            WinExitDelay = config.Bind("Match", "WinExitDelay", 6f,
                new ConfigDescription("Seconds after a winner is decided before the level transitions away.", new AcceptableValueRange<float>(1f, 30f)));
        }
    }
}
