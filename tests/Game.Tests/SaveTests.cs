using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The world saved by MemoryManager's periodic save while driving, then resumed
/// through PersistentWorld.LoadDirect ("Menu", then "OpenWorld" rebuilt as saved).</summary>
public class SaveTests : JobTest
{
    readonly GameObject sedan, hatchback, cruiser;
    WaypointTraffic roadStart, roadEnd;

    public SaveTests()
    {
        sedan = City.TrafficCarPrefab();
        hatchback = Parked("Hatchback");
        cruiser = Parked("Parked cruiser");
        StandIn.SceneContents["OpenWorld"] = OpenWorld;
        Races.Scene(0, new Races.Setup { Start = new Vector3(90, 0, 0), Racers = 1, RandomLooks = true });
        TestWorld.MoreManagers();
        // Kept across loads, as the startup keeps them: the world keeper, the player's spawner
        // (its genuine check quits; the test goes on behind it) and the memory manager.
        GameObject startup = new GameObject("Startup");
        startup.SetActive(false);
        startup.AddComponent<PersistentWorld>().LoadingScreen = StandIn.Prefab("LoadingScreen");
        startup.AddComponent<SpawnPlayer>();
        startup.AddComponent<MemoryManager>();
        Object.DontDestroyOnLoad(startup);
        startup.SetActive(true);
        SpawnPlayer.Prefab = TestWorld.PlayerCarPrefab("Player", car =>
        {
            TestWorld.Damageable(car);
            car.AddComponent<ChaseUI>();
        });
    }

    /// <summary>What the save and the restore read in the open world: the HUDs, the day, the pause
    /// menu, the music, the camera, the traffic pool with its road, the parked cars' prefabs and
    /// spawners, the police radio and backup (the cops' spawner, helicopter, roadblocks).</summary>
    void OpenWorld(Scene scene)
    {
        TestWorld.Ground();
        TestWorld.Hud();
        Races.Hud();
        TestWorld.ChaseHud();
        TestWorld.Daylight(300, false);
        TestWorld.PauseMenu();
        new GameObject("Music", typeof(AudioSource)).AddComponent<MusicPlayer>();
        City.Make<Camera>("Main Camera", c => { c.transform.position = new Vector3(90, 2, 10); c.gameObject.AddComponent<CameraManager>(); });
        City.Make<TrafficSpawner>("TrafficSpawner");
        City.Make<TrafficPool>("TrafficPool", p => { p.Prefabs = new[] { sedan }; p.SpawnAmount = new[] { 2 }; });
        roadEnd = City.Waypoint(new Vector3(100, 0, 200), false);
        roadStart = City.Waypoint(new Vector3(100, 0, 0), false, roadEnd);
        City.Make<ParkedCars>("ParkedCars", p => { p.Cars = new[] { hatchback }; p.Police = new[] { cruiser }; });
        City.Make<ParkedCarSpawner>("Parked", s => s.carType = ParkedCarSpawner.CarType.Standard);
        City.Make<ParkedCarSpawner>("Parked police", s => s.carType = ParkedCarSpawner.CarType.Police);
        TestPolice.Radio();
        TestPolice.Backup();
    }

    /// <summary>The player drives out into the open world at 10 m/s.</summary>
    static void Drive()
    {
        ArrayPrefs.SetBool("In Garage", false);
        ArrayPrefs.SetVector3("SpawnPosition", new Vector3(90, 0.5f, 20));
        SceneManager.LoadScene("OpenWorld");
        StandIn.Step();
        Assert.True(StandIn.RunUntil(() => SpawnPlayer.finishedLoading));
        CarPhysics.Player.attachedRigidbody.velocity = new Vector3(0, 0, 10);
    }

    /// <summary>Runs to the next periodic save, then resumes; returns the world as the save saw it.</summary>
    static List<string> SaveAndResume()
    {
        PlayerPrefs.DeleteKey("Time");
        Assert.True(StandIn.RunUntil(() => PlayerPrefs.HasKey("Time"), 600));
        List<string> saved = World();
        PersistentWorld.instance.LoadDirect();
        Assert.True(StandIn.RunUntil(() => !PersistentWorld.instance.loadDirect, 600));
        Assert.True(PauseMenuHandler.isPaused);
        return saved;
    }

    [Fact]
    public void TheWorldAroundAChaseComesBackAsSaved()
    {
        Drive();
        DaylightCycle.instance.time = 800;
        CarDamage.player.frontHealth = 300;
        CarDamage.player.currentHealth = 2300;
        TrafficCar car = TrafficPool.Spawn(new Vector3(100, 0, 40), Vector3.zero, false).GetComponent<TrafficCar>();
        car.NewTarget(new WaypointTraffic.Params(null, 15, roadEnd.transform, true));
        Park(hatchback, new Vector3(80, 0, 30), ParkedCarSpawner.AddSpawnedCar).GetComponent<ColorChooser>().CurrentColor = 1;
        Park(cruiser, new Vector3(80, 0, 60), ParkedCarSpawner.AddSpawnedPolice);
        // A damaged police car chasing the player, another patrolling.
        TrafficCop chaser = Cop(new Vector3(90, 0, -40), roadStart);
        chaser.GetComponent<CarDamage>().frontHealth = 250;
        chaser.ChaseTarget(CarPhysics.Player);
        Cop(new Vector3(100, 0, 100), roadEnd);

        Assert.Equal(SaveAndResume(), World());
    }

