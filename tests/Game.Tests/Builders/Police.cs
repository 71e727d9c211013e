using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The open world's police part: the player's car with ChaseUI and the camera riding behind it (with
/// CopRadar), the chase HUD (ChaseUI's texts, the radar's bars, the UISirens overlay), the radio,
/// SpawnCops with its cop prefabs, the helicopter and RoadBlockSpawner, RaceProgression (no events),
/// roads of traffic waypoints and cops on patrol; for a bust, the EndChase camera, the "Busted
/// Canvas", BustedRespawn and a police station.
/// </summary>
public static class TestPolice
{
    /// <summary>The world (City.Managers, DamageEffects, the chase HUD, radio, backup, RaceProgression)
    /// with the player's car (ChaseUI; TestWorld.Damageable and the DaylightCycle its lights read when
    /// damageable) at a position facing +z, its gamepad connected; runs frames until everything has
    /// started.</summary>
    public static CarPhysics Player(Vector3 position, bool damageable = false)
    {
        TestWorld.Ground(8000f);
        City.Managers();
        TestWorld.DamageEffects();
        ChaseHud();
        Radio();
        Backup();
        new GameObject("RaceProgression").AddComponent<RaceProgression>();
        GameObject prefab = TestWorld.PlayerCarPrefab(more: root =>
        {
            root.AddComponent<ChaseUI>();
            if (damageable) TestWorld.Damageable(root);
        });
        if (damageable) TestWorld.Daylight();
        CarPhysics car = TestWorld.SpawnPlayer(position, 0f, prefab);
        GameObject camera = TestWorld.Child(car.gameObject, "Primary Camera", new Vector3(0f, 2f, -6f));
        camera.SetActive(false);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraManager>();
        CopRadar radar = camera.AddComponent<CopRadar>();
        for (int i = 0; i < 5; i++) radar.CopHeatUI[i] = GameObject.Find("Heat" + i);
        camera.SetActive(true);
        ButtonSelector.ControllerEnabled = true;
        StandIn.Step();
        return car;
    }

    /// <summary>The chase texts and cop icon (TestWorld.ChaseHud), five heat bars and the red and
    /// blue siren overlay (UISirens) under "Canvas".</summary>
    static void ChaseHud()
    {
        TestWorld.ChaseHud();
        GameObject canvas = GameObject.Find("Canvas");
        for (int i = 0; i < 5; i++) TestWorld.Child(canvas, "Heat" + i);
        GameObject sirens = TestWorld.Child(canvas, "Sirens");
        sirens.SetActive(false);
        UISirens overlay = sirens.AddComponent<UISirens>();
        overlay.Red = new[] { TestWorld.Child(sirens, "Red").AddComponent<Image>() };
        overlay.Blue = new[] { TestWorld.Child(sirens, "Blue").AddComponent<Image>() };
        sirens.SetActive(true);
    }

    /// <summary>PoliceSpeechManager with one clip of each kind.</summary>
    public static void Radio()
    {
        GameObject radio = new GameObject("PoliceSpeechManager");
        radio.SetActive(false);
        PoliceSpeechManager speech = radio.AddComponent<PoliceSpeechManager>();
        AudioClip clip = StandIn.AddPlaceholder<AudioClip>("Radio");
        speech.BullhornStop = speech.UnitNumbers = speech.HeadQuarterLocations = speech.VehicleType = speech.JoiningPursuit = speech.Escaped = new[] { clip };
        speech.InPursuit = speech.VehicleDisabled = speech.Backup = clip;
        radio.SetActive(true);
    }

    /// <summary>What a chase escalates to: SpawnCops with a standard, a special (the same for every
    /// tier) and a SWAT cop prefab, the helicopter (hidden until requested) and the road blocks
    /// (RoadBlocks).</summary>
    public static void Backup()
    {
        SpawnCops cops = new GameObject("SpawnCops").AddComponent<SpawnCops>();
        cops.copPrefabs = new[] { TestWorld.CopCarPrefab() };
        GameObject special = TestWorld.CopCarPrefab("SpecialCop", 1);
        cops.specialPrefabs = new[] { special, special, special, special, special };
        cops.SwatPrefab = TestWorld.CopCarPrefab("Swat", -1);

        GameObject heli = new GameObject("Helicopter");
        Helicopter helicopter = heli.AddComponent<Helicopter>();
        helicopter.visuals = TestWorld.Child(heli, "Visuals").transform;
        helicopter.Rotor1 = TestWorld.Child(heli, "Rotor1").transform;
        helicopter.Rotor2 = TestWorld.Child(heli, "Rotor2").transform;
        helicopter.spotLight = TestWorld.Child(heli, "Spotlight").transform;
        helicopter.particles = TestWorld.Child(heli, "Dust").AddComponent<ParticleSystem>();
        helicopter.ground = TestWorld.GroundMask;
        RoadBlocks();
    }

    /// <summary>RoadBlockSpawner with its cars, fences, spike strips and the concrete barrier.</summary>
    public static void RoadBlocks()
    {
        GraphicsManager.instance.ConcreteBarrier = Block("ConcreteBarrier", new Vector3(0.6f, 1f, 4f), false);
        GameObject blocks = new GameObject("RoadBlockSpawner");
        blocks.SetActive(false);
        RoadBlockSpawner spawner = blocks.AddComponent<RoadBlockSpawner>();
        spawner.CarObjects = new[] { Block("RoadBlockCar", new Vector3(1.8f, 1.4f, 4.2f), true) };
        spawner.FenceObject = Block("Fence", new Vector3(2f, 1f, 0.3f), true);
        spawner.Spikes = StandIn.Prefab("Spikes", root =>
        {
            BoxCollider strip = root.AddComponent<BoxCollider>();
            strip.isTrigger = true;
            strip.size = new Vector3(1f, 0.1f, 0.5f);
            root.AddComponent<SpikeStrips>();
        });
        blocks.SetActive(true);
    }

    static GameObject Block(string name, Vector3 size, bool loose)
    {
        return StandIn.Prefab(name, root =>
        {
            root.AddComponent<BoxCollider>().size = size;
            if (loose) root.AddComponent<Rigidbody>().mass = 500f;
        });
    }

    /// <summary>A one-way road of City's traffic waypoints from one point to another, one every
    /// spacing metres, with a speed limit in m/s; runs a frame so that they have started.</summary>
    public static WaypointTraffic[] Road(Vector3 from, Vector3 to, float spacing, float speedLimit)
    {
        int count = Mathf.RoundToInt((to - from).magnitude / spacing) + 1;
        WaypointTraffic[] road = new WaypointTraffic[count];
        for (int i = count - 1; i >= 0; i--)
        {
            Vector3 position = Vector3.Lerp(from, to, i / (count - 1f)) + Vector3.up;
            road[i] = i < count - 1 ? City.Waypoint(position, true, road[i + 1]) : City.Waypoint(position);
            road[i].speedLimit = new[] { speedLimit };
        }
        StandIn.Step();
        return road;
    }

    /// <summary>A cop on patrol: a car of the prefab put on a road's waypoint and sent on to the
    /// next, as the traffic spawner does with a pooled car.</summary>
    public static TrafficCop Patrol(GameObject prefab, WaypointTraffic at)
    {
        GameObject cop = Object.Instantiate(prefab, at.transform.position - Vector3.up, Quaternion.identity);
        at.Relocate(cop.transform);
        return cop.GetComponent<TrafficCop>();
    }

    /// <summary>What a bust goes through: the EndChase camera, the "Busted Canvas" (BustedEffect,
    /// BustedCash), the HUD's "Blackout", BustedRespawn, SpawnPlayer (loading done), a police
    /// station at a position and what the respawn calls (StatsManager, MusicPlayer, the pause menu,
    /// the reflections that DaylightCycle renders again).</summary>
    public static PoliceStation Station(Vector3 position)
    {
        GameObject canvas = GameObject.Find("Canvas");
        TestWorld.Child(canvas, "Blackout").AddComponent<Image>().enabled = false;
        StandIn.AddResource("Busted Canvas", StandIn.Prefab("Busted Canvas", root =>
        {
            root.AddComponent<Canvas>();
            BustedEffect effect = root.AddComponent<BustedEffect>();
            effect.BustedStuff = TestWorld.Child(root, "Busted");
            effect.BustedStuff.SetActive(false);
            effect.RestartStuff = TestWorld.Child(root, "Restart");
            effect.RestartStuff.SetActive(false);
            BustedCash cash = root.AddComponent<BustedCash>();
            cash.BustedFine = TestWorld.Child(effect.BustedStuff, "Fine").AddComponent<Text>();
            cash.bustedCash = TestWorld.Child(effect.BustedStuff, "Cash").AddComponent<Text>();
        }));

        GameObject endChase = new GameObject("EndChase");
        endChase.SetActive(false);
        GameObject endCamera = new GameObject("End Chase Camera");
        endCamera.SetActive(false);
        endChase.AddComponent<EndChase>().endChaseCam = endCamera.AddComponent<Camera>();
        endChase.SetActive(true);

        new GameObject("BustedRespawn").AddComponent<BustedRespawn>();
        new GameObject("SpawnPlayer").AddComponent<SpawnPlayer>();
        new GameObject("StatsManager").AddComponent<StatsManager>();
        new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        TestWorld.PauseMenu();
        // The respawn moves the day on, which renders the reflections again.
        GraphicsManager.instance.GrayCube = StandIn.Prefab("GrayCube", root => root.AddComponent<MeshRenderer>());
        new GameObject("Reflections").AddComponent<SetMaterialReflection>();

        GameObject building = new GameObject("PoliceStation");
        building.SetActive(false);
        building.transform.position = position;
        PoliceStation station = building.AddComponent<PoliceStation>();
        station.StartCamera = TestWorld.Child(building, "StartCamera", new Vector3(0f, 30f, -40f)).transform;
        station.m_Camera = TestWorld.Child(building, "StationCamera").transform;
        station.m_Camera.gameObject.AddComponent<Camera>();
        building.SetActive(true);
        StandIn.Step();
        return station;
    }
}
