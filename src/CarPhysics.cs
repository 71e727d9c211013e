/*
 * Simulates one arcade car on a Unity Rigidbody and drives all of its visuals and sounds.
 * FixedUpdate reads the velocity and casts a ray down to find the ground. It then applies sideways
 * grip, handbrake, drive, brake and yaw changes. Last it calls CalculateRPM, which moves engine
 * RPM, picks automatic gears and sets the drive force and engine volume used on the next step.
 * Update and LateUpdate do the per-frame side: engine and turbo pitch, body tilt on BodyCenter,
 * wheel spin with blurred/sharp swaps, steering angle, and skidmarks with smoke. Awake builds the
 * per-wheel objects, and OnEnable registers the car, claims a SkidMarks instance and calls
 * RecalculateValues to derive top speed, tier, grip, inertia and turbo audio. Gear changes run as
 * coroutines that block further shifts for shiftDelay seconds through canShift.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity adds an AudioSource and a Rigidbody when this component is attached. Awake and
/// RecalculateValues fetch the Rigidbody with GetComponent and use it without a null check.
/// </summary>
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody))]
public class CarPhysics : MonoBehaviour
{
    [HideInInspector]
    public enum UpdateMode
    {
        FixedUpdate,
        LateUpdate
    }

    [System.Serializable]
    public struct Gear
    {
        public float downshiftSpeed;
        public float upshiftSpeed;
        public float torqueMultiplier;
    }

    /// <summary>
    /// The car tagged "Player", assigned in OnEnable. It decides which skidmark prefab and which
    /// blob shadow a car gets, and whether SetPlayerManual has anything to update.
    /// </summary>
    protected static CarPhysics m_player;

    /// <summary>
    /// Velocity length in m/s, refreshed by FixedUpdate, CalculateInfo and the vector overload of
    /// UpdateSkidmarks.
    /// </summary>
    private float magnitude;
    /// <summary>
    /// The same velocity length converted to mph with MathExtension.MetersPerSecondToMilesPerHour.
    /// The gear, grip and steering thresholds in this class compare against it.
    /// </summary>
    private float speed;

    /// <summary>
    /// Engine RPM mapped into 0..1 between MinRPM and MaxRPM. lastGearProgress keeps the value from
    /// the start of the current physics step so smoothGearProgress can blend between steps.
    /// </summary>
    private float m_gearProgress;
    private float lastGearProgress;
    /// <summary>
    /// Gear index: -1 is reverse, 0 is neutral, and 1..Gears.Length are forward gears. Forward gear
    /// n reads Gears[n - 1].
    /// </summary>
    private int m_currentGear;
    private float m_RPM;
    private float TargetRPM;
    /// <summary>
    /// Set to false while a Shift or ManualShift coroutine waits out shiftDelay. While it is false,
    /// ShiftGear and the manual shift methods start no new shift, and CalculateRPM glides the revs
    /// instead of producing drive force.
    /// </summary>
    private bool canShift = true;

    protected Transform m_transform;
    private Rigidbody rb;

    private bool m_isGrounded;
    /// <summary>
    /// Throttle in -1..1 as set by UpdateInput. FixedUpdate temporarily negates it for manual
    /// reverse and then restores it, so between steps it holds the raw input.
    /// </summary>
    private float m_throttle;
    private float m_steer;
    private bool m_handbrake;
    [HideInInspector]
    public bool OverrideHandbrake;
    private bool m_isReversing;


    [Header("Power")]
    public float MaxTorque = 10;
    public float SteerBias;

    [Header("Gearing")]

    public bool ManualTransmission;

    #region Handling
    [Header("Handling")]
    public float MaxGrip = 1f;
    /// <summary>
    /// MaxGrip multiplied by gForce, e.g. 1 → 9.81. FixedUpdate divides sideways speed by it, so a
    /// sideways speed of twice this value drives the raw slip factor to zero.
    /// </summary>
    private float m_MaxGrip = 1;
    public float maxBrakeForce = 6f;
    #endregion

    #region Constants
    public const float MinRPM = 200f;
    public const float MaxRPM = 8000f;
    /// <summary>
    /// 16000 RPM per second: how fast m_RPM chases its target in CalculateRPM. During a shift delay
    /// it moves at a quarter of that rate.
    /// </summary>
    public const float EngineSpeed = MaxRPM * 2f;

    public float shiftDelay = 0.1f;

    /// <summary>
    /// upshiftRPM is the minimum RPM for an automatic upshift in CalculateRPM. UpdateWheels also
    /// reuses downshiftRPM (1000) as the degrees-per-second spin above which a wheel switches to
    /// its blurred model.
    /// </summary>
    public const float downshiftRPM = 1000;
    public const float upshiftRPM = 5000;

    /// <summary>
    /// The array length sets the top forward gear number. Six entries give gears 1..6.
    /// </summary>
    public Gear[] Gears = new Gear[6];
    /// <summary>
    /// Blend factor for the gearing formulas. A higher value raises the redline speeds toward
    /// ×1.2857 and lowers the standing-start torque multiplier toward ×0.75 of the torque.
    /// </summary>
    public float gearRatio = 0.5f;
    [HideInInspector]
    public float GearMultiplier = 1f;
    #endregion

    #region Sounds
    [Header("Sounds")]
    public AudioSource Sound;
    public float minPitch;
    public float maxPitch;
    public float maxVolume = 1f;

    public bool isTurbocharged;
    bool playBlowoff;
    [SerializeField]
    bool blowoffBig;
    AudioSource turboBlowoff;
    /// <summary>
    /// Looping turbo whine. RecalculateValues creates it when isTurbocharged and destroys it
    /// otherwise; Update sets its pitch and volume each frame from smoothGearProgress.
    /// </summary>
    public AudioSource turbo { get; private set; }
    public const float minTurboPitch = 0.3f;
    public const float maxTurboPitch = 1f;
    #endregion

    #region Visuals
    [Header("Visuals")]
    public GameObject brakeLight;
    public GameObject reverseLight;
    /// <summary>
    /// Empty transform created in Awake and moved to the Rigidbody's centre of mass by
    /// RecalculateValues. The visible body is parented to it, so UpdateSuspension tilts the body
    /// around that point.
    /// </summary>
    public Transform BodyCenter { get; private set; }
    public Transform body;
    public float maxBodyRoll = 2f;
    float trueForwardTilt;
    float lastZVelocity;
    #endregion

    #region wheels
    [Header("Wheels")]
    public Transform[] wheels;
    /// <summary>
    /// Filled in Awake, one entry per element of wheels. The same index is used for skidmarks,
    /// m_smoke, BrakeCalipers and the two wheel-model arrays.
    /// </summary>
    public bool[] isPowered { get; private set; }
    public bool[] isRearWheels { get; private set; }
    public Transform[] frontWheelParents;
    public DriveType driveType;
    [HideInInspector]
    public enum DriveType
    {
        FWD,
        RWD,
        AWD
    }
    public float frontWheelDiameter;
    public float frontWheelWidth;
    public float frontRimSize;
    public float rearWheelDiameter;
    public float rearWheelWidth;
    public float rearRimSize;
    public Material DefaultWheelMaterial;
    /// <summary>
    /// Static, so it is captured once from the first generated rim mesh and shared by every car.
    /// PositionWheels scales copies of it and never writes into it.
    /// </summary>
    public static Vector2[] OriginalUVs;
    /// <summary>
    /// Returns the mean of the front and rear diameters.
    /// </summary>
    public float wheelRadius { get { return (frontWheelDiameter + rearWheelDiameter) / 2f; } }

    float lastSteer;
    /// <summary>
    /// v_steer is the visual steering target and lastSteer its value at the previous physics step.
    /// UpdateWheels blends between them to produce visualSteer, and maxTurnSpeed may scale v_steer
    /// down at speed.
    /// </summary>
    float v_steer;
    float visualSteer;
    public float VisualSteering { get { return visualSteer; } }
    #endregion

    #region Skidmarks and Smoke
    public Transform[] skidmarks;
    public Transform[] smoke;
    public ParticleSystem[] m_smoke { get; private set; }
    public AudioSource skidSound;
    public SkidMarks sm { get; private set; }
    /// <summary>
    /// Per wheel, the index that SkidMarks.AddSkidMark last returned. It is passed back on the next
    /// call and reset to -1 whenever that wheel stops marking.
    /// </summary>
    int[] lastSkidmark;

    [HideInInspector]
    public bool Skidding;
    [HideInInspector]
    public bool DisableSkidmarks;
    #endregion

    /// <summary>
    /// Pool shared by all cars. OnDisable returns a car's SkidMarks here, and OnEnable of a
    /// non-player car takes the first one before creating a new instance.
    /// </summary>
    public static List<SkidMarks> marks = new List<SkidMarks>();

    static bool Manual;
    /// <summary>
    /// Stores the preference in the static Manual, which OnEnable copies into the player car. If a
    /// player exists it is changed at once: enabling goes through SetManual so the shown gear
    /// matches, while disabling only clears the flag.
    /// </summary>
    public static void SetPlayerManual(bool value)
    {
        Manual = value;
        if (Player)
        {
            if (value)
            {
                Player.SetManual();
            }
            else
            {
                Player.ManualTransmission = false;
            }
        }
    }
    /// <summary>
    /// m_slip carries the sign of the car's yaw rate (local angular velocity about up). The
    /// magnitude is the grip factor and the sign shows which way the car is rotating.
    /// </summary>
    public float slip { get { return m_slip * Mathf.Sign(m_transform.InverseTransformDirection(rb.angularVelocity).y); } }

    [Header("Misc")]
    public float raycastLength;
    public LayerMask groundLayers;

    public const float maxSteer = 0.7f;

    /// <summary>
    /// Every enabled car. OnEnable adds the car and OnDisable removes it.
    /// </summary>
    protected static List<CarPhysics> m_AllCars = new List<CarPhysics>();
    public static List<CarPhysics> AllCars { get { return m_AllCars; } }

    public static CarPhysics Player
    {
        get
        {
            return m_player;
        }
    }

    /// <summary>
    /// Returns null while no player car is registered.
    /// </summary>
    public static Transform PlayerTransform
    {
        get
        {
            if (m_player == null)
            {
                return null;
            }

            return m_player.m_transform;
        }
    }

    /// <summary>
    /// Setting it also overwrites lastGearProgress so smoothGearProgress jumps at once instead of
    /// easing. It also sets m_RPM linearly, e.g. 0.5 → Lerp(200, 8000, 0.5) = 4100 RPM.
    /// </summary>
    public float gearProgress
    {
        get
        {
            return m_gearProgress;
        }
        set
        {
            lastGearProgress = value;
            m_gearProgress = value;
            m_RPM = Mathf.Lerp(MinRPM, MaxRPM, value);
        }
    }

    /// <summary>
    /// Blends from lastGearProgress to gearProgress by how far Time.time has passed Time.fixedTime,
    /// as a fraction of one fixed step. In Update this gives smooth per-frame pitch. Inside
    /// FixedUpdate Time.time equals Time.fixedTime, so the fraction is 0 and it returns
    /// lastGearProgress.
    /// </summary>
    public float smoothGearProgress
    {
        get
        {
            return (Mathf.Lerp(lastGearProgress, gearProgress, (Time.time - Time.fixedTime) / Time.fixedDeltaTime));
        }
    }

    /// <summary>
    /// While Enabled, setting the gear goes through ShiftGear. That means the change is delayed by
    /// shiftDelay and is dropped under manual transmission or while another shift is pending. When
    /// not Enabled the index is written directly.
    /// </summary>
    public int currentGear
    {
        get
        {
            return m_currentGear;
        }
        set
        {
            if (Enabled)
            {
                ShiftGear(value);
            }
            else
            {
                m_currentGear = value;
            }
        }
    }

    private float turnSpeedBase;

    public float RPM
    {
        get
        {
            return m_RPM;
        }
    }

    private float turnForce;
    private float force;

    private bool m_enabled = true;

    private bool isShiftingDown;

    /// <summary>
    /// True only while both the private flag and the MonoBehaviour's enabled are true. FixedUpdate,
    /// Update and CalculateRPM read m_enabled directly, so turning the component off is handled
    /// separately by Unity not calling them.
    /// </summary>
    public bool Enabled
    {
        get
        {
            return m_enabled && enabled;
        }
        set
        {
            // Storing value && enabled means setting true on a disabled component leaves the
            // private flag false.
            m_enabled = value && enabled;
            if (!value)
            {

                m_steer = 0f;
                Sound.volume = maxVolume / 2f;
                Sound.pitch = minPitch;
                if (turbo)
                {
                    turbo.pitch = minTurboPitch;
                    turbo.volume = 0.05f;
                }
                // Turns skidding off and pauses the skid sound. The slip argument does not affect
                // ChangeSkidState.
                ChangeSkidState(false, 1f);
            }
            else
            {
                Sound.Play();
                if (turbo)
                {
                    turbo.Play();
                }
            }
        }
    }

    private float m_slip;

    private float zVelocity;

    public Rigidbody attachedRigidbody
    {
        get
        {
            return rb;
        }
    }

    public bool isGrounded
    {
        get
        {
            return m_isGrounded;
        }
    }

    public float Throttle
    {
        get
        {
            return m_throttle;
        }
    }

    public bool isReversing
    {
        get
        {
            return m_isReversing;
        }
    }

    /// <summary>
    /// Copies the current gear into gearToShift so DisplayGear, which reports gearToShift under
    /// manual, shows the gear actually engaged.
    /// </summary>
    public void SetManual()
    {
        ManualTransmission = true;
        gearToShift = m_currentGear;
    }

    private float PropensityToBackFire;

    /// <summary>
    /// With custom gears it returns torque/16 with a floor of 0.9, e.g. 16 → 1.0 and 12 → 0.9.
    /// Otherwise it returns 1 plus the torque difference over 16, e.g. torque 20 with default 12 →
    /// 1.5.
    /// </summary>
    public static float CalculateGearMultiplier(bool CustomGears, float torque, float defaultTorque)
    {
        if (CustomGears)
        {
            return Mathf.Max(0.9f, torque / 16);
        }
        return 1f + ((torque - defaultTorque) / 16);
    }

    /// <summary>
    /// The setter logs an error and changes nothing on a car that is not turbocharged. It creates
    /// the 3D blowoff AudioSource the first time it is needed, then picks the large or small clip
    /// from AudioManager.
    /// </summary>
    public bool LoudBlowoff
    {
        get
        {
            return blowoffBig;
        }
        set
        {
            if (!isTurbocharged)
            {
                Debug.LogError("Not turbocharged!");
                return;
            }
            blowoffBig = value;
            // The source is non-looping and not played on awake. CalculateRPM triggers it
            // explicitly when revs fall after being high.
            if (!turboBlowoff)
            {
                turboBlowoff = gameObject.AddComponent<AudioSource>();
                turboBlowoff.volume = 0.75f;
                turboBlowoff.spatialBlend = 1f;
                turboBlowoff.maxDistance = 500f;
                turboBlowoff.minDistance = 5f;
                turboBlowoff.rolloffMode = AudioRolloffMode.Logarithmic;
                turboBlowoff.outputAudioMixerGroup = AudioManager.GetMasterGroups();
                turboBlowoff.loop = false;
                turboBlowoff.playOnAwake = false;
            }
            if (value)
            {
                turboBlowoff.clip = AudioManager.instance.BlowoffLarge;
            }
            else
            {
                turboBlowoff.clip = AudioManager.instance.BlowoffSmall;
            }
        }
    }

    /// <summary>
    /// overrideTier wins whenever it is positive; otherwise this returns the tier computed by
    /// CarStats.CalculateTier in RecalculateValues.
    /// </summary>
    public int Tier
    {
        get { return overrideTier > 0 ? overrideTier : tier; }
    }

    /// <summary>
    /// Speed in mph below which a hard launch counts as wheelspin in FixedUpdate. For example,
    /// torque 10 and grip 1 give 10 / 0.5 = 20 mph.
    /// </summary>
    public static float GetSkidsVelocity(float maxTorque, float maxGrip)
    {
        return maxTorque / (maxGrip / 2);
    }

    private float accelRate;

    /// <summary>
    /// Clears all input and steering state, straightens the front wheels at once rather than
    /// waiting for UpdateWheels, and only then sets Enabled to false, which idles the audio and
    /// stops the skid sound.
    /// </summary>
    public void Disable()
    {
        UpdateInput(0f, 0f, false);
        v_steer = 0;
        visualSteer = 0;
        m_steer = 0;
        for (int i = 0; i < frontWheelParents.Length; i++)
        {
            frontWheelParents[i].localEulerAngles = Vector3.zero;
        }
        Enabled = false;
    }

    /// <summary>
    /// Returns the turning multiplier that FixedUpdate scales by turnSpeedBase. Below minSpeed it
    /// is speed/10, so steering grows from standstill. Above minSpeed it shrinks as
    /// minSpeed²/(10·speed). With grip 1 and bias 0, minSpeed ≈ 17.17, so at 10 mph it returns 1.0
    /// and at 34.3 mph about 0.86.
    /// </summary>
    public float maxTurnSpeed(float maxGrip, float speed, float throttle)
    {
        throttle = Mathf.Abs(throttle);

        float minSpeed = maxGrip * gForce;
        minSpeed = minSpeed * (1.75f + SteerBias / 3);

        if (speed < minSpeed)
        {
            return speed / 10;
        }

        // On the high-speed branch v_steer is scaled too, so the drawn wheel angle narrows at
        // speed while m_steer, which drives the physics, is untouched.
        float tempo = minSpeed / 10 * (minSpeed / speed);
        v_steer *= tempo;
        return tempo;
    }

    /// <summary>
    /// Returns 0 when the gap is not closing and 1.8 once the distance is used up. Otherwise it
    /// interpolates from 1.8 toward 0.1.
    /// </summary>
    public static float CalculateDV(float velocityDifference, float distance)
    {
        //When it hits
        if (velocityDifference <= 0f)
        {
            return 0f;
        }
        //When you don't stop quick enough
        if (distance <= 0f)
        {
            return 1.8f;
        }
        // Time to close the gap. The interpolant adds half of it to a nearness term that is 1 at
        // distance 0 and 0 from distance 3 on. For example, distance 1.5 at 3 units/s: time 0.5,
        // so 0.25 + 0.5 = 0.75, and Lerp(1.8, 0.1, 0.75) = 0.525.
        float time = distance / velocityDifference;

        return Mathf.Lerp(1.8f, 0.1f, time / 2f + Mathf.InverseLerp(1f, 0f, distance / 3f));
    }

    /// <summary>
    /// Multiplier applied to drive force in CalculateRPM. At rest it is force·Lerp(1.25, 0.75,
    /// gearRatio), and it trends toward 3 as speed nears shiftSpeed = force·Lerp(20, 40,
    /// gearRatio); Lerp clamps past that. For example, force 10 and ratio 0.5 give base 10 and
    /// shiftSpeed 300, so at 150 mph the result is 6.5.
    /// </summary>
    public static float CalculateTorqueMultiplier(float force, float speed, float gearRatio, DriveType driveType)
    {
        float shiftSpeed = force * Mathf.Lerp(20f, 40f, gearRatio);

        float unclampedTorqueMultiplier = Mathf.Lerp((force * 1.25f), (force * 0.75f), gearRatio);
        float torqueMultiplier = Mathf.Lerp(unclampedTorqueMultiplier, 3, speed / shiftSpeed);
        // Below 100 mph FWD is scaled from 0.9 up to 1 and AWD from 1.3 down to 1, e.g. AWD at 50
        // mph gets ×1.15. RWD is left as computed. The default branch covers AWD and any other
        // enum value.
        switch (driveType)
        {
            case DriveType.RWD:
                break;
            case DriveType.FWD:
                if (speed < 100) torqueMultiplier *= Mathf.Lerp(0.9f, 1f, speed / 100);
                break;
            default: //AWD
                if (speed < 100) torqueMultiplier *= Mathf.Lerp(1.3f, 1f, speed / 100);
                break;
        }
        return torqueMultiplier;
    }

    /// <summary>
    /// Blends the gear's upshiftSpeed between ×5/7 and ×1.2857 by gearRatio, multiplies by
    /// GearMultiplier and caps at 290 mph. For example, 100 mph with ratio 0.5 and multiplier 1
    /// stays 100, because the two factors average almost exactly 1.
    /// </summary>
    public static float CalculateRedlineSpeeds(float shiftSpeed, float gearRatio, float GearMultiplier)
    {
        return Mathf.Min(Mathf.Lerp(shiftSpeed * minRatio, (shiftSpeed) * maxRatio, gearRatio) * GearMultiplier, 290f);
    }

    /// <summary>
    /// The same value as CalculateRedlineSpeeds times 0.95, so an automatic box shifts at 95% of
    /// the redline speed, e.g. 100 → 95 mph.
    /// </summary>
    public static float CalculateShiftSpeeds(float shiftSpeed, float gearRatio, float GearMultiplier)
    {
        return Mathf.Min(Mathf.Lerp(shiftSpeed * minRatio, (shiftSpeed) * maxRatio, gearRatio) * GearMultiplier, 290f) * 0.95f;
    }

    /// <summary>
    /// 5/7 and 1.2857141 (≈9/7) sit symmetrically around 1, so gearRatio 0.5 leaves speeds
    /// unscaled.
    /// </summary>
    private const float minRatio = (5f / 7f);
    private const float maxRatio = 1.2857141f;

    private const float TestDiv = 2f;

    /// <summary>
    /// Bases the top speed on the last (highest) gear's redline.
    /// </summary>
    public static float CalculateTopSpeed(float force, float gearRatio, Gear[] gears, float GearMultiplier)
    {
        return CalculateTopSpeed(force, gearRatio, gears[gears.Length - 1], GearMultiplier);
    }

    /// <summary>
    /// Wraps a bare upshift speed in a temporary Gear so the main overload can be reused. The other
    /// Gear fields stay zero and are not read.
    /// </summary>
    public static float CalculateTopSpeed(float force, float gearRatio, float upshiftSpeed, float GearMultiplier)
    {
        Gear g = new Gear();
        g.upshiftSpeed = upshiftSpeed;

        return CalculateTopSpeed(force, gearRatio, g, GearMultiplier);
    }

    /// <summary>
    /// Computes two speed limits and returns the smaller. One is where drive force balances the
    /// per-step speed loss. The other is the top gear's redline, trimmed by up to 5% depending on
    /// how strong the torque is relative to that redline. The result depends on
    /// Time.fixedDeltaTime, so it changes with the physics rate.
    /// </summary>
    public static float CalculateTopSpeed(float force, float gearRatio, Gear gear, float GearMultiplier)
    {
        float shiftSpeed = force * Mathf.Lerp(20f, 40f, gearRatio);

        float unclampedTorqueMultiplier = Mathf.Lerp((force * 1.25f), (force * 0.75f), gearRatio);
        float torqueMultiplier = unclampedTorqueMultiplier;
        // The (1 − fixedDeltaTime·0.05) factors match the 0.05 Rigidbody drag that
        // RecalculateValues sets, which removes that fraction of speed each physics step.
        float disSpeedTimes = torqueMultiplier * shiftSpeed;
        disSpeedTimes *= 1f - Time.fixedDeltaTime * 0.05f;
        float otherPart = 3 - torqueMultiplier;
        otherPart *= 1f - Time.fixedDeltaTime * 0.05f;
        otherPart *= MathExtension.MetersPerSecondToMilesPerHour;
        otherPart = -otherPart + 0.05f * shiftSpeed;
        disSpeedTimes /= otherPart;
        disSpeedTimes *= MathExtension.MetersPerSecondToMilesPerHour;

        //Calculate where shifting will occur, to adjust for distribution
        float shiftSpeeds = CalculateRedlineSpeeds(gear.upshiftSpeed, gearRatio, GearMultiplier);

        //Calculate size of partial RPM increme to next shift 
        float gearProgN = (force / 1.5f) / (shiftSpeeds * 16f / 290f);

        // gearProgN is not clamped, so it can exceed 1. For example, force 10 with a 100 mph
        // redline gives 6.67 / 5.52 ≈ 1.21, then ×0.95 + 0.05 ≈ 1.20, squared ≈ 1.44. Mathf.Lerp
        // then clamps it, so the redline stays at 100 mph.
        gearProgN *= 0.95f;
        gearProgN += 0.05f;
        gearProgN *= gearProgN;

        // Weak torque for the redline keeps only 95% of it; torque at or above the ratio above
        // keeps all of it.
        shiftSpeeds *= Mathf.Lerp(0.95f, 1f, gearProgN);

        if (shiftSpeeds < disSpeedTimes)
        {
            return shiftSpeeds;
        }
        return disSpeedTimes;
    }

    /// <summary>
    /// Changes only the effective sideways grip. MaxGrip, which the steering math in FixedUpdate
    /// and maxTurnSpeed read, is kept, and the next RecalculateGrip or RecalculateValues restores
    /// the MaxGrip-based value.
    /// </summary>
    public void SetGripDontChange(float value)
    {
        m_MaxGrip = (value * gForce);
    }

    /// <summary>
    /// Updates both the public grip and the effective one, so sideways grip and steering both
    /// follow the new value.
    /// </summary>
    public void SetGrip(float value)
    {
        m_MaxGrip = (value * gForce);
        MaxGrip = value;
    }

    public static bool SmokeEnabled = true;

    public LODGroup m_LODGroup;

    #region Awake
    /// <summary>
    /// Builds everything the car needs per wheel before OnEnable runs. Wheel roles must be set
    /// before PositionWheels, which reads isRearWheels. Skidmark anchors, smoke and calipers are
    /// created in wheel order so all per-wheel arrays share indices.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // DontGoThroughThings and FlipUpright are added on every Awake rather than placed on the
        // prefab.
        gameObject.AddComponent<DontGoThroughThings>();

        // Replaces the inspector value with 0.7. Every ground ray starts 0.5 above the car's local
        // base, so the car counts as grounded when ground lies within 0.2 below that base.
        raycastLength = maxSteer;

        m_RPM = MinRPM;

        // Created as a sibling of body. It stays at the origin of that parent until
        // RecalculateValues moves it to the centre of mass.
        BodyCenter = new GameObject().transform;
        BodyCenter.name = "Body";
        BodyCenter.parent = body.parent;
        BodyCenter.localEulerAngles = Vector3.zero;
        gameObject.AddComponent<FlipUpright>();

        isRearWheels = new bool[wheels.Length];
        isPowered = new bool[wheels.Length];
        // Wheels further forward than the average local z are front wheels and the rest are rear.
        // With a usual four-wheel layout that is two of each; if every wheel has the same z, all
        // count as rear.
        float averageWheelPosition = 0;
        for (int i = 0; i < wheels.Length; i++)
        {
            averageWheelPosition += transform.InverseTransformPoint(wheels[i].position).z;
        }
        averageWheelPosition /= wheels.Length;
        for (int i = 0; i < wheels.Length; i++)
        {
            if (transform.InverseTransformPoint(wheels[i].position).z > averageWheelPosition)
            {
                isRearWheels[i] = false;
                // Front wheels are driven unless the car is RWD, and rear wheels unless it is FWD,
                // so AWD drives all of them.
                isPowered[i] = !(driveType == DriveType.RWD);
            }
            else
            {
                isRearWheels[i] = true;
                isPowered[i] = !(driveType == DriveType.FWD);
            }
        }

        // Any inspector-assigned skidmarks are replaced with fresh child transforms, one per
        // wheel. UpdateSkidmarkPositions moves them to the tyre contact points.
        skidmarks = new Transform[wheels.Length];
        for (int i = 0; i < skidmarks.Length; i++)
        {
            skidmarks[i] = new GameObject().transform;
            skidmarks[i].parent = transform;
            skidmarks[i].localRotation = Quaternion.identity;
        }
        // Smoke, and the dust below, are parented to each wheel's skidmark anchor so they follow
        // the contact point.
        m_smoke = new ParticleSystem[skidmarks.Length];
        for (int i = 0; i < m_smoke.Length; i++)
        {
            m_smoke[i] = Instantiate(GraphicsManager.instance.TireSmoke).GetComponent<ParticleSystem>();
            m_smoke[i].transform.parent = skidmarks[i];
            m_smoke[i].transform.localPosition = Vector3.zero;
            m_smoke[i].transform.rotation = skidmarks[i].rotation;
        }

        if (skidmarks != null)
        {
            for (int i = 0; i < skidmarks.Length; i++)
            {
                GameObject dust = Instantiate(GraphicsManager.instance.Dust, skidmarks[i]);
                dust.transform.localPosition = Vector3.zero;
                dust.transform.localScale = Vector3.one;
                dust.transform.localRotation = Quaternion.identity;
            }
        }

        // One caliper prefab per wheel, offset 0.1 toward the car's centre line: the sign of the
        // wheel's local x is negated.
        BrakeCalipers = new Transform[wheels.Length];
        for (int i = 0; i < wheels.Length; i++)
        {
            Transform calipers = Instantiate(GraphicsManager.instance.CarBrakes).transform;
            calipers.parent = wheels[i];
            calipers.localRotation = Quaternion.identity;
            calipers.localPosition = new Vector3(-Mathf.Sign(transform.InverseTransformPoint(wheels[i].position).x) * 0.1f, 0f, 0f);

            // The "Caliper" child is moved to sit directly under the wheel and gets
            // OrientCalipers. BrakeCalipers stores these children, not the prefab roots.
            BrakeCalipers[i] = calipers.Find("Caliper");
            BrakeCalipers[i].parent = wheels[i];
            BrakeCalipers[i].gameObject.AddComponent<OrientCalipers>();
        }

        // PositionWheels generates the wheel models if none exist yet, so it can run before any
        // material is set.
        PositionColliders();
        PositionWheels();

        // initializedWheels is true only if SetWheelMaterial ran before Awake. Otherwise
        // DefaultWheelMaterial is applied here.
        if (!initializedWheels)
        {
            SetWheelMaterial(DefaultWheelMaterial);
        }

        //Connects wheels to Traffic
        TrafficCar m_TrafficCar = GetComponent<TrafficCar>();
        if (m_TrafficCar)
        {
            m_TrafficCar.SetWheels(ActiveWheels, BlurredWheels);
        }

        // Appends every caliper renderer to LOD 0 so calipers are culled with the highest-detail
        // level. LOD is a struct and GetLODs returns copies, so the edited entry must be written
        // back and passed to SetLODs.
        if (m_LODGroup)
        {
            LOD[] lods = m_LODGroup.GetLODs();
            LOD zero = lods[0];
            List<Renderer> rends = new List<Renderer>();
            for (int a = 0; a < zero.renderers.Length; a++)
            {
                rends.Add(zero.renderers[a]);
            }
            for (int a = 0; a < BrakeCalipers.Length; a++)
            {
                rends.Add(BrakeCalipers[a].GetComponent<MeshRenderer>());
            }
            zero.renderers = rends.ToArray();
            lods[0] = zero;
            m_LODGroup.SetLODs(lods);
            rends.Clear();
            rends = null;
        }
    }
    #endregion
    /// <summary>
    /// The PhysicMaterial named "DriveMat" found on the body colliders. FixedUpdate assigns it
    /// while grounded or disabled and clears it while airborne.
    /// </summary>
    PhysicMaterial drivemat;
    /// <summary>
    /// Finds every BoxCollider under the car whose shared material is named "DriveMat", keeps them
    /// in Colliders, and drops each box so its bottom sits on the car's local y = 0. If several
    /// match, drivemat ends up as the last one found.
    /// </summary>
    void PositionColliders()
    {
        BoxCollider[] Bodies = GetComponentsInChildren<BoxCollider>();
        for (int a = 0; a < Bodies.Length; a++)
        {
            if (Bodies[a].sharedMaterial != null && Bodies[a].sharedMaterial.name.Equals("DriveMat"))
            {
                drivemat = Bodies[a].sharedMaterial;
                Colliders.Add(Bodies[a]);
                // Children are moved up to the collider's parent first, iterating backwards
                // because reparenting shrinks childCount. This keeps them in place when the
                // collider's transform is moved.
                if (Bodies[a].transform.childCount > 0)
                {
                    for (int b = Bodies[a].transform.childCount - 1; b >= 0; b--)
                    {
                        Bodies[a].transform.GetChild(b).parent = Bodies[a].transform.parent;
                    }
                }
                // Puts the collider's pivot on the car's ground plane, keeping its x and z.
                Vector3 pos = transform.InverseTransformPoint(Bodies[a].transform.position);
                pos.y = 0f;
                Bodies[a].transform.position = transform.TransformPoint(pos);
                // With the centre at half the height, the box spans from the pivot upward.
                Vector3 center = Bodies[a].center;
                center.y = Bodies[a].size.y / 2;
                Bodies[a].center = center;
            }
        }

        // The material is removed right away; the car runs without it until FixedUpdate finds
        // ground.
        for (int i = 0; i < Colliders.Count; i++)
        {
            Colliders[i].sharedMaterial = null;
        }
    }

    /// <summary>
    /// When positive it replaces the computed tier in Tier.
    /// </summary>
    [HideInInspector]
    public int overrideTier;
    int tier;

    /// <summary>
    /// The DriveMat box colliders collected by PositionColliders. Their material is toggled by
    /// grounded state.
    /// </summary>
    List<Collider> Colliders = new List<Collider>();

    /// <summary>
    /// Only read by CreateShadow, so SetBounds must be called before RecalculateValues starts that
    /// coroutine for it to shape the occlusion shadow.
    /// </summary>
    bool customBounds;
    Bounds bounds;

    public void SetBounds(Bounds b)
    {
        bounds = b;
        customBounds = true;
    }

    public void ClearBounds()
    {
        customBounds = false;
    }

    /// <summary>
    /// Set by FixedUpdate from grip loss or a hard launch. UpdateWheels reads it to pick locked,
    /// spinning or rolling wheel visuals.
    /// </summary>
    bool isSkidding;

    /// <summary>
    /// Last velocity taken from the Rigidbody in FixedUpdate, or passed to CalculateInfo.
    /// </summary>
    Vector3 velocity;
    public Vector3 Velocity { get { return velocity; } }
    public Vector3 VelocityNormalized { get; private set; }

    GameObject blobShadow;
    public GameObject occlusionShadow { get; private set; }

    /// <summary>
    /// The Rigidbody's default inertia with the y component ×2.5, applied only while grounded so
    /// yaw rate changes more slowly on the ground.
    /// </summary>
    Vector3 DrivingInertiaTensor;

    /// <summary>
    /// topSpeed is held in mph, so miles per hour and any unknown unit return it unchanged.
    /// </summary>
    public float GetTopSpeed(Unit unit)
    {
        switch (unit)
        {
            case Unit.MilesPerHour:
                return topSpeed;
            case Unit.KilometersPerHour:
                // topSpeed is stored in mph. This branch converts it to m/s, then multiplies by 3.6.
                return (topSpeed / MathExtension.MetersPerSecondToMilesPerHour) * MathExtension.MsToKPH;
            case Unit.MetersPerSecond:
                return (topSpeed / MathExtension.MetersPerSecondToMilesPerHour);
            default:
                return topSpeed;
        }
    }

    /// <summary>
    /// Computed by RecalculateValues through CalculateTopSpeed, in mph.
    /// </summary>
    float topSpeed;

    /// <summary>
    /// Caliper transforms per wheel. They sit under the wheel, so UpdateWheels counter-rotates them
    /// while the car is disabled.
    /// </summary>
    Transform[] BrakeCalipers;

    public const float s_turnForce = 8f; //Constant in the center of my radius equation.
    public const float gForce = 9.81f; //Acceleration due to gravity

    /// <summary>
    /// Creates one sharp and one blurred wheel model under each wheel transform. UpdateWheels and
    /// the blur helpers then switch which of the two is active.
    /// </summary>
    public void GenerateWheels()
    {
        ActiveWheels = new GameObject[wheels.Length];
        BlurredWheels = new GameObject[wheels.Length];
        for (int i = 0; i < wheels.Length; i++)
        {
            ActiveWheels[i] = Instantiate(GraphicsManager.instance.CarWheel);
            ActiveWheels[i].transform.parent = wheels[i];
            ActiveWheels[i].transform.localEulerAngles = Vector3.zero;
            // Captured from the first rim ever generated across all cars, not per car.
            if (OriginalUVs == null)
            {
                OriginalUVs = ActiveWheels[i].transform.Find("Rim").GetComponent<MeshFilter>().sharedMesh.uv;
            }


            BlurredWheels[i] = Instantiate(GraphicsManager.instance.BlurredWheel);
            BlurredWheels[i].transform.parent = wheels[i];
            BlurredWheels[i].transform.localEulerAngles = Vector3.zero;
        }
    }

    private Material WheelMat;
    private GameObject[] BlurredWheels;
    private GameObject[] ActiveWheels;

    /// <summary>
    /// Set by either SetWheelMaterial overload. Awake reads it to decide whether
    /// DefaultWheelMaterial is still needed.
    /// </summary>
    private bool initializedWheels;

    /// <summary>
    /// Creates the wheel models if they don't exist yet and sets initializedWheels, which stops
    /// Awake from applying DefaultWheelMaterial.
    /// </summary>
    public void SetWheelMaterial(Material FrontWheels, Material RearWheels)
    {
        if (ActiveWheels == null)
        {
            GenerateWheels();
        }
        initializedWheels = true;

    }

    /// <summary>
    /// Gives every sharp rim mat as a shared material, and every blurred rim the Resources asset
    /// named after mat with "_Blurred" appended, e.g. "Chrome" → "Chrome_Blurred".
    /// </summary>
    public void SetWheelMaterial(Material mat)
    {
        if (ActiveWheels == null)
        {
            GenerateWheels();
        }
        initializedWheels = true;

        for (int i = 0; i < ActiveWheels.Length; i++)
        {
            ActiveWheels[i].transform.Find("Rim").GetComponent<MeshRenderer>().sharedMaterial = mat;
        }

        // Resources.Load returns null when no asset of that name exists.
        Material blurmat = Resources.Load<Material>(mat.name + "_Blurred");

        for (int i = 0; i < BlurredWheels.Length; i++)
        {
            BlurredWheels[i].transform.Find("Rim").GetComponent<MeshRenderer>().sharedMaterial = blurmat;
        }
    }

    /// <summary>
    /// Sizes, mirrors and places the wheel models on each wheel, lifts rear wheels and front
    /// steering parents to sit on the ground plane, and scales the rim texture per axle. It reads
    /// isRearWheels, so it must run after Awake has classified the wheels.
    /// </summary>
    public void PositionWheels()
    {
        if (ActiveWheels == null)
        {
            GenerateWheels();
        }

        for (int i = 0; i < wheels.Length; i++)
        {
            // dir is +1 for wheels on the car's left (local x < 0) and −1 on the right. Right-side
            // models are turned 180° so the rim faces outward.
            int dir = transform.InverseTransformPoint(wheels[i].position).x < 0 ? 1 : -1;
            ActiveWheels[i].transform.localEulerAngles = new Vector3(0f, dir < 0 ? 180 : 0, 0f);
            BlurredWheels[i].transform.localEulerAngles = ActiveWheels[i].transform.localEulerAngles;
            if (isRearWheels[i])
            {
                // The wheel transform marks the tyre's outer face, so the model is shifted half a
                // width toward the car's centre. UpdateSkidmarkPositions applies the same inward
                // offset.
                ActiveWheels[i].transform.localPosition = new Vector3(dir * rearWheelWidth * 0.5f, 0f, 0f);
                ActiveWheels[i].transform.localScale = new Vector3(rearWheelWidth, rearWheelDiameter, rearWheelDiameter);
                BlurredWheels[i].transform.localPosition = ActiveWheels[i].transform.localPosition;
                BlurredWheels[i].transform.localScale = ActiveWheels[i].transform.localScale;
                // Rear wheels are raised so their centre is one radius above the car's local y =
                // 0. Front wheels are raised through their steering parents at the end.
                Vector3 temp = transform.InverseTransformPoint(wheels[i].position);
                temp.y = rearWheelDiameter / 2f;
                wheels[i].position = transform.TransformPoint(temp);
                // MeshFilter.mesh gives this renderer its own mesh instance, so changing its UVs
                // doesn't affect other wheels that share the asset.
                Mesh tempmesh = ActiveWheels[i].transform.Find("Rim").GetComponent<MeshFilter>().mesh;
                // The rim UVs are scaled around (0.5, 0.5) by rim size, e.g. 0.8 maps (1, 1) to
                // (0.9, 0.9). Sizes below 1 enlarge the texture on the rim.
                Vector2[] uvs = OriginalUVs.Clone() as Vector2[];
                for (int j = 0; j < uvs.Length; j++)
                {
                    uvs[j] -= new Vector2(0.5f, 0.5f);
                    uvs[j] *= rearRimSize;
                    uvs[j] += new Vector2(0.5f, 0.5f);
                }
                tempmesh.uv = uvs;
                // The blurred rim gets the same mesh instance, so both models show the same rim
                // scaling.
                BlurredWheels[i].transform.Find("Rim").GetComponent<MeshFilter>().sharedMesh = tempmesh;
            }
            else
            {
                ActiveWheels[i].transform.localPosition = new Vector3(dir * frontWheelWidth * 0.5f, 0f, 0f);
                ActiveWheels[i].transform.localScale = new Vector3(frontWheelWidth, frontWheelDiameter, frontWheelDiameter);
                BlurredWheels[i].transform.localPosition = ActiveWheels[i].transform.localPosition;
                BlurredWheels[i].transform.localScale = ActiveWheels[i].transform.localScale;
                Mesh tempmesh = ActiveWheels[i].transform.Find("Rim").GetComponent<MeshFilter>().mesh;
                Vector2[] uvs = OriginalUVs.Clone() as Vector2[];
                for (int j = 0; j < uvs.Length; j++)
                {
                    uvs[j] -= new Vector2(0.5f, 0.5f);
                    uvs[j] *= frontRimSize;
                    uvs[j] += new Vector2(0.5f, 0.5f);
                }
                tempmesh.uv = uvs;
                BlurredWheels[i].transform.Find("Rim").GetComponent<MeshFilter>().sharedMesh = tempmesh;
            }
        }
        // Front steering parents are lifted to one front radius above the car's ground plane.
        for (int i = 0; i < frontWheelParents.Length; i++)
        {
            Vector3 temp = transform.InverseTransformPoint(frontWheelParents[i].position);
            temp.y = frontWheelDiameter / 2f;
            frontWheelParents[i].position = transform.TransformPoint(temp);
        }
    }

    /// <summary>
    /// Registers the car, sets up backfire effects and the skidmark source, then runs
    /// RecalculateValues. Smoke emission is switched off only at the end because RecalculateValues
    /// does not touch it.
    /// </summary>
    void OnEnable()
    {
        Sound.Play();
        Sound.volume = 0.5f * maxVolume;
        Sound.pitch = minPitch;
        m_AllCars.Add(this);
        // Reverse lights start off; FixedUpdate sets them from then on.
        reverseLight.SetActive(false);

        //Get NITRO Locations
        if (gameObject.tag.Equals("Player"))
        {
            // A second player-tagged car only logs an error and then replaces the registered
            // player.
            if (m_player != null && m_player != this)
            {
                Debug.LogError("Player wat");
            }
            m_player = this;
            // The player adopts the static preference from SetPlayerManual.
            ManualTransmission = Manual;
            // Looks up to four exhaust points by fixed names; any of them may be missing.
            Transform nNitro = GameObjectExtension.FindInChildren(transform, "PlayerNitro");
            Transform nNitro1 = GameObjectExtension.FindInChildren(transform, "PlayerNitro1");
            Transform nNitro2 = GameObjectExtension.FindInChildren(transform, "PlayerNitro2");
            Transform nNitro3 = GameObjectExtension.FindInChildren(transform, "PlayerNitro3");

            // Counts the points found. For example, finding only PlayerNitro1 and PlayerNitro3
            // gives 2.
            int nitros = System.Convert.ToInt32(nNitro != null);
            nitros += System.Convert.ToInt32(nNitro1 != null);
            nitros += System.Convert.ToInt32(nNitro2 != null);
            nitros += System.Convert.ToInt32(nNitro3 != null);
            Debug.Log(nitros);
            backfire = new Transform[nitros];
            // Each slot takes the first remaining point in name order and clears it, so found
            // points fill the array in order with no gaps, e.g. [PlayerNitro1, PlayerNitro3].
            for (int i = 0; i < nitros; i++)
            {
                if (nNitro != null)
                {
                    backfire[i] = nNitro;
                    nNitro = null;
                    continue;
                }
                if (nNitro1 != null)
                {
                    backfire[i] = nNitro1;
                    nNitro1 = null;
                    continue;
                }
                if (nNitro2 != null)
                {
                    backfire[i] = nNitro2;
                    nNitro2 = null;
                    continue;
                }
                if (nNitro3 != null)
                {
                    backfire[i] = nNitro3;
                    nNitro3 = null;
                    continue;
                }
            }
        }
        else
        {
            // Non-player cars take their points from RaceAI. Without one, backfire keeps its
            // current value, initially an empty array, so no effects are created.
            if (GetComponent<RaceAI>())
            {
                backfire = GetComponent<RaceAI>().Nitro;
            }
        }
        // One Backfire effect per exhaust point, created anew on every enable.
        backfires = new Backfire[backfire.Length];
        for (int i = 0; i < backfire.Length; i++)
        {
            backfires[i] = Instantiate(GraphicsManager.instance.BackFire).GetComponent<Backfire>();
            backfires[i].transform.parent = backfire[i];
            // The chained assignment zeroes both local position and local rotation.
            backfires[i].transform.localPosition = backfires[i].transform.localEulerAngles = Vector3.zero;
        }



        // Non-player cars reuse a pooled SkidMarks when one is available. The player always gets a
        // fresh PlayerSkidmarks, and others get a new one only when the pool is empty.
        if (marks.Count > 0 && m_player != this)
        {
            sm = marks[0];

            marks.Remove(sm);
        }
        else if (m_player == this)
        {
            sm = Instantiate(GraphicsManager.instance.PlayerSkidmarks).GetComponent<SkidMarks>();
        }
        else
        {
            sm = Instantiate(GraphicsManager.instance.Skidmarks).GetComponent<SkidMarks>();
        }
        // Starts every wheel with no previous segment.
        lastSkidmark = new int[skidmarks.Length];
        for (int i = 0; i < lastSkidmark.Length; i++)
        {
            lastSkidmark[i] = -1;
        }

        // Recomputes derived values each time the car is enabled, so inspector or tuning changes
        // made while disabled take effect here.
        RecalculateValues();

        // Smoke systems keep playing with emission off; UpdateSkidmarks and BlurBurnout turn
        // emission on per wheel.
        for (int i = 0; i < m_smoke.Length; i++)
        {
            ParticleSystem.EmissionModule em = m_smoke[i].emission;
            em.enabled = false;
            m_smoke[i].Play();
        }
    }

    /// <summary>
    /// Undoes what OnEnable and FixedUpdate changed on shared physics state, and hands the
    /// SkidMarks back to the pool for the next enabled car.
    /// </summary>
    void OnDisable()
    {
        // Drops the grounded ×2.5 yaw inertia.
        rb.ResetInertiaTensor();

        m_AllCars.Remove(this);
        // The SkidMarks stays referenced by sm too, so after a re-enable this car may take back
        // its own instance or one from another car.
        if (sm != null)
        {
            marks.Add(sm);
        }
        for (int i = 0; i < Colliders.Count; i++)
        {
            Colliders[i].sharedMaterial = null;
        }
    }

    /// <summary>
    /// Rebuilds sideways grip from MaxGrip, undoing any SetGripDontChange.
    /// </summary>
    public void RecalculateGrip()
    {
        m_MaxGrip = MaxGrip * gForce;
    }

    /// <summary>
    /// Derives the values that depend on tuning: top speed, tier, drag, grip, turn rate, inertia,
    /// centre of mass, backfire chance and turbo audio. It ends by recreating the shadows.
    /// </summary>
    public void RecalculateValues()
    {
        PlayerController pc = GetComponent<PlayerController>();
        RacerRubberBander rubberBander = GetComponent<RacerRubberBander>();
        CopRubberBander cb = GetComponent<CopRubberBander>();
        // PlayerController, RacerRubberBander and CopRubberBander are switched off while top speed
        // and tier are computed and switched on afterwards, so each ends enabled whatever its
        // earlier state.
        if (pc)
            pc.enabled = false;
        if (rubberBander)
            rubberBander.enabled = false;
        if (cb)
            cb.enabled = false;

        topSpeed = CalculateTopSpeed(MaxTorque, gearRatio, Gears, GearMultiplier);

        tier = CarStats.CalculateTier(this);
        if (pc)
            pc.enabled = true;
        if (rubberBander)
            rubberBander.enabled = true;
        if (cb)
            cb.enabled = true;
        rb = GetComponent<Rigidbody>();
        // The 0.05 drag and angular drag match the per-step loss assumed in CalculateTopSpeed.
        rb.drag = 0.05f;
        rb.angularDrag = 0.05f;

        m_transform = transform;

        m_MaxGrip = MaxGrip * gForce;

        turnSpeedBase = 150 + (SteerBias * 20f);

        // Interpolation smooths rendered motion between physics steps.
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // The inertia tensor is reset first so the ×2.5 below starts from Unity's computed value
        // and doesn't compound over repeated calls.
        rb.ResetInertiaTensor();

        DrivingInertiaTensor = rb.inertiaTensor;
        DrivingInertiaTensor.y *= 2.5f;

        // Same product FixedUpdate uses inline for the yaw change limit, s_turnForce·MaxGrip.
        turnForce = s_turnForce * MaxGrip;

        // Centre of mass is recomputed from the colliders before BodyCenter is placed on it.
        rb.ResetCenterOfMass();

        // The body is taken off BodyCenter while BodyCenter moves to the centre of mass, then put
        // back, so the body keeps its world pose and UpdateSuspension tilts it about the centre of
        // mass.
        body.parent = BodyCenter.parent;
        BodyCenter.position = m_transform.TransformPoint(rb.centerOfMass);
        body.parent = BodyCenter;

        // Maps torque onto a 0–0.9 backfire propensity: 4 or less → 0, 15 or more → 0.9, and 10 →
        // 6/11·0.9 ≈ 0.49.
        PropensityToBackFire = MaxTorque - 4;
        PropensityToBackFire /= 11;
        PropensityToBackFire = Mathf.Clamp01(PropensityToBackFire) * 0.9f;

        // A turbocharged car gets a looping whine source created once and restarted each time;
        // otherwise any turbo sources are destroyed.
        if (isTurbocharged)
        {
            if (!turbo)
            {
                turbo = gameObject.AddComponent<AudioSource>();
                turbo.spatialBlend = 1f;
                turbo.rolloffMode = AudioRolloffMode.Logarithmic;
                turbo.maxDistance = 500f;
                turbo.minDistance = 10f;
                turbo.outputAudioMixerGroup = AudioManager.Master.FindMatchingGroups("GameSounds")[0];
                turbo.loop = true;
                turbo.clip = AudioManager.instance.Turbo;
                turbo.volume = 0.05f;
                turbo.dopplerLevel = 0.25f;
            }
            turbo.Play();
            if (!turboBlowoff)
            {
                // Assigning the property to itself runs its setter, which creates turboBlowoff and
                // loads the clip matching the current size flag.
                LoudBlowoff = LoudBlowoff;
            }
        }
        else
        {
            if (turbo)
            {
                Destroy(turbo);
            }
            if (turboBlowoff)
            {
                Destroy(turboBlowoff);
            }
        }

        // Includes inactive children, so sources switched on later are also set to Dynamic
        // velocity updates.
        AudioSource[] sources = GetComponentsInChildren<AudioSource>(true);
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
        }

        // Old shadows are destroyed so each call leaves exactly one pair once CreateShadow runs.
        if (blobShadow)
            Destroy(blobShadow);

        if (occlusionShadow)
            Destroy(occlusionShadow);

        // Runs on GraphicsManager rather than this component, so the coroutine continues even if
        // this car is disabled before it finishes.
        GraphicsManager.instance.StartCoroutine(CreateShadow());

    }

    /// <summary>
    /// Waits for the end of the frame and then for BodyCenter to exist. It then spawns a blob
    /// shadow (the scaling variant for the player, the fixed one for others) and an occlusion
    /// shadow that follow BodyCenter.
    /// </summary>
    public IEnumerator CreateShadow()
    {
        yield return new WaitForEndOfFrame();
        while (!BodyCenter)
        {
            yield return null;
        }

        if (Player == this)
        {
            blobShadow = Instantiate(GraphicsManager.instance.BlobShadow);
            blobShadow.GetComponent<BlobShadow>().SetTarget(BodyCenter);

        }
        else
        {
            blobShadow = Instantiate(GraphicsManager.instance.BlobShadowNoScale);
            blobShadow.GetComponent<BlobShadow>().SetTarget(BodyCenter);
        }

        occlusionShadow = Instantiate(GraphicsManager.instance.OcclusionShadow);

        OcclusionShadow so = occlusionShadow.GetComponent<OcclusionShadow>();
        so.target = BodyCenter;
        // Custom bounds from SetBounds shape the occlusion shadow; otherwise it is fitted to the
        // car's transform.
        if (customBounds)
        {
            so.SetVerts(bounds);
        }
        else
        {
            so.SetVerts(transform);
        }
    }

    /// <summary>
    /// Stores driver input for the next physics step. It must be called by whatever drives the car;
    /// FixedUpdate only reads the stored values.
    /// </summary>
    public void UpdateInput(float throttle, float steer, bool handbrake)
    {
        m_throttle = Mathf.Clamp(throttle, -1f, 1f);
        m_steer = Mathf.Clamp(steer, -maxSteer, maxSteer);

        // The visual copy is kept apart so maxTurnSpeed can narrow the drawn wheel angle without
        // changing physics steering.
        v_steer = m_steer;

        // OverrideHandbrake forces the handbrake even when the caller passes false.
        m_handbrake = handbrake || OverrideHandbrake;
    }

    /// <summary>
    /// Set by FixedUpdate from DustZone at the ground hit point; cut torque and grip by
    /// OffroadPower while true.
    /// </summary>
    bool inDirt;

    /// <summary>
    /// 0..1. In dirt, torque and sideways grip are scaled by Lerp(0.75, 1, OffroadPower), so 0
    /// loses a quarter and 1 loses nothing.
    /// </summary>
    public float OffroadPower;

    /// <summary>
    /// Runs once per physics step from FixedUpdate. It moves m_RPM toward a target, picks automatic
    /// gears, and sets force, the acceleration FixedUpdate applies on the next step. It also sets
    /// engine volume, the turbo blowoff, the neutral timer and backfires. Time.deltaTime here
    /// equals the fixed step because it is called inside FixedUpdate.
    /// </summary>
    private void CalculateRPM(float throttle, float slip, float forwardSpeed)
    {
        slip = Mathf.Abs(slip);
        // Snapshots progress before it changes, so smoothGearProgress can blend from this value
        // during the following frames.
        lastGearProgress = m_gearProgress;
        float torque = MaxTorque;


        // Dirt cuts engine torque by up to 25% depending on OffroadPower.
        if (inDirt)
        {
            torque *= Mathf.Lerp(0.75f, 1f, OffroadPower);
        }
        // Cleared each step; only the standstill branch sets it, so any movement or throttle
        // restarts the neutral timer.
        neutralTimeUp = false;
        if (m_enabled)
        {
            // While a shift is pending, no drive force is produced and the revs glide at a quarter
            // of EngineSpeed: toward mid-range on a downshift, or down to idle otherwise.
            if (!canShift)
            {
                if (isShiftingDown)
                {
                    // Lerp(200, 8000, 0.5) = 4100 RPM, the rev-match target while shifting down.
                    float RetargetRPM = Mathf.Lerp(MinRPM, MaxRPM, 0.5f);
                    if (m_RPM < RetargetRPM)
                    {
                        m_RPM += EngineSpeed * Time.deltaTime * 0.25f;
                        if (m_RPM > RetargetRPM)
                        {
                            m_RPM = RetargetRPM;
                        }
                    }
                    else
                    {
                        m_RPM -= EngineSpeed * Time.deltaTime * 0.25f;
                        if (m_RPM < RetargetRPM)
                        {
                            m_RPM = RetargetRPM;
                        }
                    }
                }
                else
                {
                    // On an upshift, revs fall toward MinRPM and are held there.
                    if (m_RPM > MinRPM)
                    {
                        m_RPM -= EngineSpeed * Time.deltaTime * 0.25f;
                        if (m_RPM < MinRPM)
                        {
                            m_RPM = MinRPM;
                        }
                    }
                    else
                    {
                        m_RPM = MinRPM;
                    }
                }

                // Linear form of InverseLerp; m_RPM is already kept within MinRPM..MaxRPM by the
                // branches above.
                const float length = MaxRPM - MinRPM;
                m_gearProgress = (m_RPM - MinRPM) / length;
                Sound.volume = 0.5f * maxVolume;
                force = 0f;
            }
            else
            {
                // Automatic gear choice from the direction of travel (forward speed in m/s) and
                // throttle. Rolling back with brake input selects reverse. Rolling either way with
                // throttle matching the direction of travel selects first or stays in gear. At a
                // standstill, throttle direction alone decides. The Shift methods return at once
                // under manual transmission.
                if (forwardSpeed < -0.005f)
                {
                    if (throttle < 0f)
                    {
                        ShiftReverse();
                    }
                    else if (m_currentGear == 0 && throttle > 0f)
                    {
                        ShiftForward();
                    }

                }
                else if (forwardSpeed > 0.005f)
                {
                    if (throttle > 0f)
                    {
                        ShiftForward();
                    }
                    else if (m_currentGear == 0 && throttle < 0f)
                    {
                        ShiftReverse();
                    }

                }
                else
                {
                    if (throttle > 0f)
                    {
                        ShiftForward();
                    }
                    else if (throttle < 0f)
                    {
                        ShiftReverse();
                    }
                    else if (MathExtension.Approximately(MinRPM, m_RPM, 0.5f))
                    {
                        // Stationary with no throttle and revs within 0.5 of idle starts the
                        // neutral timer below.
                        neutralTimeUp = true;
                    }
                }
                // Index into Gears for the current forward gear, e.g. gear 1 → 0.
                int lastGear = m_currentGear - 1;
                // Both grounded paths use the same chase: m_RPM moves toward actualRPM at
                // EngineSpeed per second and is held within MinRPM..MaxRPM.
                if (m_isGrounded)
                {
                    // In reverse, drive comes from negative throttle. Under manual the input is
                    // inverted first, so pressing forward throttle drives backward. Positive
                    // throttle is then treated as no drive.
                    if (m_isReversing)
                    {
                        if (ManualTransmission)
                        {
                            throttle = -throttle;
                        }
                        if (throttle > 0f)
                        {
                            throttle = 0f;
                        }
                        // Reverse behaves like a single gear with a 55 mph redline, e.g. 27.5 mph
                        // → 4000 RPM.
                        TargetRPM = Mathf.Clamp(speed / 55f, 0f, 1f) * MaxRPM;
                        // Lost grip (slip below 1) lets revs rise above road speed. At 27.5 mph
                        // with full throttle, slip 1 gives 4000 RPM and slip 0.5 gives 6000.
                        float actualRPM = TargetRPM + (1f - slip) * 0.5f * MaxRPM * -throttle;
                        // With the handbrake on, revs follow throttle alone, as if the wheels were
                        // free.
                        if (m_handbrake)
                        {
                            actualRPM = MaxRPM * -throttle;
                        }
                        // The RPM chase is identical in every grounded and airborne branch of this
                        // method.
                        if (m_RPM > actualRPM)
                        {
                            if (m_RPM > MinRPM)
                            {
                                m_RPM -= EngineSpeed * Time.deltaTime;
                                if (m_RPM < actualRPM)
                                {
                                    m_RPM = actualRPM;
                                }
                                if (m_RPM < MinRPM)
                                {
                                    m_RPM = MinRPM;
                                }
                            }
                            else
                            {
                                m_RPM = MinRPM;
                            }
                        }
                        else
                        {
                            if (m_RPM < MaxRPM)
                            {
                                m_RPM += EngineSpeed * Time.deltaTime;
                                if (m_RPM > actualRPM)
                                {
                                    m_RPM = actualRPM;
                                }
                                if (m_RPM > MaxRPM)
                                {
                                    m_RPM = MaxRPM;
                                }
                            }
                            else
                            {
                                m_RPM = MaxRPM;
                            }
                        }
                        // InverseLerp keeps progress within 0..1 here.
                        m_gearProgress = Mathf.InverseLerp(MinRPM, MaxRPM, m_RPM);
                        if (throttle < 0f)
                        {
                            // Reverse force is the larger of the torque curve at road speed and at
                            // revs, times torque, 90–100% by grip, times the negative throttle, so
                            // it pushes backward.
                            float ReverseForce = PhysicsUpdator.instance.TorqueCurve.Evaluate(speed / 55f);
                            force = PhysicsUpdator.instance.TorqueCurve.Evaluate(m_gearProgress);
                            force = Mathf.Max(ReverseForce, force) * torque * (slip * 0.1f + 0.9f) * throttle;
                        }
                        else
                        {
                            force = 0f;
                        }
                        // Volume rises from half to full with reverse throttle.
                        if (throttle < 0f)
                        {
                            Sound.volume = Mathf.Lerp(0.5f, 1f, -throttle) * maxVolume;
                        }
                        else
                        {
                            Sound.volume = 0.5f * maxVolume;
                        }
                    }
                    else
                    {
                        // Forward gear: positive throttle drives and negative throttle is left to
                        // FixedUpdate's braking. Revs follow road speed against this gear's
                        // redline, and the automatic box shifts here.
                        if (m_currentGear > 0)
                        {
                            if (throttle < 0f)
                            {
                                throttle = 0f;
                            }
                            // This gear's redline speed in mph. Below the top gear, the automatic
                            // upshift happens at 95% of it.
                            float shiftSpeeds = CalculateRedlineSpeeds(Gears[lastGear].upshiftSpeed, gearRatio, GearMultiplier);
                            float redline = shiftSpeeds;
                            if (lastGear + 1 < Gears.Length)
                            {
                                shiftSpeeds *= 0.95f;
                            }
                            // −1 in first gear, so speed never falls to it and first never
                            // downshifts automatically.
                            float downshiftSpeed = -1;
                            // The downshift point is the lower of 75% of this gear's shift speed
                            // and the previous gear's shift speed minus 20 mph. For example,
                            // upshifts of 40 and 80 at ratio 0.5 give second gear a redline of 80,
                            // a shift at 76 and a downshift at min(57, 18) = 18 mph.
                            if (lastGear > 0)
                            {
                                downshiftSpeed = Mathf.Min(shiftSpeeds * 0.75f, CalculateShiftSpeeds(Gears[lastGear - 1].upshiftSpeed, gearRatio, GearMultiplier) - 20);
                            }
                            // Revs proportional to speed within the gear, e.g. 40 mph against an
                            // 80 mph redline → 4000 RPM.
                            TargetRPM = Mathf.Clamp(speed / redline, 0f, 1f) * MaxRPM;
                            // As in reverse, lost grip lets revs exceed road speed by up to half
                            // of MaxRPM at full throttle.
                            float actualRPM = TargetRPM + (1f - slip) * 0.5f * throttle * MaxRPM;
                            if (m_handbrake)
                            {
                                actualRPM = MaxRPM * throttle;
                            }
                            if (m_RPM > actualRPM)
                            {
                                if (m_RPM > MinRPM)
                                {
                                    m_RPM -= EngineSpeed * Time.deltaTime;
                                    if (m_RPM < actualRPM)
                                    {
                                        m_RPM = actualRPM;
                                    }
                                    if (m_RPM < MinRPM)
                                    {
                                        m_RPM = MinRPM;
                                    }
                                }
                                else
                                {
                                    m_RPM = MinRPM;
                                }
                            }
                            else
                            {
                                if (m_RPM < MaxRPM)
                                {
                                    m_RPM += EngineSpeed * Time.deltaTime;
                                    if (m_RPM > actualRPM)
                                    {
                                        m_RPM = actualRPM;
                                    }
                                    if (m_RPM > MaxRPM)
                                    {
                                        m_RPM = MaxRPM;
                                    }
                                }
                                else
                                {
                                    m_RPM = MaxRPM;
                                }
                            }
                            m_gearProgress = Mathf.InverseLerp(MinRPM, MaxRPM, m_RPM);
                            // Drive force blends two curves on PhysicsUpdator by gear position.
                            // Each curve is read at both road speed and rev fraction, and the
                            // larger result is used.
                            if (throttle > 0f)
                            {
                                float EarlyGearForce = 0f;

                                // 0 in first gear and 1 in the top gear, e.g. third of six → 0.4.
                                float Progression = ((float)lastGear) / ((float)(Gears.Length - 1));

                                float gearForce = PhysicsUpdator.instance.TorqueCurve.Evaluate(Mathf.Clamp01(speed / redline));
                                float gearProgress = PhysicsUpdator.instance.TorqueCurve.Evaluate(m_gearProgress);

                                EarlyGearForce = PhysicsUpdator.instance.LaterGearCurve.Evaluate(Mathf.Clamp01(speed / redline));
                                force = PhysicsUpdator.instance.LaterGearCurve.Evaluate(m_gearProgress);

                                // Low gears lean on TorqueCurve and high gears on LaterGearCurve.
                                EarlyGearForce = Mathf.Lerp(gearForce, EarlyGearForce, Progression);
                                force = Mathf.Lerp(gearProgress, force, Progression);

                                // The blend is scaled by 90–100% grip, throttle and
                                // CalculateTorqueMultiplier for the drive type.
                                force = Mathf.Max(force, EarlyGearForce) * (slip * 0.1f + 0.9f) * throttle * CalculateTorqueMultiplier(torque, speed, gearRatio, driveType);

                            }
                            else
                            {
                                force = 0f;
                            }
                            // An upshift needs both revs of at least 5000 and speed at the shift
                            // point; a downshift needs only speed. Both go through ShiftGear,
                            // which ignores them while a shift is pending.
                            if (m_RPM >= upshiftRPM && speed >= shiftSpeeds)
                            {
                                ShiftUp();
                            }
                            // After ShiftUp starts a coroutine, canShift is false, so a ShiftDown
                            // in the same step does nothing.
                            if (speed <= downshiftSpeed)
                            {
                                ShiftDown();
                            }
                            if (throttle > 0f)
                            {
                                Sound.volume = Mathf.Lerp(0.5f, 1f, throttle) * maxVolume;
                            }
                            else
                            {
                                Sound.volume = 0.5f * maxVolume;
                            }
                        }
                        else
                        {
                            // Neutral while grounded: no drive, and revs follow throttle freely.
                            // Negative throttle clamps to idle through Lerp.
                            force = 0f;
                            Sound.volume = Mathf.Lerp(0.5f, 1f, throttle) * maxVolume;
                            // Throttle 0.5 targets 4100 RPM.
                            float actualRPM = Mathf.Lerp(MinRPM, MaxRPM, throttle);
                            if (m_RPM > actualRPM)
                            {
                                if (m_RPM > MinRPM)
                                {
                                    m_RPM -= EngineSpeed * Time.deltaTime;
                                    if (m_RPM < actualRPM)
                                    {
                                        m_RPM = actualRPM;
                                    }
                                    if (m_RPM < MinRPM)
                                    {
                                        m_RPM = MinRPM;
                                    }
                                }
                                else
                                {
                                    m_RPM = MinRPM;
                                }
                            }
                            else
                            {
                                if (m_RPM < MaxRPM)
                                {
                                    m_RPM += EngineSpeed * Time.deltaTime;
                                    if (m_RPM > actualRPM)
                                    {
                                        m_RPM = actualRPM;
                                    }
                                    if (m_RPM > MaxRPM)
                                    {
                                        m_RPM = MaxRPM;
                                    }
                                }
                                else
                                {
                                    m_RPM = MaxRPM;
                                }
                            }
                            m_gearProgress = Mathf.InverseLerp(MinRPM, MaxRPM, m_RPM);
                        }
                    }
                }
                else
                {
                    // Airborne: no drive force is set here, and revs follow throttle. In automatic
                    // reverse the stored m_throttle is negated so reverse input revs the engine.
                    // This branch reads m_throttle rather than the argument.
                    if (m_isReversing && !ManualTransmission)
                    {
                        throttle = -m_throttle;
                    }
                    // Lerp clamps, so negative throttle keeps the volume at half.
                    Sound.volume = Mathf.Lerp(0.5f, 1f, throttle) * maxVolume;
                    float actualRPM = Mathf.Lerp(MinRPM, MaxRPM, throttle);
                    if (m_RPM > actualRPM)
                    {
                        if (m_RPM > MinRPM)
                        {
                            m_RPM -= EngineSpeed * Time.deltaTime;
                            if (m_RPM < actualRPM)
                            {
                                m_RPM = actualRPM;
                            }
                            if (m_RPM < MinRPM)
                            {
                                m_RPM = MinRPM;
                            }
                        }
                        else
                        {
                            m_RPM = MinRPM;
                        }
                    }
                    else
                    {
                        if (m_RPM < MaxRPM)
                        {
                            m_RPM += EngineSpeed * Time.deltaTime;
                            if (m_RPM > actualRPM)
                            {
                                m_RPM = actualRPM;
                            }
                            if (m_RPM > MaxRPM)
                            {
                                m_RPM = MaxRPM;
                            }
                        }
                        else
                        {
                            m_RPM = MaxRPM;
                        }
                    }
                    m_gearProgress = Mathf.InverseLerp(MinRPM, MaxRPM, m_RPM);
                }
            }
        }
        else
        {
            // A disabled car idles in neutral. ShiftNeutral does nothing under manual
            // transmission, so a manual car keeps its gear.
            m_RPM = MinRPM;
            m_gearProgress = 0f;
            ShiftNeutral();
            force = 0f;
            Sound.volume = 0.5f * maxVolume;
        }

        // The blowoff arms once smoothed progress passes 0.9 and fires once when it falls below
        // 0.8. The band between avoids repeat triggers while revs hover.
        if (isTurbocharged)
        {
            if (smoothGearProgress > 0.9f)
            {
                playBlowoff = true;
            }
            else
            {
                if (smoothGearProgress < 0.8f)
                {
                    if (playBlowoff)
                    {
                        turboBlowoff.Play();
                        playBlowoff = false;
                    }
                }
            }
        }

        // Counts continuous idle time at standstill.
        if (neutralTimeUp)
        {
            neutralTime += Time.deltaTime;
        }
        else
        {
            neutralTime = 0f;
        }

        // After more than one second of such idling, the automatic box drops to neutral.
        if (neutralTime > 1f)
        {
            ShiftNeutral();
        }

        // DisplayGear reads the manual target under manual transmission, so selecting neutral cuts
        // drive at once even before the shift completes.
        if (DisplayGear == 0)
        {
            force = 0f;
        }

        // Near the redline a backfire is rolled each step with chance PropensityToBackFire
        // squared, e.g. 0.49 → about 0.24 per step.
        if (smoothGearProgress > 0.98f && UnityEngine.Random.value < PropensityToBackFire * PropensityToBackFire)
        {
            PlayBackFires();
        }
    }

    /// <summary>
    /// Seconds of continuous idling; neutralTimeUp decides whether it grows or resets.
    /// </summary>
    float neutralTime;
    bool neutralTimeUp;

    /// <summary>
    /// Returns to neutral from any gear under automatic transmission and clears reversing at once,
    /// before the delayed shift lands.
    /// </summary>
    public void ShiftNeutral()
    {
        if (ManualTransmission)
        {
            return;
        }
        if (m_currentGear != 0)
        {
            ShiftGear(0);
            m_isReversing = false;
        }
    }

    /// <summary>
    /// Automatic-only entry point for gear changes. The gear lands after shiftDelay, and requests
    /// made while one is pending are dropped rather than queued.
    /// </summary>
    public void ShiftGear(int gear)
    {
        if (ManualTransmission)
        {
            return;
        }

        if (canShift)
        {
            StartCoroutine(Shift(gear));
        }
    }

    /// <summary>
    /// Under manual it shows the requested gear as soon as it is chosen; under automatic it shows
    /// the engaged gear.
    /// </summary>
    public int DisplayGear
    {
        get
        {
            if (ManualTransmission)
            {
                return gearToShift;
            }
            return m_currentGear;
        }
    }

    /// <summary>
    /// Target gear for manual shifting, also written by SetManual and the ForceSetGear methods.
    /// </summary>
    int gearToShift = 0;

    /// <summary>
    /// Requests one gear up under manual. The target is recomputed from m_currentGear, which
    /// doesn't change during a pending shift, so a second press during the delay cannot skip a
    /// gear. It only rewrites the target the running coroutine will read.
    /// </summary>
    public void ManualShiftUp()
    {
        if (!ManualTransmission)
        {
            return;
        }

        gearToShift = m_currentGear;

        gearToShift++;

        // Range is −1 (reverse) to Gears.Length. At the top gear the clamp returns the same gear
        // and nothing happens.
        gearToShift = Mathf.Clamp(gearToShift, -1, Gears.Length);

        if (gearToShift == m_currentGear)
        {
            return;
        }

        // No new coroutine is started while one is pending; the pending one picks up the updated
        // gearToShift.
        if (canShift)
        {
            StartCoroutine(ManualShift());
        }
    }

    /// <summary>
    /// Mirror of ManualShiftUp. A down press during an up-shift's delay redirects that shift to one
    /// gear below the current one.
    /// </summary>
    public void ManualShiftDown()
    {
        if (!ManualTransmission)
        {
            return;
        }

        gearToShift = m_currentGear;

        gearToShift--;

        gearToShift = Mathf.Clamp(gearToShift, -1, Gears.Length);

        if (gearToShift == m_currentGear)
        {
            return;
        }

        if (canShift)
        {
            StartCoroutine(ManualShift());
        }
    }

    //backfires
    public Transform[] backfire = new Transform[0];
    /// <summary>
    /// Effects created in OnEnable, one per exhaust point.
    /// </summary>
    Backfire[] backfires = new Backfire[0];

    /// <summary>
    /// Plays every exhaust's backfire at once. With no exhaust points the loop does nothing.
    /// </summary>
    public void PlayBackFires()
    {
        for (int i = 0; i < backfires.Length; i++)
        {
            // Volume is split evenly, e.g. 1/4 each with four exhausts, so more exhausts don't
            // play louder overall.
            backfires[i].backFireSound.volume = 1f / (float)backfires.Length;
            backfires[i].Play();
        }
    }

    /// <summary>
    /// Blocks shifting for shiftDelay, then engages whatever gearToShift holds at that moment,
    /// records the direction for the rev glide, may backfire, and updates the reversing flag.
    /// </summary>
    private IEnumerator ManualShift()
    {
        // While false, CalculateRPM's shift branch cuts drive force and glides the revs.
        canShift = false;

        if (shiftDelay > 0f)
        {
            yield return new WaitForSeconds(shiftDelay);
        }
        canShift = true;
        // Direction is decided against the gear engaged before this shift.
        if (gearToShift < m_currentGear)
        {
            isShiftingDown = true;
        }
        else
        {
            isShiftingDown = false;
        }

        m_currentGear = gearToShift;
        // Backfire chance grows with revs, e.g. propensity 0.49 at smoothed progress 0.8 → 0.39.
        if (UnityEngine.Random.value < PropensityToBackFire * smoothGearProgress)
        {
            PlayBackFires();
        }
        // FixedUpdate also derives reversing from the gear each step while the car is enabled.
        if (m_currentGear == -1)
        {
            m_isReversing = true;
        }
        else
        {

            m_isReversing = false;

        }
    }

    /// <summary>
    /// Same flow as ManualShift, but the target is fixed when the coroutine starts.
    /// </summary>
    private IEnumerator Shift(int gear)
    {
        canShift = false;

        if (shiftDelay > 0f)
        {
            yield return new WaitForSeconds(shiftDelay);
        }
        canShift = true;
        if (gear < m_currentGear)
        {
            isShiftingDown = true;
        }
        else
        {
            isShiftingDown = false;
        }
        // The gear can move several steps, e.g. straight from 3 to −1 through ShiftReverse.
        m_currentGear = gear;

        if (UnityEngine.Random.value < PropensityToBackFire * smoothGearProgress)
        {
            PlayBackFires();
        }


        // Reverse is the only gear that marks the car as reversing.
        if (m_currentGear == -1)
        {
            m_isReversing = true;
        }
        else
        {

            m_isReversing = false;

        }
        yield break;
    }

    /// <summary>
    /// Sets the gear instantly with no delay. StopAllCoroutines cancels any pending shift and also
    /// any other coroutine running on this component, such as RecoverTest. canShift is then
    /// re-enabled because a cancelled shift would have left it false.
    /// </summary>
    public void ForceSetGear(int gear)
    {
        gear = Mathf.Clamp(gear, -1, Gears.Length);
        m_currentGear = gearToShift = gear;

        StopAllCoroutines();
        canShift = true;
        // For gear 0 the reversing flag is left as it was.
        if (gear == -1)
        {
            m_isReversing = true;
        }
        else if (m_currentGear > 0)
        {
            m_isReversing = false;
        }
    }

    /// <summary>
    /// Sets the gear instantly and matches the revs to the given speed in mph. Reverse uses the 55
    /// mph scale and forward gears use their redline; the result is at least MinRPM.
    /// </summary>
    public void ForceSetGearAndRPM(int gear, float forwardSpeed)
    {
        gear = Mathf.Clamp(gear, -1, Gears.Length);
        Debug.Log(gear);
        m_currentGear = gearToShift = gear;

        // For example, reverse at 27.5 mph → 4000 RPM.
        if (gear < 0)
        {
            m_RPM = TargetRPM = Mathf.Max(MinRPM, Mathf.Clamp(forwardSpeed / 55f, 0f, 1f) * MaxRPM);
        }
        else if (gear > 0)
        {
            // For example, gear 2 with an 80 mph redline at 40 mph → 4000 RPM.
            m_RPM = TargetRPM = Mathf.Max(MinRPM, Mathf.Clamp(forwardSpeed / CalculateRedlineSpeeds(Gears[gear - 1].upshiftSpeed, gearRatio, GearMultiplier), 0f, 1f) * MaxRPM);
        }
        else
        {
            m_RPM = MinRPM;
        }
        // Goes through the gearProgress setter, which rewrites m_RPM as Lerp(200, 8000, progress).
        // The 4000 RPM above gives progress 0.5, and the final m_RPM is 4100.
        gearProgress = m_RPM / MaxRPM;

        // Cancels pending shifts, like ForceSetGear.
        StopAllCoroutines();
        canShift = true;
        if (gear == -1)
        {
            m_isReversing = true;
        }
        else if (m_currentGear > 0)
        {
            m_isReversing = false;
        }
    }

    /// <summary>
    /// Uses the car's current speed in mph.
    /// </summary>
    public void ForceSetGearAndRPM(int gear)
    {
        ForceSetGearAndRPM(gear, speed);
    }

    /// <summary>
    /// Picks the lowest gear whose automatic shift speed is above the current speed, then matches
    /// revs. For example, shift speeds of 38 and 76 mph at 50 mph select gear 2.
    /// </summary>
    public void ForceSetGearAndRPM()
    {
        for (int i = 0; i < Gears.Length; i++)
        {
            if (speed < CalculateShiftSpeeds(Gears[i].upshiftSpeed, gearRatio, GearMultiplier))
            {
                ForceSetGearAndRPM(i + 1);
                Debug.Log(i + " GESER");
                return;
            }
        }
        // Faster than every shift speed selects the top gear.
        ForceSetGearAndRPM(Gears.Length);
    }

    /// <summary>
    /// Automatic-only; it acts unless the car is already in reverse.
    /// </summary>
    public void ShiftReverse()
    {
        if (ManualTransmission)
        {
            return;
        }

        if (m_currentGear > -1f)
            ShiftGear(-1);
    }

    /// <summary>
    /// Automatic-only; it engages first gear only from reverse or neutral, so calling it every step
    /// while in a higher gear does nothing.
    /// </summary>
    public void ShiftForward()
    {
        if (ManualTransmission)
        {
            return;
        }

        if (m_currentGear <= 0)
            ShiftGear(1);
    }

    /// <summary>
    /// From first it goes to neutral, and from neutral to reverse.
    /// </summary>
    public void ShiftDown()
    {
        if (ManualTransmission)
        {
            return;
        }

        if (m_currentGear > -1)
            ShiftGear(m_currentGear - 1);
    }

    /// <summary>
    /// Goes up one gear until the top gear, Gears.Length.
    /// </summary>
    public void ShiftUp()
    {
        if (ManualTransmission)
        {
            return;
        }

        if (m_currentGear < Gears.Length)
            ShiftGear(m_currentGear + 1);
    }

    /// <summary>
    /// Pitch rises from 0.3 to 1 as progress goes from 0.25 to 0.75 and stays flat outside that
    /// range, e.g. 0.5 → 0.65.
    /// </summary>
    public static float GetTurboPitch(float gearProgress)
    {
        float interpolant = Mathf.InverseLerp(0.25f, 0.75f, gearProgress);
        return Mathf.Lerp(minTurboPitch, 1f, interpolant);
    }

    /// <summary>
    /// Volume rises from 0 to 0.15 over the same range, e.g. 0.5 → 0.075.
    /// </summary>
    public static float GetTurboVolume(float gearProgress)
    {
        float interpolant = Mathf.InverseLerp(0.25f, 0.75f, gearProgress);
        return Mathf.Lerp(0f, 0.15f, interpolant);
    }

    /// <summary>
    /// Per-frame visuals: engine and turbo sound from the smoothed revs, body tilt while enabled,
    /// then wheel spin and steering.
    /// </summary>
    void Update()
    {
        Sound.pitch = Mathf.Lerp(minPitch, maxPitch, smoothGearProgress);
        if (turbo)
        {
            turbo.pitch = GetTurboPitch(smoothGearProgress);
            turbo.volume = GetTurboVolume(smoothGearProgress);
        }
        if (m_enabled)
        {
            UpdateSuspension();
        }
        else
        {
            // A disabled car drops its body tilt and the velocity values used for wheel spin, so
            // the body sits level.
            zVelocity = 0f;
            lastZVelocity = 0f;
            xVelocity = 0f;
            BodyCenter.localEulerAngles = Vector3.zero;
        }
        // Runs whether or not the car is enabled; UpdateWheels handles the disabled case itself.
        UpdateWheels();
    }

    /// <summary>
    /// Default path for skidmarks, after animation, so marks use the wheel positions of this frame.
    /// </summary>
    void LateUpdate()
    {
        if (SkidmarkUpdateMode == UpdateMode.LateUpdate)
        {
            UpdateSkidmarkPositions();
            UpdateSkidmarks();
        }
    }

    /// <summary>
    /// Moves each wheel's skidmark anchor to the tyre's contact point on the car's ground plane.
    /// </summary>
    void UpdateSkidmarkPositions()
    {
        // Skipped entirely while skidmarks are globally off.
        if (!SkidMarks.Enabled)
        {
            return;
        }

        for (int i = 0; i < skidmarks.Length; i++)
        {
            // The wheel's spin is cleared while measuring so TransformPoint finds the contact
            // point below the axle rather than a point rotated with the tyre; it is restored
            // afterward.
            Vector3 v3 = wheels[i].localEulerAngles;
            wheels[i].localEulerAngles = Vector3.zero;
            if (isRearWheels[i])
            {
                // Half a width toward the centre from the wheel's outer face (matching the model
                // offset in PositionWheels) and one radius down.
                skidmarks[i].position = wheels[i].TransformPoint((m_transform.InverseTransformPoint(wheels[i].position).x < 0) ? (rearWheelWidth) / 2f : (rearWheelWidth) / -2f, -rearWheelDiameter / 2f, 0f);
            }
            else
            {
                skidmarks[i].position = wheels[i].TransformPoint((m_transform.InverseTransformPoint(wheels[i].position).x < 0) ? (frontWheelWidth) / 2f : (frontWheelWidth) / -2f, -frontWheelDiameter / 2f, 0f);
            }
            // The anchor is a child of the car, so zeroing local y puts it on the car's ground
            // plane even if suspension lifted the wheel.
            Vector3 v2 = skidmarks[i].localPosition;
            v2.y = 0f;
            skidmarks[i].localPosition = v2;
            wheels[i].localEulerAngles = v3;
        }
    }

    /// <summary>
    /// Becomes false when time is paused. The next call then turns all smoke off and skips marking
    /// until timeScale is above zero again.
    /// </summary>
    bool skidOn = true;

    /// <summary>
    /// Adds skidmark segments and toggles smoke per wheel from the current skid state, slip and
    /// velocity angle. It relies on FixedUpdate having set velocity, magnitude and m_slip.
    /// </summary>
    public void UpdateSkidmarks()
    {
        if (!skidOn)
        {
            // While paused, smoke is forced off on every call.
            skidOn = Time.timeScale > 0f;
            for (int i = 0; i < m_smoke.Length; i++)
            {
                ParticleSystem.EmissionModule em = m_smoke[i].emission;
                em.enabled = false;
            }
            return;
        }

        // The first paused call still runs the full update once; the following call takes the
        // early exit.
        skidOn = Time.timeScale > 0f;

        if (skidmarks.Length > 0)
        {
            // How sideways the car moves relative to the first front wheel's heading, as 1 − |cos
            // angle|, scaled to full strength at 20 m/s. For example, 10 m/s at 60° off the wheel
            // gives (1 − 0.5)·0.5 = 0.25.
            float FrontalSkidderator = Mathf.Clamp01(1f - 1f * Mathf.Abs(Vector3.Dot(frontWheelParents[0].forward, velocity / magnitude))) * Mathf.Clamp01(magnitude / 20f);
            // The same measure against the car body's heading; rear wheels use it.
            float AxialSkidderator = Mathf.Clamp01(1f - 1f * Mathf.Abs(Vector3.Dot(m_transform.forward, velocity / magnitude))) * Mathf.Clamp01(magnitude / 20f);

            // Skidding comes from ChangeSkidState. When it is off, every wheel's strip is broken
            // and its smoke stops.
            if (Skidding)
            {
                // Below 0.1 m/s no marks are drawn and strips are broken.
                if (magnitude > 0.1f)
                {
                    for (int i = 0; i < skidmarks.Length; i++)
                    {
                        ParticleSystem.EmissionModule em = m_smoke[i].emission;
                        // A car with its component on but the flag off (see Disable) marks every
                        // wheel at strength 0.8 with smoke, as FixedUpdate's disabled branch
                        // brakes it to a stop.
                        if (!Enabled && enabled)
                        {
                            lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 0.8f, lastSkidmark[i], (isRearWheels[i] ? rearWheelWidth : frontWheelWidth) * 0.9f);
                            em.enabled = true && SmokeEnabled;
                        }
                        else
                        {
                            if (isRearWheels[i])
                            {
                                // Rear wheels under the handbrake mark at 1 − 0.8·|slip| and smoke
                                // while that exceeds 0.3, i.e. while |slip| < 0.875.
                                if (m_handbrake)
                                {
                                    lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                    em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                }
                                else
                                {
                                    // Driven wheels under power mark by grip loss the same way.
                                    if (isPowered[i] && Mathf.Abs(force) > 0f)
                                    {
                                        lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                        em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                    }
                                    else
                                    {
                                        // Undriven or coasting rear wheels mark only when sliding
                                        // sideways past 0.05, with smoke past 0.3.
                                        if (AxialSkidderator > 0.05f)
                                        {
                                            lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, (AxialSkidderator), lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                            em.enabled = AxialSkidderator > 0.3f && SmokeEnabled;
                                        }
                                        else
                                        {
                                            lastSkidmark[i] = -1;
                                            em.enabled = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (isPowered[i] && Mathf.Abs(force) > 0f && !m_handbrake)
                                {
                                    lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (frontWheelWidth) * 0.9f);
                                    em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                }
                                else
                                {
                                    if (FrontalSkidderator > 0.05f)
                                    {
                                        lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, (FrontalSkidderator), lastSkidmark[i], (frontWheelWidth) * 0.9f);
                                        em.enabled = FrontalSkidderator > 0.3f && SmokeEnabled;
                                    }
                                    else
                                    {
                                        em.enabled = false;
                                        lastSkidmark[i] = -1;
                                    }
                                }
                            }
                        }
                    }
                    // Skid volume is 0 at full grip (|slip| 1) and full at 0.7 or below, e.g. 0.85
                    // → 0.5.
                    skidSound.volume = Mathf.InverseLerp(1f, maxSteer, Mathf.Abs(slip));
                }
                else
                {
                    // Too slow to mark: silence the skid sound and break every strip.
                    skidSound.volume = 0f;
                    for (int i = 0; i < skidmarks.Length; i++)
                    {
                        lastSkidmark[i] = -1;
                        ParticleSystem.EmissionModule em = m_smoke[i].emission;
                        em.enabled = false;
                    }
                }
            }
            else
            {
                // Not skidding: strips are broken, so the next skid starts fresh segments.
                for (int i = 0; i < skidmarks.Length; i++)
                {
                    lastSkidmark[i] = -1;
                }
                for (int i = 0; i < m_smoke.Length; i++)
                {
                    ParticleSystem.EmissionModule em = m_smoke[i].emission;
                    em.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Variant that takes the velocity from the caller and overwrites magnitude with it. While
    /// skidding it fixes m_slip at 0.2, so grip-based marks have strength 1 − 0.16 = 0.84, and
    /// driven wheels mark whether or not force is applied.
    /// </summary>
    public void UpdateSkidmarks(Vector3 velocity)
    {
        if (!skidOn)
        {
            skidOn = Time.timeScale > 0f;
            for (int i = 0; i < m_smoke.Length; i++)
            {
                ParticleSystem.EmissionModule em = m_smoke[i].emission;
                em.enabled = false;
            }
            return;
        }

        // Stored in the shared field, so GetSpeed and the parameterless overload see this
        // velocity's length.
        magnitude = velocity.magnitude;
        skidOn = Time.timeScale > 0f;

        if (skidmarks.Length > 0)
        {

            float FrontalSkidderator = Mathf.Clamp01(1f - 1f * Mathf.Abs(Vector3.Dot(frontWheelParents[0].forward, velocity / magnitude))) * Mathf.Clamp01(magnitude / 20f);
            float AxialSkidderator = Mathf.Clamp01(1f - 1f * Mathf.Abs(Vector3.Dot(m_transform.forward, velocity / magnitude))) * Mathf.Clamp01(magnitude / 20f);

            if (Skidding)
            {
                // Also changes slip as seen by the skid sound and other readers until the next
                // FixedUpdate.
                m_slip = 0.2f;
                for (int i = 0; i < skidmarks.Length; i++)
                {
                    ParticleSystem.EmissionModule em = m_smoke[i].emission;
                    // The movement threshold is checked per wheel here, 0.05 m/s rather than 0.1.
                    if (magnitude > 0.05f)
                    {
                        if (!Enabled && enabled)
                        {
                            lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 0.8f, lastSkidmark[i], (isRearWheels[i] ? rearWheelWidth : frontWheelWidth) * 0.9f);
                            em.enabled = 1 == 1 && SmokeEnabled;
                        }
                        else
                        {
                            if (isRearWheels[i])
                            {
                                if (m_handbrake)
                                {
                                    lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                    em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                }
                                else
                                {
                                    // Unlike the parameterless overload, driving force is not
                                    // required for driven wheels to mark.
                                    if (isPowered[i])
                                    {
                                        lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                        em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                    }
                                    else
                                    {
                                        if (AxialSkidderator > 0.05f)
                                        {
                                            lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, (AxialSkidderator), lastSkidmark[i], (rearWheelWidth) * 0.9f);
                                            em.enabled = AxialSkidderator > 0.3f && SmokeEnabled;
                                        }
                                        else
                                        {
                                            lastSkidmark[i] = -1;
                                            em.enabled = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (isPowered[i])
                                {
                                    lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, 1f - Mathf.Abs(slip) * 0.8f, lastSkidmark[i], (frontWheelWidth) * 0.9f);
                                    em.enabled = 1f - Mathf.Abs(slip) * 0.8f > 0.3f && SmokeEnabled;
                                }
                                else
                                {
                                    if (FrontalSkidderator > 0.05f)
                                    {
                                        lastSkidmark[i] = sm.AddSkidMark(skidmarks[i].position, m_transform.up, (FrontalSkidderator), lastSkidmark[i], (frontWheelWidth) * 0.9f);
                                        em.enabled = FrontalSkidderator > 0.3f && SmokeEnabled;
                                    }
                                    else
                                    {
                                        em.enabled = false;
                                        lastSkidmark[i] = -1;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        lastSkidmark[i] = -1;
                        em.enabled = false;
                    }
                }
                // Set even when every wheel fell below the movement threshold.
                skidSound.volume = Mathf.InverseLerp(1f, maxSteer, Mathf.Abs(slip));
            }
            else
            {
                for (int i = 0; i < skidmarks.Length; i++)
                {
                    lastSkidmark[i] = -1;
                }
                for (int i = 0; i < m_smoke.Length; i++)
                {
                    ParticleSystem.EmissionModule em = m_smoke[i].emission;
                    em.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Smoothed body pitch and roll in −1..1, later scaled to degrees by maxBodyRoll.
    /// </summary>
    float xRot;
    float zRot;

    /// <summary>
    /// Tilts the body from the car's acceleration while grounded and levels it in the air.
    /// </summary>
    void UpdateSuspension()
    {
        if (m_isGrounded)
        {
            // Both velocities are refreshed only in FixedUpdate, so this acceleration stays the
            // same across frames within one physics step.
            Vector3 localAcceleration = m_transform.InverseTransformDirection(velocity - lastVelocity) / Time.fixedDeltaTime;
            // Sideways acceleration of 10 m/s² targets full roll; MathExtension.SmoothMoveFloat
            // eases toward it.
            zRot = Mathf.Clamp(MathExtension.SmoothMoveFloat(zRot, localAcceleration.x / 10f, 6f), -1f, 1f);
            // Braking (negative forward acceleration) targets positive pitch, e.g. −10 m/s² → 1.
            xRot = Mathf.Clamp(MathExtension.SmoothMoveFloat(xRot, -localAcceleration.z / 10, 6f), -1f, 1f);
            // Pitch is scaled by maxBodyRoll and minTurboPitch (0.3), so full pitch with roll
            // limit 2 is 0.6°, while full roll is 2°.
            BodyCenter.localEulerAngles = new Vector3(xRot * maxBodyRoll * minTurboPitch, 0f, zRot * maxBodyRoll);
        }
        else
        {
            // In the air the tilt snaps level rather than easing.
            BodyCenter.localEulerAngles = Vector3.zero;
            xRot = zRot = 0;
        }
    }

    /// <summary>
    /// Spins each wheel model at a rate derived from forward speed, throttle or revs, and swaps
    /// blurred and sharp models by that rate. It then turns the front steering parents from
    /// interpolated steering.
    /// </summary>
    void UpdateWheels()
    {
        // A disabled car shows sharp wheels and holds the calipers still against the wheel
        // rotation.
        if (!Enabled)
        {
            for (int i = 0; i < BlurredWheels.Length; i++)
            {
                BlurredWheels[i].SetActive(false);
                ActiveWheels[i].SetActive(true);
                // Calipers are children of the wheel, so the negated x angle cancels the wheel's
                // spin.
                BrakeCalipers[i].localEulerAngles = new Vector3(-wheels[i].localEulerAngles.x, 0f, 0f);
            }
            return;
        }
        // Ground spin rate in degrees per second is zVelocity / (π·diameter) · 360. For example,
        // 10 m/s on a 0.66 m wheel gives about 1736 °/s.
        if (m_isGrounded)
        {
            // While skidding, rear wheels under the handbrake are shown locked and driven wheels
            // may spin faster than the road.
            if (isSkidding)
            {
                for (int i = 0; i < wheels.Length; i++)
                {
                    // Locked wheels keep their angle because Rotate is not called.
                    if (isRearWheels[i] && m_handbrake)
                    {
                        BlurredWheels[i].SetActive(false);
                        ActiveWheels[i].SetActive(true);
                    }
                    else
                    {
                        if (isPowered[i])
                        {
                            if (!m_isReversing)
                            {
                                // Driven wheels spin at least 1440 °/s at full throttle, e.g. a
                                // burnout at 2 m/s still shows 1440 °/s.
                                float rotatespeed = Mathf.Max(zVelocity / (3.1415927f * (isRearWheels[i] ? rearWheelDiameter : frontWheelDiameter)) * 360f, 1440f * Mathf.Clamp01(m_throttle));
                                // Above 1000 °/s the blurred model shows and below 900 the sharp
                                // one. Between the two the current model stays, so it doesn't
                                // flicker at the threshold.
                                if (Mathf.Abs(rotatespeed) > downshiftRPM)
                                {
                                    BlurredWheels[i].SetActive(true);
                                    ActiveWheels[i].SetActive(false);
                                }
                                else if (Mathf.Abs(rotatespeed) < 900)
                                {
                                    BlurredWheels[i].SetActive(false);
                                    ActiveWheels[i].SetActive(true);
                                }
                                wheels[i].Rotate(rotatespeed * Time.deltaTime, 0f, 0f);
                            }
                            else
                            {
                                // In reverse the slower (more negative) of road spin and throttle
                                // spin is used. Throttle is read as the negated input under
                                // automatic and as the raw input under manual.
                                float rotatespeed = Mathf.Min(zVelocity / (3.1415927f * (isRearWheels[i] ? rearWheelDiameter : frontWheelDiameter)) * 360f, 1440f * -Mathf.Clamp01(ManualTransmission ? m_throttle : -m_throttle));
                                if (Mathf.Abs(rotatespeed) > downshiftRPM)
                                {
                                    BlurredWheels[i].SetActive(true);
                                    ActiveWheels[i].SetActive(false);
                                }
                                else if (Mathf.Abs(rotatespeed) < 900)
                                {
                                    BlurredWheels[i].SetActive(false);
                                    ActiveWheels[i].SetActive(true);
                                }
                                wheels[i].Rotate(rotatespeed * Time.deltaTime, 0f, 0f);
                            }
                        }
                        else
                        {
                            // Undriven wheels simply roll with the road.
                            float rotatespeed = zVelocity / (3.1415927f * (isRearWheels[i] ? rearWheelDiameter : frontWheelDiameter)) * 360f;
                            if (Mathf.Abs(rotatespeed) > downshiftRPM)
                            {
                                BlurredWheels[i].SetActive(true);
                                ActiveWheels[i].SetActive(false);
                            }
                            else if (Mathf.Abs(rotatespeed) < 900)
                            {
                                BlurredWheels[i].SetActive(false);
                                ActiveWheels[i].SetActive(true);
                            }
                            wheels[i].Rotate(rotatespeed * Time.deltaTime, 0f, 0f);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < wheels.Length; i++)
                {
                    // Without skidding every wheel rolls with the road.
                    float rotatespeed = zVelocity / (3.1415927f * (isRearWheels[i] ? rearWheelDiameter : frontWheelDiameter)) * 360f; if (Mathf.Abs(rotatespeed) > downshiftRPM)
                    {
                        BlurredWheels[i].SetActive(true);
                        ActiveWheels[i].SetActive(false);
                    }
                    else if (Mathf.Abs(rotatespeed) < 900)
                    {
                        BlurredWheels[i].SetActive(false);
                        ActiveWheels[i].SetActive(true);
                    }
                    wheels[i].Rotate(rotatespeed * Time.deltaTime, 0f, 0f);
                }
            }
        }
        else
        {
            for (int i = 0; i < wheels.Length; i++)
            {
                // In the air wheels spin from engine revs, e.g. idle 200 RPM → 1000 °/s, which
                // already keeps the sharp model.
                float rotatespeed = m_RPM * 5;
                if (Mathf.Abs(rotatespeed) > downshiftRPM)
                {
                    BlurredWheels[i].SetActive(true);
                    ActiveWheels[i].SetActive(false);
                }
                else if (Mathf.Abs(rotatespeed) < 900)
                {
                    BlurredWheels[i].SetActive(false);
                    ActiveWheels[i].SetActive(true);
                }
                wheels[i].Rotate(rotatespeed * Time.deltaTime, 0f, 0f);
            }
        }

        // Blends between the last two physics steering values by the fraction of the fixed step
        // elapsed, like smoothGearProgress.
        visualSteer = Mathf.Lerp(lastSteer, v_steer, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);

        visualSteer = Mathf.Clamp(visualSteer, -1f, 1f);
        // Guards against a NaN blend so the front wheels never get an invalid angle.
        if (float.IsNaN(visualSteer))
            visualSteer = 0;
        for (int i = 0; i < frontWheelParents.Length; i++)
        {
            // 30° per unit steering, so the 0.7 maximum turns the wheels 21°.
            frontWheelParents[i].localEulerAngles = new Vector3(0f, visualSteer * 30f, 0f);
        }
    }

    /// <summary>
    /// Shows blurred models on driven wheels only; undriven wheels keep their current model.
    /// </summary>
    public void BlurDriveWheels()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            if (isPowered[i])
            {
                BlurredWheels[i].SetActive(true);
                ActiveWheels[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Blurs and smokes the driven wheels for a burnout, limited to the rear axle on AWD cars. All
    /// other wheels show sharp models, but their smoke emission is left as it was.
    /// </summary>
    public void BlurBurnout()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            // On FWD or RWD every driven wheel qualifies, and on AWD only driven rear wheels do.
            if (isPowered[i] && (driveType != DriveType.AWD || isRearWheels[i]))
            {
                BlurredWheels[i].SetActive(true);
                ActiveWheels[i].SetActive(false);
                ParticleSystem.EmissionModule em = m_smoke[i].emission;
                em.enabled = 1 == 1 && SmokeEnabled;
            }
            else
            {
                BlurredWheels[i].SetActive(false);
                ActiveWheels[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Forces every wheel to the blurred (true) or sharp (false) model until UpdateWheels next
    /// changes it.
    /// </summary>
    public void SetBlur(bool On)
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            BlurredWheels[i].SetActive(On);
            ActiveWheels[i].SetActive(!On);
        }
    }

    /// <summary>
    /// Sets Skidding for UpdateSkidmarks and starts or pauses the skid sound. DisableSkidmarks
    /// forces skidding off. The slip argument does not change the outcome.
    /// </summary>
    public void ChangeSkidState(bool On, float slip)
    {
        // With skidmarks disabled, the skid sound is paused too.
        if (DisableSkidmarks)
            On = false;
        Skidding = On;
        if (On)
        {
            // Only starts the sound when it isn't playing, so calling every step doesn't restart
            // it.
            if (!skidSound.isPlaying)
            {
                skidSound.Play();
            }
            return;
        }
        // Pause rather than Stop keeps the clip position for the next skid.
        skidSound.Pause();
    }

    /// <summary>
    /// Refreshes motion state from the Rigidbody's current velocity.
    /// </summary>
    public void CalculateInfo()
    {
        CalculateInfo(attachedRigidbody.velocity);
    }

    /// <summary>
    /// Recomputes grounded state, forward speed, speeds and direction from the given velocity and
    /// updates wheel visuals, without applying any force.
    /// </summary>
    public void CalculateInfo(Vector3 Velocity)
    {
        velocity = Velocity;
        RaycastHit hit;

        // Same ray as FixedUpdate: from 0.5 above the car's base below the centre of mass, down
        // raycastLength, ignoring triggers.
        m_isGrounded = Physics.Raycast(m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z), -m_transform.up, out hit, raycastLength, groundLayers.value, QueryTriggerInteraction.Ignore);

        zVelocity = transform.InverseTransformDirection(velocity).z;

        magnitude = velocity.magnitude;
        // Below 0.001 m/s speed and direction are zeroed so no tiny velocity is divided.
        if (magnitude > 0.001f)
        {
            speed = magnitude * MathExtension.MetersPerSecondToMilesPerHour;
            VelocityNormalized = velocity / magnitude;
        }
        else
        {
            speed = 0f;
            VelocityNormalized = Vector3.zero;
        }

        UpdateWheels();
    }

    /// <summary>
    /// Velocity from the previous physics step; UpdateSuspension derives acceleration from it.
    /// </summary>
    Vector3 lastVelocity;

    Vector3 velocityTransform;

    /// <summary>
    /// Static, so it applies to every car at once.
    /// </summary>
    public static UpdateMode SkidmarkUpdateMode = UpdateMode.LateUpdate;

    float xVelocity;

    /// <summary>
    /// One physics step. It snapshots last values, reads velocity, then either drives the car (when
    /// enabled) or brakes it to rest (when disabled), and recovers it if it has fallen too far.
    /// </summary>
    void FixedUpdate()
    {
        if (SkidmarkUpdateMode == UpdateMode.FixedUpdate)
        {
            UpdateSkidmarkPositions();
            UpdateSkidmarks();
        }

        // Snapshots are taken before the new values so per-frame interpolation in Update blends
        // from the previous step.
        lastSteer = v_steer;

        lastVelocity = velocity;

        velocity = rb.velocity;

        magnitude = velocity.magnitude;

        velocityTransform = m_transform.InverseTransformDirection(velocity);
        VelocityNormalized = default(Vector3);
        if (magnitude > 0f)
        {
            VelocityNormalized = velocity / magnitude;
        }
        else
        {
            VelocityNormalized = Vector3.zero;
        }

        xVelocity = velocityTransform.x;
        zVelocity = velocityTransform.z;

        // Speed in mph for the thresholds that follow.
        speed = magnitude * MathExtension.MetersPerSecondToMilesPerHour;
        // Set to 0.4 on a hard launch and passed to ChangeSkidState.
        float groundMod = 1f;

        if (m_enabled)
        {
            // Reversing is re-derived from the gear each step, whatever shift coroutines set.
            m_isReversing = m_currentGear < 0;
            RaycastHit hit;

            // Ground is found within 0.2 below the car's base with the 0.7 ray from Awake,
            // starting 0.5 up and below the centre of mass.
            if (Physics.Raycast(m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z), -m_transform.up, out hit, raycastLength, groundLayers.value, QueryTriggerInteraction.Ignore))
            {
                m_isGrounded = true;

                // The hit point decides dirt, which lowers torque in CalculateRPM and sideways
                // grip below.
                inDirt = DustZone.InDustZone(hit.point);

                // Grounded cars use the heavier yaw inertia built in RecalculateValues.
                rb.inertiaTensor = DrivingInertiaTensor;
            }
            else
            {
                m_isGrounded = false;
                inDirt = false;
                // In the air Unity's default inertia is used, and the grounded version is rebuilt
                // from it for the next landing.
                rb.ResetInertiaTensor();

                DrivingInertiaTensor = rb.inertiaTensor;
                DrivingInertiaTensor.y *= 2.5f;

            }

            // Body colliders carry DriveMat only while grounded.
            if (m_isGrounded)
            {
                for (int a = 0; a < Colliders.Count; a++)
                {
                    Colliders[a].sharedMaterial = drivemat;
                }
                // Grip and skid logic is skipped near standstill, where full grip is assumed.
                if (magnitude > 0.05f)
                {
                    float MaxHorizGrip = m_MaxGrip;
                    if (inDirt)
                    {
                        MaxHorizGrip *= Mathf.Lerp(0.75f, 1f, OffroadPower);
                    }
                    // Raw slip is 1 minus half the clamped ratio of sideways speed to grip. For
                    // example, grip 9.81 with 4.905 m/s sideways gives 0.25 and slip 0.75; twice
                    // the grip or more gives 0.
                    float xvalue = Mathf.Clamp(xVelocity / MaxHorizGrip, -2f, 2f) / 2;
                    m_slip = 1f - Mathf.Abs(xvalue);
                    // The handbrake above 5 mph removes all sideways grip so the car can slide.
                    if (m_handbrake && speed > 5)
                    {
                        m_slip = 0;
                    }

                    // A launch below GetSkidsVelocity with drive stronger than five times MaxGrip
                    // counts as wheelspin: grip is cut to 70% and the car is marked skidding.
                    if (speed < GetSkidsVelocity(MaxTorque, MaxGrip) && Mathf.Abs(force) > MaxGrip * 5f)
                    {
                        m_slip *= maxSteer;
                        groundMod = 0.4f;
                        isSkidding = true;
                    }
                    else
                    {
                        // Otherwise the car skids once raw slip falls below 0.85.
                        isSkidding = m_slip < 0.85f;
                    }

                    // GripCurve on PhysicsUpdator reshapes the raw slip into the grip factor used
                    // from here on.
                    m_slip = PhysicsUpdator.instance.GripCurve.Evaluate(m_slip);
                    float gripForce = MaxHorizGrip * m_slip;
                    // Sideways speed, capped at ±25 m/s, is cancelled in proportion to grip each
                    // step. For example, 4.905 m/s sideways with grip 9.81, factor 1 and a 0.02 s
                    // step gives about 0.96 m/s of correction.
                    rb.AddForce(Mathf.Clamp(-xVelocity, -25f, 25f) * m_transform.right * gripForce * Time.deltaTime, ForceMode.VelocityChange);
                }
                else
                {
                    // The grip factor near standstill is the curve's value at full grip.
                    m_slip = PhysicsUpdator.instance.GripCurve.Evaluate(1f);
                    isSkidding = false;
                }

                // The handbrake always allows sleeping; the low-speed braking paths below may also
                // allow it.
                bool shouldSleep = m_handbrake;

                // The handbrake cancels drive and decelerates at maxBrakeForce / 1.3 (≈4.6 m/s²
                // for 6). Once slower than one step of that, the car is stopped outright.
                if (m_handbrake)
                {
                    force = 0;
                    // Time.deltaTime inside FixedUpdate is the fixed step.
                    if (magnitude > Time.deltaTime * maxBrakeForce / 1.3f)
                    {
                        rb.AddForce(-VelocityNormalized * (maxBrakeForce / 1.3f), ForceMode.Acceleration);
                    }
                    else
                    {
                        rb.velocity = Vector3.zero;
                    }
                }

                // force comes from the previous step's CalculateRPM, since CalculateRPM runs later
                // in this step.
                rb.AddForce(m_transform.forward * force, ForceMode.Acceleration);

                // Below 0.4 mph with no throttle, or with the handbrake, the car is braked to rest
                // and may sleep. Otherwise throttle against the gear's direction lights the brake
                // lamp and brakes.
                if (speed < 0.4f)
                {
                    if (m_throttle == 0f || m_handbrake)
                    {

                        if (magnitude > maxBrakeForce * Time.deltaTime)
                        {
                            rb.AddForce(-VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                        }
                        else
                        {
                            rb.velocity = Vector3.zero;
                        }
                        shouldSleep = true;
                        brakeLight.SetActive(true);
                        reverseLight.SetActive(m_isReversing);
                    }
                    else
                    {
                        // Under manual, throttle is negated around this block and restored after,
                        // so positive means braking in both modes and m_throttle ends unchanged.
                        if (m_isReversing)
                        {
                            reverseLight.SetActive(true);
                            if (ManualTransmission)
                            {
                                m_throttle = -m_throttle;
                            }
                            if (m_throttle > 0f)
                            {
                                if (magnitude > maxBrakeForce * Time.deltaTime)
                                {
                                    rb.AddForce(-VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                                }
                                else
                                {
                                    rb.velocity = Vector3.zero;
                                }
                                shouldSleep = true;
                                brakeLight.SetActive(true);
                            }
                            else
                            {
                                brakeLight.SetActive(false);
                            }
                            if (ManualTransmission)
                            {
                                m_throttle = -m_throttle;
                            }
                        }
                        else
                        {
                            // Moving forward, negative throttle scales VelocityNormalized
                            // negatively, which pushes against the motion.
                            reverseLight.SetActive(false);
                            if (m_throttle < 0f)
                            {
                                if (magnitude > maxBrakeForce * Time.deltaTime)
                                {
                                    rb.AddForce(VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                                }
                                else
                                {
                                    rb.velocity = Vector3.zero;
                                }
                                shouldSleep = true;
                                brakeLight.SetActive(true);
                            }
                            else
                            {
                                brakeLight.SetActive(false);
                            }
                        }
                    }
                }
                else
                {
                    // Above 0.4 mph the same brake-light and braking rules apply without the
                    // standstill case.
                    if (m_isReversing)
                    {
                        reverseLight.SetActive(true);
                        if (ManualTransmission)
                        {
                            m_throttle = -m_throttle;
                        }
                        if (m_throttle > 0f)
                        {
                            if (magnitude > maxBrakeForce * Time.deltaTime)
                            {
                                rb.AddForce(-VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                            }
                            else
                            {
                                rb.velocity = Vector3.zero;
                            }
                            shouldSleep = true;
                            brakeLight.SetActive(true);
                        }
                        else
                        {
                            brakeLight.SetActive(false);
                        }
                        if (ManualTransmission)
                        {
                            m_throttle = -m_throttle;
                        }
                    }
                    else
                    {
                        reverseLight.SetActive(false);
                        if (m_throttle < 0f)
                        {
                            if (magnitude > maxBrakeForce * Time.deltaTime)
                            {
                                rb.AddForce(VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                            }
                            else
                            {
                                rb.velocity = Vector3.zero;
                            }
                            shouldSleep = true;
                            brakeLight.SetActive(true);
                        }
                        else
                        {
                            brakeLight.SetActive(false);
                        }
                    }
                }
                // Steering edits the yaw rate in the car's local frame and writes it back.
                Vector3 localAngularVelocity = m_transform.InverseTransformDirection(rb.angularVelocity);
                float localAngularSpeed = localAngularVelocity.y * 57.29578f;

                // Steering scales with speed through maxTurnSpeed, which also narrows the drawn
                // wheel angle at speed.
                float turnMultiplier = maxTurnSpeed(MaxGrip, speed, m_throttle);
                // Target yaw rate in degrees per second from turnSpeedBase (150 + 20·SteerBias),
                // converted to radians per second below.
                float speedKey = turnMultiplier * turnSpeedBase;
                float ySpeed = speedKey * 0.017453292f;
                // The largest yaw change allowed this step. It grows with grip and with lower
                // throttle through (2 − throttle), which is 3 at full brake and 1 at full
                // throttle. For example, grip 1 with a 0.02 s step at full throttle gives 0.16
                // rad/s.
                float deltaY = Time.fixedDeltaTime * (s_turnForce * MaxGrip) * (-m_throttle + 2f) * m_slip;
                // Steering flips when rolling backward. Lower grip steers up to 50% harder. For
                // example, 10 mph, grip 1, steer 0.7 and full grip target about 1.83 rad/s.
                float num2 = m_steer * ySpeed * Mathf.Sign(zVelocity) * Mathf.Lerp(1.5f, 1f, m_slip);

                // The yaw rate moves toward the target by at most deltaY in either direction and
                // never overshoots it.
                if (localAngularVelocity.y < num2)
                {
                    localAngularVelocity.y += deltaY;
                    if (localAngularVelocity.y > num2)
                    {
                        localAngularVelocity.y = num2;
                    }
                }
                if (localAngularVelocity.y > num2)
                {
                    localAngularVelocity.y -= deltaY;
                    if (localAngularVelocity.y < num2)
                    {
                        localAngularVelocity.y = num2;
                    }
                }

                // Above 5 mph the handbrake feeds yaw in its current direction, plus steering,
                // until the limit 7·clamp01(speed/150) rad/s, e.g. 3.5 at 75 mph. Beyond that it
                // bleeds yaw back by 3 rad/s per second.
                if (m_handbrake && speed > 5)
                {
                    if (Mathf.Abs(localAngularVelocity.y) < 7f * Mathf.Clamp01((speed) / 150f))
                    {
                        localAngularVelocity.y += Mathf.Sign(localAngularVelocity.y) * Time.fixedDeltaTime;
                        localAngularVelocity.y += m_steer * Time.fixedDeltaTime * 3f * Mathf.Sign(zVelocity);
                    }
                    else
                    {
                        localAngularVelocity.y -= Mathf.Sign(localAngularVelocity.y) * 3f * Time.fixedDeltaTime;
                    }
                }

                localAngularSpeed = localAngularVelocity.y * 57.29578f;
                // Yaw under 3°/s is zeroed so the car doesn't creep-rotate.
                if (Mathf.Abs(localAngularSpeed) <= 3f)
                {
                    localAngularVelocity.y = 0;
                }

                // Back to world space; the other axes of angular velocity are kept.
                rb.angularVelocity = m_transform.TransformDirection(localAngularVelocity);
                // Skid state is set before CalculateRPM, which uses this step's grip and forward
                // speed.
                ChangeSkidState(isSkidding, m_slip * groundMod);
                CalculateRPM(m_throttle, m_slip, zVelocity);
                // Sleeps only once fully stopped and a braking path allowed it.
                if (rb.velocity == Vector3.zero && shouldSleep)
                {
                    rb.Sleep();
                }
            }
            else
            {
                // Airborne: colliders lose DriveMat, skidding stops, and revs follow throttle with
                // zero grip factor.
                for (int a = 0; a < Colliders.Count; a++)
                {
                    Colliders[a].sharedMaterial = null;
                }
                isSkidding = false;
                m_slip = 0f;
                ChangeSkidState(false, 0f);
                CalculateRPM(m_throttle, 0f, zVelocity);
                // The lights follow the same brake rules as on the ground, with manual reverse
                // negated and restored around the check.
                if (m_isReversing)
                {
                    if (ManualTransmission)
                    {
                        m_throttle = -m_throttle;
                    }
                    if (m_throttle > 0f)
                    {
                        brakeLight.SetActive(true);
                    }
                    else
                    {
                        brakeLight.SetActive(false);
                    }
                    reverseLight.SetActive(true);
                    if (ManualTransmission)
                    {
                        m_throttle = -m_throttle;
                    }
                }
                else
                {
                    if (m_throttle < 0f)
                    {
                        brakeLight.SetActive(true);
                    }
                    else
                    {
                        brakeLight.SetActive(false);
                    }
                    reverseLight.SetActive(false);
                }

                // With no ground within 800 units straight down, RecoverTest checks again after
                // one second before moving the car.
                if (!Physics.Raycast(m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z), Vector3.down, 800, groundLayers.value, QueryTriggerInteraction.Ignore))
                {
                    StartCoroutine(RecoverTest());
                }
            }
        }
        else
        {
            // Disabled: the car idles and is braked to rest with the brake light on. The flags
            // stay consistent for UpdateSkidmarks, which marks all wheels in this state.
            for (int a = 0; a < Colliders.Count; a++)
            {
                Colliders[a].sharedMaterial = drivemat;
            }
            brakeLight.SetActive(true);
            reverseLight.SetActive(false);
            rb.ResetInertiaTensor();

            DrivingInertiaTensor = rb.inertiaTensor;
            DrivingInertiaTensor.y *= 2.5f;
            // CalculateRPM takes its disabled branch here: idle revs, neutral, no force.
            CalculateRPM(0f, 1f, 0f);
            if (Physics.Raycast(m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z), -m_transform.up, raycastLength, groundLayers.value, QueryTriggerInteraction.Ignore))
            {
                m_isGrounded = true;

                // Above 0.3 mph it brakes at full maxBrakeForce and leaves skidmarks.
                if (speed > 0.3f)
                {
                    rb.AddForce(-VelocityNormalized * maxBrakeForce, ForceMode.Acceleration);
                    isSkidding = true;
                    m_slip = 0.2f;
                    ChangeSkidState(true, 0.2f);
                }
                else
                {
                    // Slower than that it is stopped, and put to sleep once its rotation is also
                    // negligible.
                    isSkidding = false;
                    m_slip = 0.2f;
                    ChangeSkidState(false, 0f);
                    if (magnitude > maxBrakeForce * Time.deltaTime)
                    {
                        rb.AddForce(-VelocityNormalized * maxBrakeForce * m_slip * m_throttle, ForceMode.Acceleration);
                    }
                    else
                    {
                        rb.velocity = Vector3.zero;
                    }
                    if (rb.angularVelocity.sqrMagnitude < 0.01f)
                    {
                        rb.angularVelocity = Vector3.zero;
                        if (rb.velocity == Vector3.zero)
                        {
                            rb.Sleep();
                        }
                    }
                }

                // Spin decays by 4·fixedDeltaTime each step, e.g. 8% per 0.02 s step.
                rb.angularVelocity *= 1f - (Time.fixedDeltaTime * 4f);
            }
            else
            {
                // A disabled car in the air is left to fall without braking.
                isSkidding = false;
                m_slip = 1f;
                ChangeSkidState(false, 0f);
                m_isGrounded = false;
            }
        }

        // Kept for the next step.
        lastZVelocity = zVelocity;

        // Falling below y = −75 moves the car back to the road at once.
        if (m_transform.position.y < -75)
        {
            RecoverVehicle();
        }
    }

    /// <summary>
    /// Recovers only if there is still no ground below after one second, so short jumps over gaps
    /// are not reset.
    /// </summary>
    IEnumerator RecoverTest()
    {
        yield return new WaitForSeconds(1f);
        if (!Physics.Raycast(m_transform.TransformPoint(rb.centerOfMass.x, 0.5f, rb.centerOfMass.z), Vector3.down, 800, groundLayers.value, QueryTriggerInteraction.Ignore))
        {
            RecoverVehicle();
        }
    }

    /// <summary>
    /// Teleports the car to the nearest traffic waypoint with zero velocity, facing along the road.
    /// Kinematic bodies are left alone.
    /// </summary>
    public void RecoverVehicle()
    {
        if (rb.isKinematic)
        {
            return;
        }
        // Throws if WaypointTraffic.AllWaypoints is empty. The facing direction is taken from the
        // nearest waypoint's first successor; without one it stays world forward.
        Transform nearestWaypoint = WaypointTraffic.AllWaypoints[0].transform;
        Vector3 roadDirection = Vector3.forward;
        float closest = float.MaxValue;
        for (int i = 0; i < WaypointTraffic.AllWaypoints.Count; i++)
        {
            float sqrDistance = (m_transform.position - WaypointTraffic.AllWaypoints[i].transform.position).sqrMagnitude;
            if (sqrDistance < closest)
            {
                closest = sqrDistance;
                nearestWaypoint = WaypointTraffic.AllWaypoints[i].transform;
                if (WaypointTraffic.AllWaypoints[i].nextWaypoints.Count > 0)
                {
                    roadDirection = WaypointTraffic.AllWaypoints[i].nextWaypoints[0].transform.position - nearestWaypoint.position;
                }
            }
        }
        // Velocities are cleared before the teleport so the car doesn't carry momentum onto the
        // road.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        m_transform.position = nearestWaypoint.position;
        m_transform.forward = roadDirection;
    }

    /// <summary>
    /// Returns 0 for a disabled car. Meters per second and miles per hour come straight from the
    /// stored values; any other unit returns kilometres per hour.
    /// </summary>
    public float GetSpeedFloat(Unit unit)
    {
        if (!m_enabled)
        {
            return 0f;
        }

        if (unit == Unit.MetersPerSecond)
        {
            return magnitude;
        }
        if (unit == Unit.MilesPerHour)
        {
            return speed;
        }
        return magnitude * MathExtension.MsToKPH;
    }

    /// <summary>
    /// Same as GetSpeedFloat, rounded to the nearest whole number.
    /// </summary>
    public int GetSpeed(Unit unit)
    {
        if (!m_enabled)
        {
            return 0;
        }
        if (unit == Unit.MetersPerSecond)
        {
            return Mathf.RoundToInt(magnitude);
        }
        if (unit == Unit.MilesPerHour)
        {
            return Mathf.RoundToInt(speed);
        }
        return Mathf.RoundToInt(magnitude * MathExtension.MsToKPH);
    }

    [SerializeField]
    public enum Unit
    {
        MilesPerHour,
        KilometersPerHour,
        MetersPerSecond
    }
}
