/*
 * Registers mesh areas as dust surfaces. Start bakes the mesh triangles into world-space corners,
 * computes padded world bounds and joins a static list. InDustZone asks each zone in turn, and
 * each zone first checks its bounds. It then casts a downward ray from one unit above the point
 * against every baked triangle.
 */
using System.Collections.Generic;
using UnityEngine;

public class DustZone : MonoBehaviour
{
    public Mesh mesh;
    private Vector3[] Polygons;
    private static List<DustZone> DustZones = new List<DustZone>();
    protected Bounds bounds;

    private void Start()
    {
        // One entry per triangle index, so each three consecutive entries form one triangle.
        // Corners are fixed in world space at Start, so moving the object later has no effect.
        Polygons = new Vector3[mesh.triangles.Length];
        for (int i = 0; i < Polygons.Length; i++)
        {
            Polygons[i] = transform.TransformPoint(mesh.vertices[mesh.triangles[i]]);
        }

        DustZones.Add(this);

        bounds = transform.TransformBounds(mesh.bounds);
        // The mesh reference is dropped once baked; only Polygons and bounds are used afterwards.
        mesh = null;
        var extents = bounds.extents;
        // Extents grow by 2, widening the box 2 units both above and below the surface.
        extents.y += 2;
        bounds.extents = extents;
    }

    private void OnDestroy()
    {
        DustZones.Remove(this);
    }

    public static bool InDustZone(Vector3 point)
    {
        for (int i = 0; i < DustZones.Count; i++)
        {
            if (DustZones[i].inDustZone(point))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Bounds-only test: cheaper than InDustZone but true anywhere inside a zone's padded box.
    /// </summary>
    public static bool InDustBounds(Vector3 point)
    {
        for (int i = 0; i < DustZones.Count; i++)
        {
            if (DustZones[i].bounds.Contains(point))
            {
                return true;
            }
        }

        return false;
    }

    public bool inDustZone(Vector3 point)
    {
        if (!bounds.Contains(point))
        {
            return false;
        }

        // The origin is lifted one unit above the point, and a triangle result under 1.5 counts as
        // a hit.
        Ray ray = new Ray(point + Vector3.up, Vector3.down);

        for (int i = 0; i < Polygons.Length; i += 3)
        {
            if (MathExtension.IntersectRayTriangle(ray, Polygons[i], Polygons[i + 1], Polygons[i + 2]) < 1.5f)
            {
                return true;
            }
        }

        return false;
    }
}
