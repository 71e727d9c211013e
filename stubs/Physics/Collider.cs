// Engine stand-in: UnityEngine.Collider, BoxCollider, MeshCollider and PhysicMaterial: shapes as
// boxes in the collider's local space, with world bounds and an exact ray test against the box.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This stub keeps only a name. Unity's PhysicMaterial also has friction and bounciness
    /// settings, which are missing here.
    /// </summary>
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        internal bool m_IsTrigger;
        internal PhysicMaterial m_SharedMaterial;

        public bool enabled { get { return m_Enabled; } set { SetEnabled(value); } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public PhysicMaterial sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned bounds of the shape.</summary>
        public Bounds bounds
        {
            get
            {
                if (!LocalBox(out Vector3 c, out Vector3 size)) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = size * 0.5f;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(c), ext * 2f);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return IsLive && RayHit(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        /// <summary>The shape as a box in local space; false when there is no shape.</summary>
        internal virtual bool LocalBox(out Vector3 center, out Vector3 size) { center = size = Vector3.zero; return false; }

        /// <summary>Exact ray test against the (oriented) local box; a ray starting inside misses, as in the engine.</summary>
        internal bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (!LocalBox(out Vector3 c, out Vector3 size)) return false;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(origin) - c, d = w2l.MultiplyVector(direction), e = size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (Math.Abs(o[i]) > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = 1f;
            n = (transform.rotation * n).normalized;
            if (Vector3.Dot(n, direction) > 0f) n = -n;
            hit = new RaycastHit { m_Point = origin + direction * tmin, m_Normal = n, m_Distance = tmin, m_Collider = this };
            return true;
        }

        internal override bool IsLive { get { return base.IsLive && m_Enabled; } }
        internal override void OnEngineEnable() { Physics.AddCollider(this); }
        internal override void OnEngineDisable() { Physics.RemoveCollider(this); }
    }

    public class BoxCollider : Collider
    {
        internal Vector3 m_Center = Vector3.zero;
        internal Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool LocalBox(out Vector3 center, out Vector3 size) { center = m_Center; size = m_Size; return true; }
    }

    /// <summary>A mesh collider's shape is its mesh's bounds box (triangles are not tested).</summary>
    public class MeshCollider : Collider
    {
        /// <summary>
        /// Unity's MeshCollider exposes the mesh as the public sharedMesh property and has a convex
        /// option. This stub has neither.
        /// </summary>
        internal Mesh m_SharedMesh;

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            if (m_SharedMesh == null) { center = size = Vector3.zero; return false; }
            Bounds b = m_SharedMesh.bounds;
            center = b.center;
            size = b.size;
            return true;
        }
    }
}
