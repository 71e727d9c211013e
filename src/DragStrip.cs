/*
 * Runs a timed drag race along one of several lanes. While no race is running, FixedUpdate fades a
 * start button in while the player is inside the center area. StartPlayer puts the car on a lane,
 * and the StartRace coroutine counts down and starts the clock. Each FixedUpdate then advances the
 * clock and checks the lane's checkpoints in order, recording split times, until the last one
 * calls End, which stops the car and shows results; CloseWindow gives control back. Leaving the
 * center area mid-race abandons the race.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DragStrip : MonoBehaviour 
{
	[System.Serializable]
	public struct Lane
	{
		public Transform	Start;
		public BoxCollider	Quarter;
		public BoxCollider	Half;
		public BoxCollider	ThreeQuarters;
		public BoxCollider	One;
		public Lane(Transform start, BoxCollider quarter = null, BoxCollider half = null, BoxCollider threeQuarters = null, BoxCollider one = null)
		{
			Start			= start;
			Quarter			= quarter;
			Half			= half;
			ThreeQuarters	= threeQuarters;
			One				= one;
		}
	}
	public Lane[]		Lanes;
	/// <summary>
	/// -1 means no race is running; otherwise it is an index into Lanes.
	/// </summary>
	public int			ActiveLane = -1;
	/// <summary>
	/// Stays -1 during the countdown, which holds the clock; set to 0 at Go, then counts elapsed
	/// seconds.
	/// </summary>
	private float		time = -1;
	/// <summary>
	/// Index of the next checkpoint to reach, from 0 to 3.
	/// </summary>
	private int			mileProgress;
	public BoxCollider	center;
	public GameObject	button;
	public GameObject	DragStripWindow;
	private Graphic[]	buttonImage;
	private Color[]		defaultColors;
	private Button		b;
	public Text			TimeText;
	public AnimateText	StartTimer;
	[Header("End Race UI")]
	public GameObject	EndRaceUI;
	public Text			quarterTime, halfTime, threeQuarterTime, oneTime;
	private float animTime = 0;
	[Header("Leaving Strip")]
	public AnimateText Abandoned;
	float qT, hT, tQT, oT;
	private bool playerManual;

	void Start ()
	{
		// The checkpoint colliders and the center collider are disabled; they serve only as
		// regions tested against the player's position.
		for (int a = 0; a < Lanes.Length; a++)
		{
			BoxCollider c1 = Lanes [a].One;
			BoxCollider c2 = Lanes [a].ThreeQuarters;
			BoxCollider c3 = Lanes [a].Half;
			BoxCollider c4 = Lanes [a].Quarter;
			bool value = false;
			c1.enabled = value;
			c2.enabled = value;
			c3.enabled = value;
			c4.enabled = value;
		}

		center.enabled = false;

		buttonImage = button.GetComponentsInChildren<Graphic> (true);
		b = button.GetComponent<Button>();

		// Original colours are cached so the fade can scale alpha without losing them.
		defaultColors = new Color[buttonImage.Length];
		for (int a = 0; a < defaultColors.Length; a++)
		{
			defaultColors[a] = buttonImage[a].color;
		}
	}

	void FixedUpdate ()
	{
		if (ActiveLane < 0)
		{
			if (!center.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
			{
				b.enabled = false;
				// animTime is clamped to 0..1, so the button takes one second to fade fully in or
				// out, and it accepts clicks only while the player is inside the center.
				animTime -= Time.deltaTime;
			}
			else
			{
				b.enabled = true;
				animTime += Time.deltaTime;
			}

			animTime = Mathf.Clamp01(animTime);

			for (int a = 0; a < buttonImage.Length; a++)
			{
				buttonImage[a].color = new Color(defaultColors [a].r, defaultColors[a].g, defaultColors[a].b, defaultColors[a].a * animTime);
			}
		}
		else
		{
			for (int a = 0; a < buttonImage.Length; a++)
			{
				buttonImage[a].color = Color.clear;
			}

			b.enabled = false;

			// The countdown is still running.
			if (time < 0)
			{
				return;
			}

			if (!center.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
			{
				Abandoned.Animate("Abandoned Drag Strip");
				ActiveLane = -1;
				EndRaceUI.SetActive(false);
				PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(true);
				DragStripWindow.SetActive(false);
				return;
			}

			time += Time.deltaTime;

			// For time 75.437 this gives minutes 01, seconds 15 and hundredths 43, shown as
			// "01:15.43".
			TimeText.text = Mathf.Floor((time / 60)).ToString("00") + ":" + 
				Mathf.Floor(time % 60).ToString("00") + "." + Mathf.Floor((time * 100) % 100).ToString("00");
	
			// Only the next checkpoint is tested, so reaching a later one early does not count.
			switch (mileProgress)
			{
				case 0:
					if (Lanes[ActiveLane].Quarter.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
					{
						mileProgress++;
						qT = time;
						quarterTime.text = TimeText.text;
					}
					break;
				case 1:
					if (Lanes[ActiveLane].Half.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
					{
						mileProgress++;
						hT = time;
						halfTime.text = TimeText.text;
					}
					break;
				case 2:
					if (Lanes[ActiveLane].ThreeQuarters.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
					{
						mileProgress++;
						tQT = time;
						threeQuarterTime.text = TimeText.text;
					}
					break;
				case 3:
					if (Lanes[ActiveLane].One.PointInOABBExcludeY(CarPhysics.PlayerTransform.position))
					{
						ActiveLane = -1;
						End();
						oT = time;
						oneTime.text = TimeText.text;
					}
					break;
				default:
					break;
			}
		}
	}

	void End()
	{
		EndRaceUI.SetActive(true);
		PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
		ActiveLane = -1;
		PlayerController.Instance.enabled = false;
		// The player's transmission setting is saved so CloseWindow can restore it after manual
		// and gear 0 are forced.
		playerManual = CarPhysics.Player.ManualTransmission;
		CarPhysics.Player.ManualTransmission = true;
		CarPhysics.Player.ForceSetGear(0);
		CarPhysics.Player.UpdateInput(-1, 0.0f, false);
	}

	public void CloseWindow()
	{
		EndRaceUI.SetActive(false);
		PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(true);
        CarPhysics.Player.ManualTransmission = playerManual;
        CarPhysics.Player.UpdateInput(0.0f, 0.0f, false);
		// Above 1 mph the car's info, gear and RPM are recalculated; below that only input is
		// reset.
		if (CarPhysics.Player.GetSpeed(CarPhysics.Unit.MilesPerHour) > 1.0f)
		{
			CarPhysics.Player.CalculateInfo();
			CarPhysics.Player.ForceSetGearAndRPM();
		}
		PlayerController.Instance.enabled = true;
		DragStripWindow.SetActive(false);
	}

	/// <summary>
	/// lane must be a valid index into Lanes. The car is placed on the start pose with velocities
	/// cleared and the handbrake held; time -1 keeps the clock stopped until StartRace sets it to
	/// 0.
	/// </summary>
	public void StartPlayer(int lane)
	{
		ActiveLane = lane;
		Lane l = Lanes[ActiveLane];
		Transform t = CarPhysics.PlayerTransform;
		t.position = l.Start.position;
		t.rotation = l.Start.rotation;
		CarPhysics.Player.OverrideHandbrake = true;
		CarPhysics.Player.attachedRigidbody.velocity = Vector3.zero;
		CarPhysics.Player.attachedRigidbody.angularVelocity = Vector3.zero;
		CarPhysics.Player.ForceSetGear(0);
		time = -1f;
		DragStripWindow.SetActive(true);
		TimeText.text = "00:00.00";
		mileProgress = 0;
		StartCoroutine(StartRace());
	}

	/// <summary>
	/// The 3-2-1 countdown begins two seconds after StartPlayer, at one-second steps, so Go comes
	/// five seconds in; it releases the handbrake and starts the clock.
	/// </summary>
	IEnumerator StartRace()
	{
		yield return new WaitForSeconds(2.0f);
		StartTimer.Animate("3");
		yield return new WaitForSeconds(1.0f);
		StartTimer.Animate("2");
		yield return new WaitForSeconds(1.0f);
		StartTimer.Animate("1");
		yield return new WaitForSeconds(1.0f);
		StartTimer.Animate("Go!");
		CarPhysics.Player.OverrideHandbrake = false;
		time = 0f;
	}
}
