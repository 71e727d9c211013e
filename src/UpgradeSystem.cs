/*
 * Rebuilds one car's effective performance from part choices saved in PlayerPrefs under keys
 * prefixed with CarName. The baseline is the car prefab at CarChooser's current index. SetParts
 * must run before the properties are read. It works part by part: engine, turbo, gearbox, brakes,
 * tires, suspension, clutch, nitro. Each result is also published into the static
 * ApplyCustomizations fields, mostly as a difference from the prefab's stock value. The static
 * Instance points at the last car that ran SetParts outside the showroom.
 */
using UnityEngine;

public class UpgradeSystem : MonoBehaviour
{
    public static UpgradeSystem Instance;

    /// <summary>
    /// Prefix for every PlayerPrefs key read in SetParts, as in CarName + "TireIndex".
    /// </summary>
    public string CarName;

    /// <summary>
    /// SetParts splits the prefab's MaxTorque into an engine base and a default turbo share. With
    /// stock parts and no floor applied, this sum therefore comes back to MaxTorque.
    /// </summary>
    public float Torque
    {
        get { return EnginePower + GearboxPower + TurboPower; }
    }

    /// <summary>
    /// With stock parts, TireGrip is MaxGrip - DefaultSuspension and SuspensionGrip is
    /// DefaultSuspension. These add back to MaxGrip unless the 0.4 floors raise them.
    /// </summary>
    public float Grip
    {
        get { return TireGrip + SuspensionGrip; }
    }

    public float EnginePower { get; private set; }
    public float TurboPower { get; private set; }

    public float GearboxPower { get; private set; }

    public float TireGrip { get; private set; }
    public float SuspensionGrip { get; private set; }

    public float BrakePower { get; private set; }

    public float ClutchPower { get; private set; }

    public float NitroPower { get; private set; }

    /// <summary>
    /// Catalog code read from PlayerPrefs. SetParts maps codes 1 to 14 onto the engine tables in
    /// Upgrades and rejects any other value.
    /// </summary>
    int engineType;

    int cylinders;

    /// <summary>
    /// These describe the stock engine. They are only passed into the Engine that SetParts builds
    /// when no engine upgrade is saved.
    /// </summary>
    public Upgrades.EngineType EngineType;
    public int Cylinders;

    /// <summary>
    /// Row in the chosen engine table. The PlayerPrefs default of -1 means the stock engine.
    /// </summary>
    int EngineIndex;

    /// <summary>
    /// A GearboxType of 4, 5 or 6 picks that box size. Any other value, including the default 0,
    /// picks the seven-speed table.
    /// </summary>
    int GearboxType;
    int GearboxIndex;

    int TireIndex;
    int BrakeIndex;
    int SuspensionIndex;
    int ClutchIndex;
    int NitroIndex;

    public float Nitro { get { return NitroPower; } }

    /// <summary>
    /// Built from the upgrade's upshift speeds, or taken from the prefab when no gearbox is saved.
    /// </summary>
    public CarPhysics.Gear[] Gears { get; private set; }

    [Header("Power Upgrades")]
    public float defaultTurbo;

    [Header("Grip")]
    public float DefaultSuspension = 0.45f;
    /// <summary>
    /// Scales only grip above the stock tire and suspension values, never the stock grip itself.
    /// </summary>
    public float GripMultiplier = 1f;

    [Header("Power")]
    public float ForceMultiplier = 1f;
    public int EngineSize = 1;
    /// <summary>
    /// Scales defaultTurbo when it is subtracted from MaxTorque. It also becomes the turbo
    /// multiplier of the stock engine.
    /// </summary>
    public float TurboMultiplier = 1f;
    public float GearMultiplier { get; private set; }

    private void OnDestroy()
    {
        // Cleared by any UpgradeSystem being destroyed, not only the one held in Instance.
        Instance = null;
    }

