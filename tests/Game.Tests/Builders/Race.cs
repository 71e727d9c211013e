using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared builders of the race jobs: the open world's part that starting an event needs (the
/// event's marker under RaceProgression, the start-event prompt and panel, the pause menu, the
/// managers), the race HUD and results screen, and a race scene (RaceInitializer with its route of
/// RaceWaypoints and its racers), built when the race scene loads.
/// </summary>
public static class Races
{
    /// <summary>The open world around the player's car at the origin, facing +z, with one event
    /// "Event{number}" at a distance ahead: the car's views, managers, HUD, pause menu, the start-event
    /// prompt and panel (their buttons open the panel and load the event), RaceProgression and
    /// StartEventManager; one frame run.</summary>
    public static StartEvent World(int number, float distance, int tier, bool split = false)
    {
        TestWorld.SpawnDamageable(Vector3.zero);
        TestWorld.Views(CarPhysics.Player.gameObject);

        GameObject managers = new GameObject("RaceManagers");
        managers.SetActive(false);
        managers.AddComponent<StatsManager>();
        managers.AddComponent<MusicPlayer>().PlayOnStart = false;
        managers.SetActive(true);
        TestPolice.RoadBlocks();

        GraphicsManager graphics = GraphicsManager.instance;
        graphics.EventIndicator = EventIndicator();
        graphics.Race = TestWorld.MapIcon("Race Icon");
        TestWorld.Child(graphics.Race, "Icon").AddComponent<MeshRenderer>();

        Hud();
        TestWorld.PauseMenuPanel();

        GameObject progression = new GameObject("RaceProgression");
        progression.SetActive(false);
        progression.AddComponent<RaceProgression>();
        GameObject marker = TestWorld.Child(progression, "Event" + number, new Vector3(0f, 0f, distance));
        StartEvent e = marker.AddComponent<StartEvent>();
        e.EventName = "Harbour Sprint";
        e.EventDescription = "Beat three racers to the docks.";
        e.EventNumber = number;
        e.tier = tier;
        e.SplitScene = split;
        progression.SetActive(true);

        StartEventManager manager = new GameObject("StartEventManager").AddComponent<StartEventManager>();
        GameObjectExtension.Find("Start Event Button").GetComponent<Button>().onClick.AddListener(manager.startEvent);
        GameObjectExtension.Find("Event Initializer Button").GetComponent<Button>().onClick.AddListener(manager.LoadEvent);
        StandIn.Step();
        return e;
    }

    /// <summary>The prefab of an event's marker (GraphicsManager.EventIndicator): the event's type
    /// and name texts.</summary>
    public static GameObject EventIndicator()
    {
        return StandIn.Prefab("EventIndicator", root =>
        {
            GameObject c = TestWorld.Child(TestWorld.Child(root, "Mesh"), "C");
            TestWorld.Child(c, "EventType").AddComponent<Text>();
            TestWorld.Child(c, "EventName").AddComponent<Text>();
        });
    }

    /// <summary>The HUD's race parts: under "Canvas" (TestWorld's driving HUD) the start-event
    /// prompt, the blackout, the countdown, the hidden race window (time, lap, position, time
    /// target, wrong way) and the racers' avatars (GraphicsManager's prefab); the results screen,
    /// the intro's skip canvas and the start-event panel.</summary>
    public static void Hud()
    {
        GameObject canvas = GameObject.Find("Canvas");
        GraphicsManager.instance.RacerAvatar = StandIn.Prefab("RacerAvatar", root =>
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<OpponentAvatar>();
            TestWorld.Child(root, "AvatarImage").AddComponent<Image>();
            TestWorld.Child(root, "Name").AddComponent<Text>();
        });
        Add<Button>(canvas, "Start Event Button");
        Add<Image>(canvas, "Start Event Graphic");
        Add<Text>(canvas, "Start Event Status");
        Add<Image>(canvas, "Blackout").enabled = false;

