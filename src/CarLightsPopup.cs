/*
 * Sets up lights the same way as CarLights, but for headlights that rotate into place. A target
 * flag from the daylight time drives a 0-to-1 blend each frame, which rotates PopupLights from
 * zero to the configured angles and turns the flares, headlight and ground light on only when
 * fully open. LightTest only changes the target, so the change animates; ForceLightTest also snaps
 * the blend to its end and applies it at once. Instances join CarLights.popLights only after the
 * two end-of-frame waits, so static tests reach them from then on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarLightsPopup : MonoBehaviour
{
	public Transform[] RearLights;
	public Transform[] FrontLights;
	public Transform[] ReverseLights;
	public bool[] AlwaysOn;
	public GameObject[] AdditionalLights;

	public Transform HeadLight;

	Light light;
	GroundLight gl;

	GameObject[] Lights;

	public Transform PopupLights;
	public Vector3 rotation;
	bool On;
	float lerp;

	IEnumerator Start()
	{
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


		InvokeRepeating("LightTest", Random.Range(0.0f, 20.0f), 20);

		// So they appear correctly after scene loading
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Snaps to the end state so a car spawned at night starts with its lights already up.
		ForceLightTest();

		CarLights.popLights.Add(this);
	}

	void OnDestroy()
	{
		CarLights.popLights.Remove(this);
	}

	/// <summary>
	/// Both static methods forward to CarLights, which tests normal and popup lights together.
	/// </summary>
	public static void ForceTestAll()
	{
		CarLights.ForceTestAll();
	}

	public static void TestAll()
	{
		CarLights.TestAll();
	}

	public void LightTest()
	{
		On = DaylightCycle.instance.time > 670f || DaylightCycle.instance.time < 50f;
	}

	public void ForceLightTest()
	{
		On = DaylightCycle.instance.time > 670f || DaylightCycle.instance.time < 50f;
		if(On)
		{
			lerp = 1;
		}
		else
		{
			lerp = 0;
		}
		Update();
	}

	void Update()
	{
		if (On)
		{
			// Adding half the frame time makes a full open or close take 2 seconds; at 60 fps each
			// frame adds about 0.0083.
			lerp += Time.deltaTime / 2;
		}
		else
		{
			lerp -= Time.deltaTime / 2;
		}
		lerp = Mathf.Clamp01(lerp);

		PopupLights.localEulerAngles = Vector3.Lerp(Vector3.zero, rotation, lerp);

		// Lights stay dark for the whole transition, closing included, because any blend below 1
		// counts as off.
		bool active = lerp >= 1;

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