    public void SetParts()
    {
        // In the showroom nothing is computed and Instance is left as it was, so the properties
        // keep their prior values.
        if (Showroom.IsShowroom) return;

        Instance = this;

        // Stock values come from the prefab at CarChooser's current index, so that index must
        // match this car when SetParts runs.
        CarPhysics p = CarChooser.instance.CorrespondingPrefabs[CarChooser.instance.index].GetComponent<CarPhysics>();

        // Every index read here defaults to -1, meaning no upgrade. A saved index must lie inside
        // its Upgrades table, or the array lookup throws.
        engineType = (PlayerPrefs.GetInt(CarName + "EngineType", -1));
        EngineIndex = (PlayerPrefs.GetInt(CarName + "EngineIndex", -1));

        Upgrades.Engine engine;
        // Non-turbo base of the stock car. MaxTorque 8, defaultTurbo 0.5 and TurboMultiplier 1
        // give 7.5, and the stock turbo of 0.5 added later brings the total back to 8.
        float turboPower = p.MaxTorque - defaultTurbo * TurboMultiplier;
        if (EngineIndex >= 0)
        {
            // An unknown code logs an error and returns before turbo, gearbox, brakes, grip,
            // clutch and nitro are read, so those keep their previous values.
            switch (engineType)
            {
                case 1:
                    engine = Upgrades.Flat4[EngineIndex];
                    break;
                case 2:
                    engine = Upgrades.Flat6[EngineIndex];
                    break;
                case 3:
                    engine = Upgrades.Flat8[EngineIndex];
                    break;
                case 4:
                    engine = Upgrades.Flat10[EngineIndex];
                    break;
                case 5:
                    engine = Upgrades.Flat12[EngineIndex];
                    break;
                case 6:
                    engine = Upgrades.Inline4[EngineIndex];
                    break;
                case 7:
                    engine = Upgrades.Inline5[EngineIndex];
                    break;
                case 8:
                    engine = Upgrades.Inline6[EngineIndex];
                    break;
                case 9:
                    engine = Upgrades.V6[EngineIndex];
                    break;
                case 10:
                    engine = Upgrades.V8[EngineIndex];
                    break;
                case 11:
                    engine = Upgrades.V10[EngineIndex];
                    break;
                case 12:
                    engine = Upgrades.V12[EngineIndex];
                    break;
                case 13:
                    engine = Upgrades.V16[EngineIndex];
                    break;
                case 14:
                    engine = Upgrades.Rotary[EngineIndex];
                    break;
                default:
                    Debug.LogError("Engine type is invalid");
                    return;
            }

            // Only the gain over the base is scaled. Power 9, base 7.5 and ForceMultiplier 2 give
            // (9 - 7.5) * 2 + 7.5 = 10.5.
            EnginePower = (engine.power - turboPower) * ForceMultiplier + turboPower;
        }
        else
        {
            // Zero-cost engine whose power equals the base. Its turboMultiplier is
            // TurboMultiplier, so the stock turbo below matches what was subtracted from
            // MaxTorque.
            engine = new Upgrades.Engine(0, turboPower, null, EngineSize, Cylinders, EngineType, TurboMultiplier);
            EnginePower = turboPower;
        }

        int tIndex = PlayerPrefs.GetInt(CarName + "TurboIndex", -1);

        if (tIndex > -1)
        {
            // Upgraded turbo power is scaled by the engine's own turboMultiplier and by
            // ForceMultiplier. Table power 0.5 on an engine with multiplier 1.5 and
            // ForceMultiplier 1 gives 0.75.
            TurboPower = Upgrades.TurboUpgrades[tIndex].Power * engine.turboMultiplier * ForceMultiplier;
            ApplyCustomizations.turbo = true;
            // Decided from the table's raw Power, not the scaled value, so only entries above 0.8
            // set it.
            ApplyCustomizations.LoudBlowoff = (Upgrades.TurboUpgrades[tIndex].Power > 0.8f);
        }
        else
        {
            TurboPower = defaultTurbo * engine.turboMultiplier;
            ApplyCustomizations.turbo = false;
            ApplyCustomizations.LoudBlowoff = (defaultTurbo > 0.8f);
        }

        // This floor is applied after the turbo share is computed but before the power difference
        // below, so a clamped engine still shows up in ApplyCustomizations.Power.
        EnginePower = Mathf.Max(EnginePower, 4f);

        GearboxType = PlayerPrefs.GetInt(CarName + "GearboxType", 0);
        GearboxIndex = PlayerPrefs.GetInt(CarName + "GearboxIndex", -1);

        if (GearboxIndex >= 0)
        {
            ApplyCustomizations.ReplaceGears = true;
            int[] g;
            CarPhysics.Gear[] gears;
            switch (GearboxType)
            {
                case 4:
                    g = Upgrades.FourSpeed[GearboxIndex].Gears;
                    GearboxPower = Upgrades.FourSpeed[GearboxIndex].PowerChange;
                    gears = new CarPhysics.Gear[4];
                    // Exactly as many upshift speeds are copied as the box size, and only
                    // upshiftSpeed is set on each gear.
                    for (int i = 0; i < 4; i++)
                    {
                        gears[i].upshiftSpeed = g[i];
                    }
                    ApplyCustomizations.Gears = gears;
                    break;
                case 5:
                    g = Upgrades.FiveSpeed[GearboxIndex].Gears;
                    GearboxPower = Upgrades.FiveSpeed[GearboxIndex].PowerChange;
                    gears = new CarPhysics.Gear[5];
                    for (int i = 0; i < 5; i++)
                    {
                        gears[i].upshiftSpeed = g[i];
                    }
                    ApplyCustomizations.Gears = gears;
                    break;
                case 6:
                    g = Upgrades.SixSpeed[GearboxIndex].Gears;
                    GearboxPower = Upgrades.SixSpeed[GearboxIndex].PowerChange;
                    gears = new CarPhysics.Gear[6];
                    for (int i = 0; i < 6; i++)
                    {
                        gears[i].upshiftSpeed = g[i];
                    }
                    ApplyCustomizations.Gears = gears;
                    break;
                default:
                    g = Upgrades.SevenSpeed[GearboxIndex].Gears;
                    GearboxPower = Upgrades.SevenSpeed[GearboxIndex].PowerChange;
                    gears = new CarPhysics.Gear[7];
                    for (int i = 0; i < 7; i++)
                    {
                        gears[i].upshiftSpeed = g[i];
                    }
                    ApplyCustomizations.Gears = gears;
                    break;
            }
            Gears = gears;
            // Published as a difference from stock: a total of 8.5 against MaxTorque 8 gives 0.5,
            // and stock parts give 0.
            ApplyCustomizations.Power = EnginePower + TurboPower + GearboxPower - p.MaxTorque;
            // The flag tells CalculateGearMultiplier whether gears were replaced. It also receives
            // the new total torque and the stock MaxTorque.
            GearMultiplier = CarPhysics.CalculateGearMultiplier(true, ApplyCustomizations.Power + p.MaxTorque, p.MaxTorque);
        }
        else
        {
            // With no saved gearbox, the prefab's gears are kept and the gearbox adds no power.
            ApplyCustomizations.Gears = null;
            ApplyCustomizations.ReplaceGears = false;
            Gears = p.Gears;
            GearboxPower = 0;
            ApplyCustomizations.Power = EnginePower + TurboPower + GearboxPower - p.MaxTorque;
            GearMultiplier = CarPhysics.CalculateGearMultiplier(false, ApplyCustomizations.Power + p.MaxTorque, p.MaxTorque);
        }

        BrakeIndex = PlayerPrefs.GetInt(CarName + "BrakeIndex", -1);

        if (BrakeIndex >= 0)
        {
            BrakePower = Upgrades.BrakeUpgrades[BrakeIndex].power;
        }
        else
        {
            BrakePower = p.maxBrakeForce;
        }

        // Taken before the 7.5 floor. A prefab force of 8 with the first upgrade (8.6) gives 0.6.
        ApplyCustomizations.Braking = BrakePower - p.maxBrakeForce;

        BrakePower = Mathf.Max(BrakePower, 7.5f);

        TireIndex = PlayerPrefs.GetInt(CarName + "TireIndex", -1);

        // Stock tire grip is what remains of MaxGrip after DefaultSuspension: 0.9 - 0.45 = 0.45. A
        // 0.55 tire with GripMultiplier 2 then gives (0.55 - 0.45) * 2 + 0.45 = 0.65.
        float extraGrip = p.MaxGrip - DefaultSuspension;
        if (TireIndex >= 0)
        {
            TireGrip = (Upgrades.TireUpgrades[TireIndex].power - extraGrip) * GripMultiplier + extraGrip;
        }
        else
        {
            TireGrip = p.MaxGrip - DefaultSuspension;
        }

        SuspensionIndex = PlayerPrefs.GetInt(CarName + "SuspensionIndex", -1);

        if (SuspensionIndex >= 0)
        {
            // Same rule as the tires, with DefaultSuspension as the base, so a GripGain equal to
            // it leaves grip unchanged.
            SuspensionGrip = (Upgrades.SuspensionUpgrades[SuspensionIndex].GripGain - DefaultSuspension) * GripMultiplier + DefaultSuspension;
        }
        else
        {
            SuspensionGrip = DefaultSuspension;
        }

        // Unlike the brake floor, these floors are applied before the grip difference is
        // published.
        TireGrip = Mathf.Max(TireGrip, 0.4f);
        SuspensionGrip = Mathf.Max(SuspensionGrip, 0.4f);

        ApplyCustomizations.Grip = Grip - p.MaxGrip;

        ClutchIndex = PlayerPrefs.GetInt(CarName + "ClutchIndex", -1);

        if (ClutchIndex >= 0)
        {
            ClutchPower = Upgrades.ClutchUpgrades[ClutchIndex].shiftTime;
        }
        else
        {
            ClutchPower = p.shiftDelay;
        }

        // Negated so that a shorter shift counts as a gain. A shiftDelay of 0.3 with a 0.2 clutch
        // gives 0.1.
        ApplyCustomizations.Clutch = -(ClutchPower - p.shiftDelay);

        NitroIndex = PlayerPrefs.GetInt(CarName + "NitroIndex", -1);

        // Nitro has no stock value: its power is published as is, or 0 without an upgrade.
        if (NitroIndex > -1)
        {
            Upgrades.Nitro upgrade = Upgrades.NitroUpgrades[NitroIndex];
            NitroPower = upgrade.Power;
            ApplyCustomizations.Nitro = NitroPower;
        }
        else
        {
            NitroPower = 0f;
            ApplyCustomizations.Nitro = 0f;
        }
    }
}
