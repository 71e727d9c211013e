/*
 * Every started street light registers in a static list. Setting LightIntensity stores the value
 * and immediately rescales all registered lights, and a light that starts later applies the
 * current value in Start.
 */
using System.Collections.Generic;
using UnityEngine;
public class StreetLight : MonoBehaviour
{
	public static List<StreetLight> StreetLights = new List<StreetLight>();
	private static float lightIntensity = 0f;
	public static float LightIntensity
	{
		get
		{
			return lightIntensity;
		}
		set
		{
			lightIntensity = value;
			for(int i = 0;i < StreetLights.Count;i++)
			{
				StreetLights[i].UpdateLight();
			}
		}
	}
			

	Light[] lights;
	float startIntensity;
	void Start()
	{
		StreetLights.Add(this);
		lights = GetComponentsInChildren<Light>();
		// Needs at least one child Light. The first light's intensity becomes the base for all of
		// them, so a base of 2 at LightIntensity 0.5 gives 1.
		startIntensity = lights[0].intensity;
		UpdateLight();
	}
	protected void UpdateLight()
	{
		for(int i = 0;i < lights.Length; i++)
		{
			lights[i].intensity = lightIntensity * startIntensity;
		}
	}
	void OnDestroy()
	{
		StreetLights.Remove(this);
	}

	
}
