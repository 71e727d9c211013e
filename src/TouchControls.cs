/*
 * Reads the touch layout (pedals, nitro, handbrake, left and right arrows and shift buttons) each
 * frame and forwards throttle, steer, nitro and handbrake to PlayerController. Each touch below
 * the top fifth of the screen is raycast against the canvas, and the first matching button in a
 * fixed order counts. All sprites are reset to their defaults first, so only buttons pressed this
 * frame show their pressed sprite. Arrow touches sum to a direction that steer eases toward, and
 * shift buttons trigger once per press. Steer and throttle are static so the reset helpers of all
 * three schemes can clear them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;


public class TouchControls : MonoBehaviour
{
    public GameObject Nitro;
    public GameObject Handbrake;
    public GameObject Brake;
    public GameObject Gas;
    public GameObject Left;
    public GameObject Right;


    private Image iNitro;
    private Image iHandbrake;
    private Image iBrake;
    private Image iGas;
    private Image iLeft;
    private Image iRight;


    public Sprite NitroPressed;
    public Sprite HandbrakePressed;
    public Sprite BrakePressed;
    public Sprite GasPressed;
    public Sprite ArrowPressed;

    private Sprite dNitro;
    private Sprite dHandbrake;
    private Sprite dBrake;
    private Sprite dGas;
    private Sprite dArrow;

    public GameObject ShiftUp;
    public GameObject ShiftDown;
    private Image iUp;
    private Image iDown;

    public Sprite UpPressed;
    public Sprite DownPressed;

    private Sprite dUp;
    private Sprite dDown;

    private static float steer;
    private static float throttle;

    private GraphicRaycaster GR;
	// Use this for initialization
	void Start () 
    {
        iNitro = Nitro.GetComponent<Image>();
        iGas = Gas.GetComponent<Image>();
        iBrake = Brake.GetComponent<Image>();
        iLeft = Left.GetComponent<Image>();
        iRight = Right.GetComponent<Image>();
        iHandbrake = Handbrake.GetComponent<Image>();
	    
        iDown = ShiftDown.GetComponent<Image>();
        iUp = ShiftUp.GetComponent<Image>();

        dUp = iUp.sprite;
        dDown = iDown.sprite;

        dNitro = iNitro.sprite;
        dGas = iGas.sprite;
        dArrow = iLeft.sprite;
        dBrake = iBrake.sprite;
        dHandbrake = iHandbrake.sprite;
        GR = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
	}

    /// <summary>
    /// Clears this scheme plus the tilt and wheel schemes; RValues clears only this class.
    /// </summary>
    public static void ResetValues()
    {
        steer = 0;
        throttle = 0;

        TiltControls.RValues();
        WheelControls.RValues();
    }

    public static void RValues()
    {
        steer = 0;
        throttle = 0;
    }
    /// <summary>
    /// Steer is centred on enable and on disable, so switching schemes does not carry over a
    /// leftover turn.
    /// </summary>
    void OnEnable()
    {
        steer = 0;
    }
    void OnDisable()
    {
        steer = 0;
    }

    /// <summary>
    /// True when any raycast hit is the Nitro button; the other Check methods do the same for their
    /// own button.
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
            if(r[i].gameObject == Nitro)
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

    private bool CheckLeft(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Left)
            {
                b = true;
            }
        }
        return b;
    }

    private bool CheckRight(List<RaycastResult> r)
    {
        if (r.Count == 0)
        {
            return false;
        }
        bool b = false;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].gameObject == Right)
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

    private bool downLastFrame;
    private bool upLastFrame;
    void Update()
    {
        bool handbrake = false;
        bool nitro = false;
        iNitro.sprite = dNitro;
        iHandbrake.sprite = dHandbrake;
        iGas.sprite = dGas;
        iLeft.sprite = dArrow;
        iRight.sprite = dArrow;
        iBrake.sprite = dBrake;

        iUp.sprite = dUp;
        iDown.sprite = dDown;
        bool down = false;
        bool up = false;
        int arrowNumber = 0;
        if (Input.touchCount > 0)
        {
            throttle = 0;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                if (t.position.y < (Screen.height * 0.8f))
                {
                    PointerEventData pD = new PointerEventData(null);
                    pD.position = t.position;
                    List<RaycastResult> r = new List<RaycastResult>();
                    GR.Raycast(pD, r);
                    // For each touch, the first match in the order nitro, handbrake, brake, gas,
                    // left, right wins, so a touch over overlapping buttons counts once. Nitro
                    // also adds throttle.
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
                    else if (CheckBrake(r))
                    {
                        throttle--;
                        iBrake.sprite = BrakePressed;
                    }
                    else if (CheckThrottle(r))
                    {
                        throttle++;
                        iGas.sprite = GasPressed;
                    }
                    else if (CheckLeft(r))
                    {
                        // Left and right cancel out: one touch of each gives 0, and steer returns
                        // to centre.
                        arrowNumber--;
                        iLeft.sprite = ArrowPressed;
                    }
                    else if (CheckRight(r))
                    {
                        arrowNumber++;
                        iRight.sprite = ArrowPressed;
                    }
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
            // Gas plus nitro would give 2, which clamps to 1; gas plus brake gives 0.
            throttle = Mathf.Clamp(throttle, -1, 1);
        }
        else
        {
            throttle = 0;
            arrowNumber = 0;
        }

        // With no arrow held, the rate argument is 6. Pressing toward a side uses 6 while steer is
        // still on the opposite side, and 2 once it already points that way.
        if (arrowNumber == 0)
        {
            steer = MathExtension.SmoothMoveFloat(steer, 0, 6);
        }
        else if (arrowNumber > 0)
        {
            steer = MathExtension.SmoothMoveFloat(steer, 1, steer < 0f  ? 6 : 2);

        }
        else
        {
            steer = MathExtension.SmoothMoveFloat(steer, -1, steer > 0f  ? 6 : 2);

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
        // Sent every frame, so PlayerController keeps the latest values for its next FixedUpdate.
        PlayerController.Instance.UpdateInput(throttle, steer, nitro, handbrake);
    }
}
