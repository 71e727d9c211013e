// Engine stand-in: UnityEngine.Renderer, MeshRenderer and ParticleSystemRenderer: property
// holders with their own `enabled`; `material(s)` gives the renderer its own copies on first use,
// as the engine does. Nothing is drawn, so no renderer is ever visible.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        /// <summary>The slots holding this renderer's own copies (a clone starts without any).</summary>
        [NonSerialized] Material[] m_Instances;

        internal Renderer() { }

        public bool enabled { get { return m_Enabled; } set { SetEnabled(value); } }
        internal override bool IsLive { get { return m_Enabled && base.IsLive; } }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        public Material material
        {
            get { if (m_Materials.Length == 0) m_Materials = new Material[1]; return Instance(0); }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get
            {
                var all = new Material[m_Materials.Length];
                for (int i = 0; i < all.Length; i++) all[i] = Instance(i);
                return all;
            }
            set { sharedMaterials = value; }
        }

        Material Instance(int i)
        {
            Material shared = m_Materials[i];
            if (m_Instances != null && i < m_Instances.Length && !Object.IsNull(shared) && ReferenceEquals(m_Instances[i], shared)) return shared;
            Material own = Object.IsNull(shared) ? new Material(Shader.Find("Standard")) { name = "Default-Material" } : new Material(shared);
            own.name = own.name + " (Instance)";
            m_Materials = (Material[])m_Materials.Clone();
            m_Materials[i] = own;
            if (m_Instances == null || m_Instances.Length < m_Materials.Length) Array.Resize(ref m_Instances, m_Materials.Length);
            m_Instances[i] = own;
            return own;
        }

        /// <summary>World bounds: the mesh filter's mesh bounds around the transform, else a point.</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                // A renderer with no mesh filter, such as a ParticleSystemRenderer, gets a
                // zero-size box at its position. In Unity, a particle renderer's bounds enclose
                // its particles.
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Matrix4x4 m = t.localToWorldMatrix;
                var world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal MeshRenderer() { }
    }

    public class ParticleSystemRenderer : Renderer
    {
        internal ParticleSystemRenderer() { }
    }
}
