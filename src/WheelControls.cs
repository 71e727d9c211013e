/*
 * Reads multitouch input on an on-screen steering wheel and buttons and passes throttle, steering,
 * nitro and handbrake to PlayerController each frame. Each Update resets every button sprite to
 * the default saved in Start, raycasts every touch below the top fifth of the screen against the
 * canvas GraphicRaycaster, and gives each touch to the first matching button in a fixed priority;
 * a touch that hits none of them steers the wheel. The gear-shift buttons act once per press by
 * comparing with the previous frame. steer and throttle are static, shared by every instance and
 * zeroed by ResetValues and RValues.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class WheelControls : MonoBehaviour {
public GameObject Nitro;
public GameObject Handbrake;
public GameObject Gas;
public GameObject Brake;
Image iNitro;
Image iHandbrake;
Image iBrake;
Image iGas;
public Sprite NitroPressed;
public Sprite HandbrakePressed;
public Sprite BrakePressed;
Sprite dNitro;
Sprite dHandbrake;
Sprite dBrake;
Sprite dGas;
public Sprite GasPressed;
public GameObject ShiftUp;
public GameObject ShiftDown;
Image iUp;
Image iDown;
public Sprite UpPressed;
public Sprite DownPressed;
Sprite dUp;
Sprite dDown;

	public RectTransform Wheel;
	/// <summary>
	/// Static so ResetValues and RValues can zero them without an instance.
	/// </summary>
	static float steer;
	static float throttle;
	GraphicRaycaster GR;
	void Start() {
		// Needs a GameObject named "Canvas" carrying a GraphicRaycaster.
		GR = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
		iNitro = Nitro.GetComponent<Image>();
		iGas = Gas.GetComponent<Image>();
		iBrake = Brake.GetComponent<Image>();
		iHandbrake = Handbrake.GetComponent<Image>();
		iDown = ShiftDown.GetComponent<Image>();
		iUp = ShiftUp.GetComponent<Image>();
		// Default sprites are kept so Update can restore them each frame.
		dUp = iUp.sprite;
		dDown = iDown.sprite;
		dNitro = iNitro.sprite;
		dGas  = iGas.sprite;
		dBrake = iBrake.sprite;
		dHandbrake = iHandbrake.sprite;
	}
	public static void ResetValues()
	{
		steer = 0;
		throttle = 0;
		// Also resets the tilt and touch control schemes.
		TiltControls.RValues();
		TouchControls.RValues();
	}
	public static void RValues()
	{
		steer = 0;
		throttle = 0;
	}
	void OnEnable() {
		steer = 0;
	}
	void OnDisable() {
		steer = 0;
	}
	/// <summary>
	/// Each check is true when any raycast hit is exactly that button's GameObject; an empty list
	/// gives false.
	/// </summary>
	bool CheckNitro(List<RaycastResult> r)
	{
		if (r.Count== 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == Nitro ) ret =true;
		}
		return ret;
	}
	bool CheckHandbrake(List<RaycastResult> r)
	{
		if (r.Count== 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == Handbrake ) ret =true;
		}
		return ret;
	}
	bool CheckBrake(List<RaycastResult> r)
	{
		if (r.Count == 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == Brake) ret = true;
		}
		return ret;
	}
	bool CheckThrottle(List<RaycastResult> r)
	{
		if (r.Count == 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == Gas) ret = true;
		}
		return ret;
	}
	bool CheckDown(List<RaycastResult> r)
	{
		if (r.Count == 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == ShiftDown) ret = true;
		}
		return ret;
	}
	bool CheckUp(List<RaycastResult> r)
	{
		if (r.Count == 0) return false;
		bool ret = false;
		for (int i = 0; i < r.Count; i++) {
			if (r[i].gameObject == ShiftUp) ret = true;
		}
		return ret;
	}
	bool downLastFrame = false;
	bool upLastFrame = false;
	void Update () {

		bool hb = false;
		bool nb = false;
		// throttle is rebuilt from scratch each frame from the current touches.
		throttle = 0;
		iNitro.sprite = dNitro;
		iHandbrake.sprite = dHandbrake;
		iGas.sprite = dGas;
		iBrake.sprite = dBrake;
		iUp.sprite = dUp;
		iDown.sprite = dDown;
		Touch st = new Touch();
		bool usedWheel = false;
		bool manualUp = false;
		bool manualDown = false;
		if (Input.touchCount>0)
		{
			
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				// The event data is used only to carry the touch position into the raycast.
				PointerEventData ped = new PointerEventData(null);
				ped.position = t.position;
				List<RaycastResult> results = new List<RaycastResult>();
				GR.Raycast(ped, results);
				// Touches in the top 20% of the screen count neither as buttons nor as steering.
				if (t.position.y < Screen.height*0.8f)
				{
				// Priority is nitro, handbrake, gas, brake, down, up, then wheel; nitro also adds
				// full throttle, gas adds 1 and brake takes 1.
				if (CheckNitro(results)) {nb = true; throttle+=1;iNitro.sprite = NitroPressed;  }
				else if (CheckHandbrake(results)) {hb = true;iHandbrake.sprite = HandbrakePressed;  }
				else if (CheckThrottle(results)) {throttle+=1;iGas.sprite = GasPressed; }
				else if (CheckBrake(results)) {throttle-=1;iBrake.sprite = BrakePressed; }
				else if (CheckDown(results)) {manualDown = true;  }
				else if (CheckUp(results)) {manualUp = true;}
				else {usedWheel = true;  st = t;}
				}
			}
			// Nitro and gas together sum to 2 and clamp to 1; gas and brake cancel to 0.
			throttle = Mathf.Clamp( throttle,-1,1);
		}
		else
		{
			hb = false;
			nb = false;
			throttle = 0;
		}
		if (usedWheel)
		{
			// Horizontal offset of the last wheel touch from the wheel centre, as a fraction of
			// screen width times 10: a touch 5% of the width to the right gives 0.5.
			steer = (st.position.x- Wheel.position.x) /Screen.width*10;
			// A touch over 15% of screen height above the wheel centre, or over 20% of the width
			// to the side, gives zero steer instead of full lock.
			if ((st.position.y - Wheel.position.y) / Screen.height > .15f) steer = 0;
			if (Mathf.Abs(steer) > 2.0f) steer = 0;
			steer = Mathf.Clamp(steer, -1, 1);
			// The wheel graphic turns up to 90 degrees, clockwise for steering right.
			Wheel.localEulerAngles = new Vector3(0, 0, -steer*90);
		} else {
			Wheel.localEulerAngles = new Vector3(0, 0, 0);
			steer = 0;
		}
		if (manualUp) 
		{
			iUp.sprite = UpPressed;
			// Shifting fires only on the frame a press starts; holding does not repeat it.
			if (!upLastFrame) CarPhysics.Player.ManualShiftUp();
		}
		if (manualDown) 
		{
			iDown.sprite = DownPressed;
			if (!downLastFrame) CarPhysics.Player.ManualShiftDown();
		}
		downLastFrame = manualDown;
		upLastFrame = manualUp;
		// Sent every frame, with zeros when nothing is touched.
		PlayerController.Instance.UpdateInput(throttle, steer, nb, hb);
	}
}
