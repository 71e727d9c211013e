/*
 * Keeps the cloud object centred on the current camera and scrolls the cloud material with a
 * counter advanced by the daylight cycle's multiplier. It tints the clouds from the sun light's
 * color and intensity and lowers alpha as night blend rises.
 */
using UnityEngine;

public class Clouds : MonoBehaviour
{
	Transform m_transform;
	public Material cloudMaterial;

	float time;

	// Use this for initialization
	void Start()
	{
		m_transform = transform;
		m_transform.position = CameraManager.TransformCurrent.position;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		m_transform.position = CameraManager.TransformCurrent.position;

		if (DaylightCycle.instance)
		{
			time += Time.deltaTime / 2 * DaylightCycle.instance.timeMultiplier;
			if (time > 12 * 60)
			{
				time -= 12 * 60;
			}

			float interp = time;
			interp /= (12 * 60);
			// The result runs from 0 to 2; a counter of 360 gives 1.
			interp -= Mathf.Floor(interp);
			interp *= 2;

			cloudMaterial.SetFloat("_Offset", interp);

			Color col = DaylightCycle.instance.light.color * (0.5f + DaylightCycle.instance.light.intensity * 0.5f);
			col.a = Mathf.Lerp(0.875f, 0.625f, DaylightCycle.instance.nightBlend);
			cloudMaterial.SetColor("_CloudColor", col);
		}
	}
}
