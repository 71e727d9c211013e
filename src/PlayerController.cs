/*
 * Drives the player's car each physics step from the active input source and manages a shared
 * nitro reserve. Gamepad and keyboard input is read directly in Update, while the on-screen tilt,
 * touch and wheel panels push their values through UpdateInput; Update also shows only the panel
 * that matches ControlType. FixedUpdate passes throttle, steer and handbrake to CarPhysics, drains
 * nitro while boosting, raises torque and engine pitch, and refreshes the speed, gear and meter
 * displays. The nitro amount, its limit, the base torque and the pitch ranges are static, so they
 * outlive a single car and are shared with RefillNitro.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(CarPhysics))]
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;
    /// <summary>
    /// Set whenever ControlType changes or a gamepad is in use, so the next Update toggles the
    /// on-screen panels once and then clears it. While it is false, the tilt, wheel and touch
    /// branches return early.
    /// </summary>
    private static bool UpdateControls = true;
    [SerializeField]
    public enum Controls
    {
        accelerometer,
        touch,
        steeringWheel,
        /// <summary>
        /// When no gamepad is enabled, any value other than the three on-screen schemes falls to
        /// the keyboard branch of Update, and that includes this one.
        /// </summary>
        computer = -1
    };

    public static CarPhysics.Unit DisplayUnits;

    public static Controls ControlType
    {
        get { return m_ControlType; }
        set
        {
            m_ControlType = value;
            UpdateControls = true;
        }
    }
    private static Controls m_ControlType;

    private float throttle;
    private float steer;
    private bool nitroActive;
    /// <summary>
    /// nitroActive is the raw request from input. m_nitroActive is what FixedUpdate actually
    /// granted after checking fuel, cooldown and car state, and NitroActive reports it.
    /// </summary>
    private bool m_nitroActive;
    private bool handbrakeActive;

    public bool NitroActive
    {
        get { return m_nitroActive; }
    }
    public bool HandbrakeActive
    {
        get { return handbrakeActive; }
    }

    /// <summary>
    /// Setting the limit also fills the reserve while nitro still holds the -1 sentinel from the
    /// initializer or OnDestroy, so a new car starts full. Later changes leave the current amount
    /// alone.
    /// </summary>
    public static float nitroLimit
    {
        get { return m_nitroLimit; }
        set
        {
            m_nitroLimit = value;
            if (nitro < 0)
            {
                nitro = value;
            }
        }
    }

	public static float nitroPower = 0;

    private static float nitro = -1;

    private CarPhysics CP;

    

    private Material rpmMeter;

    private Text SpeedText;
    private Text gearText;
    private Text unitText;

    private GameObject Touches;
    private GameObject Tilt;
    private GameObject Wheel;

    /// <summary>
    /// Base torque without nitro. It is captured once from CarPhysics.MaxTorque while it is still
    /// zero or less; FixedUpdate adds nitroPower on top of it and OnDisable restores it.
    /// </summary>
    public static float defaultForce;

    public static List<NitroVisuals> nitroVisuals = new List<NitroVisuals>();


    public static bool SmoothSteer = false;

    private static float minPitch;
    private static float nitroMinPitch;

    private static float maxPitch;
    private static float nitroMaxPitch;

    public static float defaultMinPitch
    {
        get { return PlayerController.minPitch; }
        set
        {
            PlayerController.minPitch = value;
            // The boosted pitch is 1.2 times the base, so a base of 2 gives 2.4.
            nitroMinPitch = value * 1.2f;
        }
    }
    public static float defaultMaxPitch
    {
        get { return PlayerController.maxPitch; }
        set
        {
            PlayerController.maxPitch = value;
            nitroMaxPitch = value * 1.2f;
        }
    }

    private static float m_nitroLimit;

    private float lerp;

    private NitroSounds nitroSounds;
    private Material nitroMat;
    private bool nitroLastFrame;

    public const KeyCode Handbrake = KeyCode.JoystickButton0;
    public const KeyCode Nitro = KeyCode.JoystickButton1;
    public const string Throttle = "ThrottleAndroid";
    public const string Shift = "ShiftAndroid";

    private float lastShiftAxis;
	// Use this for initialization
	void Start ()
    {
        nitroMat = GraphicsManager.instance.NitroMeter;
        Instance = this;
        CP = GetComponent<CarPhysics>();
        // The car stays registered with TrafficCop until OnDestroy removes it.
        TrafficCop.targets.Add(CP);
        SpeedText = GameObjectExtension.Find("SpeedText").GetComponent<Text>();
        gearText = GameObjectExtension.Find("GearText").GetComponent<Text>();
        rpmMeter = GraphicsManager.instance.PowerMeter;
        unitText = GameObjectExtension.Find("UnitText").GetComponent<Text>();
        Touches = GameObjectExtension.Find("Touch Input");
        Tilt = GameObjectExtension.Find("Tilt Input");
        Wheel = GameObjectExtension.Find("Wheel Input");

        gameObject.AddComponent<RefillNitro>();

        nitroSounds = gameObject.AddComponent<NitroSounds>();
	}

    /// <summary>
    /// Used by the on-screen panels. The values are stored and reach CarPhysics only in the next
    /// FixedUpdate; the gamepad and keyboard branches of Update overwrite them with their own
    /// readings.
    /// </summary>
    public void UpdateInput(float Throttle, float Steer, bool UseNitro, bool UseHandbrake)
    {
        throttle = Throttle;
        steer = Steer;
        nitroActive = UseNitro;
        handbrakeActive = UseHandbrake;
    }

    
    /// <summary>
    /// Turns off every nitro effect and puts the base torque back, so a disabled car is not left
    /// boosted.
    /// </summary>
    void OnDisable()
    {
        if (defaultForce <= 0)
        {
			// Read here, as a repair right after spawning disables this before Start has run.
			defaultForce = GetComponent<CarPhysics>().MaxTorque;
        }

        for (int i = 0; i < nitroVisuals.Count; i++)
        {
            nitroVisuals[i].Enabled = false;
        }

        if (nitroSounds)
        {
            nitroSounds.NitroOn = false;
        }
        if (CP)
        {
            CP.MaxTorque = defaultForce;
        }
    }
    void OnDestroy()
    {
        Instance = null;

        TrafficCop.targets.Remove(CP);
        // Returns nitro to the sentinel so the next nitroLimit assignment refills the reserve.
        nitro = -1;
    }

    public static void FillNitro()
    {
		nitro = nitroLimit;
    }
    public static float GetNitro()
    {
        return nitro;
    }
    public static void SetNitro(float value)
    {
		// Clamped into 0..limit; with a limit of 10, setting 15 stores 10.
		nitro = Mathf.Clamp(value, 0, m_nitroLimit);
    }
	public static void SetNitroOverride(float value)
	{
		// Only floored at zero, so unlike SetNitro this can exceed the limit.
		nitro = Mathf.Max(0, value);
	}
    public static void AddNitro(float value)
    {
        // Zero or negative gains are ignored, and so is a car without nitro capacity. Otherwise
        // the sum is capped at the limit.
        if (value <= 0)
        {
            return;
        }
        if (m_nitroLimit <= 0)
        {
            return;
        }
        nitro += value;
		nitro = Mathf.Clamp(nitro, 0, m_nitroLimit);
    }
	// Update is called once per frame
	void Update ()
    {
		// Fraction of the reserve. For example, 5 of 10 gives 0.5, a cutoff halfway between 0.875
		// (empty) and 0.125 (full). A limit of zero or less is forced to a fraction of 0.
		float p = nitro / m_nitroLimit;
		if (m_nitroLimit <= 0)
		{
			p = 0;
		}
        nitroMat.SetFloat("_Cutoff", Mathf.Lerp(0.875f, 0.125f, p));

        // A connected gamepad overrides the chosen scheme. It is read every frame and all panels
        // are hidden, and UpdateControls stays true so the chosen panel reappears once the gamepad
        // is gone.
        if (ButtonSelector.ControllerEnabled)
        {
            throttle = Input.GetAxisRaw("TriggerRight") - Input.GetAxisRaw("TriggerLeft");
            float f = Input.GetAxisRaw("Steer");
            // Squares the stick while keeping its sign, which gives finer control near centre: 0.5
            // becomes 0.25, while -1 stays -1.
            f *= Mathf.Abs(f);
            steer = MathExtension.SmoothMoveFloat(steer, f, 6);
            handbrakeActive = Input.GetKey(Handbrake);
            nitroActive = Input.GetKey(Nitro);
            float p2 = Input.GetAxisRaw(Shift);
            // A shift fires only on the frame the axis crosses ±0.5, so holding the stick shifts
            // once.
            if (p2 > 0.5f && lastShiftAxis <= 0.5f && CP.ManualTransmission)
            {
                CP.ManualShiftUp();
            }
            if (p2 < -0.5f && lastShiftAxis >= -0.5f && CP.ManualTransmission)
            {
                CP.ManualShiftDown();
            }
            lastShiftAxis = p2;

            Touches.SetActive(false);
            Tilt.SetActive(false);
            Wheel.SetActive(false);
            UpdateControls = true;
        }
        else if (ControlType == Controls.accelerometer)
        {
            // This branch only sets panel visibility, since steering comes through UpdateInput
            // from the visible panel.
            if (!UpdateControls)
            {
                return;
            }

            Touches.SetActive(false);
            Tilt.SetActive(true);
            Wheel.SetActive(false);
            UpdateControls = false;
        }
        else if (ControlType == Controls.steeringWheel)
        {
            if (!UpdateControls)
            {
                return;
            }

            Wheel.SetActive(true);
            Tilt.SetActive(false);
            Touches.SetActive(false);
            UpdateControls = false;
        }
        else if (ControlType == Controls.touch)
        {
            if (!UpdateControls)
            {
                return;
            }
            UpdateControls = false;
            Touches.SetActive(true);
            Tilt.SetActive(false);
            Wheel.SetActive(false);
        }
        else
        {
            // Input is read every frame before the UpdateControls check, so the early return below
            // only skips the panel toggling.
            throttle = Input.GetAxisRaw("Throttle");
            float f = Input.GetAxisRaw("Steer");

            // SmoothSteer selects a rate argument of 2 instead of 6.
            steer = MathExtension.SmoothMoveFloat(steer, f, SmoothSteer ? 2 : 6);


            handbrakeActive = Input.GetButton("Handbrake");
            nitroActive = Input.GetButton("Nitro");
            float p2 = Input.GetAxisRaw("Shift");
            if (p2 > 0.5f && lastShiftAxis <= 0.5f && CP.ManualTransmission)
            {
                CP.ManualShiftUp();
            }
            if (p2 < -0.5f && lastShiftAxis >= -0.5f && CP.ManualTransmission)
            {
                CP.ManualShiftDown();
            }
            lastShiftAxis = p2;

            if (!UpdateControls)
            {
                return;
            }
            Touches.SetActive(false);
            Tilt.SetActive(false);
            Wheel.SetActive(false);
            UpdateControls = false;
        }

        
        
    }
    void OnEnable()
    {
		// Clears any cooldown left from running dry, so nitro works right after re-enabling.
		canNitro = 1;
    }
    void FixedUpdate()
    {
        // Captures the base torque if OnDisable has not already done so.
        if (defaultForce <= 0)
        {
			defaultForce = CP.MaxTorque;
        }
        CP.UpdateInput(throttle, steer, handbrakeActive);
        // Boost is granted only if requested, the car is enabled, fuel remains, the cooldown is at
        // least 1 and the handbrake is not overridden. The check uses canNitro as it stood before
        // this step's update.
        m_nitroActive = nitroActive && CP.Enabled && nitro > 0 && canNitro >= 1 && !CP.OverrideHandbrake;
        
        if (m_nitroLimit > 0)
        {
			// Running dry while boosting drops canNitro to 0. It regains 2 per second, so nitro
			// stays blocked for 0.5 s.
			if(nitro <= 0 && nitroLastFrame)
			{
				canNitro = 0;
			}
			else
			{
				canNitro+= 2 * Time.fixedDeltaTime;
			}

            if (m_nitroActive)
            {
                for (int i = 0; i < nitroVisuals.Count; i++)
                {
                    nitroVisuals[i].Enabled = true;
                }
                nitroSounds.NitroOn = true;

                // Fuel drains one unit per second of boost.
                nitro -= Time.fixedDeltaTime;

				// lerp reaches 1 after 0.5 s of boost and falls back at the same rate. At 0.5, a
				// max pitch of 2 becomes 2.2.
				lerp += Time.fixedDeltaTime * 2;
				lerp = Mathf.Min(1, lerp);

				CP.MaxTorque = defaultForce + nitroPower;

				CP.maxPitch = Mathf.Lerp(maxPitch, nitroMaxPitch, lerp);
				CP.minPitch = Mathf.Lerp(minPitch, nitroMinPitch, lerp);
				

				nitroLastFrame = true;
            }
            else
            {
                for (int i = 0; i < nitroVisuals.Count; i++)
                {
                    nitroVisuals[i].Enabled = false;
                }
                nitroSounds.NitroOn = false;

				CP.MaxTorque = defaultForce;

				lerp -= Time.fixedDeltaTime * 2;
				lerp = Mathf.Max(0, lerp);

				CP.maxPitch = Mathf.Lerp(maxPitch, nitroMaxPitch, lerp);
				CP.minPitch = Mathf.Lerp(minPitch, nitroMinPitch, lerp);

				
				nitroLastFrame = false;
            }
        }
        else
        {
            // Without nitro capacity, torque and pitch are left untouched.
            m_nitroActive = false;
        }

        if (DisplayUnits == CarPhysics.Unit.MilesPerHour)
        {
            // The 000 format pads to three digits, so 7 shows as 007; metres per second use four
            // digits.
            SpeedText.text = CP.GetSpeed(CarPhysics.Unit.MilesPerHour).ToString("000");
            unitText.text = "MPH";
        }
        else if(DisplayUnits == CarPhysics.Unit.KilometersPerHour)
        {
            SpeedText.text = CP.GetSpeed(CarPhysics.Unit.KilometersPerHour).ToString("000");
            unitText.text = "KPH";
        }
        else
        {
            SpeedText.text = CP.GetSpeed(CarPhysics.Unit.MetersPerSecond).ToString("0000");
            unitText.text = "M/S";
        }

        // Boost adds up to 0.2 to the gear progress. Mathf.Lerp clamps t to 0..1, which keeps the
        // cutoff between 0.7 and 0.1875.
        rpmMeter.SetFloat("_Cutoff", Mathf.Lerp(0.7f, 0.1875f, CP.smoothGearProgress + lerp * 0.2f));

        float gear = CP.DisplayGear;
        // -1 shows as reverse and 0 as neutral; any other gear is printed as a number.
        if (gear == -1)
        {
            gearText.text = "R";
        }
        else if (gear == 0)
        {
            gearText.text = "N";
        }
        else
        {
            gearText.text = gear.ToString();
        }
        

    }

    /// <summary>
    /// Starts at 1 so nitro is usable immediately.
    /// </summary>
    private float canNitro = 1;
}
