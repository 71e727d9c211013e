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

    /// <summary>GraphicsManager, PhysicsUpdator and AudioManager, then one frame so that their
    /// Start sets the instances (a car's Awake reads them).</summary>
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
        graphics.PowerMeter = new Material(Shader.Find("PowerMeter"));
        graphics.NitroMeter = new Material(Shader.Find("NitroMeter"));

        PhysicsUpdator physics = managers.AddComponent<PhysicsUpdator>();
        physics.TorqueCurve = new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.7f, 1f), new Keyframe(1f, 0.8f));
        physics.LaterGearCurve = new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0.9f));
        physics.GripCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        // AudioManager loads its mixer from Resources untyped; the asset there is a mixer.
        StandIn.AddResource("Gameplay", Resources.Load<AudioMixer>("Gameplay"));
        StandIn.AddResource("Music", Resources.Load<AudioMixer>("Music"));
        managers.AddComponent<AudioManager>();
        managers.SetActive(true);
        StandIn.Step();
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

    /// <summary>A player car: a 1.8 x 1.2 x 4.2 m body box with the "DriveMat" material, four
    /// wheels (the front ones under steering parents), lights, engine and skid sounds and six
    /// gears; tagged "Player", with PlayerController and ApplyCustomizations. more adds parts.</summary>
    public static GameObject PlayerCarPrefab(string name = "PlayerCar", System.Action<GameObject> more = null)
    {
        return StandIn.Prefab(name, root =>
        {
            root.tag = "Player";
            Car(root);
            root.AddComponent<PlayerController>();
            root.AddComponent<ApplyCustomizations>();
            more?.Invoke(root);
        });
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
    /// Damageable; what it instantiates comes from CarGraphics.</summary>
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
            flash.Sound.clip = Resources.Load<AudioClip>("Siren");
            flash.Red = new MeshRenderer[0];
            flash.Blue = new MeshRenderer[0];
            flash.RedLights = new Behaviour[0];
            flash.BlueLights = new Behaviour[0];
            Damageable(root);
        });
    }

    /// <summary>What cars instantiate beyond driving (GraphicsManager's shadows, head light, damage
    /// effects, engine smoke and health meter; AudioManager's crash sounds) and the sun the shadows are cast from
    /// ("Directional Light").</summary>
    public static void CarGraphics()
    {
        new GameObject("Directional Light").transform.forward = Vector3.down;
        GraphicsManager graphics = GraphicsManager.instance;
        graphics.BlobShadow = StandIn.Prefab("BlobShadow", root =>
        {
            Child(root, "Shadow");
            root.AddComponent<BlobShadow>();
        });
        graphics.BlobShadowNoScale = StandIn.Prefab("BlobShadowNoScale", root =>
        {
            Child(root, "Shadow");
            root.AddComponent<BlobShadow>().scaleShadow = false;
        });
        graphics.OcclusionShadow = StandIn.Prefab("OcclusionShadow", root => root.AddComponent<OcclusionShadow>());
        graphics.HeadLight = StandIn.Prefab("HeadLight", root => root.AddComponent<Light>());
        graphics.WreckedChunks = StandIn.Prefab("WreckedChunks", root =>
        {
            root.AddComponent<ParticleSystem>();
            root.AddComponent<WreckedChunks>();
        });
        graphics.Sparks = StandIn.Prefab("Sparks", root =>
        {
            root.AddComponent<ParticleSystem>();
            root.AddComponent<Sparks>();
        });
        graphics.EngineSmoke = StandIn.Prefab("EngineSmoke", root => root.AddComponent<ParticleSystem>());
        graphics.HealthMeter = new Material(Shader.Find("HealthMeter"));
        AudioClip crash = Resources.Load<AudioClip>("Crash");
        AudioManager.instance.SmallCrashSounds = AudioManager.instance.MediumCrashSounds = AudioManager.instance.LargeCrashSounds = new[] { crash };
    }

    /// <summary>Makes a car prefab damageable: CarDamage with a painted body mesh that dents
    /// (materialRenderer) and the engine smoke point; on the player's car (which dents its lights
    /// too) CarLights with a head light, whose light test needs a DaylightCycle.</summary>
    public static CarDamage Damageable(GameObject root)
    {
        GameObject body = root.GetComponent<CarPhysics>().body.gameObject;
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-0.9f, 0.3f, -2f), new Vector3(-0.9f, 0.3f, 2f), new Vector3(0.9f, 0.3f, 2f), new Vector3(0.9f, 0.3f, -2f) };
        mesh.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        body.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer paint = body.AddComponent<MeshRenderer>();
        paint.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Paint" };
        CarDamage damage = root.AddComponent<CarDamage>();
        damage.materialRenderer = paint;
        damage.Smoke = Child(root, "Smoke", new Vector3(0f, 0.8f, 1.8f)).transform;
        if (!root.GetComponent<PlayerController>()) return damage;
        CarLights lights = Child(root, "Lights").AddComponent<CarLights>();
        lights.RearLights = lights.ReverseLights = lights.FrontLights = new Transform[0];
        lights.AdditionalLights = new GameObject[0];
        lights.HeadLight = Child(lights.gameObject, "HeadLight", new Vector3(0f, 0.6f, 2.1f)).transform;
        return damage;
    }

    /// <summary>The player's car in the world at a position, facing the yaw in degrees: the ground,
    /// the managers and the HUD are made first when the world has none; runs one frame so the
    /// car's Start has run.</summary>
    public static CarPhysics SpawnPlayer(Vector3 position, float yaw = 0f, GameObject prefab = null)
    {
        if (GameObject.Find("Ground") == null) Ground();
        if (GraphicsManager.instance == null) Managers();
        if (GameObject.Find("Canvas") == null) Hud();
        GameObject car = Object.Instantiate(prefab ?? PlayerCarPrefab(), position, Quaternion.Euler(0f, yaw, 0f));
        StandIn.Step();
        return car.GetComponent<CarPhysics>();
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }
}
