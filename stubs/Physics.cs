// Stand-in for Unity's physics (UnityEngine): colliders, rigidbodies, joints and the physics
// queries. Every enabled collider on an active object is its world-space box (the axis-aligned box
// around its local box). Queries honour layer masks and QueryTriggerInteraction and ignore
// colliders that the ray's start or the cast shape already overlaps. The physics step moves
// non-kinematic rigidbodies by their velocity (and gravity when useGravity), stopping at the first
// solid collider, and sends OnTriggerEnter/OnTriggerExit to both objects when a trigger starts or
// stops overlapping another collider where one of the two has a rigidbody.
// Left out: rotation, mass, friction, bounces, collision messages, continuous contact, joints'
// motion (joints only hold their settings), and rounded shapes (capsules and spheres are boxes).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal abstract Bounds LocalBox { get; }

        // The axis-aligned world box around the local box.
        public Bounds bounds { get { return transform.WorldBounds(LocalBox); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    // Along local y.
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2;

        internal override Bounds LocalBox
        {
            get { return new Bounds(center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2)); }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
    }

    public struct SoftJointLimitSpring
    {
        public float spring;
        public float damper;
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularYMotion, angularZMotion;
        public SoftJointLimitSpring linearLimitSpring;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;

        static HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide
                || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            List<Collider> found = new List<Collider>();
            foreach (GameObject go in GameObject.Live)
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (c.enabled && (triggers || !c.isTrigger)) found.Add(c);
            return found;
        }

        // Where a ray from o along the unit direction d enters box b within maxDistance; a start
        // inside or on the box is no hit.
        static bool RayBox(Vector3 o, Vector3 d, Bounds b, float maxDistance, out float distance, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            distance = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] <= b.min[i] || o[i] >= b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > enter) { enter = t1; axis = i; }
                exit = Mathf.Min(exit, t2);
            }
            if (axis < 0 || enter > exit || enter < 0 || enter > maxDistance) return false;
            distance = enter;
            normal[axis] = d[axis] > 0 ? -1 : 1;
            return true;
        }

        // Sweeps a box of the given half size from center along direction; hits in collider order.
        static List<RaycastHit> Sweep(Vector3 center, Vector3 half, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query, Collider skip = null)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders(layerMask, query))
            {
                Bounds b = c.bounds;
                if (c == skip || !RayBox(center, d, new Bounds(b.center, b.size + half * 2), maxDistance, out float distance, out Vector3 normal))
                    continue;
                Vector3 point = center + d * distance - Vector3.Scale(normal, half);
                hits.Add(new RaycastHit { distance = distance, normal = normal, collider = c,
                    point = Vector3.Min(Vector3.Max(point, b.min), b.max) });
            }
            return hits;
        }

        // The nearest hit: Sweep keeps collider order, as Unity's RaycastAll gives no set order.
        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Sweep(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Sweep(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        // The capsule through point1 and point2 is swept as the box around it.
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Bounds box = new Bounds(point1, Vector3.zero);
            box.Encapsulate(point2);
            Vector3 half = box.extents + Vector3.one * radius;
            return First(Sweep(box.center, half, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                if ((Vector3.Min(Vector3.Max(position, b.min), b.max) - position).sqrMagnitude < radius * radius) return true;
            }
            return false;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            for (int i = 0; i < 3; i++)
                if (a.min[i] >= b.max[i] || b.min[i] >= a.max[i]) return false;
            return true;
        }

        internal static void Simulate(float step)
        {
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body == null || body.isKinematic || !go.activeInHierarchy) continue;
                if (body.useGravity) body.velocity += gravity * step;
                Vector3 delta = body.velocity * step;
                float length = delta.magnitude;
                if (length < 1e-7f) continue;
                Collider own = go.GetComponent<Collider>();
                if (own != null && own.enabled && !own.isTrigger
                    && First(Sweep(own.bounds.center, own.bounds.extents, delta, length, ~0, QueryTriggerInteraction.Ignore, own), out RaycastHit hit))
                {
                    // Stops just short of the collider and keeps only the velocity along its face.
                    delta = delta / length * Mathf.Max(0, hit.distance - 0.001f);
                    body.velocity -= hit.normal * Mathf.Min(0, Vector3.Dot(body.velocity, hit.normal));
                }
                go.transform.position += delta;
            }
            UpdateTriggers();
        }

        static void UpdateTriggers()
        {
            List<Collider> all = Colliders(~0, QueryTriggerInteraction.Collide);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject
                        && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null)
                        && Overlap(a.bounds, b.bounds))
                        now.Add((a, b));
                }
            foreach ((Collider a, Collider b) in now)
                if (!Touching.Contains((a, b))) Exchange(a, b, "OnTriggerEnter");
            foreach ((Collider a, Collider b) in Touching)
                if (!now.Contains((a, b)) && a && b) Exchange(a, b, "OnTriggerExit");
            Touching = now;
        }

        static void Exchange(Collider a, Collider b, string message)
        {
            FrameDriver.SendTo(a.gameObject, message, b);
            FrameDriver.SendTo(b.gameObject, message, a);
        }

        internal static void Forget() { Touching.Clear(); }
    }
}
