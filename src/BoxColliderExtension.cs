/*
 * Tests points against a box collider's oriented volume, with or without height, and against a
 * slab along a transform's forward axis.
 */
using UnityEngine;

public static class BoxColliderExtension
{
    public static bool PointInOABB(this BoxCollider box, Vector3 point)
    {
        // Working in the box's local space makes the test follow its rotation and scale. Strict
        // comparisons count a point lying on a face as outside.
        point = box.transform.InverseTransformPoint(point) - box.center;

        float halfX = (box.size.x * 0.5f);
        float halfY = (box.size.y * 0.5f);
        float halfZ = (box.size.z * 0.5f);
        if (point.x < halfX && point.x > -halfX &&
           point.y < halfY && point.y > -halfY &&
           point.z < halfZ && point.z > -halfZ)
            return true;
        else
            return false;
    }
    
    public static bool PointInOABBExcludeY(this BoxCollider box, Vector3 point)
    {
        point = box.transform.InverseTransformPoint(point) - box.center;

        float halfX = (box.size.x * 0.5f);
        float halfY = (box.size.z * 0.5f);
        if (point.x < halfX && point.x > -halfX &&
           point.z < halfY && point.z > -halfY)
            return true;
        else
            return false;
    }

    public static bool CheckWaypoint(this Transform t, Vector3 point)
    {
        point = t.InverseTransformPoint(point);

        // Only local z is checked, so a point passes within 5 local units in front of or behind
        // the transform, at any sideways or vertical offset.
        float halfX = 5;
        return (point.z < halfX && point.z > -halfX);
    }
}