        // The race's windows, hidden until a race shows them.
        GameObject window = TestWorld.Child(canvas, "Race Window");
        Add<Text>(window, "Race Time");
        Add<Text>(window, "Wrong Way").enabled = false;
        GameObject lap = TestWorld.Child(window, "Lap");
        Add<Text>(lap, "LapNum");
        Add<AnimateText>(lap, "Lap animation");
        GameObject position = TestWorld.Child(window, "PositionWindow");
        GetPosition place = Add<GetPosition>(position, "Position");
        place.text = place.gameObject.AddComponent<Text>();
        place.isPlayer = true;
        Add<Text>(TestWorld.Child(window, "TimeWindow"), "TimeTarget");
        Add<AnimateText>(canvas, "CountdownAnim");
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1280f, 720f);
        Add<RectTransform>(canvas, "AvatarCanvas").sizeDelta = new Vector2(1280f, 720f);
        window.SetActive(false);

        Results();

        GameObject cutscene = new GameObject("CutsceneCanvas", typeof(Canvas));
        Add<Button>(cutscene, "Skip").onClick.AddListener(cutscene.AddComponent<CutsceneCanvas>().FastForward);
        cutscene.SetActive(false);

        GameObject panel = new GameObject("Start Event Canvas", typeof(Canvas));
        Add<Text>(panel, "Start Event Text");
        Add<Text>(panel, "Start Event Description");
        Add<Button>(panel, "Event Initializer Button");
        Add<Text>(panel, "Cannot Start Text");
        panel.SetActive(false);
    }

    /// <summary>The results screen "RaceResults", hidden: the finish panel (time, place,
    /// earnings, "Next" to the results) and the results panel (XP bar, "Advert", "Continue"),
    /// the results camera and the flash; and the new-tier window.</summary>
    static void Results()
    {
        GameObject root = new GameObject("RaceResults", typeof(Canvas));
        root.SetActive(false);
        RaceResults results = root.AddComponent<RaceResults>();
        results.FinishCanvas = TestWorld.Child(root, "FinishCanvas");
        results.time = Add<Text>(results.FinishCanvas, "Time");
        results.Place = Add<Text>(results.FinishCanvas, "Place");
        results.Earnings = Add<Text>(results.FinishCanvas, "Earnings");
        Button next = Add<Button>(results.FinishCanvas, "Next");
        next.onClick.AddListener(results.ResultsView);
        results.nextButton = next.gameObject;
        next.gameObject.SetActive(false);

        results.ResultsCanvas = TestWorld.Child(root, "ResultsCanvas");
        results.SlideIn = new[] { Add<RectTransform>(results.ResultsCanvas, "Panel") };
        results.ColoredBar = Add<Image>(results.ResultsCanvas, "ColoredBar");
        results.NonColoredBar = Add<Image>(results.ResultsCanvas, "NonColoredBar");
        results.reputationText = Add<Text>(results.ResultsCanvas, "Reputation");
        results.levelUp = Add<AnimateText>(results.ResultsCanvas, "LevelUp");
        Button advert = Add<Button>(results.ResultsCanvas, "Advert");
        advert.onClick.AddListener(results.ShowAd);
        results.AdvertisementButton = advert.gameObject;
        results.AdvertComplete = TestWorld.Child(results.ResultsCanvas, "AdvertComplete");
        results.AdvertComplete.SetActive(false);
        Button next2 = Add<Button>(results.ResultsCanvas, "Continue");
        next2.onClick.AddListener(results.Continue);
        results.NextButton = next2.gameObject;

        results.camera = TestWorld.Child(root, "ResultsCamera").AddComponent<Camera>();
        results.camera.gameObject.SetActive(false);
        results.Flash = Add<Image>(root, "Flash");

        GameObject tier = new GameObject("NewTierUnlock", typeof(Canvas));
        NewTierUnlock unlock = tier.AddComponent<NewTierUnlock>();
        unlock.Window = TestWorld.Child(tier, "Window");
        unlock.TierText = Add<Text>(unlock.Window, "TierText");
        unlock.Window.SetActive(false);
    }

    /// <summary>How a race scene is laid out: where its start line lies (Start: the route, grid
    /// and player's start below are laid out from there), racers (none for a time trial against
    /// TargetTime; RandomLooks gives them random parts and paint), laps (0 for a sprint), the intro
    /// (a countdown, with a camera flight of Flight seconds first when above 0, or a drive-by of
    /// Flight seconds).</summary>
    public class Setup
    {
        public Vector3 Start;
        public int Racers = 2;
        public bool RandomLooks;
        public float TargetTime;
        public int Laps;
        public RaceInitializer.animationType Intro = RaceInitializer.animationType.Countdown;
        public int Flight;
        /// <summary>When true the scene's RaceInitializer holds a plain sprint with no racers, and
        /// a RaceReplacer holds this setup as its setup 1, which the event's Setup picks.</summary>
        public bool Replaced;
    }

    /// <summary>The route: Waypoints points on a circle of Radius m through the start line (at the
    /// origin unless Setup.Start moves it; heading +z, turning right); waypoint k lies 10 m + k
    /// laps/Waypoints along it.</summary>
    public const int Waypoints = 8;
    public const float Radius = 60f;

    public static Vector3 RoutePoint(float metres, out Quaternion heading)
    {
        float angle = metres / Radius;
        heading = Quaternion.Euler(0f, angle * Mathf.Rad2Deg, 0f);
        return new Vector3(Radius - Radius * Mathf.Cos(angle), 0f, Radius * Mathf.Sin(angle));
    }

    public static float WaypointMetres(int k)
    {
        return 10f + k * 2f * Mathf.PI * Radius / Waypoints;
    }

    /// <summary>Sets the player's car down 3 m past waypoint k of a race at the origin, heading
    /// along the route, and runs a few frames so the waypoint sees it go by.</summary>
    public static void Pass(int k)
    {
        Quaternion heading;
        Transform car = CarPhysics.PlayerTransform;
        car.position = RoutePoint(WaypointMetres(k) + 3f, out heading) + Vector3.up * 0.5f;
        car.rotation = heading;
        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        StandIn.Step(3);
    }

    /// <summary>Builds the race scene "Race{number}" when it loads (and an empty "Part2").</summary>
    public static void Scene(int number, Setup setup)
    {
        StandIn.SceneContents["Race" + number] = scene => Build(setup);
        StandIn.SceneContents["Race" + number + "Part2"] = scene => { };
    }

    /// <summary>A race scene's objects: RaceInitializer, the route of RaceWaypoints under it, the
    /// grid and the racers' RacerProperties (the first, "Vince", with an avatar); the intro's camera
    /// or the drive-by's replays.</summary>
    public static void Build(Setup setup)
    {
        GameObject root = new GameObject("RaceInitializer");
        root.SetActive(false);
        root.transform.position = setup.Start;
        RaceReplacer replacer = setup.Replaced ? root.AddComponent<RaceReplacer>() : null;
        RaceInitializer race = root.AddComponent<RaceInitializer>();
        race.AnimationType = setup.Intro;
        race.Laps = setup.Laps;
        race.arrows = TestWorld.Child(root, "Arrows");
        race.arrowMat = new Material(Shader.Find("Arrows"));
        race.Flares = new Transform[0];

        GameObject route = TestWorld.Child(root, "Route");
        RaceWaypoints[] waypoints = new RaceWaypoints[Waypoints];
        for (int k = 0; k < Waypoints; k++)
        {
            Quaternion heading;
            Vector3 point = RoutePoint(WaypointMetres(k), out heading);
            waypoints[k] = TestWorld.Child(route, "Waypoint" + k, point).AddComponent<RaceWaypoints>();
            waypoints[k].transform.rotation = heading;
        }
        for (int k = 0; k < Waypoints - 1; k++)
            waypoints[k].next = waypoints[k + 1].transform;
        if (setup.Laps > 0)
            waypoints[Waypoints - 1].next = waypoints[0].transform;
        else
            race.endRace = Waypoints;
        race.firstWaypoint = waypoints[0].transform;
        race.playerPosition = TestWorld.Child(root, "PlayerPosition", new Vector3(0f, 0.5f, 0f)).transform;

        race.opponentType = setup.Racers > 0 ? RaceInitializer.OpponentType.Car : RaceInitializer.OpponentType.Time;
        race.targetTime = setup.TargetTime;
        race.racerProperties = new RacerProperties[setup.Racers];
        race.VehiclePositions = new Transform[setup.Racers];
        GameObject prefab = setup.Racers > 0 ? TestWorld.RacerCarPrefab() : null;
        for (int i = 0; i < setup.Racers; i++)
        {
            race.VehiclePositions[i] = TestWorld.Child(root, "Grid" + i, new Vector3(i % 2 == 0 ? 4f : -4f, 0.5f, -6f * (i / 2))).transform;
            RacerProperties racer = ScriptableObject.CreateInstance<RacerProperties>();
            racer.name = "Racer" + i;
            racer.Prefab = prefab;
            racer.CustomSettings = new RacerCustomizer.CustomSettings { WheelType = -1, mainColor = Color.red };
            racer.RacerColor = new Material(Shader.Find("Standard")) { name = "Racer" + i + " Paint" };
            racer.Difficulty = 1f;
            racer.Aggressiveness = 1f;
            racer.RandomizeCustomizations = setup.RandomLooks;
            if (i == 0)
            {
                racer.racerName = "Vince";
                racer.sprite = StandIn.AddPlaceholder<Sprite>("Avatars/Vince");
            }
            race.racerProperties[i] = racer;
        }

        if (setup.Flight > 0 && setup.Intro == RaceInitializer.animationType.Countdown)
        {
            race.countdownDelay = setup.Flight;
            GameObject flight = TestWorld.Child(root, "PreRaceCamera", new Vector3(20f, 10f, -20f));
            flight.AddComponent<Camera>();
            PreRaceSimpleCamera camera = flight.AddComponent<PreRaceSimpleCamera>();
            camera.TotalTime = setup.Flight;
            camera.Positions = new[] { flight.transform, TestWorld.Child(root, "FlightEnd", new Vector3(-20f, 5f, 20f)).transform };
        }
        if (setup.Intro == RaceInitializer.animationType.DriveBy)
        {
            // One replay per car, the player's first: Flight seconds of driving up to the grid.
            Vector3[] grid = new Vector3[1 + setup.Racers];
            grid[0] = race.playerPosition.position;
            for (int i = 0; i < setup.Racers; i++)
                grid[i + 1] = race.VehiclePositions[i].position;
            race.animations = new CarAnimation[grid.Length];
            int frames = Mathf.RoundToInt(setup.Flight / Time.fixedDeltaTime);
            for (int c = 0; c < grid.Length; c++)
            {
                race.animations[c] = TestWorld.Child(root, "DriveBy" + c).AddComponent<CarAnimation>();
                for (int f = 0; f < frames; f++)
                    race.animations[c].Frames.Add(new CarAnimation.Frame { position = grid[c] + Vector3.back * (frames - 1 - f) * 0.3f, rotation = Quaternion.identity });
            }
        }
        if (replacer)
        {
            replacer.PossibleSetups = new RaceReplacer.RaceProperties[2];
            replacer.PossibleSetups[1] = new RaceReplacer.RaceProperties
            {
                animationType = race.AnimationType,
                racerPropreties = race.racerProperties,
                vehiclePositions = race.VehiclePositions,
                laps = race.Laps,
                endRace = race.endRace,
                targetTime = race.targetTime,
            };
            race.racerProperties = new RacerProperties[0];
            race.VehiclePositions = new Transform[0];
            race.Laps = 0;
            race.endRace = Waypoints;
        }
        root.SetActive(true);
    }

    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        return TestWorld.Child(parent, name).AddComponent<T>();
    }
}
