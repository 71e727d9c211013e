/*
 * Refills the player's nitro while the car travels above 25 mph with its nose angled off its
 * direction of travel and slip below 0.8. Extra nitro is earned above 30 mph, and the meter
 * flashes while any is gained. The file also saves and restores the reserve through PlayerPrefs,
 * and it fills the reserve whenever the car becomes enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class RefillNitro : MonoBehaviour
{
	private CarPhysics CP;
	private Transform t;
	private Image nitroMeter;
	private Color defaultColor;
	private bool driftingLastFrame;

	public static bool forceFlash = false;

	void OnEnable()
	{
		CP = CarPhysics.Player;
		t = CarPhysics.PlayerTransform;
		nitroMeter = GameObjectExtension.Find("NitroMeter").GetComponent<Image>();
		defaultColor = nitroMeter.color;
	}

	public static void SaveNitro()
	{
		PlayerPrefs.SetFloat("Nitro", PlayerController.GetNitro());
	}
	public static void RestoreNitro()
	{
		// If no value was saved, the -1 default is floored to 0 by SetNitroOverride.
		PlayerController.SetNitroOverride(PlayerPrefs.GetFloat("Nitro", -1));
	}
	private bool enabledLastFrame = true;
	void FixedUpdate()
	{
		if(!CP.Enabled)
		{ 
			enabledLastFrame = false;
			return;
		}
		if(!enabledLastFrame)
		{
			PlayerController.FillNitro();
		}
		enabledLastFrame = true;

		float f = 0;
		
		float speed = CP.GetSpeedFloat(CarPhysics.Unit.MilesPerHour);

		const float m = 25f;
		if (speed > m)
		{
			float d = Vector3.Dot(t.forward, CP.Velocity) / CP.GetSpeedFloat(CarPhysics.Unit.MetersPerSecond);
			
			if(d > 0)
			{
				if (Mathf.Abs(CP.slip) < 0.8f)
				{
					// d is the cosine between heading and velocity, so d = 1 earns nothing and d =
					// 0.5 gives 3. At 75 mph the factor is 0.5, so f = 3 + 3 × 0.5 × 0.5 = 3.75.
					float df = Mathf.InverseLerp(1, 0, d) * 6f;

					f += df + df * Mathf.Clamp(speed / 150f, 0.25f, 1f) * 0.5f;
					driftingLastFrame = true;
				}
				else
				{
					driftingLastFrame = false;
				}
			}
			else
			{
				driftingLastFrame = false;
			}
			
			
			
			if (speed > 30f)
			{
				// The oncoming lane adds 1; otherwise the bonus is 0.5 scaled by speed, e.g. 0.25
				// at 150 mph.
				f += LaneDetector.isOncoming ? 1f : 0.5f * Mathf.Clamp01(speed / 300f);
			}

		
		}
		else
		{
			driftingLastFrame = false;
		}
		PlayerController.AddNitro(f * Time.fixedDeltaTime / ApplyCustomizations.NitroPower);
		
		if (f > 0 || forceFlash)
		{
			nitroMeter.color = Color.Lerp(defaultColor, Color.white, Mathf.PingPong(Time.time * 2, 1));
		}
		else
		{
			nitroMeter.color = defaultColor;
		}
	}
}
