// Stand-in for Unity's player loop and clock: a host calls EngineLoop.Step() for one frame (Start, FixedUpdate, physics, Update, coroutines, OnGUI, frame-end destroys).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<(Object target, float due)> PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Every call is one frame of exactly 0.02 s, with one FixedUpdate, one physics step and
        /// one OnGUI pass. In Unity, frame lengths vary, FixedUpdate may run zero or several times
        /// a frame, and OnGUI runs at least twice, for layout and repaint.
        /// </summary>
        public static void Step()
        {
            Time.time += Time.deltaTime;
            ForEachBehaviour(b =>
            {
                if (!b._started)
                {
                    b._started = true;
                    if (Call(b, "Start") is System.Collections.IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            });
            ForEachBehaviour(b => Call(b, "FixedUpdate"));
            Physics.Simulate(Time.fixedDeltaTime);
            ForEachBehaviour(b => Call(b, "Update"));
            foreach (GameObject go in Objects.ToArray())
            {
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                {
                    foreach (Coroutine coroutine in behaviour._coroutines.ToArray())
                    {
                        if (!behaviour._destroyed && go.activeInHierarchy && !coroutine.Advance())
                        {
                            behaviour._coroutines.Remove(coroutine);
                        }
                    }
                }
            }
            GUI.Drawn.Clear();
            ForEachBehaviour(b => Call(b, "OnGUI"));
            foreach ((Object target, float due) in PendingDestroys.ToArray())
            {
                if (due <= Time.time)
                {
                    PendingDestroys.Remove((target, due));
                    DestroyNow(target);
                }
            }
        }

        public static void Run(float seconds)
        {
            for (int frame = Mathf.RoundToInt(seconds / Time.deltaTime); frame > 0; frame--)
            {
                Step();
            }
        }

        internal static object Call(MonoBehaviour behaviour, string method)
        {
            Type type = behaviour.GetType();
            if (!Methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[(type, method)] = info;
            }
            try
            {
                return info?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }
            if (target is GameObject go)
            {
                for (int i = go.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyNow(go.transform.GetChild(i).gameObject);
                }
                foreach (Component component in go._components.ToArray())
                {
                    DestroyNow(component);
                }
                go.transform.Detach();
                Objects.Remove(go);
            }
            else if (target is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour._awoken)
                {
                    Call(behaviour, "OnDestroy");
                    behaviour._coroutines.Clear();
                }
                if (component is Collider collider)
                {
                    Collider.All.Remove(collider);
                }
                if (!(component is Transform))
                {
                    component.gameObject._components.Remove(component);
                }
            }
            target._destroyed = true;
        }

        private static void ForEachBehaviour(Action<MonoBehaviour> action)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                {
                    if (behaviour.isActiveAndEnabled && !behaviour._destroyed)
                    {
                        action(behaviour);
                    }
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always the fixed 0.02 s here, whereas in Unity deltaTime is the measured length
        /// of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;

        public static float unscaledDeltaTime => fixedDeltaTime;

        public static float fixedDeltaTime => 0.02f;

        public static float time { get; internal set; }

        public static double timeAsDouble => time;
    }
}
