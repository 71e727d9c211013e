// Engine stand-in: UnityEngine.Rigidbody, integrated at the fixed step (forces, gravity, drag,
// velocity and angular velocity move its transform), with ForceMode and RigidbodyInterpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    /// <summary>
    /// Unity also has Extrapolate. This stub stores the interpolation setting but never reads it,
    /// so transforms move only at the fixed step.
    /// </summary>
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

    public class Rigidbody : Component
    {
        internal Vector3 m_Velocity, m_AngularVelocity;
        /// <summary>
        /// Unity exposes maxAngularVelocity as a public property. In this stub the limit is fixed
        /// at its default of 7, which Integrate clamps to.
        /// </summary>
        internal float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f, m_MaxAngularVelocity = 7f;
        internal bool m_UseGravity = true, m_IsKinematic;
        internal RigidbodyInterpolation m_Interpolation;
        internal bool m_CenterSet, m_InertiaSet;
        internal Vector3 m_CenterOfMass, m_InertiaTensor;
        // Per-run state: what is pending for the next step.
        [NonSerialized] internal Vector3 m_Accel, m_DeltaV, m_AngularAccel, m_DeltaW;
        [NonSerialized] internal bool m_Sleeping, m_HasMovePosition, m_HasMoveRotation;
        [NonSerialized] internal Vector3 m_MovePosition;
        [NonSerialized] internal Quaternion m_MoveRotation;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; if (value != Vector3.zero) m_Sleeping = false; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; if (value != Vector3.zero) m_Sleeping = false; } }
        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
        public float drag { get { return m_Drag; } set { m_Drag = Mathf.Max(value, 0f); } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = Mathf.Max(value, 0f); } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public RigidbodyInterpolation interpolation { get { return m_Interpolation; } set { m_Interpolation = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        /// <summary>Local to the body's position and rotation; worked out from the colliders until set.</summary>
        public Vector3 centerOfMass
        {
            get { return m_CenterSet ? m_CenterOfMass : AutoCenterOfMass(); }
            set { m_CenterOfMass = value; m_CenterSet = true; }
        }
        public Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * centerOfMass; } }
        public void ResetCenterOfMass() { m_CenterSet = false; }

        /// <summary>Diagonal, in the body's axes; a solid box around the colliders until set.</summary>
        public Vector3 inertiaTensor
        {
            get { return m_InertiaSet ? m_InertiaTensor : AutoInertiaTensor(); }
            set { m_InertiaTensor = value; m_InertiaSet = true; }
        }
        public void ResetInertiaTensor() { m_InertiaSet = false; }

        /// <summary>
        /// Unity's Rigidbody also has AddTorque, AddForceAtPosition and AddRelativeForce, which
        /// this stub lacks.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Accel += force / m_Mass; break;
                case ForceMode.Acceleration: m_Accel += force; break;
                case ForceMode.Impulse: m_DeltaV += force / m_Mass; break;
                default: m_DeltaV += force; break;
            }
            if (force != Vector3.zero) m_Sleeping = false;
        }

        public void MovePosition(Vector3 position) { m_MovePosition = position; m_HasMovePosition = true; m_Sleeping = false; }
        public void MoveRotation(Quaternion rot) { m_MoveRotation = rot; m_HasMoveRotation = true; m_Sleeping = false; }

        /// <summary>
        /// Unity also puts a body to sleep by itself once it moves slowly enough. In this stub a
        /// body sleeps only when Sleep is called and stays asleep until a nonzero velocity, force
        /// or move wakes it.
        /// </summary>
        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = m_AngularVelocity = Vector3.zero;
            ClearPending();
        }
        public bool IsSleeping() { return m_Sleeping; }
        internal void Wake() { m_Sleeping = false; }

        internal override void OnEngineEnable() { Physics.AddBody(this); }
        internal override void OnEngineDisable() { Physics.RemoveBody(this); }

        void ClearPending() { m_Accel = m_DeltaV = m_AngularAccel = m_DeltaW = Vector3.zero; }

        /// <summary>One fixed step: pending moves, then forces, gravity and drag, then the transform moves.</summary>
        internal void Integrate(float dt, Vector3 gravity)
        {
            Transform t = transform;
            if (m_HasMovePosition) { t.position = m_MovePosition; m_HasMovePosition = false; }
            if (m_HasMoveRotation) { t.rotation = m_MoveRotation; m_HasMoveRotation = false; }
            if (m_IsKinematic || m_Sleeping) { ClearPending(); return; }
            m_Velocity += (m_Accel + (m_UseGravity ? gravity : Vector3.zero)) * dt + m_DeltaV;
            m_Velocity *= Mathf.Max(0f, 1f - m_Drag * dt);
            m_AngularVelocity += m_AngularAccel * dt + m_DeltaW;
            m_AngularVelocity *= Mathf.Max(0f, 1f - m_AngularDrag * dt);
            if (m_AngularVelocity.magnitude > m_MaxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * m_MaxAngularVelocity;
            ClearPending();
            Vector3 pos = t.position;
            float w = m_AngularVelocity.magnitude;
            if (w > 0f)
            {
                Vector3 com = worldCenterOfMass;
                Quaternion dq = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w);
                pos = com + dq * (pos - com);
                t.rotation = dq * t.rotation;
            }
            t.position = pos + m_Velocity * dt;
        }

        /// <summary>The live, solid colliders that belong to this body.</summary>
        List<Collider> Solids()
        {
            var list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (!c.m_IsTrigger && c.IsLive && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        Vector3 AutoCenterOfMass()
        {
            Vector3 sum = Vector3.zero;
            float total = 0f;
            int n = 0;
            Vector3 plain = Vector3.zero;
            foreach (Collider c in Solids())
            {
                if (!c.LocalBox(out Vector3 center, out Vector3 size)) continue;
                Vector3 wc = c.transform.TransformPoint(center);
                Vector3 s = Vector3.Scale(size, c.transform.lossyScale);
                float v = Math.Abs(s.x * s.y * s.z);
                sum += wc * v; total += v; plain += wc; n++;
            }
            if (n == 0) return Vector3.zero;
            Vector3 world = total > 0f ? sum / total : plain / n;
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        Vector3 AutoInertiaTensor()
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 pos = transform.position;
            bool any = false;
            var box = new Bounds();
            foreach (Collider c in Solids())
            {
                if (!c.LocalBox(out Vector3 center, out Vector3 size)) continue;
                Matrix4x4 m = c.transform.localToWorldMatrix;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = inv * (m.MultiplyPoint3x4(center + Vector3.Scale(corner, size)) - pos);
                    if (!any) { box = new Bounds(p, Vector3.zero); any = true; }
                    else box.Encapsulate(p);
                }
            }
            if (!any) return Vector3.one;
            Vector3 d = box.size;
            float k = m_Mass / 12f;
            return new Vector3(k * (d.y * d.y + d.z * d.z), k * (d.x * d.x + d.z * d.z), k * (d.x * d.x + d.y * d.y));
        }
    }
}
