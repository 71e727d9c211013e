using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The open world's part that a drivable player car needs: a ground box on the "Ground" layer, the
/// managers the driving code dereferences (GraphicsManager with the prefabs a car instantiates,
/// PhysicsUpdator with its curves, AudioManager), the HUD the PlayerController binds, and the
/// player car prefab (CarPhysics, PlayerController and the children CarPhysics reads).
/// </summary>
public static class TestWorld
{
    public const int GroundLayer = 9;
    public const int GroundMask = 1 << GroundLayer;

    /// <summary>A flat box on the "Ground" layer whose top is at y = 0.</summary>
    public static GameObject Ground(float size = 2000f)
    {
        GameObject ground = new GameObject("Ground");
        ground.layer = GroundLayer;
        ground.AddComponent<BoxCollider>().size = new Vector3(size, 1f, size);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        return ground;
    }

    /// <summary>GraphicsManager (with the wheels, brakes, smoke, skid marks, neon, headlight and
    /// shadows a car instantiates, and its meters), PhysicsUpdator and AudioManager, then one frame
    /// so that their Start sets the instances (a car's Awake reads them).</summary>
    public static void Managers()
    {
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        GraphicsManager graphics = managers.AddComponent<GraphicsManager>();
        graphics.CarWheel = Wheel("CarWheel");
        graphics.BlurredWheel = Wheel("BlurredWheel");
        graphics.CarBrakes = StandIn.Prefab("CarBrakes", root => Child(root, "Caliper"));
        graphics.TireSmoke = StandIn.Prefab("TireSmoke", root => root.AddComponent<ParticleSystem>());
        graphics.Dust = StandIn.Prefab("Dust");
        graphics.Skidmarks = StandIn.Prefab("Skidmarks", root => root.AddComponent<SkidMarks>());
        graphics.PlayerSkidmarks = StandIn.Prefab("PlayerSkidmarks", root => root.AddComponent<SkidMarks>());
        graphics.Neon = StandIn.Prefab("Neon", root =>
        {
            root.AddComponent<NeonUnderglow>();
            GameObject glow = Child(root, "Glow");
            glow.AddComponent<MeshFilter>();
            glow.AddComponent<MeshRenderer>();
        });
        graphics.HeadLight = StandIn.Prefab("HeadLight", root => Child(root, "Light").AddComponent<Light>());
        graphics.BlobShadow = Shadow("BlobShadow", true);
        graphics.BlobShadowNoScale = Shadow("BlobShadowNoScale", false);
        graphics.OcclusionShadow = StandIn.Prefab("OcclusionShadow", root => root.AddComponent<OcclusionShadow>());
        graphics.PowerMeter = new Material(Shader.Find("PowerMeter"));
        graphics.NitroMeter = new Material(Shader.Find("NitroMeter"));

        PhysicsUpdator physics = managers.AddComponent<PhysicsUpdator>();
        physics.TorqueCurve = new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.7f, 1f), new Keyframe(1f, 0.8f));
        physics.LaterGearCurve = new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0.9f));
        physics.GripCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        Audio(managers);
        managers.SetActive(true);
        StandIn.Step();
    }

    /// <summary>AudioManager on the object, with the two mixers it loads from Resources (untyped;
    /// the assets there are mixers).</summary>
    public static AudioManager Audio(GameObject on)
    {
        StandIn.AddPlaceholder<AudioMixer>("Gameplay");
        StandIn.AddPlaceholder<AudioMixer>("Music");
        return on.AddComponent<AudioManager>();
    }

    static GameObject Wheel(string name)
    {
        return StandIn.Prefab(name, root =>
        {
            GameObject rim = Child(root, "Rim");
            Mesh mesh = new Mesh();
            mesh.uv = new[] { Vector2.zero, Vector2.one };
            rim.AddComponent<MeshFilter>().sharedMesh = mesh;
            rim.AddComponent<MeshRenderer>();
        });
    }

    static GameObject Shadow(string name, bool scale)
    {
        return StandIn.Prefab(name, root =>
        {
            root.AddComponent<BlobShadow>().scaleShadow = scale;
            Child(root, "Quad");
        });
    }

    /// <summary>The sun's light, which shadows look up by name, shining straight down.</summary>
    public static Light Sun()
    {
        GameObject sun = new GameObject("Directional Light", typeof(Light));
        sun.transform.forward = Vector3.down;
        return sun.GetComponent<Light>();
    }

    /// <summary>The driving HUD under "Canvas": speed, unit and gear texts, the nitro meter and the
    /// three input overlays (empty objects, filled by a test that uses one).</summary>
    public static GameObject Hud()
    {
        GameObject canvas = new GameObject("Canvas", typeof(Canvas), typeof(GraphicRaycaster));
        Child(canvas, "SpeedText").AddComponent<Text>();
        Child(canvas, "UnitText").AddComponent<Text>();
        Child(canvas, "GearText").AddComponent<Text>();
        Child(canvas, "NitroMeter").AddComponent<Image>();
        Child(canvas, "Touch Input");
        Child(canvas, "Tilt Input");
        Child(canvas, "Wheel Input");
        return canvas;
    }

    /// <summary>The car's camera views (ToggleViews), each a camera: the far view (camera mode 0)
    /// behind the car takes over whenever it is shown (CameraManager).</summary>
    public static ToggleViews Views(GameObject car)
    {
        GameObject views = Child(car, "Views");
        views.SetActive(false);
        ToggleViews toggle = views.AddComponent<ToggleViews>();
        toggle.FarForward = View(views, "FarForward", new Vector3(0f, 3f, -6f));
        toggle.FarForward.AddComponent<CameraManager>().setCurrent = true;
        toggle.FarReverse = View(views, "FarReverse");
        toggle.CloseForward = View(views, "CloseForward");
        toggle.CloseReverse = View(views, "CloseReverse");
        toggle.BumperForward = View(views, "BumperForward");
        toggle.BumperReverse = View(views, "BumperReverse");
        toggle.BonnetForward = View(views, "BonnetForward");
        toggle.BonnetReverse = View(views, "BonnetReverse");
        views.SetActive(true);
        return toggle;
    }

    static GameObject View(GameObject views, string name, Vector3 position = default(Vector3))
    {
        GameObject view = Child(views, name, position);
        view.AddComponent<Camera>();
        return view;
    }

    /// <summary>A player car: a 1.8 x 1.2 x 4.2 m body box with the "DriveMat" material, four
    /// wheels (the front ones under steering parents), lights, engine and skid sounds and six
    /// gears; tagged "Player", with PlayerController and ApplyCustomizations. more adds parts.</summary>
    public static GameObject PlayerCarPrefab(string name = "PlayerCar", System.Action<GameObject> more = null)
    {
        return StandIn.Prefab(name, root =>
        {
            PlayerCar(root);
            more?.Invoke(root);
        });
    }

    /// <summary>An AI racer's car: the shared car (weaker: torque 6, gears shifting at three
    /// quarters of the player's speeds), damageable and customizable (Customizable, two parts a
    /// slot), driven by RaceAI (no nitro) with its RaceProgress, and a ColorChooser over the paint,
    /// which the body's renderer carries too.</summary>
    public static GameObject RacerCarPrefab(string name = "RacerCar")
    {
        return StandIn.Prefab(name, root =>
        {
            CarPhysics car = Car(root);
            car.MaxTorque = 6f;
            for (int i = 0; i < car.Gears.Length; i++)
            {
                car.Gears[i].upshiftSpeed *= 0.75f;
                car.Gears[i].downshiftSpeed *= 0.75f;
            }
            Customizable(root, 2, 2, 2, 2, 2, 2);
            // A serialized array field is never null: no nitro, no nitro visuals.
            root.AddComponent<RaceAI>().nV = new NitroVisuals[0];
            Material paint = root.GetComponent<RacerCustomizer>().defaultMat;
            car.body.gameObject.AddComponent<MeshRenderer>().sharedMaterial = paint;
            root.AddComponent<ColorChooser>().BodyMaterial = paint;
        });
    }

    /// <summary>Fills a prefab's root with the player car's parts (see PlayerCarPrefab).</summary>
    public static void PlayerCar(GameObject root)
    {
        root.tag = "Player";
        Car(root);
        root.AddComponent<PlayerController>();
        root.AddComponent<ApplyCustomizations>();
    }

    /// <summary>The car that the player's and the other drivers' prefabs share: rigidbody, engine
    /// sound and CarPhysics with its body, collider, lights, wheels and gears.</summary>
    static CarPhysics Car(GameObject root)
    {
        root.AddComponent<Rigidbody>().mass = 1000f;
        AudioSource engine = root.AddComponent<AudioSource>();
        CarPhysics car = root.AddComponent<CarPhysics>();
        car.Sound = engine;
        car.minPitch = 0.5f;
        car.maxPitch = 2f;
        car.groundLayers = GroundMask;
        car.body = Child(root, "Body").transform;
        BoxCollider box = Child(root, "Collider").AddComponent<BoxCollider>();
        box.size = new Vector3(1.8f, 1.2f, 4.2f);
        box.sharedMaterial = new PhysicMaterial("DriveMat");
        car.brakeLight = Child(root, "BrakeLight");
        car.reverseLight = Child(root, "ReverseLight");
        car.skidSound = Child(root, "Skid").AddComponent<AudioSource>();
        car.DefaultWheelMaterial = new Material(Shader.Find("Standard")) { name = "Wheel" };
        StandIn.AddPlaceholder<Material>("Wheel_Blurred");
        car.frontWheelDiameter = car.rearWheelDiameter = 0.7f;
        car.frontWheelWidth = car.rearWheelWidth = 0.25f;
        car.frontRimSize = car.rearRimSize = 1f;
        Transform fl = Child(root, "FL", new Vector3(-0.8f, 0.35f, 1.3f)).transform;
        Transform fr = Child(root, "FR", new Vector3(0.8f, 0.35f, 1.3f)).transform;
        car.frontWheelParents = new[] { fl, fr };
        car.wheels = new[]
        {
            Child(fl.gameObject, "WheelFL").transform,
            Child(fr.gameObject, "WheelFR").transform,
            Child(root, "WheelRL", new Vector3(-0.8f, 0.35f, -1.3f)).transform,
            Child(root, "WheelRR", new Vector3(0.8f, 0.35f, -1.3f)).transform,
        };
        float[] upshift = { 30f, 50f, 75f, 100f, 130f, 160f };
        car.Gears = new CarPhysics.Gear[upshift.Length];
        for (int i = 0; i < upshift.Length; i++)
            car.Gears[i] = new CarPhysics.Gear { upshiftSpeed = upshift[i], downshiftSpeed = i == 0 ? 0f : upshift[i - 1] * 0.7f, torqueMultiplier = 1f };
        return car;
    }

    /// <summary>A police car on the same car: pooled traffic (TrafficCar, which drives on the drive
    /// collider and is hit on the car's collider) until TrafficCop notices a target and hands it to
    /// ChaseAI; its sirens (SirenFlash) are off until then. ChaseAI sees cars on the default layer.
    /// It takes damage (CarDamage with a painted body and the engine-smoke point); what it
    /// instantiates comes from City.Managers and DamageEffects.</summary>
    public static GameObject CopCarPrefab(string name = "Cop", int level = 0)
    {
        return StandIn.Prefab(name, root =>
        {
            CarPhysics car = Car(root);
            ChaseAI ai = root.AddComponent<ChaseAI>();
            ai.CopLevel = level;
            ai.CollisionLayers = 1;
            // TrafficCop wakes before TrafficCar: it hands it the car's body and brake lights.
            TrafficCop cop = root.AddComponent<TrafficCop>();
            TrafficCar traffic = root.AddComponent<TrafficCar>();
            traffic.Horn = Child(root, "Horn").AddComponent<AudioSource>();
            traffic.MainBody = Child(root, "MainBody");
            traffic.hitCollider = car.transform.Find("Collider").gameObject;
            traffic.driveCollider = Child(root, "DriveCollider");
            BoxCollider drive = traffic.driveCollider.AddComponent<BoxCollider>();
            drive.size = new Vector3(1.8f, 1.2f, 4.2f);
            drive.center = new Vector3(0f, 0.6f, 0f);
            drive.sharedMaterial = new PhysicMaterial("TrafficMat");
            traffic.Wheels = car.wheels;
            traffic.groundLayers = GroundMask;
            traffic.collisionLayers = 1;
            traffic.castPointLeft = Child(root, "CastLeft", new Vector3(-0.8f, 0.6f, 2.2f)).transform;
            traffic.castPointRight = Child(root, "CastRight", new Vector3(0.8f, 0.6f, 2.2f)).transform;
            cop.prefab = root;
            cop.sirens = Child(root, "Sirens", new Vector3(0f, 1.4f, 0f));
            cop.sirens.SetActive(false);
            SirenFlash flash = cop.sirens.AddComponent<SirenFlash>();
            flash.Sound = cop.sirens.AddComponent<AudioSource>();
            flash.Sound.clip = StandIn.AddPlaceholder<AudioClip>("Siren");
            flash.Red = new MeshRenderer[0];
            flash.Blue = new MeshRenderer[0];
            flash.RedLights = new Behaviour[0];
            flash.BlueLights = new Behaviour[0];
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.9f, 0.3f, -2f), new Vector3(-0.9f, 0.3f, 2f), new Vector3(0.9f, 0.3f, 2f), new Vector3(0.9f, 0.3f, -2f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            car.body.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            CarDamage damage = root.AddComponent<CarDamage>();
            damage.materialRenderer = car.body.gameObject.AddComponent<MeshRenderer>();
            damage.materialRenderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Paint" };
            damage.Smoke = Child(root, "Smoke", new Vector3(0f, 0.8f, 1.8f)).transform;
        });
    }

    /// <summary>The player's car in the world at a position, facing the yaw in degrees: the ground,
    /// the sun, the managers and the HUD are made first when the world has none; runs one frame so
    /// the car's Start has run.</summary>
    public static CarPhysics SpawnPlayer(Vector3 position, float yaw = 0f, GameObject prefab = null)
    {
        if (GameObject.Find("Ground") == null) Ground();
        if (GameObject.Find("Directional Light") == null) Sun();
        if (GraphicsManager.instance == null) Managers();
        if (GameObject.Find("Canvas") == null) Hud();
        GameObject car = Object.Instantiate(prefab ?? PlayerCarPrefab(), position, Quaternion.Euler(0f, yaw, 0f));
        StandIn.Step();
        return car.GetComponent<CarPhysics>();
    }

    // ---- Damage, the garage entrance, the day's clock, the pause menu, a wanted player ----

    /// <summary>What damage uses from the managers: the spark, chunk, blown-tyre spark and engine
    /// smoke prefabs, the health meter, and the crash and tyre sounds.</summary>
    public static void DamageEffects()
    {
        if (GraphicsManager.instance == null) Managers();
        GraphicsManager g = GraphicsManager.instance;
        g.Sparks = StandIn.Prefab("Sparks", root => { root.AddComponent<ParticleSystem>(); root.AddComponent<Sparks>(); });
        g.WreckedChunks = StandIn.Prefab("WreckedChunks", root =>
        {
            root.AddComponent<ParticleSystem>();
            root.AddComponent<ParticleSystemRenderer>();
            root.AddComponent<WreckedChunks>();
        });
        g.BlownSparks = StandIn.Prefab("BlownSparks", root => root.AddComponent<ParticleSystem>());
        g.EngineSmoke = StandIn.Prefab("EngineSmoke", root => root.AddComponent<ParticleSystem>());
        g.HealthMeter = new Material(Shader.Find("HealthMeter"));
        AudioManager audio = AudioManager.instance;
        audio.SmallCrashSounds = audio.MediumCrashSounds = audio.LargeCrashSounds = new[] { StandIn.AddPlaceholder<AudioClip>("Crash") };
        audio.TirePop = StandIn.AddPlaceholder<AudioClip>("TirePop");
    }

    /// <summary>Parts of a player car that takes damage (PlayerCarPrefab's more): CarDamage with a
    /// painted front panel that dents, a hood on a hinge that opens as the front loses health
    /// (DamageParts) and flies off (HoodAnimation), a windscreen that shatters, the engine-smoke
    /// point and the lights.</summary>
    public static void Damageable(GameObject root)
    {
        GameObject body = root.transform.Find("Body").gameObject;
        GameObject front = Child(body, "Front", new Vector3(0f, 0f, 2.1f));
        Mesh panel = new Mesh();
        panel.vertices = new[] { new Vector3(-0.9f, 0f, 0f), new Vector3(0.9f, 0f, 0f), new Vector3(-0.9f, 1.2f, 0f), new Vector3(0.9f, 1.2f, 0f), new Vector3(0f, 0.6f, 0f) };
        panel.normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward };
        panel.triangles = new[] { 4, 0, 2, 4, 2, 3, 4, 3, 1, 4, 1, 0 };
        front.AddComponent<MeshFilter>().sharedMesh = panel;
        MeshRenderer paint = front.AddComponent<MeshRenderer>();
        paint.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Paint" };

        GameObject hinge = Child(body, "HoodHinge", new Vector3(0f, 0.6f, 0.6f));
        GameObject hood = Child(hinge, "Hood", new Vector3(0f, 0f, 0.8f));
        HoodAnimation flies = hood.AddComponent<HoodAnimation>();
        flies.damageThreshold = 30f;
        flies.Disable = new Behaviour[0];
        DamageParts part = hinge.AddComponent<DamageParts>();
        part.damageThreshold = 30f;
        part.possibleHinges = new[] { hinge.transform };
        part.maxXRot = new[] { -40f };
        part.maxYRot = part.maxZRot = new[] { 0f };

        CarDamage damage = root.AddComponent<CarDamage>();
        damage.materialRenderer = paint;
        damage.Smoke = Child(body, "Smoke", new Vector3(0f, 0.6f, 1.5f)).transform;
        WindowShatter windscreen = Child(body, "Windscreen").AddComponent<WindowShatter>();
        windscreen.Damage = damage;
        windscreen.shatterThreshold = 30f;
        windscreen.windows = new[] { Child(windscreen.gameObject, "Glass Pane") };
        GameObject glass = Child(windscreen.gameObject, "Broken Glass");
        windscreen.Glass = new[] { glass.AddComponent<ParticleSystem>() };
        glass.SetActive(false);
        windscreen.shatterSound = windscreen.gameObject.AddComponent<AudioSource>();

        CarLights lights = root.AddComponent<CarLights>();
        lights.RearLights = lights.ReverseLights = lights.FrontLights = new Transform[0];
        lights.AdditionalLights = new GameObject[0];
        lights.HeadLight = Child(body, "HeadLight", new Vector3(0f, 0.3f, 2.1f)).transform;
    }

    /// <summary>The player's car with the parts that take damage (Damageable), in a world with the
    /// effects damage uses and the day's clock its lights read.</summary>
    public static CarDamage SpawnDamageable(Vector3 position, float yaw = 0f)
    {
        DamageEffects();
        if (DaylightCycle.instance == null) Daylight();
        return SpawnPlayer(position, yaw, PlayerCarPrefab(more: Damageable)).GetComponent<CarDamage>();
    }

    /// <summary>The day's clock (DaylightCycle) held at a time of day, with the sun, its light (Sun)
    /// and the sky materials it sets; one frame is run so that it starts, unless a scene's builder
    /// makes it (start false: the load starts it).</summary>
    public static DaylightCycle Daylight(float time = 300f, bool start = true)
    {
        new GameObject("Sun");
        GameObject go = new GameObject("DaylightCycle");
        go.SetActive(false);
        DaylightCycle cycle = go.AddComponent<DaylightCycle>();
        cycle.Active = false;
        cycle.time = time;
        cycle.Light = Sun().transform;
        cycle.skyMaterial = new Material(Shader.Find("Sky"));
        cycle.SunBackMaterial = new Material(Shader.Find("SunBack"));
        cycle.sunMaterial = new Material(Shader.Find("Sun"));
        go.SetActive(true);
        if (start) StandIn.Step();
        return cycle;
    }

    /// <summary>The pause menu's root (PauseMenuHandler), which driving events switch off.</summary>
    public static PauseMenuHandler PauseMenu()
    {
        return new GameObject("PauseMenu").AddComponent<PauseMenuHandler>();
    }

    /// <summary>A garage entrance (EnterGarage) at a position, facing +z: the drive-in runs from 8 m
    /// in front of it to 4 m inside, and a car leaving it spawns 10 m in front. The HUD's entry
    /// prompt (a button calling EnterGarageHelper, its image and text) and the entry canvas with
    /// its fade-out are made with the first garage, with the garages' map icon.</summary>
    public static EnterGarage Garage(Vector3 position)
    {
        if (GraphicsManager.instance.Garage == null) GraphicsManager.instance.Garage = MapIcon("Garage Icon");
        if (GameObjectExtension.Find("Garage Entry Button") == null)
        {
            GameObject canvas = GameObject.Find("Canvas") ?? Hud();
            GameObject prompt = Child(canvas, "Garage Entry Button");
            prompt.AddComponent<Image>();
            Child(prompt, "Garage Entry Image").AddComponent<Image>();
            Child(prompt, "Garage Entry Text").AddComponent<Text>();
            prompt.AddComponent<Button>().onClick.AddListener(prompt.AddComponent<EnterGarageHelper>().enterGarage);
            GameObject entry = Child(canvas, "Garage Entry Canvas");
            Child(entry, "Garage Entry Fadeout").AddComponent<Image>();
            entry.SetActive(false);
        }
        GameObject go = new GameObject("Garage");
        go.SetActive(false);
        go.transform.position = position;
        EnterGarage garage = go.AddComponent<EnterGarage>();
        garage.GarageLocation = go.transform;
        garage.camera = Child(go, "Garage Camera", new Vector3(6f, 3f, 8f)).AddComponent<Camera>();
        garage.PlayerStartLocation = Child(go, "Drive Start", new Vector3(0f, 0f, 8f)).transform;
        garage.PlayerEndLocation = Child(go, "Drive End", new Vector3(0f, 0f, -4f)).transform;
        garage.spawnLocation = Child(go, "Spawn", new Vector3(0f, 0f, 10f)).transform;
        go.SetActive(true);
        return garage;
    }

    /// <summary>A repair shop (RepairShop on a box 60 m wide, 10 m high and 30 m deep) at a position.
    /// The white flash it shows (FlashTransition with its image, under "Canvas") and the repair
    /// shops' map icon are made with the first.</summary>
    public static RepairShop RepairShop(Vector3 position)
    {
        if (GraphicsManager.instance.Repair == null) GraphicsManager.instance.Repair = MapIcon("Repair Icon");
        if (GameObjectExtension.Find("WhiteFlashUI") == null)
        {
            GameObject white = Child(GameObject.Find("Canvas") ?? Hud(), "WhiteFlashUI");
            white.SetActive(false);
            Image flash = white.AddComponent<Image>();
            white.AddComponent<FlashTransition>().image = flash;
            white.SetActive(true);
        }
        GameObject go = new GameObject("RepairShop");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(60f, 10f, 30f);
        RepairShop shop = go.AddComponent<RepairShop>();
        go.SetActive(true);
        return shop;
    }

    /// <summary>A map icon prefab (MiniMapIcons on a mesh), as GraphicsManager holds for garages,
    /// repair shops and events.</summary>
    public static GameObject MapIcon(string name)
    {
        return StandIn.Prefab(name, root =>
        {
            root.AddComponent<MeshFilter>();
            root.AddComponent<MiniMapIcons>();
        });
    }

    /// <summary>The player wanted, as when a cop notices: the HUD's chase texts, a ChaseUI on the car,
    /// then a ChaseManager added to it.</summary>
    public static ChaseManager Wanted(CarPhysics car)
    {
        ChaseHud();
        car.gameObject.AddComponent<ChaseUI>();
        return car.gameObject.AddComponent<ChaseManager>();
    }

    /// <summary>The HUD's chase texts and cop icon, which ChaseUI finds by tag and name.</summary>
    public static void ChaseHud()
    {
        GameObject canvas = GameObject.Find("Canvas") ?? Hud();
        GameObject cops = Child(canvas, "Cops");
        cops.tag = "UI/NumberOfCops";
        cops.AddComponent<Text>();
        GameObject escape = Child(canvas, "Escape");
        escape.tag = "UI/EscapeTimer";
        escape.AddComponent<Text>();
        foreach (string name in new[] { "Time Text", "Pursuit Text", "Fine Text" }) Child(canvas, name).AddComponent<Text>();
        GameObject animation = Child(canvas, "Cop Text Animation");
        animation.AddComponent<Text>();
        animation.AddComponent<AnimateText>();
        Child(canvas, "Cop Image").AddComponent<Image>();
    }

    // ---- The tutorial, races and the world's save ----

    /// <summary>What a damageable car with preset looks and a race reach beyond the drive's
    /// managers: City's and the damage effects, the paint shader, finish flares and race map icon,
    /// and CustomWheels with eleven rim materials; kept across loads as the startup keeps them.</summary>
    public static void MoreManagers()
    {
        City.Managers();
        DamageEffects();
        GraphicsManager graphics = GraphicsManager.instance;
        graphics.metallic = Shader.Find("Metallic");
        graphics.FinishFlares = StandIn.Prefab("FinishFlares");
        graphics.Race = MapIcon("Race Icon");
        GameObject wheels = new GameObject("CustomWheels");
        wheels.SetActive(false);
        CustomWheels custom = wheels.AddComponent<CustomWheels>();
        custom.Wheels = new Material[11];
        for (int i = 0; i < custom.Wheels.Length; i++)
        {
            custom.Wheels[i] = new Material(Shader.Find("Standard")) { name = "Rim " + i };
            StandIn.AddPlaceholder<Material>("Rim " + i + "_Blurred");
        }
        custom.CarbonFiber = new Material(Shader.Find("Standard")) { name = "carbon fiber" };
        wheels.SetActive(true);
        StandIn.Step();
    }

    /// <summary>Makes a car prefab damageable (Damageable) and customizable: a RacerCustomizer whose
    /// part lists have one part per slot ("FrontBumper0" ...) up to the counts given, over the
    /// body paint, rims and suspension.</summary>
    public static void Customizable(GameObject root, int frontBumpers, int rearBumpers, int hoods, int spoilers, int sides, int roofScoops)
    {
        CarPhysics car = root.GetComponent<CarPhysics>();
        Damageable(root);
        Material paint = root.GetComponent<CarDamage>().materialRenderer.sharedMaterial;
        RacerCustomizer looks = root.AddComponent<RacerCustomizer>();
        looks.defaultMat = paint;
        looks.DefaultTexture = new Texture2D(1, 1) { name = "Clean" };
        looks.BlackedTexture = new Texture2D(1, 1) { name = "Blacked" };
        looks.frontBumpers = Parts(car, "FrontBumper", frontBumpers, paint);
        looks.rearBumpers = Parts(car, "RearBumper", rearBumpers, paint);
        looks.hoods = Parts(car, "Hood", hoods, paint);
        looks.spoilers = Parts(car, "Spoiler", spoilers, paint);
        looks.sides = Parts(car, "Side", sides, paint);
        // Roof scoop 0 is none.
        looks.RoofScoops = Parts(car, "RoofScoop", roofScoops, paint, 1);
        looks.isWideBody = new bool[sides];
        looks.WidebodyCollider = Child(root, "WidebodyCollider");
        looks.Wheels = car.wheels;
        looks.negativeMultiplier = new[] { false, true, false, true };
        looks.body = car.body;
        looks.minHeight = -0.1f;
        looks.maxHeight = 0.1f;
    }

    static GameObject[] Parts(CarPhysics car, string name, int count, Material paint, int first = 0)
    {
        GameObject[] parts = new GameObject[count];
        for (int i = first; i < count; i++)
        {
            parts[i] = Child(car.body.gameObject, name + i);
            parts[i].AddComponent<MeshRenderer>().sharedMaterial = paint;
            parts[i].SetActive(false);
        }
        return parts;
    }

    /// <summary>The pause menu (PauseMenu) with its hidden panel holding the quit button
    /// (QuitButton with its "EndRace" button), "JumpToGarage" and the next-event pointer
    /// (PointAtNextEvent with its "Arrow").</summary>
    public static PauseMenuHandler PauseMenuPanel()
    {
        PauseMenuHandler handler = PauseMenu();
        handler.PauseMenu = Child(handler.gameObject, "Panel");
        handler.PauseMenu.SetActive(false);
        GameObject quit = Child(handler.PauseMenu, "Quit");
        quit.AddComponent<Button>();
        quit.AddComponent<QuitButton>().EndRace = Child(handler.PauseMenu, "EndRace");
        quit.GetComponent<QuitButton>().EndRace.AddComponent<Button>();
        Child(handler.PauseMenu, "JumpToGarage").AddComponent<Button>();
        GameObject pointer = Child(handler.PauseMenu, "NextEvent");
        pointer.AddComponent<PointAtNextEvent>().Pointer = Child(pointer, "Arrow").transform;
        return handler;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }
}
