// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): room state set by the host, the room's event cache, events delivered to this client, and RPCs run on this client's view.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;

        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}

namespace Photon.Realtime
{
    public enum EventCaching
    {
        DoNotCache = 0,
        AddToRoomCache = 4,
        RemoveFromRoomCache = 6
    }

    public enum ReceiverGroup
    {
        Others = 0
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public EventCaching CachingOption;
    }

    public class Room
    {
        public int PlayerCount { get; set; }
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        public void Deliver(byte code, object content)
        {
            EventReceived?.Invoke(new EventData { Code = code, CustomData = content });
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        AllBuffered
    }

    public struct PhotonMessageInfo
    {
    }

    public static class PhotonNetwork
    {
        public static readonly List<(byte code, object content)> RoomCache = new List<(byte, object)>();

        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        public static Room CurrentRoom { get; set; }

        public static bool InRoom => CurrentRoom != null;

        public static bool IsMasterClient { get; set; }

        public static double Time => UnityEngine.Time.timeAsDouble;

        /// <summary>
        /// Nothing reaches any other client here and only the room cache list changes, whereas PUN
        /// also sends the event to the chosen receivers.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                return false;
            }
            if (raiseEventOptions.CachingOption == EventCaching.AddToRoomCache)
            {
                RoomCache.Add((eventCode, eventContent));
            }
            else if (raiseEventOptions.CachingOption == EventCaching.RemoveFromRoomCache)
            {
                RoomCache.RemoveAll(cached => cached.code == eventCode);
            }
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public List<Component> ObservedComponents;

        public int ViewID { get; set; }

        /// <summary>
        /// Runs every method of that name on this object's behaviours, with no [PunRPC] mark
        /// needed, and sends nothing. PUN requires the mark, sends the call over the network and,
        /// with AllBuffered, buffers it for players who join later.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] expected = method.GetParameters();
                    if (method.Name != methodName)
                    {
                        continue;
                    }
                    List<object> args = new List<object>(parameters);
                    if (expected.Length == args.Count + 1 && expected[expected.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                    {
                        args.Add(new PhotonMessageInfo());
                    }
                    if (expected.Length == args.Count)
                    {
                        method.Invoke(behaviour, args.ToArray());
                    }
                }
            }
        }
    }
}
