// Stand-in for UnityEngine.GameObject: components, active state, primitives; Awake runs when a component is added to an active object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere,
        Cylinder,
        Cube
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _dontDestroyOnLoad;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.Objects.Add(this);
        }

        public Transform transform { get; private set; }

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            foreach (MonoBehaviour behaviour in transform.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!value)
                {
                    behaviour._coroutines.Clear();
                }
                else if (behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.AwakeOnce();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            if (component is Transform replacement)
            {
                Transform old = transform;
                replacement.SetParent(old.parent, false);
                _components.Remove(old);
                old._destroyed = true;
                transform = replacement;
            }
            Attach(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.AwakeOnce();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T match && !component._destroyed)
                {
                    return match;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in _components)
            {
                if (component is T match && !component._destroyed)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Only a MeshRenderer and a collider are added here, while Unity's primitives also get
            // a MeshFilter holding the primitive mesh.
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
            {
                go.AddComponent<SphereCollider>();
            }
            else
            {
                // Unity gives cylinders and capsules a capsule collider; a box is close enough here.
                go.AddComponent<BoxCollider>();
            }
            return go;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            if (component is Collider collider)
            {
                Collider.All.Add(collider);
            }
        }
    }
}
