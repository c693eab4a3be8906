// Stand-in for Unity: colliders as spheres and boxes, layer masks, overlap and ray queries, trigger
// messages, a character controller that walks on the ground plane, and a spinning rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class LayerMask
    {
        public static int NameToLayer(string layerName) { return Engine.layers.TryGetValue(layerName, out int i) ? i : -1; }
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public abstract class Collider : Component
    {
        static int counter;
        internal readonly int id = ++counter;
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy && gameObject.inScene; } }

        internal abstract bool OverlapsSphere(Vector3 center, float radius);
        internal abstract bool OverlapsBox(Vector3 center, Vector3 halfExtents);
        /// <summary>Distance along the unit direction at which the ray enters the shape, or -1.</summary>
        internal abstract float RayDistance(Vector3 origin, Vector3 dir);
        internal abstract bool Overlaps(Collider other);
    }

    /// <summary>The sphere shape shared by SphereCollider and CharacterController.</summary>
    public abstract class SphereShapeCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override bool OverlapsSphere(Vector3 c, float r)
        {
            float d = WorldRadius + r;
            return (WorldCenter - c).sqrMagnitude <= d * d;
        }

        internal override bool OverlapsBox(Vector3 c, Vector3 half)
        {
            Vector3 p = WorldCenter;
            float dx = Math.Max(Math.Abs(p.x - c.x) - half.x, 0);
            float dy = Math.Max(Math.Abs(p.y - c.y) - half.y, 0);
            float dz = Math.Max(Math.Abs(p.z - c.z) - half.z, 0);
            return dx * dx + dy * dy + dz * dz <= WorldRadius * WorldRadius;
        }

        internal override float RayDistance(Vector3 origin, Vector3 dir)
        {
            Vector3 m = origin - WorldCenter;
            float b = Vector3.Dot(m, dir);
            float c = m.sqrMagnitude - WorldRadius * WorldRadius;
            // As in Unity, a ray that starts inside a collider does not hit it.
            if (c <= 0)
                return -1;
            float disc = b * b - c;
            if (b > 0 || disc < 0)
                return -1;
            return -b - (float)Math.Sqrt(disc);
        }

        internal override bool Overlaps(Collider other) { return other.OverlapsSphere(WorldCenter, WorldRadius); }
    }

    public class SphereCollider : SphereShapeCollider { }

    /// <summary>An axis-aligned box in world space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        Vector3 Half
        {
            get
            {
                // Rotation is ignored, so the box stays axis-aligned, while Unity's BoxCollider
                // turns with its transform.
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal override bool OverlapsSphere(Vector3 c, float r)
        {
            Vector3 p = WorldCenter, h = Half;
            float dx = Math.Max(Math.Abs(c.x - p.x) - h.x, 0);
            float dy = Math.Max(Math.Abs(c.y - p.y) - h.y, 0);
            float dz = Math.Max(Math.Abs(c.z - p.z) - h.z, 0);
            return dx * dx + dy * dy + dz * dz <= r * r;
        }

        internal override bool OverlapsBox(Vector3 c, Vector3 half)
        {
            Vector3 p = WorldCenter, h = Half;
            return Math.Abs(p.x - c.x) <= h.x + half.x && Math.Abs(p.y - c.y) <= h.y + half.y && Math.Abs(p.z - c.z) <= h.z + half.z;
        }

        internal override float RayDistance(Vector3 origin, Vector3 dir)
        {
            Vector3 p = WorldCenter, h = Half;
            float near = 0, far = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            float[] lo = { p.x - h.x, p.y - h.y, p.z - h.z }, hi = { p.x + h.x, p.y + h.y, p.z + h.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return -1;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                    return -1;
            }
            return near > 0 ? near : -1;
        }

        internal override bool Overlaps(Collider other) { return other.OverlapsBox(WorldCenter, Half); }
    }

    public class CharacterController : SphereShapeCollider
    {
        /// <summary>
        /// Unlike Unity's CharacterController, which is a capsule, this stub treats it as a sphere
        /// of the given radius, and height plays no part in any overlap or ray test.
        /// </summary>
        public float height { get; set; } = 2f;

        /// <summary>Moves by speed times deltaTime on the ground plane; the y part is dropped.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            if (!enabled)
                return false;
            // Unity's SimpleMove also applies gravity, stops at colliders and returns whether it
            // is grounded; this stub moves through everything and returns true whenever it is
            // enabled.
            transform.position += new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
            return true;
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        /// <summary>Unity's default angular drag: the spin slows by this share each second.</summary>
        const float AngularDrag = 0.05f;
        [NonSerialized] Vector3 pendingAcceleration;
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 angularVelocity { get; set; }

        /// <summary>The torque, in the body's own axes, is applied at the next physics step.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // The mode is ignored and mass plays no part, so every torque acts as an acceleration
            // at the next step; in Unity, Impulse and VelocityChange act at once and Force is
            // divided by inertia.
            pendingAcceleration += transform.rotation * torque;
        }

        internal void Step()
        {
            Vector3 w = (angularVelocity + pendingAcceleration * Time.fixedDeltaTime) * (1f / (1f + Time.fixedDeltaTime * AngularDrag));
            pendingAcceleration = Vector3.zero;
            if (w.magnitude > maxAngularVelocity)
                w = w.normalized * maxAngularVelocity;
            angularVelocity = w;
        }
    }

    public static class Physics
    {
        public const int AllLayers = ~0;
        internal static readonly HashSet<int> ignored = new HashSet<int>();
        static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        static int PairKey(int a, int b) { return Math.Min(a, b) * 32 + Math.Max(a, b); }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
                ignored.Add(PairKey(layer1, layer2));
            else
                ignored.Remove(PairKey(layer1, layer2));
        }

        static bool InMask(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        static List<Collider> LiveColliders(int mask)
        {
            var list = new List<Collider>();
            foreach (Component c in Engine.physical)
            {
                if (c is Collider col && col.Live && InMask(col, mask))
                    list.Add(col);
            }
            return list;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return LiveColliders(layerMask).FindAll(c => c.OverlapsSphere(position, radius)).ToArray();
        }

        /// <summary>Fills results up to its length and returns how many were put in.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            // The orientation argument is ignored here, unlike Unity, which rotates the query box
            // by it.
            return LiveColliders(layerMask).FindAll(c => c.OverlapsBox(center, halfExtents)).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders(layerMask))
            {
                float d = c.RayDistance(origin, dir);
                if (d >= 0 && d <= maxDistance)
                    hits.Add(new RaycastHit { distance = d, collider = c });
            }
            // Unity gives RaycastAll hits in no set order; this stub sorts them nearest first.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            return RaycastAll(origin, direction, maxDistance, layerMask).Length > 0;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = AllLayers)
        {
            return Raycast(start, end - start, (end - start).magnitude, layerMask);
        }

        /// <summary>
        /// One physics step: rigidbodies take their torques, and a trigger that starts or stops
        /// overlapping another collider sends OnTriggerEnter or OnTriggerExit to both objects.
        /// </summary>
        internal static void Step()
        {
            foreach (Component c in Engine.physical.ToArray())
            {
                if (c is Rigidbody body && !body.destroyed && body.gameObject.activeInHierarchy && body.gameObject.inScene)
                    body.Step();
            }
            List<Collider> all = LiveColliders(AllLayers);
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Unity sends trigger messages only when the pair includes a Rigidbody or
                    // CharacterController, and also sends OnTriggerStay; this stub needs neither
                    // and sends only enter and exit.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject
                        && !ignored.Contains(PairKey(a.gameObject.layer, b.gameObject.layer)) && a.Overlaps(b))
                        now.Add(a.id < b.id ? new KeyValuePair<Collider, Collider>(a, b) : new KeyValuePair<Collider, Collider>(b, a));
                }
            }
            foreach (var pair in now)
            {
                if (!touching.Contains(pair))
                {
                    Engine.SendToObject(pair.Key.gameObject, "OnTriggerEnter", pair.Value);
                    Engine.SendToObject(pair.Value.gameObject, "OnTriggerEnter", pair.Key);
                }
            }
            foreach (var pair in touching)
            {
                if (!now.Contains(pair) && !pair.Key.destroyed && !pair.Value.destroyed)
                {
                    Engine.SendToObject(pair.Key.gameObject, "OnTriggerExit", pair.Value);
                    Engine.SendToObject(pair.Value.gameObject, "OnTriggerExit", pair.Key);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
