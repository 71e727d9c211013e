/*
 * Static helpers for name and tag searches, a reflection-based component copy, moving a rigidbody
 * around a pivot, and converting Bounds between spaces through their eight corners. The global
 * searches scan Resources.FindObjectsOfTypeAll, which also returns inactive objects and loaded
 * assets such as prefabs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public static class GameObjectExtension
{
    /// <summary>
    /// Searches t and all its descendants, inactive ones included, and returns the first name match
    /// in hierarchy order, or null.
    /// </summary>
    public static Transform FindInChildren(this Transform t, string n)
    {
        Transform result = null;
        Transform[] children = t.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].name.Equals(n))
            {
                result = children[i];
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// Adds a component of the original's runtime type and copies its public fields by reflection.
    /// Properties are not copied, and reference-typed field values end up shared with the original.
    /// </summary>
    public static T CopyComponent<T>(T original, GameObject destination) where T : Component
    {
        System.Type type = original.GetType();
        Component copy = destination.AddComponent(type);

        FieldInfo[] fields = type.GetFields();
        foreach (FieldInfo field in fields)
        {
            field.SetValue(copy, field.GetValue(original));
        }

        return copy as T;
    }

    /// <summary>
    /// The loop does not stop on a match, so the last object with the name is returned, or null
    /// when none match. Find, FindWithTag and FindGameObjectWithTag work the same way.
    /// </summary>
    public static GameObject FindGameObject(string Name)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        GameObject gameObject = null;
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].name.Equals(Name))
            {
                gameObject = resources[i];
            }
        }
        return gameObject;
    }


    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
        return Resources.FindObjectsOfTypeAll<T>();
    }

    public static GameObject Find(string Name)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        GameObject gameObject = null;
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].name.Equals(Name))
            {
                gameObject = resources[i];
            }
        }
        return gameObject;
    }
    public static GameObject FindWithTag(string tag)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        GameObject gameObject = null;
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].tag.Equals(tag))
            {
                gameObject = resources[i];
            }
        }
        return gameObject;
    }

    public static GameObject FindGameObjectWithTag(string tag)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        GameObject gameObject = null;
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].tag.Equals(tag))
            {
                gameObject = resources[i];
            }
        }
        return gameObject;
    }

    /// <summary>
    /// Returns every tag match, or an empty array when there are none.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        List<GameObject> gameObjects = new List<GameObject>();
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].tag.Equals(tag))
            {
                gameObjects.Add(resources[i]);
            }
        }
        return gameObjects.ToArray();
    }

    public static GameObject[] FindGameObjects(string Name)
    {
        GameObject[] resources = GameObjectExtension.FindObjectsOfTypeAll<GameObject>();
        List<GameObject> gameObjects = new List<GameObject>();
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].name.Equals(Name))
            {
                gameObjects.Add(resources[i]);
            }
        }
        return gameObjects.ToArray();
    }

    /// <summary>
    /// Rotates the body's offset from origin by angle degrees about axis and applies the result
    /// through MovePosition and MoveRotation. For example, a body at (1,0,0), with origin at zero,
    /// axis up and 90 degrees, moves to (0,0,-1) and turns 90 degrees.
    /// </summary>
    public static void rotateRigidBodyAroundPointBy(this Rigidbody rb, Vector3 origin, Vector3 axis, float angle)
    {
        Quaternion q = Quaternion.AngleAxis(angle, axis);
        rb.MovePosition(q * (rb.transform.position - origin) + origin);
        rb.MoveRotation(q * rb.transform.rotation);
    }

    /// <summary>
    /// The result is axis-aligned in world space and encloses all eight transformed corners, so
    /// rotation enlarges it: a unit cube turned 45 degrees about Y spans about 1.41 in X and Z.
    /// </summary>
    public static Bounds TransformBounds(this Transform self, Bounds bounds)
    {

        var center = self.TransformPoint(bounds.center);
        var corners = GetCorners(bounds, true);
        // Starting from zero size at the mapped center lets the corners alone set the extent.
        var transformed = new Bounds(center, Vector3.zero);
        foreach (var corner in corners)
        {
            transformed.Encapsulate(self.TransformPoint(corner));
        }
        return transformed;
    }

    /// <summary>
    /// Uses the same corner method in the other direction, from world space into this transform's
    /// local space.
    /// </summary>
    public static Bounds InverseTransformBounds(this Transform self, Bounds bounds)
    {

        var center = self.InverseTransformPoint(bounds.center);
        var corners = GetCorners(bounds, true);
        var transformed = new Bounds(center, Vector3.zero);
        foreach (var corner in corners)
        {
            transformed.Encapsulate(self.InverseTransformPoint(corner));
        }
        return transformed;
    }

    /// <summary>
    /// Steps -1 and +1 on each axis to emit 8 corners at center plus or minus half the size. With
    /// includePosition false, the corners are centered on the origin.
    /// </summary>
    public static List<Vector3> GetCorners(this Bounds obj, bool includePosition = true)
    {
        var corners = new List<Vector3>();
        for (int i = -1; i <= 1; i = i + 2)
        {
            for (int j = -1; j <= 1; j = j + 2)
            {
                for (int k = -1; k <= 1; k = k + 2)
                {
                    corners.Add((includePosition ? obj.center : Vector3.zero) + Vector3.Scale(obj.size / 2, new Vector3(i, j, k)));
                }
            }
        }

        return corners;
    }
}
