/*
 * Asset describing one AI opponent: InstantiateRacer spawns its prefab and copies AI stats. It
 * then applies customization, an optional avatar and the first waypoint, and upgrades the car
 * until its computed power reaches the target rank. Caller arguments override stored stats only
 * when past their sentinels: difficulty above 0, nitro above -0.5, rank above 0. The upgrade loop
 * raises torque, upshift speeds and shift speed in small steps, recomputing CarStats power after
 * each, and stops at the target or when all three caps are reached.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "RacerProperty", menuName = "Racer Properties", order = 1)]
public class RacerProperties : ScriptableObject
{
	[Header("Prefab")]
	public GameObject Prefab;

	[Header("Customizations")]
	public bool RandomizeCustomizations;
	public RacerCustomizer.CustomSettings CustomSettings;
	public Material RacerColor;

	[Header("Stats")]
	public int Rank;
	public float Difficulty;
	public float HandbrakeUse;
	public float NitroUse;
	public float Aggressiveness;

	[Header("Avatar")]
	public Sprite sprite;
	public string racerName;

	[Header("Misc")]
	public bool invincible;

	// These three are supposed to also add to power
	public const float MaxBrake = 15;
	public const float MaxGrip = 1.4f;
	public const float MinShift = 0.02f;

	// This one is purely for dev to pick a good max speed for their Upshift speeds
	public const float MaxTopSpeed = 290;

	// This one doesn't grow the power level
	public const float MaxTorque = 17;

	public CarPhysics InstantiateRacer(Vector3 position, Quaternion rotation, Transform firstWaypoint, float targetRank = 0, float difficulty = -1, float aggression = 0, float nitroUse = -1)
	{
		GameObject car = Instantiate(Prefab, position, rotation);
		// Falls back to the asset name when no racer name is set; the car object is named that
		// name followed by the prefab name in parentheses.
		string rname = (string.IsNullOrEmpty(racerName)) ? name : racerName;
		car.name = rname + " (" + Prefab.name + ")";

		var carAI = car.GetComponent<RaceAI>();

		carAI.HandbrakeUse = HandbrakeUse;
		carAI.NitroUse = (nitroUse > -0.5f) ? nitroUse : NitroUse;
		carAI.Difficulty = (difficulty > 0) ? difficulty : Difficulty;

		if (invincible)
		{
			carAI.GetComponent<CarDamage>().Invincible = true;
		}
		
		if (sprite)
		{
			Debug.Log("Avatar");
			RectTransform canvas = GameObjectExtension.Find("AvatarCanvas").GetComponent<RectTransform>();
			RectTransform myCanvas = GameObjectExtension.Find("Canvas").GetComponent<RectTransform>();
			GameObject avatarInstance = Instantiate(GraphicsManager.instance.RacerAvatar, canvas);
			OpponentAvatar avatar = avatarInstance.GetComponent<OpponentAvatar>();
			avatar.target = car.transform;
			avatar.SetSprite(sprite);
			avatar.CanvasRect = myCanvas;

			avatar.SetName(racerName);
		}


		if (RandomizeCustomizations)
		{
			if (!ArrayPrefs.GetBool("SaveRace"))
			{
				car.BroadcastMessage("RandomCustomization");
			}
		}
		else
		{
			car.BroadcastMessage("Customize", CustomSettings);
		}
		if (!RandomizeCustomizations)
		{
			car.GetComponentInChildren<ColorChooser>().SetColor(RacerColor);
		}

		var firstRaceWaypoint = firstWaypoint.GetComponent<RaceWaypoints>();
		// A negative maxSpeed passes through unchanged; a non-negative limit gets 4 added.
		var maxSpeed = firstRaceWaypoint.maxSpeed;
		if (maxSpeed >= 0)
		{
			maxSpeed += 4; // Slight buffer
		}

		car.BroadcastMessage("SetNextWaypoint", new RaceWaypoints.Params(firstRaceWaypoint, null, maxSpeed));
		car.BroadcastMessage("SetProgressPointOverride", firstWaypoint);

		var playerCar = car.GetComponent<CarPhysics>();
		var targetPower = CarStats.CalculatePower(playerCar);

		targetRank = (targetRank > 0) ? targetRank : Rank;
		if (aggression <= 0)
			aggression = 1;
		// Ranks 300 to 399 scale aggression by 0.95, the 400s by 0.9 and the 500s by 0.85; rank
		// 450 with Aggressiveness 0.8 and aggression 1 gives 0.72.
		switch (Mathf.FloorToInt(targetRank / 100.0f))
		{
			case 3:
				carAI.Aggressiveness = 0.95f * Aggressiveness * aggression;
				break;
			case 4:
				carAI.Aggressiveness = 0.90f * Aggressiveness * aggression;
				break;
			case 5:
				carAI.Aggressiveness = 0.85f * Aggressiveness * aggression;
				break;
			default:
				carAI.Aggressiveness = Aggressiveness * aggression;
				break;
		}

		if (targetRank > targetPower)
		{
			// Fraction of the gap up to 600; power 300 and target 450 give 0.5, so grip and brake
			// move halfway to their maxima.
			float grip = (float)(targetRank - targetPower) / (float)(600 - targetPower);
			playerCar.MaxGrip = Mathf.Lerp(playerCar.MaxGrip, MaxGrip, grip);
			playerCar.maxBrakeForce = Mathf.Lerp(playerCar.maxBrakeForce, MaxBrake, grip);

			while (targetPower < targetRank)
			{
				playerCar.MaxTorque += 0.0333f;
				playerCar.MaxTorque = Mathf.Min(playerCar.MaxTorque, MaxTorque);

				// Once the top gear exceeds MaxTopSpeed it is clamped; otherwise every gear is
				// raised, higher gears more: gear 0 by 1/3, gear 3 by 2/3.
				if (playerCar.Gears[playerCar.Gears.Length - 1].upshiftSpeed > MaxTopSpeed)
				{
					playerCar.Gears[playerCar.Gears.Length - 1].upshiftSpeed = MaxTopSpeed;
				}
				else
				{
					for (int i = 0; i < playerCar.Gears.Length; i++)
					{
						playerCar.Gears[i].upshiftSpeed += i / 9f + 1f / 3f;
					}
				}

				playerCar.shiftDelay = Mathf.Max(playerCar.shiftDelay - (0.2f / 300f), MinShift);

				// Exits when torque, top speed and shift delay are all at their caps, so a target
				// the car cannot reach does not loop forever.
				if (playerCar.MaxTorque >= MaxTorque && playerCar.Gears[playerCar.Gears.Length - 1].upshiftSpeed >= MaxTopSpeed && playerCar.shiftDelay <= MinShift)
				{
					break;
				}
				targetPower = CarStats.CalculatePower(playerCar);
			}

			playerCar.RecalculateValues();
			carAI.UnInitialize();
		}
		return playerCar;
	}
}
