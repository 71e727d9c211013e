/*
 * Writes a planar projection into the second UV channel of every mesh under a root that uses a
 * given material, so all those parts share one uv2 layout. Matching vertices are brought into the
 * root's local space to find a shared bounding box, and each vertex is mapped from its x and z
 * position. The lower a vertex sits in y, the farther from the centre it is spread. The static
 * Generate returns the mesh instances it wrote for the caller to destroy, while the instance
 * Generate keeps them in its lists and destroys stale ones on the next run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class DecalUVs : MonoBehaviour
{
    /// <summary>
    /// Renderers whose shared material equals this are processed; null selects every child
    /// MeshRenderer.
    /// </summary>
    public Material material;
    /// <summary>
    /// Assigned in place of material on matched renderers, so a later pass no longer matches them
    /// by material.
    /// </summary>
    public Material replacementMaterial;
    /// <summary>
    /// Parallel lists: meshes[i] belongs to Renderers[i], and the instance Generate rebuilds both.
    /// </summary>
    public List<Mesh> meshes = new List<Mesh>();
    public List<MeshRenderer> Renderers = new List<MeshRenderer>();

    /// <summary>
    /// When true, the static Generate also writes a wireframe PNG of the generated UVs.
    /// </summary>
    public static bool exports = false;

    public static Mesh[] Generate(Transform root, Material material, Material replacementMaterial)
    {
        List<Mesh> meshes = new List<Mesh>();
        List<MeshRenderer> Renderers = new List<MeshRenderer>();
        // GetComponentsInChildren includes root's own renderer and, by default, skips inactive
        // children.
        MeshRenderer[] rendererList = root.GetComponentsInChildren<MeshRenderer>();

        //Get all meshes
        for (int i = 0; i < rendererList.Length; i++)
        {
            if (material == null)
            {
                // Reading MeshFilter.mesh gives a per-object mesh instance, so writing uv2 below
                // leaves the shared asset alone; each renderer needs a MeshFilter.
                meshes.Add(rendererList[i].GetComponent<MeshFilter>().mesh);
                Renderers.Add(rendererList[i]);
            }
            else
            {
                if (rendererList[i].sharedMaterial == material)
                {
                    meshes.Add(rendererList[i].GetComponent<MeshFilter>().mesh);
                    Renderers.Add(rendererList[i]);
                    if (replacementMaterial)
                    {
                        // Assigning .material rather than sharedMaterial gives this renderer its
                        // own material instance.
                        rendererList[i].material = replacementMaterial;
                    }
                }
            }
        }

        List<Vector3> verts = new List<Vector3>();

        // The bounds start inverted at ±20000 so the first vertex sets both ends; with no matched
        // meshes they stay inverted and no UVs are produced.
        Vector3 max = new Vector3(-20000, -20000, -20000);
        Vector3 min = new Vector3(20000, 20000, 20000);
        for (int i = 0; i < meshes.Count; i++)
        {
            Vector3[] vertices = meshes[i].vertices;
            for (int v = 0; v < vertices.Length; v++)
            {
                Vector3 vertpos = vertices[v];
                // Mesh-local to world to root-local, so all parts share one coordinate frame
                // whatever their own transforms are.
                vertpos = Renderers[i].transform.TransformPoint(vertpos);
                vertpos = root.InverseTransformPoint(vertpos);

                //min/max
                if (vertpos.x > max.x)
                    max.x = vertpos.x;
                if (vertpos.x < min.x)
                    min.x = vertpos.x;

                if (vertpos.y > max.y)
                    max.y = vertpos.y;
                if (vertpos.y < min.y)
                    min.y = vertpos.y;

                if (vertpos.z > max.z)
                    max.z = vertpos.z;
                if (vertpos.z < min.z)
                    min.z = vertpos.z;


                // verts follows mesh order, then vertex order, which the write-back loop below
                // relies on.
                verts.Add(vertpos);
            }
        }

        Vector2[] uv = new Vector2[verts.Count];
        for (int u = 0; u < uv.Length; u++)
        {
            Vector3 vertex = verts[u];
            // zoom is 1 at the highest vertex and 2 at the lowest. For a vertex at the far right
            // (InverseLerp 1), x = 0.5*1/2+0.5 = 0.75 at the top and 0.5*2/2+0.5 = 1.0 at the
            // bottom, while the centre stays 0.5 at any height.
            float zoom = Mathf.InverseLerp(max.y, min.y, vertex.y) + 1.0f;

            float x = Mathf.InverseLerp(min.x, max.x, vertex.x) - 0.5f;
            x *= zoom;
            x /= 2.0f;
            x += 0.5f;
            x = Mathf.Clamp01(x);

            // The second UV axis comes from z, so the projection looks along the y axis.
            float y = Mathf.InverseLerp(min.z, max.z, vertex.z) - 0.5f;
            y *= zoom;
            y /= 2.0f;
            y += 0.5f;
            y = Mathf.Clamp01(y);

            uv[u] = new Vector2(x, y);
        }

        // stepper walks uv in the same order verts was filled, and it stays aligned only while
        // each mesh's uv array has one entry per vertex.
        int stepper = 0;
        for (int i = 0; i < meshes.Count; i++)
        {
            Vector2[] meshuv = meshes[i].uv;
            for (int u = 0; u < meshuv.Length; u++)
            {
                meshuv[u] = uv[stepper];
                stepper++;
            }

            // Mesh.uv returns a copy, so the projection lands only in uv2 and the original uv
            // channel is unchanged.
            meshes[i].uv2 = meshuv;
        }

        if (exports)
        {
            // Draws each triangle's edges at the projected UVs into a 1024x1024 texture; stp
            // offsets mesh-local triangle indices into the combined uv array.
            Texture2D exptex = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
            int stp = 0;
            for (int i = 0; i < meshes.Count; i++)
            {
                int[] triangles = meshes[i].triangles;
                for (int t = 0; t < triangles.Length; t += 3)
                {
                    int p1 = triangles[t];
                    int p2 = triangles[t + 1];
                    int p3 = triangles[t + 2];

                    int p1u = Mathf.Clamp(Mathf.RoundToInt(uv[p1 + stp].x * 1023), 0, 1023);
                    int p1v = Mathf.Clamp(Mathf.RoundToInt(uv[p1 + stp].y * 1023), 0, 1023);
                    int p2u = Mathf.Clamp(Mathf.RoundToInt(uv[p2 + stp].x * 1023), 0, 1023);
                    int p2v = Mathf.Clamp(Mathf.RoundToInt(uv[p2 + stp].y * 1023), 0, 1023);
                    int p3u = Mathf.Clamp(Mathf.RoundToInt(uv[p3 + stp].x * 1023), 0, 1023);
                    int p3v = Mathf.Clamp(Mathf.RoundToInt(uv[p3 + stp].y * 1023), 0, 1023);

                    TextureDrawLine.DrawLine(exptex, p1u, p1v, p2u, p2v, Color.white);
                    TextureDrawLine.DrawLine(exptex, p2u, p2v, p3u, p3v, Color.white);
                    TextureDrawLine.DrawLine(exptex, p3u, p3v, p1u, p1v, Color.white);
                }

                stp += meshes[i].vertexCount;
            }
            // Written into Application.dataPath as the root object's name with a .png extension.
            File.WriteAllBytes(Application.dataPath + "/" + root.name + ".png", exptex.EncodeToPNG());
        }

        // The caller owns these mesh instances and must destroy them.
        return meshes.ToArray();
    }

    /// <summary>
    /// Same projection as the static overload, but rooted at this transform and tracking its meshes
    /// in the fields.
    /// </summary>
    public void Generate(bool export = false)
    {
        //Destroy previous meshes that are no longer assigned
        for (int i = 0; i < meshes.Count; i++)
        {
            // A filter counts as missing if the renderer list is shorter or the renderer was
            // destroyed.
            MeshFilter filter = i < Renderers.Count && Renderers[i] != null ? Renderers[i].GetComponent<MeshFilter>() : null;
            // Meshes no longer assigned to their filter are destroyed; ones still in use are kept
            // and picked up again below.
            if (meshes[i] != null && (filter == null || filter.sharedMesh != meshes[i]))
            {
                DestroyImmediate(meshes[i]);
            }
        }
        // Copied before clearing so that renderers matched last time stay selected even though
        // their material was already replaced.
        List<MeshRenderer> previousRenderers = new List<MeshRenderer>(Renderers);
        meshes.Clear();
        Renderers.Clear();

        MeshRenderer[] rendererList = GetComponentsInChildren<MeshRenderer>();

        //Get all meshes
        for (int i = 0; i < rendererList.Length; i++)
        {
            if (material == null)
            {
                meshes.Add(rendererList[i].GetComponent<MeshFilter>().mesh);
                Renderers.Add(rendererList[i]);
            }
            else
            {
                if (rendererList[i].sharedMaterial == material || previousRenderers.Contains(rendererList[i]))
                {
                    meshes.Add(rendererList[i].GetComponent<MeshFilter>().mesh);
                    Renderers.Add(rendererList[i]);
                    // Only renderers still on the original material are switched, so
                    // already-replaced ones keep their existing instance.
                    if (replacementMaterial && rendererList[i].sharedMaterial == material)
                    {
                        rendererList[i].material = replacementMaterial;
                    }
                }
            }
        }

        List<Vector3> verts = new List<Vector3>();

        Vector3 max = new Vector3(-20000, -20000, -20000);
        Vector3 min = new Vector3(20000, 20000, 20000);
        for (int i = 0; i < meshes.Count; i++)
        {
            Vector3[] vertices = meshes[i].vertices;
            for (int v = 0; v < vertices.Length; v++)
            {
                Vector3 vertpos = vertices[v];
                vertpos = Renderers[i].transform.TransformPoint(vertpos);
                vertpos = transform.InverseTransformPoint(vertpos);

                //min/max
                if (vertpos.x > max.x)
                    max.x = vertpos.x;
                if (vertpos.x < min.x)
                    min.x = vertpos.x;

                if (vertpos.y > max.y)
                    max.y = vertpos.y;
                if (vertpos.y < min.y)
                    min.y = vertpos.y;

                if (vertpos.z > max.z)
                    max.z = vertpos.z;
                if (vertpos.z < min.z)
                    min.z = vertpos.z;


                verts.Add(vertpos);
            }
        }

        Vector2[] uv = new Vector2[verts.Count];
        for (int u = 0; u < uv.Length; u++)
        {
            Vector3 vertex = verts[u];
            float zoom = Mathf.InverseLerp(max.y, min.y, vertex.y) + 1.0f;

            float x = Mathf.InverseLerp(min.x, max.x, vertex.x) - 0.5f;
            x *= zoom;
            x /= 2.0f;
            x += 0.5f;
            x = Mathf.Clamp01(x);

            float y = Mathf.InverseLerp(min.z, max.z, vertex.z) - 0.5f;
            y *= zoom;
            y /= 2.0f;
            y += 0.5f;
            y = Mathf.Clamp01(y);

            uv[u] = new Vector2(x, y);
        }

        int stepper = 0;
        for (int i = 0; i < meshes.Count; i++)
        {
            Vector2[] meshuv = meshes[i].uv;
            for (int u = 0; u < meshuv.Length; u++)
            {
                meshuv[u] = uv[stepper];
                stepper++;
            }

            meshes[i].uv2 = meshuv;
        }

        export = false;
        if (export)
        {
            Texture2D exptex = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
            int stp = 0;
            for (int i = 0; i < meshes.Count; i++)
            {
                int[] triangles = meshes[i].triangles;
                for (int t = 0; t < triangles.Length; t += 3)
                {
                    int p1 = triangles[t];
                    int p2 = triangles[t + 1];
                    int p3 = triangles[t + 2];

                    int p1u = Mathf.Clamp(Mathf.RoundToInt(uv[p1 + stp].x * 1023), 0, 1023);
                    int p1v = Mathf.Clamp(Mathf.RoundToInt(uv[p1 + stp].y * 1023), 0, 1023);
                    int p2u = Mathf.Clamp(Mathf.RoundToInt(uv[p2 + stp].x * 1023), 0, 1023);
                    int p2v = Mathf.Clamp(Mathf.RoundToInt(uv[p2 + stp].y * 1023), 0, 1023);
                    int p3u = Mathf.Clamp(Mathf.RoundToInt(uv[p3 + stp].x * 1023), 0, 1023);
                    int p3v = Mathf.Clamp(Mathf.RoundToInt(uv[p3 + stp].y * 1023), 0, 1023);

                    TextureDrawLine.DrawLine(exptex, p1u, p1v, p2u, p2v, Color.white);
                    TextureDrawLine.DrawLine(exptex, p2u, p2v, p3u, p3v, Color.white);
                    TextureDrawLine.DrawLine(exptex, p3u, p3v, p1u, p1v, Color.white);
                }

                stp += meshes[i].vertexCount;
            }
            File.WriteAllBytes(Application.dataPath + "/" + gameObject.name + ".png", exptex.EncodeToPNG());
        }
    }
}
