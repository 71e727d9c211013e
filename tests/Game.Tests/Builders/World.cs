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
        graphics.Neon = StandIn.Prefab("Neon", root =>
        {
            root.AddComponent<NeonUnderglow>();
            GameObject glow = Child(root, "Glow");
            glow.AddComponent<MeshFilter>();
            glow.AddComponent<MeshRenderer>();
        });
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
            PlayerCar(root);
            more?.Invoke(root);
        });
    }

    /// <summary>Fills a prefab's root with the player car's parts (see PlayerCarPrefab).</summary>
    public static void PlayerCar(GameObject root)
    {
        root.tag = "Player";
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
        root.AddComponent<PlayerController>();
        root.AddComponent<ApplyCustomizations>();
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