    [Fact]
    public void ARaceComesBackAsSaved()
    {
        Drive();
        // The event starts the race as StartEventManager does.
        PlayerPrefs.SetInt("Race", 0);
        StartEventManager.isInEvent = true;
        SceneManager.LoadSceneAsync("Race0", LoadSceneMode.Additive);
        Assert.True(StandIn.RunUntil(() => RaceInitializer.instance && RaceInitializer.instance.FinishedCountdown, 600));
        CarPhysics.Player.attachedRigidbody.velocity = new Vector3(0, 0, 20);
        RaceInitializer.instance.cars[1].GetComponent<CarDamage>().frontHealth = 250;

        Assert.Equal(SaveAndResume(), World());
    }

    /// <summary>What the save writes, as it stands now, in a fixed order: the time; the player's
    /// place, motion and health; each traffic car's type, place, motion, speed and target; each
    /// parked car's place (and colour, but for the police's); the race, its time and the player's
    /// progress; each racer's place, motion, progress, targets, damage and looks; the chase; each
    /// cop.</summary>
    static List<string> World()
    {
        var world = new List<string> { "time " + DaylightCycle.instance.time };
        world.Add("player " + Motion(CarPhysics.Player.gameObject) + CarDamage.player.currentHealth + " " + CarDamage.player.frontHealth);
        foreach (TrafficCar car in TrafficCar.allCars)
            world.Add("traffic " + car.carType + Motion(car.gameObject) + car.CurrentSpeed + " " + car.speedLimit + " " + car.Target.position);
        foreach (GameObject parked in ParkedCarSpawner.AllSpawnedCars)
            world.Add("parked " + parked.name + Motion(parked) + parked.GetComponent<ColorChooser>().CurrentColor);
        foreach (GameObject parked in ParkedCarSpawner.AllSpawnedPolice)
            world.Add("parked police " + parked.name + Motion(parked));
        RaceInitializer race = RaceInitializer.instance;
        if (race)
        {
            world.Add("race " + race.RaceTime + race.FinishedCountdown + RaceProgress.player.progress + RaceProgress.player.nextWaypoint.name);
            foreach (CarPhysics racer in race.cars.Skip(1))
            {
                RaceProgress progress = racer.GetComponent<RaceProgress>();
                RaceAI ai = racer.GetComponent<RaceAI>();
                CarDamage damage = racer.GetComponent<CarDamage>();
                RacerCustomizer.CustomSettings looks = racer.GetComponent<RacerCustomizer>().settings;
                world.Add("racer " + racer.name + Motion(racer.gameObject) + progress.progress + progress.nextWaypoint.name + ai.nextWaypoint.name + ai.maxSpeed
                    + " " + damage.frontHealth + " " + looks.frontBumper + looks.hood + looks.WheelType + looks.mainColor + looks.rideHeight);
            }
        }
        ChaseManager chase = ChaseManager.player;
        if (chase)
            world.Add("chase " + ChaseManager.isPlayerWanted + chase.ChaseTime + " " + chase.ArrestTimer + " " + chase.EscapeTimer + " " + chase.aggressiveness + " " + ChaseUI.instance.fine);
        foreach (TrafficCop cop in Object.FindObjectsOfType<TrafficCop>())
        {
            TrafficCar car = cop.GetComponent<TrafficCar>();
            CarDamage damage = cop.GetComponent<CarDamage>();
            string common = cop.name + Motion(cop.gameObject) + SpawnCops.StandardCops.Contains(cop.gameObject);
            if (cop.isChasing)
                world.Add("chasing " + common + cop.GetComponent<ChaseAI>().Target.name + damage.currentHealth + " " + damage.frontHealth);
            else
                world.Add("patrolling " + common + car.CurrentSpeed + " " + car.speedLimit + " " + car.Target.position);
        }
        world.Sort();
        return world;
    }

    static string Motion(GameObject car)
    {
        Rigidbody body = car.GetComponent<Rigidbody>();
        return string.Join(" ", new[] { car.transform.position, car.transform.eulerAngles, body.velocity, body.angularVelocity }.Select(v => v.ToString("F3")));
    }

    static TrafficCop Cop(Vector3 at, WaypointTraffic toward)
    {
        GameObject car = Object.Instantiate(SpawnCops.instance.copPrefabs[0], at, Quaternion.identity);
        SpawnCops.StandardCops.Add(car);
        car.GetComponent<TrafficCar>().NewTarget(new WaypointTraffic.Params(null, 15, toward.transform, true));
        return car.GetComponent<TrafficCop>();
    }

    /// <summary>A parked car's prefab: a body box, and the paint chooser with two colours.</summary>
    static GameObject Parked(string name)
    {
        return StandIn.Prefab(name, root =>
        {
            root.AddComponent<Rigidbody>();
            GameObject body = TestWorld.Child(root, "Body");
            body.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1.2f, 4.2f);
            ColorChooser paint = root.AddComponent<ColorChooser>();
            paint.BodyMaterial = new Material(Shader.Find("Standard")) { name = "Paint" };
            paint.Colors = new[] { new Material(Shader.Find("Standard")) { name = "Red" }, new Material(Shader.Find("Standard")) { name = "Blue" } };
            body.AddComponent<MeshRenderer>().sharedMaterial = paint.BodyMaterial;
        });
    }

    static GameObject Park(GameObject prefab, Vector3 at, System.Action<GameObject> add)
    {
        GameObject parked = Object.Instantiate(prefab, at, Quaternion.identity);
        parked.name = prefab.name;
        add(parked);
        return parked;
    }
}
