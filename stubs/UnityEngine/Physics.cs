// Stand-in for Unity physics: raycasts against enabled non-trigger box and sphere colliders, and rigidbodies moved by velocity that stop at the first collider on the way.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int mask)
        {
            return new LayerMask { value = mask };
        }

        /// <summary>
        /// Only "Default" is known here and every other name gives -1, unlike Unity, which also
        /// knows its built-in layers such as "Ignore Raycast" and "UI" and any layers set up in the
        /// project.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == "Default" ? 0 : -1;
        }
    }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        // Distance along a unit direction to this collider's surface; no hit when the origin is inside, as in Unity.
        internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 scale = transform.lossyScale;
            Vector3 half = Vector3.Scale(size, scale) * 0.5f;
            Vector3 o = inverse * (origin - transform.TransformPoint(center));
            Vector3 d = inverse * direction;
            float[] oa = { o.x, o.y, o.z };
            float[] da = { d.x, d.y, d.z };
            float[] ha = { Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z) };
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(da[i]) < 1e-8f)
                {
                    if (oa[i] < -ha[i] || oa[i] > ha[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-ha[i] - oa[i]) / da[i];
                float t2 = (ha[i] - oa[i]) / da[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            if (axis < 0 || near > far || near < 0f)
            {
                return false;
            }
            float[] n = new float[3];
            n[axis] = da[axis] > 0f ? -1f : 1f;
            distance = near;
            normal = transform.rotation * new Vector3(n[0], n[1], n[2]);
            return true;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 center = transform.position;
            float r = WorldRadius;
            Vector3 toOrigin = origin - center;
            float c = toOrigin.sqrMagnitude - r * r;
            float b = Vector3.Dot(toOrigin, direction);
            if (c <= 0f || b > 0f || b * b - c < 0f)
            {
                return false;
            }
            distance = -b - Mathf.Sqrt(b * b - c);
            normal = (origin + direction * distance - center).normalized;
            return true;
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public bool useGravity { get; set; } = true;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// layerMask and queryTriggerInteraction are ignored here: every enabled collider on an
        /// active object is tested whatever its layer, and triggers are always skipped, while Unity
        /// honours both arguments.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool any = false;
            foreach (Collider collider in All())
            {
                if (collider.Intersect(ray.origin, ray.direction, out float distance, out Vector3 normal)
                    && distance <= maxDistance && (!any || distance < hitInfo.distance))
                {
                    any = true;
                    hitInfo = new RaycastHit { collider = collider, normal = normal, distance = distance };
                }
            }
            return any;
        }

        // Moves each rigidbody by its velocity; a body with a sphere collider stops that far short of what it meets.
        public static void Simulate(float step)
        {
            // angularVelocity is never applied, so bodies never rotate here, and no drag or mass
            // is taken into account, unlike Unity's simulation.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.useGravity)
                {
                    body.velocity += gravity * step;
                }
                Vector3 move = body.velocity * step;
                float length = move.magnitude;
                if (length < 1e-6f)
                {
                    continue;
                }
                SphereCollider shape = body.GetComponent<SphereCollider>();
                float radius = shape != null && shape.enabled ? shape.WorldRadius : 0f;
                Vector3 start = body.transform.position;
                Vector3 direction = move / length;
                if (Raycast(new Ray(start, direction), out RaycastHit hit, length + radius, ~0, QueryTriggerInteraction.Ignore))
                {
                    body.transform.position = start + direction * Mathf.Max(0f, hit.distance - radius) + hit.normal * 0.01f;
                    float into = Vector3.Dot(body.velocity, hit.normal);
                    if (into < 0f)
                    {
                        body.velocity -= hit.normal * into;
                    }
                }
                else
                {
                    body.transform.position = start + move;
                }
            }
        }

        private static IEnumerable<Collider> All()
        {
            foreach (Collider collider in Collider.All.ToArray())
            {
                if (collider.enabled && !collider.isTrigger && collider.gameObject.activeInHierarchy)
                {
                    yield return collider;
                }
            }
        }
    }
}
