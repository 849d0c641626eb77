// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and coroutines (yield return null = next frame, WaitForSeconds by game time).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        /// <summary>
        /// Components on inactive objects are returned here too, whereas Unity's
        /// GetComponentInParent without includeInactive skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform current, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !current.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(current.gameObject.GetComponents<T>());
            for (int i = 0; i < current.childCount; i++)
            {
                Collect(current.GetChild(i), includeInactive, found);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            if (coroutine.Advance())
            {
                _coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal void AwakeOnce()
        {
            if (!_awoken)
            {
                _awoken = true;
                EngineLoop.Call(this, "Awake");
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private float _resumeAt;
        private float _advancedAt = -1f;

        internal Coroutine(IEnumerator routine)
        {
            _stack.Push(routine);
        }

        // Runs up to the next yield once a frame: a coroutine started this frame waits for the next one.
        internal bool Advance()
        {
            if (Time.time < _resumeAt || _advancedAt == Time.time)
            {
                return true;
            }
            _advancedAt = Time.time;
            try
            {
                while (_stack.Count > 0)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    switch (top.Current)
                    {
                        case IEnumerator nested:
                            _stack.Push(nested);
                            continue;
                        case WaitForSeconds wait:
                            _resumeAt = Time.time + wait._seconds;
                            return true;
                        // Anything else, including a Coroutine returned by StartCoroutine, waits
                        // only one frame here. In Unity, yielding a Coroutine waits until that
                        // coroutine has finished.
                        default:
                            return true;
                    }
                }
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
                _stack.Clear();
            }
            return false;
        }
    }
}
