using System;
using UnityEngine;

/// <summary>Builders for the open world's objects (streaming, traffic, day and night), made as a
/// scene file would: the object inactive, its component added and filled, then activated.</summary>
public static class City
{
    public static T Make<T>(string name, Action<T> fill = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        fill?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
