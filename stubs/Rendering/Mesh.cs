// Engine stand-in: UnityEngine.Mesh (vertex arrays, sub-meshes, bounds kept from the vertices,
// RecalculateNormals) and MeshFilter (`mesh` gives the filter its own copy on first use).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        internal override void OnCloned(Object original) { m_SubMeshes = new List<int[]>(m_SubMeshes); }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public Color32[] colors32
        {
            get { return Array.ConvertAll(m_Colors, c => (Color32)c); }
            set { m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
        }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > Math.Max(value, 0)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            // No index is checked against the vertex count here. Unity refuses triangles that
            // refer to vertices out of range and logs an error.
            set { m_SubMeshes = new List<int[]> { Copy(value) }; }
        }
        public int[] GetTriangles(int submesh) { return Copy(m_SubMeshes[submesh]); }
        public void SetTriangles(int[] triangles, int submesh)
        {
            // An out-of-range submesh silently adds empty sub-meshes up to it here. Unity logs an
            // error for a submesh index at or past subMeshCount.
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = Copy(triangles);
        }

        /// <summary>
        /// keepVertexLayout is ignored. Unity keeps the mesh's vertex attribute layout when it is
        /// true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0];
            m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default(Bounds);
        }
        /// <summary>
        /// Empty body: Unity sets the mesh up for frequent updates, but nothing changes here.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the average of the normals of the faces that use it.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]).normalized;
                    sum[a] += n; sum[b] += n; sum[c] += n;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            m_Normals = sum;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        /// <summary>The copy this filter made for itself (a clone starts without one).</summary>
        [NonSerialized] Mesh m_Instance;

        internal MeshFilter() { }

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && ReferenceEquals(m_Mesh, m_Instance)) return m_Mesh;
                if (m_Mesh == null) m_Mesh = new Mesh();
                else
                {
                    Mesh copy = Object.Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                }
                m_Instance = m_Mesh;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instance = value; }
        }
    }
}
