using UnityEngine;

/// <summary>
/// Carries the garage's choices to the driven car. The statics are filled in the garage (CarTuning,
/// UpgradeSystem, Upgrader, NeonCustomizer, TailLightChanger) or by the tutorial, and outlive the
/// scene change; this component sits on the player car prefab and puts them on the car when it
/// spawns. Power, Braking, Grip and Clutch are differences from the prefab's stock CarPhysics
/// values (see UpgradeSystem.SetParts), so stock plus difference gives the upgraded value.
/// </summary>
public class ApplyCustomizations : MonoBehaviour
{
    // Tuning (CarTuning). The defaults are those of CarTuning.Revert.
    public static float GearRatio = 0.5f;
    public static float steerBias = 0.5f;
    /// <summary>
    /// The nitro bias: scales the boost (DefaultNitroPower gives the part's own power) and divides
    /// the refill (RefillNitro), so a stronger boost refills more slowly.
    /// </summary>
    public static float NitroPower = DefaultNitroPower;
    public static float RestrictorPlate;

    // Upgrades (UpgradeSystem, Upgrader).
    public static float Nitro;
    public static float Power;
    public static float Braking;
    public static float Grip;
    public static float Clutch;
    public static CarPhysics.Gear[] Gears;
    /// <summary>
    /// True: Gears replace the car's gears. False: Gears, if any, are added after them.
    /// </summary>
    public static bool ReplaceGears;
    public static bool turbo;
    public static bool LoudBlowoff;

    // Looks (NeonCustomizer, TailLightChanger).
    public static bool NeonActive;
    public static Color NeonColor;
    public static Texture texture;

    public const float DefaultNitroPower = 3f;
    /// <summary>
    /// Seconds of boost in a full tank; a car without a nitro part has no tank.
    /// </summary>
    public const float NitroCapacity = 5f;
    /// <summary>
    /// A full restrictor plate (1) halves the torque, but never takes it below MinRestrictedTorque.
    /// </summary>
    public const float MaxRestriction = 0.5f;
    public const float MinRestrictedTorque = 4f;

    /// <summary>
    /// The car's tail light material; it gets the chosen texture (TailLightChanger).
    /// </summary>
    public Material TailLightMaterial;

    /// <summary>
    /// The torque left after the restrictor plate (0 = no plate, 1 = full plate).
    /// </summary>
    public static float GetPower(float restrictorPlate, float torque)
    {
        if (restrictorPlate <= 0f)
            return torque;
        float restricted = torque * (1f - Mathf.Clamp01(restrictorPlate) * MaxRestriction);
        return Mathf.Max(restricted, Mathf.Min(torque, MinRestrictedTorque));
    }

    /// <summary>
    /// Start runs after every Awake and OnEnable of the spawned car (and after the tutorial's
    /// ApplyCustom), so anything on the car that refreshes the statics has done so by then.
    /// </summary>
    void Start()
    {
        CarPhysics car = GetComponentInParent<CarPhysics>();
        if (!car)
        {
            Debug.LogError("ApplyCustomizations needs a CarPhysics on the car", this);
            return;
        }

        float stockTorque = car.MaxTorque;
        // As UpgradeSystem computes it, from the torque before the restrictor.
        car.GearMultiplier = CarPhysics.CalculateGearMultiplier(ReplaceGears, stockTorque + Power, stockTorque);
        car.MaxTorque = GetPower(RestrictorPlate, stockTorque + Power);
        car.maxBrakeForce += Braking;
        car.SetGrip(car.MaxGrip + Grip);
        // Clutch is stock minus upgraded shift time.
        car.shiftDelay = Mathf.Max(0f, car.shiftDelay - Clutch);
        if (Gears != null && Gears.Length > 0)
        {
            if (ReplaceGears)
            {
                car.Gears = (CarPhysics.Gear[])Gears.Clone();
            }
            else
            {
                CarPhysics.Gear[] gears = new CarPhysics.Gear[car.Gears.Length + Gears.Length];
                car.Gears.CopyTo(gears, 0);
                Gears.CopyTo(gears, car.Gears.Length);
                car.Gears = gears;
            }
        }
        car.gearRatio = GearRatio;
        car.SteerBias = steerBias;
        // A stock turbo stays; the turbo upgrade adds one.
        car.isTurbocharged |= turbo;
        if (car.isTurbocharged)
            car.LoudBlowoff = LoudBlowoff;

        // The showroom zeroes the bias; unset means the default (RefillNitro divides by it).
        if (NitroPower <= 0f)
            NitroPower = DefaultNitroPower;
        PlayerController.nitroPower = Nitro * NitroPower / DefaultNitroPower;
        PlayerController.nitroLimit = Nitro > 0f ? NitroCapacity : 0f;
        // PlayerController keeps these statics from car to car: the boost is added to this car's
        // torque and the engine pitch eases from this car's range.
        PlayerController.defaultForce = car.MaxTorque;
        PlayerController.defaultMinPitch = car.minPitch;
        PlayerController.defaultMaxPitch = car.maxPitch;

        if (NeonActive)
        {
            Color neon = NeonColor;
            neon.a = 1f;
            NeonUnderglow underglow = Instantiate(GraphicsManager.instance.Neon).GetComponent<NeonUnderglow>();
            underglow.SetShadow(car, neon);
        }

        if (texture && TailLightMaterial)
            TailLightMaterial.mainTexture = texture;

        // OnEnable already measured the stock car; measure again (top speed, tier, grip) unless
        // the car has not been enabled yet, in which case its OnEnable will.
        if (CarPhysics.AllCars.Contains(car))
            car.RecalculateValues();
    }

    /// <summary>
    /// Sets the car's parts, paint, wheels, ride height and camber from preset settings, the same way
    /// an AI racer's looks are set (RacerProperties → RacerCustomizer.Customize).
    /// </summary>
    public void ApplyCustom(RacerCustomizer.CustomSettings settings)
    {
        CarPhysics car = GetComponentInParent<CarPhysics>();
        RacerCustomizer customizer = (car ? car.gameObject : gameObject).GetComponentInChildren<RacerCustomizer>(true);
        if (!customizer)
        {
            Debug.LogError("ApplyCustom needs a RacerCustomizer on the car", this);
            return;
        }
        customizer.Customize(settings);
    }
}
