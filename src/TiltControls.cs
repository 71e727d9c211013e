/*
 * Turns device tilt into steering and on-screen touches into throttle, nitro, handbrake and gear
 * shifts for the tilt scheme, passing the result to PlayerController every frame. Each frame the
 * button sprites are reset to their defaults, each touch is raycast against the canvas, and any
 * button that was hit swaps to its pressed sprite. TiltAngle exposes the accelerometer roll folded
 * into ±90 degrees. Steer and throttle are static, so the reset helpers in the other control
 * classes can zero them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TiltControls : MonoBehaviour
{
    public GameObject Nitro;
    public GameObject Handbrake;
    public GameObject Gas;
    public GameObject Brake;
    private Image iNitro;
    private Image iHandbrake;
    private Image iBrake;
    private Image iGas;

    public Sprite NitroPressed;
    public Sprite HandbrakePressed;
    public Sprite BrakePressed;
    public Sprite GasPressed;

    private Sprite dNitro;
    private Sprite dHandbrake;
    private Sprite dBrake;
    private Sprite dGas;


    public GameObject ShiftUp;
    public GameObject ShiftDown;
    private Image iUp;
    private Image iDown;

    public Sprite UpPressed;
    public Sprite DownPressed;

    private Sprite dUp;
    private Sprite dDown;

    private static float throttle;
    private static float steer;

    public static float TiltAngle { get; private set; }

    private GraphicRaycaster GR;
	// Use this for initialization
	void Start () 
    {
       
        GR = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();

        iNitro = Nitro.GetComponent<Image>();
        iGas = Gas.GetComponent<Image>();
        iBrake = Brake.GetComponent<Image>();
        iHandbrake = Handbrake.GetComponent<Image>();
	    
        iDown = ShiftDown.GetComponent<Image>();
        iUp = ShiftUp.GetComponent<Image>();

        dUp = iUp.sprite;
        dDown = iDown.sprite;

        dNitro = iNitro.sprite;
        dGas = iGas.sprite;
        dBrake = iBrake.sprite;
        dHandbrake = iHandbrake.sprite;
	}

    void OnEnable()
    {
        steer = 0;
    }
    /// <summary>
    /// Clears this scheme and, through their RValues, the touch and wheel schemes. RValues clears
    /// only this class, so the ResetValues methods never call each other.
    /// </summary>
    public static void ResetValues()
    {
        steer = 0;
        throttle = 0;

        TouchControls.RValues();
        WheelControls.RValues();
    }
    public static void RValues()
    {
        steer = 0;
        throttle = 0;

    }
    /// <summary>
    /// Returns true when any raycast hit is the Nitro button and false for an empty list; the other
    /// Check methods do the same for their own button.
    /// </summary>
    private bool CheckNitro(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Nitro)
            {
                b = true;
            }
        }

        return b;
    }
    private bool CheckHandbrake(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }

        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Handbrake)
            {
                b = true;
            }
        }
        return b;
    }
    private bool CheckBrake(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Brake)
            {
                b = true;
            }
        }
        return b;
    }
    private bool CheckThrottle(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Gas)
            {
                b = true;
            }
        }
        return b;
    }

    private bool CheckDown(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == ShiftDown)
            {
                b = true;
            }
        }
        return b;
    }

    private bool CheckUp(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == ShiftUp)
            {
                b = true;
            }
        }
        return b;
    }
    void OnDisable()
    {
        steer = 0;
    }

    private bool downLastFrame;
    private bool upLastFrame;
    void Update()
    {
        bool handbrake = false;
        bool nitro = false;
        // Rebuilt each frame from the touches currently down.
        throttle = 0;

        iNitro.sprite = dNitro;
        iHandbrake.sprite = dHandbrake;
        iGas.sprite = dGas;
        iBrake.sprite = dBrake;

        iUp.sprite = dUp;
        iDown.sprite = dDown;

        bool down = false;
        bool up = false;
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                PointerEventData pD = new PointerEventData(null);
                pD.position = t.position;
                List<RaycastResult> r = new List<RaycastResult>();
                GR.Raycast(pD, r);
                // Touches in the top fifth of the screen are ignored, because screen y grows
                // upward.
                if (t.position.y < (Screen.height * 0.8f))
                {
                    // Each touch counts as only one of nitro, handbrake, gas or brake, in that
                    // order, and nitro also adds throttle. Separate touches add up, so gas plus
                    // brake gives 0.
                    if (CheckNitro(r))
                    {
                        nitro = true;

                        throttle++;
                        iNitro.sprite = NitroPressed;
                    }
                    else if (CheckHandbrake(r))
                    {
                        handbrake = true;
                        iHandbrake.sprite = HandbrakePressed;
                    }
                    else if (CheckThrottle(r))
                    {
                        throttle++;
                        iGas.sprite = GasPressed;
                    }
                    else if (CheckBrake(r))
                    {
                        throttle--;
                        iBrake.sprite = BrakePressed;
                    }

                    // Shift buttons are checked apart from the pedal chain.
                    if (CheckDown(r))
                    {
                        down = true;
                    }
                    if (CheckUp(r))
                    {
                        up = true;
                    }
                }
            }
        }
        else
        {
            handbrake = false;
            nitro = false;
            throttle = 0;
        }

        float f = 0;
        if (Input.acceleration != Vector3.zero)
        {
            // Roll in degrees taken from the gravity vector: x = 0 with negative y gives 0. A zero
            // reading leaves f at 0 and steer centred.
            f = Mathf.Atan2(Input.acceleration.x, -Input.acceleration.y) * Mathf.Rad2Deg;
        }

        if (up)
        {
            iUp.sprite = UpPressed;
            // A shift fires only on the first frame the button is held.
            if(!upLastFrame)
                CarPhysics.Player.ManualShiftUp();
        }
        if (down)
        {
            iDown.sprite = DownPressed;
            if(!downLastFrame)
                CarPhysics.Player.ManualShiftDown();
        }
        downLastFrame = down;
        upLastFrame = up;
        // ±70° maps to ±1, and ×1.5 then saturates at about ±46.7°. For example, 35° gives 0.5 and
        // then 0.75.
        steer = Mathf.InverseLerp(-70, 70, f) * 2 - 1;
        TiltAngle = f;

		// Angles past ±90 fold back, e.g. 120 becomes 60 and -120 becomes -60. Steer above uses
		// the unfolded value.
		if (TiltAngle > 90)
				TiltAngle = 180 - TiltAngle;
		if (TiltAngle < -90)
			TiltAngle = -180 - TiltAngle;
	
        throttle = Mathf.Clamp(throttle, -1, 1);
        steer = Mathf.Clamp(steer * 1.5f, -1, 1);
        // Needs PlayerController.Instance, which PlayerController sets in its Start.
        PlayerController.Instance.UpdateInput(throttle, steer, nitro, handbrake);
    }
}
