// Engine stand-in: UnityEngine.Physics, plainly: ray casts against the live colliders, the fixed
// step (bodies integrate, overlapping world boxes are pushed apart along the axis they met on) and
// the trigger and collision messages; with RaycastHit, Collision, ContactPoint, QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This stub lacks Unity's Collide value. In Unity, UseGlobal follows
    /// Physics.queriesHitTriggers; here any value other than Ignore always hits triggers.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }

    /// <summary>
    /// Unity's RaycastHit also offers a collider property. This stub keeps the collider privately
    /// and exposes only point, normal, distance, rigidbody and transform.
    /// </summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_Other;

        public Vector3 point { get { return m_Point; } }
        /// <summary>Points from the other collider towards this one.</summary>
        public Vector3 normal { get { return m_Normal; } }
        public Collider otherCollider { get { return m_Other; } }
    }

    /// <summary>What the receiver hit: the contacts with the other collider, and the other's velocity relative to the receiver's.</summary>
    public class Collision
    {
        /// <summary>
        /// Unity's Collision also offers gameObject, collider, rigidbody, transform and impulse,
        /// and can hold several contacts. This stub gives only relativeVelocity and, from Resolve,
        /// a single contact point.
        /// </summary>
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public static class Physics
    {
        const int k_DefaultRaycastLayers = ~(1 << 2);
        const float k_Touch = 1e-4f;
        static readonly Vector3 k_Gravity = new Vector3(0f, -9.81f, 0f);

        static Vector3 s_Gravity = k_Gravity;
        static List<Collider> s_Colliders = new List<Collider>();
        static List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();
        static List<Pair> s_PairOrder = new List<Pair>();

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        internal static void AddCollider(Collider c) { if (!s_Colliders.Contains(c)) s_Colliders.Add(c); }
        internal static void RemoveCollider(Collider c) { s_Colliders.Remove(c); }
        internal static void AddBody(Rigidbody rb) { if (!s_Bodies.Contains(rb)) s_Bodies.Add(rb); }
        internal static void RemoveBody(Rigidbody rb) { s_Bodies.Remove(rb); }

        internal static void Reset()
        {
            s_Gravity = k_Gravity;
            s_Colliders = new List<Collider>();
            s_Bodies = new List<Rigidbody>();
            s_Pairs = new Dictionary<long, Pair>();
            s_PairOrder = new List<Pair>();
        }

        // ---- queries ----
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = k_DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = default(RaycastHit);
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits) if (h.m_Distance < hitInfo.m_Distance) hitInfo = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = k_DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = k_DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits.ToArray();
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f || float.IsNaN(len)) return hits;
            Vector3 d = direction / len;
            bool triggers = q != QueryTriggerInteraction.Ignore;
            foreach (Collider c in s_Colliders)
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.m_IsTrigger && !triggers || !c.IsLive) continue;
                if (c.RayHit(origin, d, maxDistance, out RaycastHit hit)) hits.Add(hit);
            }
            return hits;
        }

        // ---- pairs ----
        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        // ---- the fixed step ----
        sealed class Entry
        {
            public Collider c;
            public Rigidbody body;
            public Vector3 min, max;
        }

        sealed class Pair
        {
            public long key;
            public Collider a, b;
            public Rigidbody bodyA, bodyB;
            public bool trigger;
            public Collision forA, forB;
        }

        static bool Dynamic(Rigidbody rb) { return rb != null && !rb.m_IsKinematic; }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in s_Bodies.ToArray())
                if (rb.IsLive) rb.Integrate(dt, s_Gravity);

            var entries = new List<Entry>();
            var byBody = new Dictionary<Rigidbody, List<Entry>>(ReferenceEqualityComparer.Instance);
            foreach (Collider c in s_Colliders.ToArray())
            {
                if (!c.IsLive || !c.LocalBox(out _, out _)) continue;
                Bounds b = c.bounds;
                var e = new Entry { c = c, body = c.attachedRigidbody, min = b.min, max = b.max };
                entries.Add(e);
                if (e.body == null) continue;
                if (!byBody.TryGetValue(e.body, out List<Entry> list)) byBody[e.body] = list = new List<Entry>();
                list.Add(e);
            }

            var pairs = new Dictionary<long, Pair>();
            var order = new List<Pair>();
            // Unlike Unity, this loop does not consult a layer collision matrix, so colliders on
            // any layers can pair. Shapes are compared only as axis-aligned world boxes, so
            // rotated boxes touch by their enclosing bounds.
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                if (a.body == null) continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (j == i || b.body != null && j < i || ReferenceEquals(a.body, b.body)) continue;
                    bool trigger = a.c.m_IsTrigger || b.c.m_IsTrigger;
                    if (!trigger && !Dynamic(a.body) && !Dynamic(b.body)) continue;
                    if (!Touching(a, b)) continue;
                    var p = new Pair { key = Key(a.c, b.c), a = a.c, b = b.c, bodyA = a.body, bodyB = b.body, trigger = trigger };
                    if (!trigger) Resolve(p, a, b, byBody, dt);
                    pairs[p.key] = p;
                    order.Add(p);
                }
            }

            List<Pair> old = s_PairOrder;
            Dictionary<long, Pair> oldPairs = s_Pairs;
            s_Pairs = pairs;
            s_PairOrder = order;
            foreach (Pair p in order) Send(p, oldPairs.ContainsKey(p.key) ? "Stay" : "Enter");
            foreach (Pair p in old) if (!pairs.ContainsKey(p.key)) Send(p, "Exit");
        }

        static bool Touching(Entry a, Entry b)
        {
            for (int k = 0; k < 3; k++)
                if (Math.Min(a.max[k] - b.min[k], b.max[k] - a.min[k]) < -k_Touch) return false;
            return true;
        }

        /// <summary>Pushes the pair apart along the axis on which they met (of the axes on which this
        /// step's approach closed a gap, the one closed last; for a pair already touching, the axis
        /// of shallowest overlap), shared by mass between two moving bodies, and takes away their
        /// approach speed along that axis.</summary>
        static void Resolve(Pair p, Entry a, Entry b, Dictionary<Rigidbody, List<Entry>> byBody, float dt)
        {
            // Unity's solver also applies friction and bounciness from the physic materials and
            // turns bodies at the contact. Here no material is read and only linear velocity
            // changes, along one world axis.
            bool dynA = Dynamic(a.body), dynB = Dynamic(b.body);
            Vector3 va = dynA ? a.body.m_Velocity : Vector3.zero;
            Vector3 vb = dynB ? b.body.m_Velocity : Vector3.zero;
            int axis = 0;
            float depth = float.PositiveInfinity, met = 0f;
            for (int k = 0; k < 3; k++)
            {
                float o = Math.Min(a.max[k] - b.min[k], b.max[k] - a.min[k]);
                float side = a.min[k] + a.max[k] >= b.min[k] + b.max[k] ? 1f : -1f;
                float closed = -(va[k] - vb[k]) * side * dt;
                float at = closed > 0f && closed > o ? 1f - o / closed : 0f;
                if (at > met || met == 0f && o < depth) { depth = o; axis = k; met = at; }
            }
            Vector3 n = Vector3.zero, nb = Vector3.zero;
            n[axis] = a.min[axis] + a.max[axis] >= b.min[axis] + b.max[axis] ? 1f : -1f;
            nb[axis] = -n[axis];

            float shareA = dynA ? 1f : 0f, shareB = dynB ? 1f : 0f;
            if (dynA && dynB)
            {
                shareA = b.body.m_Mass / (a.body.m_Mass + b.body.m_Mass);
                shareB = 1f - shareA;
                bool awakeA = !a.body.m_Sleeping, awakeB = !b.body.m_Sleeping;
                if (awakeA) b.body.Wake();
                if (awakeB) a.body.Wake();
            }
            if (depth > 0f)
            {
                if (shareA > 0f) Move(a.body, n * (depth * shareA), byBody);
                if (shareB > 0f) Move(b.body, -n * (depth * shareB), byBody);
            }
            // The contact lies on the face where the two now touch, amid their overlap across it.
            Vector3 point = (Vector3.Max(a.min, b.min) + Vector3.Min(a.max, b.max)) * 0.5f;
            point[axis] = n[axis] > 0f ? a.min[axis] : a.max[axis];
            p.forA = new Collision { m_RelativeVelocity = vb - va, m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = n, m_Other = b.c } } };
            p.forB = new Collision { m_RelativeVelocity = va - vb, m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = nb, m_Other = a.c } } };
            float vn = Vector3.Dot(va - vb, n);
            if (vn >= 0f) return;
            if (shareA > 0f && !a.body.m_Sleeping) a.body.m_Velocity -= n * (vn * shareA);
            if (shareB > 0f && !b.body.m_Sleeping) b.body.m_Velocity += n * (vn * shareB);
        }

        static void Move(Rigidbody rb, Vector3 delta, Dictionary<Rigidbody, List<Entry>> byBody)
        {
            rb.transform.position += delta;
            foreach (Entry e in byBody[rb]) { e.min += delta; e.max += delta; }
        }

        static void Send(Pair p, string phase)
        {
            if (p.trigger)
            {
                SendTo(p.a, p.bodyA, "OnTrigger" + phase, p.b);
                SendTo(p.b, p.bodyB, "OnTrigger" + phase, p.a);
            }
            else
            {
                SendTo(p.a, p.bodyA, "OnCollision" + phase, p.forA);
                SendTo(p.b, p.bodyB, "OnCollision" + phase, p.forB);
            }
        }

        /// <summary>The collider's object hears of it, and the body's object too when the body is on a
        /// parent; objects that are gone or inactive hear nothing.</summary>
        static void SendTo(Collider c, Rigidbody body, string message, object arg)
        {
            GameObject go = c.gameObject;
            if (go != null && go.activeInHierarchy) Messages.Send(go, message, arg, true, SendMessageOptions.DontRequireReceiver);
            GameObject bgo = body != null ? body.gameObject : null;
            if (bgo != null && bgo != go && bgo.activeInHierarchy) Messages.Send(bgo, message, arg, true, SendMessageOptions.DontRequireReceiver);
        }
    }
}
