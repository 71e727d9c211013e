/*
 * Attaches flare and headlight prefabs from GraphicsManager to a car's light points at startup,
 * then switches the front flares, extra light objects, headlight Light and GroundLight on or off
 * from DaylightCycle's time. Each instance registers in a static list, and the static test methods
 * walk that list and the popup-light list so every car can be re-checked at once. Start fills the
 * Lights array before the first LightTest, and a repeating invoke re-tests every 20 seconds after
 * a random first delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarLights : MonoBehaviour
{
	/// <summary>
	/// lights holds each CarLights past its registration in Start, and OnDestroy removes it;
	/// CarLightsPopup instances add themselves to popLights.
	/// </summary>
	public static List<CarLights> lights = new List<CarLights>();
	public static List<CarLightsPopup> popLights = new List<CarLightsPopup>();

	public Transform[] RearLights;
	public Transform[] ReverseLights;
	public Transform[] FrontLights;
	public GameObject[] AdditionalLights;

	public Transform HeadLight;

	Light light;
	GroundLight gl;

	GameObject[] Lights;

	IEnumerator Start()
	{
		// Only front flares and additional lights are stored for toggling; rear and reverse flares
		// are created but not kept here.
		Lights = new GameObject[FrontLights.Length + AdditionalLights.Length];

		for (int i = 0; i < RearLights.Length; i++)
		{
			var redFlare = Instantiate(GraphicsManager.instance.RedFlare);
			redFlare.transform.parent = RearLights[i];
			redFlare.transform.localPosition = Vector3.zero;
			redFlare.transform.localRotation = Quaternion.identity;
		}
		if (ReverseLights != null)
		{
			for (int i = 0; i < ReverseLights.Length; i++)
			{
				GameObject whiteFlare = Instantiate(GraphicsManager.instance.WhiteFlare);
				whiteFlare.GetComponent<CustomHalo>().minAlpha = 0;
				whiteFlare.transform.parent = ReverseLights[i];
				whiteFlare.transform.localPosition = Vector3.zero;
				whiteFlare.transform.localRotation = Quaternion.identity;
			}
		}
		for (int i = 0; i < FrontLights.Length; i++)
		{
			var whiteFlare = Instantiate(GraphicsManager.instance.WhiteFlare);
			whiteFlare.transform.parent = FrontLights[i];
			whiteFlare.transform.localPosition = Vector3.zero;
			whiteFlare.transform.localRotation = Quaternion.identity;

			Lights[i] = whiteFlare;
		}
		for (int i = 0; i < AdditionalLights.Length; i++)
		{
			Lights[i + FrontLights.Length] = AdditionalLights[i];
		}

		GameObject headlight = Instantiate(GraphicsManager.instance.HeadLight);
		headlight.transform.parent = HeadLight;
		headlight.transform.localPosition = Vector3.zero;
		headlight.transform.localRotation = Quaternion.identity;

		light = headlight.GetComponentInChildren<Light>();
		gl = headlight.GetComponentInChildren<GroundLight>();


		// The random first delay of 0 to 20 s keeps cars from all re-testing on the same frame.
		InvokeRepeating("LightTest", Random.Range(0.0f, 20.0f), 20);

		lights.Add(this);

		// So they appear correctly after scene loading
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		LightTest();
	}

	void OnDestroy()
	{
		lights.Remove(this);
	}

	public static void ForceTestAll()
	{
		for (int i = 0; i < lights.Count; i++)
		{
			lights[i].LightTest();
		}
		// Popup lights get ForceLightTest here, which snaps them fully open or closed, while
		// TestAll lets them animate.
		for (int j = 0; j < popLights.Count; j++)
		{
			popLights[j].ForceLightTest();
		}
	}

	public static void TestAll()
	{
		for (int i = 0; i < lights.Count; i++)
		{
			lights[i].LightTest();
		}
		for (int j = 0; j < popLights.Count; j++)
		{
			popLights[j].LightTest();
		}
	}

	public void LightTest()
	{
		// Lights are on when the cycle time is above 670 or below 50; 700 or 20 gives on, 300
		// gives off.
		bool active = DaylightCycle.instance.time > 670f || DaylightCycle.instance.time < 50f;

		for (int i = 0; i < Lights.Length; i++)
		{
			Lights[i].SetActive(active);
		}

		if (light)
			light.enabled = active;
		if (gl)
			gl.enabled = active;
	}
}
