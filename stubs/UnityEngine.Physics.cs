// Stand-in for the game engine's physics: colliders (spheres and axis-aligned boxes, a capsule as a sphere of its
// radius), rigidbodies that hold their state but do not move by themselves, and the scene queries the mod makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "Ignore Raycast", 2 }, { "Environment", 8 }, { "Limb", 10 }, { "BigCorpse", 11 },
            { "EnemyTrigger", 12 }, { "Projectile", 14 }, { "Item", 22 }, { "Outdoors", 24 }
        };

        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int l) ? l : -1;

        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size * 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        /// <summary>
        /// This stub always returns the collider's transform. Unity returns the transform of the
        /// attached rigidbody when there is one, so a hit on a child collider of a body gives the
        /// body's transform there.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;

        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public class Collision
    {
        /// <summary>
        /// Stand-in only: the host's part builds the contact it plays.
        /// </summary>
        public Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }

        public GameObject gameObject => collider.gameObject;

        public Transform transform => collider.transform;

        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal virtual Vector3 HalfExtents => Vector3.zero;

        /// <summary>
        /// A radius for spheres and capsules, negative for boxes.
        /// </summary>
        internal virtual float Radius => -1f;

        public Bounds bounds => Radius >= 0 ? new Bounds(WorldCenter, Vector3.one * Radius * 2) : new Bounds(WorldCenter, HalfExtents * 2);

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter;
            if (Radius >= 0)
            {
                Vector3 d = position - c;
                return d.magnitude <= Radius ? position : c + d.normalized * Radius;
            }
            Vector3 h = HalfExtents;
            return new Vector3(Mathf.Clamp(position.x, c.x - h.x, c.x + h.x), Mathf.Clamp(position.y, c.y - h.y, c.y + h.y), Mathf.Clamp(position.z, c.z - h.z, c.z + h.z));
        }

        protected static float MaxScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float Radius => radius * MaxScale(transform);
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override float Radius => radius * MaxScale(transform);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // This stub changes velocity at once and never looks at isKinematic, constraints or
            // useGravity. Unity queues the force and applies it in its next physics step, and a
            // kinematic body ignores it.
            switch (mode)
            {
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                default:
                    velocity += force / mass * Time.fixedDeltaTime;
                    break;
            }
        }

        /// <summary>
        /// Casts the body's own collider along the direction, as a sphere (a box as the sphere around it).
        /// </summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] own = GetComponentsInChildren<Collider>(true);
            // Only the first enabled collider found is swept. Unity sweeps the colliders attached
            // to the body.
            Collider shape = own.FirstOrDefault(c => c.enabled);
            hitInfo = default;
            if (shape == null)
                return false;
            float radius = shape.Radius >= 0 ? shape.Radius : shape.HalfExtents.magnitude;
            return Physics.Cast(shape.WorldCenter, radius, direction, out hitInfo, maxDistance, Physics.DefaultRaycastLayers, queryTriggerInteraction, own);
        }
    }

    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction, null).Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction qti, Collider[] exclude)
        {
            bool triggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                && (triggers || !c.isTrigger) && (exclude == null || !exclude.Contains(c)));
        }

        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction qti, Collider[] exclude)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, qti, exclude))
            {
                if (CastOne(c, origin, radius, dir, out RaycastHit h) && h.distance <= maxDistance && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        private static bool CastOne(Collider c, Vector3 o, float r, Vector3 d, out RaycastHit hit)
        {
            hit = default;
            Vector3 center = c.WorldCenter;
            float t;
            Vector3 normal;
            if (c.Radius >= 0)
            {
                float rr = c.Radius + r;
                Vector3 m = o - center;
                float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - rr * rr;
                if (cc <= 0)
                    return false;
                float disc = b * b - cc;
                if (b > 0 || disc < 0)
                    return false;
                t = -b - Mathf.Sqrt(disc);
                normal = (o + d * t - center).normalized;
                hit.point = center + normal * c.Radius;
            }
            else
            {
                Vector3 h = c.HalfExtents + Vector3.one * r;
                Vector3 min = center - h, max = center + h;
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    float oi = Axis(o, i), di = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
                    if (Mathf.Abs(di) < 1e-8f)
                    {
                        if (oi < lo || oi > hi)
                            return false;
                        continue;
                    }
                    float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                    if (t1 > t2)
                        (t1, t2) = (t2, t1);
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        axis = i;
                    }
                    tMax = Mathf.Min(tMax, t2);
                }
                if (axis < 0 || tMin > tMax || tMin <= 0)
                    return false;
                t = tMin;
                float sign = -Mathf.Sign(Axis(d, axis));
                normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
                hit.point = o + d * t - normal * r;
            }
            hit.distance = t;
            hit.normal = normal;
            hit.collider = c;
            return true;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }
}
