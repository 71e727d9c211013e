using System;
using UnityEngine;

/// <summary>Builders for the open world's objects (streaming, traffic, day and night), made as a
/// scene file would: the object inactive, its component added and filled, then activated.</summary>
public static class City
{
    static GameObject Child(GameObject parent, string name, Vector3 position = default(Vector3))
    {
        return TestWorld.Child(parent, name, position);
    }

    public static T Make<T>(string name, Action<T> fill = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        fill?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>The ground, the managers kept from the startup with the flares that lights spawn,
    /// and the sun's light that shadows look up by name.</summary>
    public static void Managers()
    {
        if (GameObject.Find("Ground") == null) TestWorld.Ground();
        if (GraphicsManager.instance == null) TestWorld.Managers();
        GraphicsManager g = GraphicsManager.instance;
        g.RedFlare = StandIn.Prefab("RedFlare");
        g.WhiteFlare = StandIn.Prefab("WhiteFlare");
        TestWorld.Sun();
    }

    /// <summary>A traffic car prefab: body, drive and hit colliders, a wheel, lights and look-ahead
    /// points, on the cars' layer.</summary>
    public static GameObject TrafficCarPrefab()
    {
        return StandIn.Prefab("Sedan", root =>
        {
            root.layer = 11;
            root.AddComponent<Rigidbody>();
            TrafficCar car = root.AddComponent<TrafficCar>();
            car.Horn = root.AddComponent<AudioSource>();
            car.driveCollider = Child(root, "DriveCollider");
            car.driveCollider.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
            car.driveCollider.GetComponent<BoxCollider>().center = new Vector3(0, 1, 0);
            car.hitCollider = Child(root, "HitCollider");
            car.hitCollider.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4.5f);
            car.driveCollider.layer = car.hitCollider.layer = 11;
            car.VisualBody = Child(Child(root, "Visual"), "Body").transform;
            car.MainBody = Child(car.VisualBody.gameObject, "MainBody");
            car.brakeLights = Child(car.VisualBody.gameObject, "BrakeLights");
            GameObject wheel = Child(car.VisualBody.gameObject, "Wheel");
            Child(wheel, "Rim").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Rim" };
            car.Wheels = new[] { wheel.transform };
            car.castPointLeft = Child(root, "CastLeft", new Vector3(-0.8f, 0.5f, 2)).transform;
            car.castPointRight = Child(root, "CastRight", new Vector3(0.8f, 0.5f, 2)).transform;
            car.groundLayers = 1 << 9;
            car.collisionLayers = 1;
        });
    }

    /// <summary>A traffic waypoint: a trigger box that hands passing cars their next target.</summary>
    public static WaypointTraffic Waypoint(Vector3 position, bool canSpawn = true, params WaypointTraffic[] next)
    {
        return Make<WaypointTraffic>("Waypoint", w =>
        {
            w.transform.position = position;
            w.gameObject.layer = 2;
            var box = w.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(8, 4, 2);
            w.canSpawn = canSpawn;
            w.nextWaypoints.AddRange(next);
            w.speedLimit = new[] { 20f };
        });
    }
}
