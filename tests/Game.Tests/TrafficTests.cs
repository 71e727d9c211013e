using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Traffic and the city around the player, in the open world.</summary>
public class TrafficTests : JobTest
{
    /// <summary>The managers, the camera, a pool of one traffic car and the traffic spawner.</summary>
    static void Traffic()
    {
        City.Managers();
        City.Make<Camera>("Main Camera", c => c.gameObject.AddComponent<CameraManager>());
        GameObject prefab = City.TrafficCarPrefab();
        City.Make<TrafficPool>("TrafficPool", p => { p.Prefabs = new[] { prefab }; p.SpawnAmount = new[] { 1 }; });
        City.Make<TrafficSpawner>("TrafficSpawner");
    }

    [Fact]
    public void TrafficSpawnsInTheRingFollowsItsWaypointsAndReturnsToThePoolFarAway()
    {
        Traffic();
        // A road leading away from the camera: only its first waypoint is in the spawn ring.
        WaypointTraffic end = City.Waypoint(new Vector3(0, 0, -270), false);
        WaypointTraffic middle = City.Waypoint(new Vector3(0, 0, -230), false, end);
        WaypointTraffic start = City.Waypoint(new Vector3(0, 0, -210), true, middle);
        TrafficCar car = TrafficPool.PooledObjects[0].GetComponent<TrafficCar>();

        Assert.True(StandIn.RunUntil(() => car.gameObject.activeInHierarchy, 60));
        Assert.Equal(start.transform.position, car.transform.position);
        Assert.Same(middle.transform, car.Target);
        Assert.True(StandIn.RunUntil(() => car.Target == end.transform, 300));
        Assert.InRange(car.transform.position.z, -233f, -227f);
        // Beyond 250 units from the camera the car goes back to the pool.
        float lastZ = 0;
        Assert.True(StandIn.RunUntil(() => { if (car.gameObject.activeInHierarchy) lastZ = car.transform.position.z; return !car.gameObject.activeInHierarchy; }, 300));
        Assert.InRange(lastZ, -252f, -250f);
        Assert.Contains(car.gameObject, TrafficPool.PooledObjects);
        Assert.Null(car.Target);
    }

    [Fact]
    public void TrafficDoesNotSpawnIntoACarStandingOnItsWaypoint()
    {
        Traffic();
        WaypointTraffic middle = City.Waypoint(new Vector3(0, 0, -230), false, City.Waypoint(new Vector3(0, 0, -270), false));
        City.Waypoint(new Vector3(0, 0, -210), true, middle);
        City.Make<BoxCollider>("Stopped car", b => { b.size = new Vector3(2, 2, 4); b.transform.position = new Vector3(0, 1, -210); });
        TrafficCar car = TrafficPool.PooledObjects[0].GetComponent<TrafficCar>();

        // Both spawn checks hit the stopped car: each try puts the car back in the pool once, unseen.
        StandIn.RunSeconds(3);
        Assert.Single(TrafficPool.PooledObjects, o => o == car.gameObject);
        Assert.False(car.MainBody.activeSelf);
    }

    [Fact]
    public void ATrainAtTheCrossingRingsAndLowersTheBarrier()
    {
        Train train = City.Make<Train>("Freight", t =>
        {
            // A square loop of 400 units, run from its first corner.
            foreach (Vector3 corner in new[] { Vector3.zero, new Vector3(100, 0, 0), new Vector3(100, 0, 100), new Vector3(0, 0, 100) })
                TestWorld.Child(t.gameObject, "Rail", corner);
            t.TrainFrontPrefab = StandIn.Prefab("Engine");
            t.TrainCarPrefabs = new[] { StandIn.Prefab("Wagon") };
            t.TrainCount = 3;
        });
        RailroadCrossing crossing = City.Make<RailroadCrossing>("Crossing", c =>
        {
            c.transform.position = new Vector3(50, 0, 0);
            c.train = train;
            c.Blocker = TestWorld.Child(c.gameObject, "Barrier");
            c.Light1 = TestWorld.Child(c.gameObject, "Light1");
            c.Light2 = TestWorld.Child(c.gameObject, "Light2");
            c.audioSource = c.gameObject.AddComponent<AudioSource>();
            c.audioSource.clip = StandIn.AddPlaceholder<AudioClip>("Crossing Bell");
            c.bounds = c.gameObject.AddComponent<BoxCollider>();
            c.bounds.size = new Vector3(20, 5, 10);
        });

        StandIn.Step(3);
        Assert.False(crossing.Blocker.activeSelf || crossing.audioSource.isPlaying);
        Assert.True(StandIn.RunUntil(() => crossing.Blocker.activeSelf, 120));
        Assert.True(crossing.audioSource.isPlaying);
        bool first = crossing.Light1.activeSelf;
        Assert.NotEqual(first, crossing.Light2.activeSelf);
        StandIn.RunSeconds(0.3f);
        Assert.NotEqual(first, crossing.Light1.activeSelf);
        // The last wagon clears the crossing: the barrier rises and the bell stops.
        Assert.True(StandIn.RunUntil(() => !crossing.Blocker.activeSelf, 300));
        Assert.False(crossing.audioSource.isPlaying);
        Assert.False(crossing.Light1.activeSelf || crossing.Light2.activeSelf);
        Assert.InRange(train.progress, 55f, 57f);
    }

    [Fact]
    public void ParkedCarsFillFreeSpawnPointsOutOfSightAndAreReusedFarAway()
    {
        City.Managers();
        CarPhysics player = TestWorld.SpawnPlayer(Vector3.zero);
        City.Make<TrafficSpawner>("TrafficSpawner");
        City.Make<ParkedCars>("ParkedCars", p => p.Cars = new[] { StandIn.Prefab("Hatchback") });
        City.Make<ParkedCarSpawner>("ParkedCarSpawner", s =>
        {
            s.minCars = s.maxCars = 2;
            // In the 300-400 ring, too near (in sight), too far.
            foreach (float z in new[] { 350f, 100f, 900f })
                s.spawnPoints.Add(TestWorld.Child(s.gameObject, "Spot", new Vector3(0, 0, z)).transform);
        });

        StandIn.RunSeconds(2);
        GameObject parked = ParkedCarSpawner.AllSpawnedCars.Single();
        Assert.Equal(350f, parked.transform.position.z);

        // The player drives on: the car left behind is stored and parked again ahead.
        player.transform.position = new Vector3(0, 0, 1250);
        StandIn.RunSeconds(0.5f);
        Assert.Same(parked, ParkedCarSpawner.AllSpawnedCars.Single());
        Assert.Equal(900f, parked.transform.position.z);
        Assert.Empty(ParkedCarSpawner.StoredCars);
    }
}
